// Stand-in for UnityEngine.EventSystems' EventSystem: the current one and the selected object (Unity does not run here).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> enabledSystems = new List<EventSystem>();
        GameObject m_CurrentSelected;
        [SerializeField] int m_DragThreshold = 10;

        static EventSystem() { EngineLoop.OnReset += () => enabledSystems.Clear(); }

        // The first enabled event system, as in Unity.
        public static EventSystem current => enabledSystems.Find(e => e);

        // Pixels a pointer must move before a drag starts (no pointer moves here; it is held).
        public int pixelDragThreshold { get => m_DragThreshold; set => m_DragThreshold = value; }

        public GameObject currentSelectedGameObject => m_CurrentSelected;

        public void SetSelectedGameObject(GameObject selected) => m_CurrentSelected = selected;

        void OnEnable() { if (!enabledSystems.Contains(this)) enabledSystems.Add(this); }
        void OnDisable() => enabledSystems.Remove(this);
    }
}
