/*
 * Drives the main menu screen as a singleton. Start shows or hides the demo section based on
 * global flags. It also starts a coroutine that, one frame later, enables or dims the Continue
 * button depending on whether a save exists, starts the menu music, ends any open treasure picking
 * and fades out the inventory button. Button handlers mostly forward to other singletons such as
 * NewGameMenu, OptionsMenu, SaveManager and PromoFeatures.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro; 

public class MainMenu : MonoBehaviour
{
    public static MainMenu instance; 

    [Header("Content")]
    public GameObject CreditsPanel;

    public Button ContinueGameButton;

    public GameObject DemoSection;

    public GameObject PrologueText;
    public GameObject DemoText; 

    [Header("Visuals")]
    public TextMeshProUGUI ContinueButtonText; 


    /// <summary>
    /// Keeps the first instance as the singleton and destroys the GameObject of any duplicate.
    /// </summary>
    private void Awake()
    {
        if (instance != null)
        {
            Debug.LogWarning("More than one instance of MainMenu");
            Destroy(this.gameObject);
            return;
        }

        instance = this;
    }

    void Start()
    {
        // The coroutine starts here, but its body only runs after a one-frame wait, so the demo
        // section setup below happens first.
        StartCoroutine(Start_WithDelay());

        if (GlobalVariables.DemoMode == true)
        {
            DemoSection.SetActive(true);

            // PrologueMode is only checked inside demo mode. Both texts are set in each branch, so
            // exactly one of them is shown.
            if (GlobalVariables.PrologueMode == true)
            {
                DemoText.SetActive(false);
                PrologueText.SetActive(true); 
            }
            else
            {
                DemoText.SetActive(true);
                PrologueText.SetActive(false);
            }
        }
        else
        {
            DemoSection.SetActive(false);
        }
    }

    public void DebugLanguageCheck()
    {
        Debug.Log(I2.Loc.LocalizationManager.CurrentLanguage);
    }

    #region Main Buttons

    /// <summary>
    /// These are buttons the player can click on from the Main Menu screen
    /// </summary>

    public void ContinueGameButtonPressed()
    {
        AudioManager.instance.PlayEffect("UI_Click", 1f);

        // The save file is checked again at click time. If no save exists, the click sound plays
        // and nothing else happens.
        if (SaveManager.instance.DoesSaveFileExist() == true)
        {
            ProgressManager.instance.GameJustEnded = false; // This is a game continuation, not a game that just ended  
            SceneTransitionVisuals.instance.ChangeScene("Map", true);
        }
    }

    public void NewGameButtonPressed()
    {
        NewGameMenu.instance.ToggleNewGameMenu();
    }

    public void OptionsButtonPressed()
    {
        OptionsMenu.instance.ToggleOptionsMenu();
    }

    public void CreditsButtonPressed()
    {
        CreditsPanel.SetActive(!CreditsPanel.activeSelf);

        if (CreditsPanel.activeSelf)
        {
            AudioManager.instance.PlayEffect("UI_Click", 1f);
        }
        else
        {
            AudioManager.instance.PlayEffect("UI_Back", 1f);
        }
    }

    public void QuitButtonPressed()
    {
        // Preferences are saved before quitting. Application.Quit has no effect in the editor, so
        // there only the save and the sound take effect.
        SaveManager.instance.SavePreferences(); 
        AudioManager.instance.PlayEffect("UI_Click", 1f);
        Application.Quit();
    }

    public void FullGameLinkPressed()
    {
        PromoFeatures.instance.OpenLinkForFullGame();
    }

    public void FullGamePromoButtonInfoPressed()
    {
        PromoFeatures.instance.TogglePromoPanel();
    }

    #endregion 

    IEnumerator Start_WithDelay()
    {
        yield return null; 

        if (SaveManager.instance.DoesSaveFileExist() == true)
        {
            ContinueGameButton.interactable = true;
            // Only the alpha changes, keeping the label's colour: 1 when a save exists, 0.2 when
            // the button is disabled.
            ContinueButtonText.color = new Color(ContinueButtonText.color.r, ContinueButtonText.color.g, ContinueButtonText.color.b, 1f); 
        }
        else
        {
            ContinueGameButton.interactable = false;
            ContinueButtonText.color = new Color(ContinueButtonText.color.r, ContinueButtonText.color.g, ContinueButtonText.color.b, 0.2f);
        }

        AudioManager.instance.PlayMusic("MainMenu"); 

        // If the player was in the middle of the treasure interactions, end them
        if (TreasureChest.instance.TreasureSection.activeSelf == true)
        {
            TreasureChest.instance.EndTreasurePicking(); 
        }

        PlayerProgressUI.instance.FadeOutInventoryOpenButton(true); 
    }
}
