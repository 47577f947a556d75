/*
 * Fills one "unlocked" banner: a localized sentence with the unlocked item's name highlighted in
 * it, an optional tooltip on that text, and a row of icon slots. The tooltippables are placed into
 * the prepared slots in list order. The layout is then rebuilt so the row sizes itself in the same
 * frame.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using I2.Loc;

public class UnlockedFeature : MonoBehaviour
{
    /// <summary>
    /// The parent that holds all those skill icons + their tooltips!
    /// </summary>
    public RectTransform UnlockVisualsContainer;
    public TextMeshProUGUI UnlockText;
    public TooltippableGeneric TextTooltip;
    public CanvasGroup alpha;

    /// <summary>
    /// Slots must already exist, at least as many as the largest list passed in, because the loop
    /// indexes them directly.
    /// </summary>
    public List<UnlockableVisual> VisualSlots = new List<UnlockableVisual>();

    #region Initializer
    public void InitializeDetails(string unlockeditem, string texttooltip, List<ITooltippable> TooltipVisualsToShow, bool TheseArePerks=false)
    {
        string localized = LocalizationManager.GetTranslation("UI/END_Unlock");
        // The item name is enlarged to 130% and coloured green inside the translated sentence.
        localized = localized.Replace("<ITEM>","<size=130%><color=#61FF60>"+unlockeditem+"</size></color>");

        UnlockText.SetText(localized);

        //Tooltip for the text lol
        if(texttooltip != "" && texttooltip != null)
        {
            TextTooltip.enabled = true;
            TextTooltip.overridetext = texttooltip;
        }
        else
        {
            TextTooltip.enabled = false;
        }
        

        //Also show the requested tooltips next to it!
        if(TooltipVisualsToShow != null)
        {
            // The i-th tooltippable fills the i-th slot; slots past the list's length keep
            // whatever state they already had.
            for(int i=0;i<TooltipVisualsToShow.Count;i++)
            {
                VisualSlots[i].InitializeWithTooltip(TooltipVisualsToShow[i],TheseArePerks);
                VisualSlots[i].gameObject.SetActive(true);
            }

            //Force update the whole layout
            LayoutRebuilder.ForceRebuildLayoutImmediate(UnlockVisualsContainer);
        }
    }
    #endregion

    
}
