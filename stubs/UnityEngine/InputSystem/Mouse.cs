// Stand-in for UnityEngine.InputSystem's Mouse and its controls: values the host sets, nothing is read from a device (Unity does not run here).
namespace UnityEngine.InputSystem.Controls
{
    public class Vector2Control
    {
        // Settable here: the host moves the pointer.
        public Vector2 value { get; set; }
        public Vector2 ReadValue() => value;
    }

    public class ButtonControl
    {
        bool m_Pressed;
        int m_ReleaseFrame = -1;

        // Settable here: the host presses and releases. A release made between frames belongs to the next frame
        // (Unity reads input at the start of a frame), so wasReleasedThisFrame is true for exactly that frame.
        public bool isPressed
        {
            get => m_Pressed;
            set
            {
                if (m_Pressed == value) return;
                m_Pressed = value;
                if (!value) m_ReleaseFrame = Time.frameCount + 1;
            }
        }
        public bool wasReleasedThisFrame => m_ReleaseFrame == Time.frameCount;
    }
}

namespace UnityEngine.InputSystem
{
    using UnityEngine.InputSystem.Controls;

    public class Mouse
    {
        static Mouse s_Current = new Mouse();
        static Mouse() { EngineLoop.OnReset += () => s_Current = new Mouse(); }

        // Always present here: the host plays a mouse.
        public static Mouse current => s_Current;

        public Vector2Control position { get; } = new Vector2Control();
        public ButtonControl leftButton { get; } = new ButtonControl();
        public ButtonControl rightButton { get; } = new ButtonControl();
    }
}
