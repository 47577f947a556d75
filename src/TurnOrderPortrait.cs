/*
 * Shows one unit's entry in the turn order: its portrait, a team-tinted border, HP and MP bars and
 * buff icons, plus scale animations and a hover tooltip. Assign unit first, then call
 * InitializePortrait. It caches the shader property IDs and clones the materials that
 * AdjustTeamColor and ToggleHighlight write to. UpdateHPMPDetails and UpdateBuffDetails can be
 * called again later to refresh the bars and icons from the unit. Hovering opens the character
 * tooltip with the unit's buffs and brightens the unit. Leaving resets the brightness and closes
 * unfocused tooltips, and disabling resets it and closes this opener's tooltips.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class TurnOrderPortrait : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ITooltipOpener
{
    public Image Portrait;

    public Image Border;

    public Image Background;
    public List<Image> BuffSlots = new List<Image>();

    public Image HPBar;

    public Image MPBar;

    public Unit unit;

    private bool MouseIsOverThis = false;

    /// <summary>
    /// Set by InitializePortrait and used to write the border's additive tint.
    /// </summary>
    private int AddColorColorInt;

    private int BrightnessInt;

    public void InitializePortrait()
    {
        AddColorColorInt = Shader.PropertyToID("_AddColorColor");
        BrightnessInt = Shader.PropertyToID("_Brightness");

        // Cloning gives this portrait its own materials, so tint and brightness changes don't
        // reach other images sharing the original.
        Portrait.material = Instantiate(Portrait.material);
        Border.material = Instantiate(Border.material);
        Portrait.sprite = unit.CharacterDetails.Portrait;

        CharacterColorCustomizer.instance.AdjustColor(Portrait.material, unit.CharacterDetails);

        AdjustTeamColor();
        UpdateHPMPDetails();
    }

    public void AdjustTeamColor()
    {
        switch (unit.Team)
        {
            case Team.PlayerCharacter:
                // Channels above 1 give a strong additive glow. Team values with no case here
                // leave the border tint as it was.
                Border.material.SetColor(AddColorColorInt, new Color(0f, 1.49f, 0f, 1f));
                break;
            case Team.EnemyCharacter:
                Border.material.SetColor(AddColorColorInt, new Color(2f, 0f, 0f, 1f));
                break;
            case Team.NeutralObject:
                Border.material.SetColor(AddColorColorInt, new Color(2f, 2f, 0f, 1f));
                break;
        }

        // The background reads the team from CharacterDetails, not from unit.Team as the switch
        // above does.
        Background.color = GlobalCharacterData.instance.GetCharacterPortraitTeamColor(unit.CharacterDetails.Team);
    }

    public void ToggleHighlight(bool toggle)
    {
        // The border's brightness is 4 while highlighted and 1 otherwise.
        if (toggle) Border.material.SetFloat(BrightnessInt, 4);
        else Border.material.SetFloat(BrightnessInt, 1);
    }

    public void UpdateHPMPDetails()
    {
        float HPPercent = unit.GetCurrentHPPercentage();

        // The bar shrinks by scaling its width to the fraction. Colour bands use strict
        // comparisons: 0.6 is green, exactly 0.5 is yellow, and exactly 0.25 is red.
        HPBar.transform.localScale = new Vector3(HPPercent, 1, 1);
        if(HPPercent > 0.5f) HPBar.color = Color.green;
        else if (HPPercent > 0.25f) HPBar.color = Color.yellow;
        else HPBar.color = Color.red;

        MPBar.transform.localScale = new Vector3(unit.GetCurrentMPPercentage(), 1, 1);
    }

    public void UpdateBuffDetails()
    {
        // Buffs fill the slots in order and unused slots are hidden. With 3 buffs and 5 slots,
        // slots 0–2 show icons and 3–4 are hidden. Buffs beyond the slot count are not shown.
        int index = 0;
        int buffCount = unit.ActiveBuffs.Count;
        foreach(Image image in BuffSlots)
        {
            if(index < buffCount)
            {
                image.sprite = unit.ActiveBuffs[index].Icon;
                image.gameObject.SetActive(true);
            }
            else
            {
                image.gameObject.SetActive(false);
            }
            index++;
        }
    }





    /// <summary>
    /// Types: 1 grows from 1 to 1.4, 2 shrinks back to 1, 3 shrinks to 0.01 and then deactivates,
    /// and 4 pops in from 0.01 to 1. Any other value does nothing. Type 4 activates the object
    /// before starting the coroutine, because Unity can't start coroutines on an inactive object.
    /// </summary>
    public void PlayAnimation(int type)
    {
        if (type == 1) StartCoroutine(AdjustScale(1f, 1.4f, 4f));
        else if(type == 2) StartCoroutine(AdjustScale(1.4f, 1f, 4f));
        else if (type == 3) StartCoroutine(FadeAway(2f));
        else if (type == 4)
        {
            this.transform.localScale = new Vector3(0.01f, 0.01f, 1f);
            this.gameObject.SetActive(true);
            StartCoroutine(FadeIn(2f));
        }
    }


    /// <summary>
    /// Speed is progress per second, so a speed of 4 finishes in about 0.25 s. The loop ends with
    /// progress at or above 1, so the last line snaps to the exact end scale.
    /// </summary>
    private System.Collections.IEnumerator AdjustScale(float StartValue, float EndValue, float Speed)
    {
        Vector3 Startscale = new Vector3(StartValue, StartValue, 1f);
        Vector3 Endscale = new Vector3(EndValue, EndValue, 1f);
        this.transform.localScale = Startscale;
        float Progress = 0f;
        while (Progress < 1f)
        {
            this.transform.localScale = Vector3.Lerp(Startscale, Endscale, Progress);
            yield return null;
            Progress += Speed * Time.deltaTime;
        }
        this.transform.localScale = Endscale;
    }



    /// <summary>
    /// Starts from the current scale, so it works mid-animation. A speed of 2 takes about 0.5 s.
    /// Deactivating at the end triggers OnDisable.
    /// </summary>
    private System.Collections.IEnumerator FadeAway(float Speed)
    {
        Vector3 Startscale = this.transform.localScale;
        Vector3 Endscale = new Vector3(0.01f, 0.01f, 1f);
        float Progress = 0f;
        while (Progress < 1f)
        {
            this.transform.localScale = Vector3.Lerp(Startscale, Endscale, Progress);
            yield return null;
            Progress += Speed * Time.deltaTime;
        }
        this.gameObject.SetActive(false);
    }


    /// <summary>
    /// There is no final snap, so the scale stays at the last lerped value rather than exactly 1.
    /// </summary>
    private System.Collections.IEnumerator FadeIn(float Speed)
    {
        Vector3 Startscale = this.transform.localScale;
        Vector3 Endscale = new Vector3(1f, 1f, 1f);
        float Progress = 0f;
        while (Progress < 1f)
        {
            this.transform.localScale = Vector3.Lerp(Startscale, Endscale, Progress);
            yield return null;
            Progress += Speed * Time.deltaTime;
        }
    }


    public void OnPointerEnter(PointerEventData eventData)
    {
        MouseIsOverThis = true;

        // Active buffs are passed to the tooltip as extra entries.
        List<ITooltippable> charactercompatibles = new List<ITooltippable>();
        if (unit)
        {
            foreach (Buff buff in unit.ActiveBuffs)
            {
                charactercompatibles.Add(buff);
            }
        }

        // Passing this as the opener lets TooltipManager close these tooltips later through
        // CloseTooltipsFromThisOpener in OnDisable.
        TooltipManager.instance.ShowCharacterTooltip(this, unit.CharacterDetails, transform.position, 1f, charactercompatibles, false, false, false, null);

        // Brightens the unit in the scene while its portrait is hovered.
        unit.AdjustShaderBrightness(2f);
    }


    public void OnPointerExit(PointerEventData eventData)
    {
        MouseIsOverThis = false;
        TooltipManager.instance.CloseUnfocusedTooltips();
        unit.AdjustShaderBrightness(1f);
    }

    /// <summary>
    /// This method and ReturnOwnerObject satisfy ITooltipOpener.
    /// </summary>
    public bool IsMouseOverThis()
    {
        return MouseIsOverThis;
    }

    public GameObject ReturnOwnerObject()
    {
        return this.gameObject;
    }

    private void OnDisable()
    {
        // The null-conditional skips the reset when no unit is assigned.
        unit?.AdjustShaderBrightness(1f);
        TooltipManager.instance.CloseTooltipsFromThisOpener(this);
    }
}
