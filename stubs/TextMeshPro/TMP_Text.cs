// Stand-in for TextMeshPro's text components (they hold their text and look; nothing is drawn).
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        public TMP_FontAsset font;
        public Material fontSharedMaterial;

        public string text { get => m_text; set => m_text = value; }
        public float alpha { get => color.a; set { Color c = color; c.a = value; color = c; } }
        // No geometry is built, so the text has no links, characters or lines laid out.
        public TMP_TextInfo textInfo { get; } = new TMP_TextInfo();

        public void SetText(string sourceText, bool syncTextInputBox = true) => text = sourceText;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }

    public class TMP_FontAsset : ScriptableObject { }

    public class TMP_TextInfo
    {
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
    }

    public struct TMP_LinkInfo
    {
        internal string linkID;
        public string GetLinkID() => linkID;
    }

    public static class TMP_TextUtilities
    {
        // Links are found by hit-testing the laid-out characters; nothing is laid out here, so no link is hit.
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera) => -1;
    }
}
