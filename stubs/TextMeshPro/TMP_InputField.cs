// Stand-in for TextMeshPro's TMP_InputField (holds its text and raises onValueChanged; no typing or caret).
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = "";
        public OnChangeEvent onValueChanged = new OnChangeEvent();

        public string text { get => m_Text; set => SetText(value, true); }

        public void SetTextWithoutNotify(string input) => SetText(input, false);

        void SetText(string value, bool sendCallback)
        {
            value = value ?? "";
            if (m_Text == value) return;
            // Stored as given: no character limit or content validation is applied, unlike TMP's.
            m_Text = value;
            if (sendCallback) onValueChanged.Invoke(m_Text);
        }
    }
}
