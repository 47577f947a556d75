/*
 * Owns the language picker: it sets I2 Localization's current language, updates the picker label
 * and the main menu logo, then broadcasts OnLanguageChange. Start registers the listeners for that
 * event, which reload name lists, refresh options and tutorial content, clear cached text across
 * several systems and resize tooltips. SelectLanguage is the entry point, and it must set the
 * language code before anything else, because every later step reads
 * LocalizationManager.CurrentLanguageCode. Tooltip work is also repeated later through coroutines:
 * one frame after Start, and three frames after each language switch.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;
using UnityEngine.Events;

public class LanguageChanger : MonoBehaviour
{
    public static LanguageChanger instance;

    public GameObject SelectMenu;
    public TextMeshProUGUI CurrentLanguageText;

    public TMP_FontAsset EN_Font, RU_Font, CN_Font, KR_Font, JA_Font; 
    public Material EN_Material, RU_Material, CN_Material, KR_Material, JA_Material; 

    public Image MainMenuLogo;
    public Sprite Logo_English, Logo_Chinese; 

    public UnityEvent OnLanguageChange; 

    /// <summary>
    /// Keeps the first instance as the singleton; any later copy destroys its whole GameObject and
    /// returns before it can overwrite instance.
    /// </summary>
    private void Awake()
    {
        if (instance != null)
        {
            Debug.LogWarning("More than one instance of LanguageChanger");
            Destroy(this.gameObject);
            return;
        }

        instance = this;
    }

    /// <summary>
    /// The label and logo are set here for the language active at launch. Each AddListener argument
    /// dereferences another singleton's instance field, so those singletons must already be
    /// assigned when this runs.
    /// </summary>
    void Start()
    {
        UpdateSelectorText();
        UpdateLogo(); 

        // Naming database
        OnLanguageChange.AddListener(GlobalNameDatabase.instance.LoadTeamNamesForCurrentLanguage);
        OnLanguageChange.AddListener(GlobalNameDatabase.instance.LoadCharacterNamesForCurrentLanguage);
        OnLanguageChange.AddListener(GlobalNameDatabase.instance.LoadBossNamesForCurrentLanguage);

        // Fonts and text content 
        OnLanguageChange.AddListener(OptionsMenu.instance.RefreshFramerateSettings);
        OnLanguageChange.AddListener(TutorialManager.instance.RecreateTutorialArchive);
        OnLanguageChange.AddListener(ClearExistingTextContent);

        // Text adjustments 
        OnLanguageChange.AddListener(MakeLanguageSpecificTooltipAdjustments);

        // Applies the tooltip width once more, one frame after Start, for the language that was
        // active at launch.
        StartCoroutine(MakeLanguageSpecificTooltipAdjustmentsWithDelay());
    }

    /// <summary>
    /// Flips the menu's active state and plays a click on open or a back sound on close. Because
    /// SelectLanguage calls this, choosing a language from the open menu also closes it.
    /// </summary>
    public void ToggleSelectMenu()
    {
        SelectMenu.SetActive(!SelectMenu.activeSelf);

        if (SelectMenu.activeSelf)
        {
            AudioManager.instance.PlayEffect("UI_Click", 1f);
        }
        else
        {
            AudioManager.instance.PlayEffect("UI_Back", 1f);
        }
    }

    IEnumerator MakeLanguageSpecificTooltipAdjustmentsWithDelay()
    {
        yield return null;

        MakeLanguageSpecificTooltipAdjustments();
    }

    /// <summary>
    /// German gets width 180 and every other language 170. The empty catch discards any exception,
    /// so a failure here leaves the widths unchanged without any log entry.
    /// </summary>
    void MakeLanguageSpecificTooltipAdjustments()
    { 
        try
        {
            if (LocalizationManager.CurrentLanguageCode == "de")
            {
                TooltipManager.instance.AdjustTextTooltipsWidth(180);
            }
            else
            {
                TooltipManager.instance.AdjustTextTooltipsWidth(170);
            }
        }
        catch
        { 

        }
    }

    /// <summary>
    /// The label always shows each language's own name, so it stays readable whatever language is
    /// active. The Japanese, Korean and Chinese cases switch to their dedicated font and material.
    /// A code with no case here leaves the label exactly as it was.
    /// </summary>
    public void UpdateSelectorText()
    {
        switch(LocalizationManager.CurrentLanguageCode)
        {
            case "en":
                CurrentLanguageText.font = EN_Font; 
                CurrentLanguageText.fontSharedMaterial = EN_Material;
                CurrentLanguageText.SetText("English");
                break;
            case "fi":
                CurrentLanguageText.font = EN_Font;
                CurrentLanguageText.fontSharedMaterial = EN_Material;
                CurrentLanguageText.SetText("Suomi");
                break;
            case "ru":
                CurrentLanguageText.SetText("Русский");
                break;
            case "ja":
                CurrentLanguageText.font = JA_Font; 
                CurrentLanguageText.fontSharedMaterial = JA_Material;
                CurrentLanguageText.SetText("日本語");
                break;
            case "fr":
                CurrentLanguageText.font = EN_Font;
                CurrentLanguageText.fontSharedMaterial = EN_Material;
                CurrentLanguageText.SetText("Français");
                break;
            case "de":
                CurrentLanguageText.font = EN_Font;
                CurrentLanguageText.fontSharedMaterial = EN_Material;
                CurrentLanguageText.SetText("Deutsch");
                break;
            case "ko":
                CurrentLanguageText.font = KR_Font; 
                CurrentLanguageText.fontSharedMaterial = KR_Material;
                CurrentLanguageText.SetText("한국어");
                break;
            case "es-ES":
                CurrentLanguageText.font = EN_Font;
                CurrentLanguageText.fontSharedMaterial = EN_Material;
                CurrentLanguageText.SetText("Español (España)");
                break;
            case "es-US":
                CurrentLanguageText.font = EN_Font;
                CurrentLanguageText.fontSharedMaterial = EN_Material;
                CurrentLanguageText.SetText("Español (Latinoamérica)");
                break;
            case "it":
                CurrentLanguageText.font = EN_Font;
                CurrentLanguageText.fontSharedMaterial = EN_Material;
                CurrentLanguageText.SetText("Italiano");
                break;
            case "pt-BR":
                CurrentLanguageText.font = EN_Font;
                CurrentLanguageText.fontSharedMaterial = EN_Material;
                CurrentLanguageText.SetText("Português (Brasil)");
                break;
            case "zh-CN":
                CurrentLanguageText.font = CN_Font; 
                CurrentLanguageText.fontSharedMaterial = CN_Material;
                CurrentLanguageText.SetText("简体中文");
                break;
            case "tr":
                CurrentLanguageText.font = EN_Font;
                CurrentLanguageText.fontSharedMaterial = EN_Material;
                CurrentLanguageText.SetText("Türkçe");
                break;
        }
    }

    /// <summary>
    /// Order matters: the new code is stored first, so the label, the logo and every
    /// OnLanguageChange listener read the new language. The comparison headers are then refreshed
    /// by a delayed coroutine.
    /// </summary>
    public void SelectLanguage(string NewLanguageCode)
    {
        LocalizationManager.CurrentLanguageCode = NewLanguageCode;
        UpdateSelectorText(); 
        ToggleSelectMenu();
        UpdateLogo();

        OnLanguageChange.Invoke();

        StartCoroutine(UpdateTooltipsInLanguageSpecificWayAfterDelay()); 
    }

    /// <summary>
    /// Only "zh-CN" uses the Chinese logo; every other code, including unlisted ones, falls back to
    /// the English logo.
    /// </summary>
    void UpdateLogo()
    {
        if (LocalizationManager.CurrentLanguageCode == "zh-CN")
        {
            MainMenuLogo.sprite = Logo_Chinese; 
        }
        else
        { 
            MainMenuLogo.sprite = Logo_English;
        }
    }

    /// <summary>
    /// Empties text held by these singletons, including the team-name field, which is cleared
    /// without firing its change notification.
    /// </summary>
    void ClearExistingTextContent()
    {
        TextTaunts.instance.ClearTauntTexts();
        Notifications.instance.ClearNotificationTexts();
        ErrorMessaging.instance.ClearErrorMessageTexts();
        TooltipManager.instance.ClearTooltipTexts();
        TutorialManager.instance.ClearTutorialTexts(); 
        CharacterSelection.instance.ClearTeamName(); 
    }

    /// <summary>
    /// Waits three frames, so it runs after OnLanguageChange has finished and after at least two
    /// frame updates, before refreshing the comparison tooltip headers.
    /// </summary>
    IEnumerator UpdateTooltipsInLanguageSpecificWayAfterDelay()
    {
        yield return null;
        yield return null;
        yield return null;

        TooltipManager.instance.UpdateComparisonTooltipHeaders();
    }
}
