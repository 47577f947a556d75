// Stand-in for UnityEngine.UI's ScrollRect: holds its scroll position as normalized values (Unity does not run here).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        [SerializeField] RectTransform m_Content;
        [SerializeField] Vector2 m_NormalizedPosition;

        public RectTransform content { get => m_Content; set => m_Content = value; }

        // 0 is the bottom, 1 the top; clamped as with a content taller than the view.
        public Vector2 normalizedPosition { get => m_NormalizedPosition; set => m_NormalizedPosition = new Vector2(Mathf.Clamp01(value.x), Mathf.Clamp01(value.y)); }
        public float verticalNormalizedPosition { get => m_NormalizedPosition.y; set => normalizedPosition = new Vector2(m_NormalizedPosition.x, value); }
    }
}
