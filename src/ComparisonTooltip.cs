/*
 * Fills a comparison tooltip panel from an ITooltippable: a header, an optional image, a fixed set
 * of text fields filled line by line, and a coloured link naming a related tooltip. Each update
 * forces an immediate layout rebuild, so the panel's size fits the new text within the same frame.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class ComparisonTooltip : MonoBehaviour
{
    public Image TooltipImage;
    public Image TooltipMainWindow;

    public TextMeshProUGUI Header;
    public TooltipTextLink TextLink;

    public List<TextMeshProUGUI> TextFields = new List<TextMeshProUGUI>();

    public RectTransform TooltipRect;

    public bool ThisIsActive;

    public void UpdateHeader(string text)
    {
        Header.SetText(text);

        LayoutRebuilder.ForceRebuildLayoutImmediate(TooltipRect);
    }
    /// <summary>
    /// On an empty description the method returns before touching anything, so the previous image,
    /// texts and link all stay as they were.
    /// </summary>
    public void UpdateDetails(ITooltippable description, Sprite ShowImage = null)
    {
        List<string> DescriptionText = description.GetDescription();

        //if the tooltip text is empty, we don't update the text.
        if (DescriptionText == null || DescriptionText.Count == 0 || DescriptionText[0] == "")
            return;

        if (ShowImage != null)
        {
            TooltipImage.sprite = ShowImage;
            TooltipImage.gameObject.SetActive(true);
        }
        else
        {
            TooltipImage.gameObject.SetActive(false);
        }

        // Description lines fill the fields in order. Spare fields are blanked, and lines beyond
        // the field count are dropped. For example, 2 lines into 3 fields leaves the third field
        // empty.
        for (int i = 0; i < TextFields.Count; i++)
        {
            if (i < DescriptionText.Count)
            {
                TextFields[i].SetText(DescriptionText[i]);
            }
            else
            {
                TextFields[i].SetText("");
            }
        }

        ITooltippable linkedTooltip = description.LinkToAnotherTooltip();
        if (linkedTooltip != null)
        {
            TextLink.text.SetText("<color=#77FFDC>" + linkedTooltip.GetName() + "</color>");
            TextLink.gameObject.SetActive(true);
        }
        else
        {
            TextLink.gameObject.SetActive(false);
        }

        LayoutRebuilder.ForceRebuildLayoutImmediate(TooltipRect);
    }
}
