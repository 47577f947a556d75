// Stand-in for TextAnimator's (Febucci) typewriter player (it shows its whole text at once).
using TMPro;
using UnityEngine;

namespace Febucci.UI
{
    public class TextAnimatorPlayer : MonoBehaviour
    {
        public void ShowText(string text) => GetComponent<TMP_Text>().text = text;
    }
}
