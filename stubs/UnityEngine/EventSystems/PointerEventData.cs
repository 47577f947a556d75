// Stand-in for UnityEngine.EventSystems' BaseEventData and PointerEventData (Unity does not run here).
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is dropped; Unity's keeps it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public InputButton button = InputButton.Left;
        public int clickCount;
        public Vector2 position;
        public Vector2 delta;
        public GameObject pointerDrag;

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }
}
