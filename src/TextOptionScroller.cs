/*
 * A selector that steps through a list of (text, description) pairs with left and right arrow
 * buttons. It shows the current entry's text in one field and, optionally, its description in
 * another, passing both through I2 localization when that is enabled. InitializeOptions supplies
 * the list and start index. Each scroll plays a click, moves CurrentIndex, wraps or clamps it at
 * the ends, refreshes the fields and then fires onValueChanged.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;
using TMPro;

public class TextOptionScroller : MonoBehaviour
{
    /// <summary>
    /// Item1 is the displayed text or translation key; Item2 is the description or its key, and an
    /// empty Item2 shows no description.
    /// </summary>
    private List<(string, string)> Options = new List<(string, string)>();
    public Button LeftArrow;
    public Button RightArrow;
    public int CurrentIndex;
    public TextMeshProUGUI TextField;
    public TextMeshProUGUI DescriptionField;
    public bool LocalizationModeEnabled;
    public bool ShowDescription;

    public UnityAction onValueChanged;
    public bool PreventLooping;

    public void InitializeOptions(List<(string, string)> NewOptions, int StartIndex)
    {
        Options.Clear();
        // Holds the caller's list itself rather than a copy.
        Options = NewOptions;
        CurrentIndex = StartIndex;
        AdjustArrowButtonsEnabledOrNot();
        UpdateTextField();
    }

    private void AdjustArrowButtonsEnabledOrNot()
    {
        // Arrow states only change when looping is prevented or there is at most one option;
        // otherwise both arrows are left as they are. With 3 options and index 2, right becomes
        // non-interactable and left interactable.
        if (PreventLooping || Options.Count <= 1)
        {
            if(CurrentIndex + 1 >= Options.Count)
                RightArrow.interactable = false;
            else
                RightArrow.interactable = true;

            if(CurrentIndex <= 0)
                LeftArrow.interactable = false;
            else
                LeftArrow.interactable = true;
        }
    }

    public void ScrollUp()
    {
        AudioManager.instance.PlayEffect("UI_Click",1);
        CurrentIndex += 1;
        AdjustArrowButtonsEnabledOrNot();
        if (CurrentIndex >= Options.Count)
        {
            // Returning here skips the text refresh and onValueChanged, so pressing past the last
            // entry leaves the value unchanged.
            if(PreventLooping)
            {
                CurrentIndex = Options.Count-1;
                return;
            }
                else
                    CurrentIndex = 0;
        }
        // With 3 options and looping on, index 2 goes to 3 and wraps to 0 before this refresh.
        UpdateTextField();
        if(onValueChanged != null)
            onValueChanged();
    }

    public void ScrollDown()
    {
        AudioManager.instance.PlayEffect("UI_Click",1);
        CurrentIndex -= 1;
        AdjustArrowButtonsEnabledOrNot();
        if (CurrentIndex < 0)
        {
            if (PreventLooping)
            {
                CurrentIndex = 0;
                return;
            }
                else
                    CurrentIndex = Options.Count - 1;
        }
        UpdateTextField();
        if(onValueChanged != null)
            onValueChanged();
    }

    /// <summary>
    /// Sets both arrows directly, ignoring the range rules that AdjustArrowButtonsEnabledOrNot
    /// applies.
    /// </summary>
    public void ToggleButtons(bool toggle)
    {
        LeftArrow.interactable = toggle;
        RightArrow.interactable = toggle;
    }

    public void ShowCustomDescription(string text)
    {
        DescriptionField.SetText(text);
    }

    public void UpdateTextField()
    {
        // An empty list or an out-of-range start index blanks both fields instead of indexing the
        // list.
        bool inRange = CurrentIndex >= 0 && CurrentIndex < Options.Count;
        if(inRange)
        {
            if (LocalizationModeEnabled)
                TextField.SetText(I2.Loc.LocalizationManager.GetTranslation(Options[CurrentIndex].Item1));
            else
                TextField.SetText(Options[CurrentIndex].Item1);
        }
        else
        {
            TextField.SetText("");
        }

        if (ShowDescription && inRange && Options[CurrentIndex].Item2 != ""){
            if(LocalizationModeEnabled)
                DescriptionField.SetText(I2.Loc.LocalizationManager.GetTranslation(Options[CurrentIndex].Item2));
            else
                DescriptionField.SetText(Options[CurrentIndex].Item2);
        }
        else
            DescriptionField.SetText("");
    }
}
