/*
 * Runs the promo panel. The first fill collects a PromoContentButton from each child of the listed
 * parent transforms and initializes each button's image once. Each toggle refreshes the
 * language-dependent logo and the thank-you text before flipping the panel, then plays an open or
 * close sound. Another method opens the full game's store page for the current build platform.
 */
using I2.Loc;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PromoFeatures : MonoBehaviour
{
    /// <summary>
    /// Singleton set in Awake; any later copy destroys its own GameObject.
    /// </summary>
    public static PromoFeatures instance;

    public GameObject PromoPanel;

    public List<Transform> ImageParentObjects = new List<Transform>();
    public List<PromoContentButton> PromoImages = new List<PromoContentButton>();

    public Image Logo;
    public Sprite Logo_EN;
    public Sprite Logo_CN;
    public GameObject DemoThankYou;
    public GameObject PrologueThankYou;

    void Awake()
    {
        if (instance != null)
        {
            Debug.LogWarning("More than one instance of PromoFeatures");
            Destroy(gameObject);
            return;
        }
        else
        {
            instance = this;
        }
    }

    private void Start()
    {
        FillPromoImageList();
    }

    public void TogglePromoPanel()
    {
        FillPromoImageList();

        UpdateLogo();
        UpdateDynamicTexts();

        PromoPanel.SetActive(!PromoPanel.activeSelf);
        if (PromoPanel.activeSelf) { AudioManager.instance.PlayEffect("MapNode_OpenBattlePreview"); } else { AudioManager.instance.PlayEffect("MapNode_Close"); }
    }

    private void FillPromoImageList()
    {
        // Only an empty list triggers the fill, so buttons are collected and initialized once even
        // though both Start and TogglePromoPanel call this.
        if (PromoImages.Count == 0)
        {
            foreach (Transform parentObject in ImageParentObjects)
            {
                foreach (Transform childNode in parentObject)
                {
                    PromoContentButton NewButton = childNode.GetComponent<PromoContentButton>();

                    PromoImages.Add(NewButton);
                }
            }

            InitializePromoImages();
        }
    }

    void UpdateDynamicTexts()
    {
        // Exactly one of the two thank-you objects is shown, depending on prologue mode.
        if (GlobalVariables.PrologueMode)
        {
            PrologueThankYou.SetActive(true);
            DemoThankYou.SetActive(false);
        }
        else
        {
            PrologueThankYou.SetActive(false);
            DemoThankYou.SetActive(true);
        }
    }

    private void UpdateLogo()
    {
        // Only the zh-CN language code gets the alternate logo; every other language uses the
        // English one.
        if (LocalizationManager.CurrentLanguageCode == "zh-CN")
        {
            Logo.sprite = Logo_CN;
        }
        else
        {
            Logo.sprite = Logo_EN;
        }
    }

    private void InitializePromoImages()
    {
        foreach (PromoContentButton pcb in PromoImages)
        {
            pcb.InitializeImage();
        }
    }

    public void OpenLinkForFullGame()
    {
        AudioManager.instance.PlayEffect("UI_Click");

        // GOG builds open the GOG store page; every other platform opens the Steam store page.
        if (SteamIntegration.instance.BuildPlatform == GamePlatform.GOG)
        {
            Application.OpenURL("https://www.gog.com/en/game/mortal_glory_2");
        }
        else
        {
            Application.OpenURL("https://store.steampowered.com/app/2216660/Mortal_Glory_2/");
        }
    }

}
