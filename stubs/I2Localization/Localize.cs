// Stand-in for I2 Localization's Localize component (sets the text on its object to its term's translation).
using TMPro;
using UnityEngine;

namespace I2.Loc
{
    public class Localize : MonoBehaviour
    {
        public string Term;

        void OnEnable() => OnLocalize();

        public void OnLocalize()
        {
            TMP_Text target = GetComponent<TMP_Text>();
            if (target != null && !string.IsNullOrEmpty(Term)) target.text = LocalizationManager.GetTranslation(Term);
        }
    }
}
