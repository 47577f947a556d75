/*
 * Switches the game language to the code set on this button.
 */
using UnityEngine;

public class LanguageButton : MonoBehaviour
{
    public string LanguageCode;

    public void ThisWasPressed()
    {
        LanguageChanger.instance.SelectLanguage(LanguageCode);
    }

}
