/*
 * Represents one temporary effect on a battle map cell, tracking its remaining turns and showing
 * that count through scale, alpha, shader effects and tooltips. AffectDuration changes the count
 * and, while turns remain, updates scale, alpha cycling and the spreading and moving flags through
 * CheckIfTileGainsEffects, which drives a per-instance material through ActivateShaderEffect. All
 * scaling animations share the ActiveAnimationSequence field: a refresh is skipped while another
 * sequence runs, and destruction kills whatever is running before shrinking the object to zero and
 * destroying it. The tooltip methods describe every dynamic tile on the same cell, not only this
 * one, by asking BattleMapManager for them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;
using System.Linq;

public class DynamicTile : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ITooltippable, ITooltipOpener, IPointerClickHandler
{
    /// <summary>
    /// Chooses the branch of ActivateScalingAnimation that runs: grow from zero scale, a short
    /// pulse above the current scale, or shrink to zero and then destroy the GameObject.
    /// </summary>
    public enum DynamicTileAnimation
    {
        SpawnScaling,
        RefreshScaling,
        DestructionScaling
    };

    public DynamicTileType type;
    public DynamicTileDetails details;

    /// <summary>
    /// Remaining duration, kept between 0 and 9999 by AffectDuration. GetDescription writes the
    /// live count into the text only while it is below 800.
    /// </summary>
    public int TurnsLeft;
    public int ExtraVariable;
    public Vector2Int Location;   //Doesn't need to be updated individually if there is a tilemap move
    public SpriteRenderer spriterenderer;
    public SpriteRenderer childsprite;
    public Animator animator;
    public Animator childanimator;
    /// <summary>
    /// Shader property IDs, filled in on the first ActivateShaderEffect call together with
    /// ThisMaterial and zero until then.
    /// </summary>
    int SineGlowFade;
    int AddColorFade;
    int OutlineFade;
    int VibrateFade;
    int VibrateFrequency;
    /// <summary>
    /// Per-instance copy of the renderer's material, null until the first ActivateShaderEffect
    /// call; AddColorGlow writes to it and is only started from that method after the copy exists.
    /// </summary>
    Material ThisMaterial;

    public Character CreatedBy;

    /// <summary>
    /// Current state, recomputed from TurnsLeft by CheckIfTileGainsEffects; the Permanent flags
    /// below force these on whatever the duration is.
    /// </summary>
    public bool Spreading;
    public bool Moving;

    public bool PermanentSpreading;
    public bool PermanentMoving;

    /// <summary>
    /// Becomes true as soon as destruction starts and stays true through the 0.35 second shrink,
    /// while the GameObject still exists.
    /// </summary>
    public bool ThisIsBeingDestroyed;
    /// <summary>
    /// Null means no scaling tween is running; each sequence that sets this field also sets it back
    /// to null in its OnComplete, except the destruction tween, which ends by destroying the
    /// object.
    /// </summary>
    Sequence ActiveAnimationSequence;
    Sequence AlphaCycleSequence;

    bool MouseIsOverThis;

    /// <summary>
    /// Adds effect to TurnsLeft (negative values shorten it) and clamps the result, e.g. 2 + (-5)
    /// gives 0. At zero this method neither destroys the tile nor changes its visuals.
    /// </summary>
    public void AffectDuration(int effect)
    {
        TurnsLeft = Mathf.Clamp(TurnsLeft + effect, 0, 9999);

        if(TurnsLeft > 0)   //Keep the tile if it is still supposed to be living after this
        {
            if(GlobalVariables.DynamicTilesShrinkWithDuration)
            {
                // Starts a shrink only when the scale is not already right and no other sequence
                // owns the field; e.g. going from 3 to 2 turns tweens the scale from 1 to 0.85
                // over 0.3 seconds.
                if(transform.localScale != GetCurrentDefaultScale() && ActiveAnimationSequence == null)
                {
                    ActiveAnimationSequence = DOTween.Sequence();
                    ActiveAnimationSequence.Append(transform.DOScale(GetCurrentDefaultScale(), 0.3f)).OnComplete(()=> { ActiveAnimationSequence = null; });   //Note: This can interfere if teleporting the same tile with high frequency
                }
            }

            if(GlobalVariables.DynamicTilesCycleAlphaWithDuration)
            {
                // Only the last remaining turn makes the sprite pulse; any other count stops the
                // pulsing and restores full colour.
                if(TurnsLeft == 1)
                {
                    ToggleAlphaCycling(true);
                }
                else
                {
                    ToggleAlphaCycling(false);
                }
            }

            CheckIfTileGainsEffects();
        }
    }

    /// <summary>
    /// Acts on whichever renderer is visible: the child sprite if its GameObject is active,
    /// otherwise the main one. Turning it on starts an endless fade loop; turning it off kills the
    /// loop and resets the colour.
    /// </summary>
    public void ToggleAlphaCycling(bool Toggle)
    {
        SpriteRenderer sr = null;
        if(childsprite.gameObject.activeSelf)
        {
            sr = childsprite;   //Check which one is active
        }
        else
        {
            sr = spriterenderer;
        }

        if(Toggle)  //Activate cycling
        {
            if(AlphaCycleSequence == null)
            {
                AlphaCycleSequence = DOTween.Sequence();
                // Waits 1 second, fades alpha to 0.35 over 1.5 seconds, then pauses 0.1 seconds;
                // the yoyo loops run forever, playing the whole sequence backwards on every other
                // pass. OnKill clears the field so a later call can start a fresh loop.
                AlphaCycleSequence.PrependInterval(1f).Append(sr.DOColor(new Color(1f, 1f, 1f, 0.35f), 1.5f)).AppendInterval(0.1f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.Linear).OnKill(()=> { AlphaCycleSequence = null; });
            }
        }
        else        //Deactivate cycling
        {
            AlphaCycleSequence.Kill();
            // Sets the colour to plain white, which also removes any other tint the sprite had.
            sr.color = Color.white;
        }
    }

    /// <summary>
    /// With shrinking on, 1 turn gives 0.7 scale, 2 turns give 0.85, and any other count, including
    /// 0, gives full size; with it off the scale is always 1. The z scale always stays 1.
    /// </summary>
    public Vector3 GetCurrentDefaultScale()
    {
        if (GlobalVariables.DynamicTilesShrinkWithDuration)
        {
            if (TurnsLeft == 1)
            {
                return new Vector3(0.7f, 0.7f, 1);
            }
            else if (TurnsLeft == 2)
            {
                return new Vector3(0.85f, 0.85f, 1);
            }
            else
            {
                return new Vector3(1, 1, 1);
            }
        }
        else
        {
            return new Vector3(1, 1, 1);
        }
    }

    /// <summary>
    /// The thresholds are strict, e.g. HasSpreadingAboveDuration 3 gives spreading at 4 or more
    /// turns and none at 3. CanNeverMove overrides both PermanentMoving and the duration.
    /// </summary>
    public void CheckIfTileGainsEffects()
    {
        if(PermanentSpreading || TurnsLeft > details.HasSpreadingAboveDuration)
        {
            ToggleSpreadingEffect(true);
        }
        else
        {
            ToggleSpreadingEffect(false);
        }

        if(details.CanNeverMove == false)
        {
            if (PermanentMoving || TurnsLeft > details.HasMovingAboveDuration)
            {
                ToggleMovingEffect(true);
            }
            else
            {
                ToggleMovingEffect(false);
            }
        }
        else
        {
            ToggleMovingEffect(false);
        }


    }
    /// <summary>
    /// Sets the flag and the shader outline together so the tooltip icons and the visual stay in
    /// step.
    /// </summary>
    public void ToggleSpreadingEffect(bool toggle)
    {
        Spreading = toggle;
        if(toggle == true)
        {
            ActivateShaderEffect(3);    //3 = spread
        }
        else
        {
            ActivateShaderEffect(30);        //30 = no spread
        }
    }

    /// <summary>
    /// Sets the flag and the vibration shader together; every call with true picks a new random
    /// vibration frequency.
    /// </summary>
    public void ToggleMovingEffect(bool toggle)
    {
        Moving = toggle;
        if (toggle == true)
        {
            ActivateShaderEffect(4);    //4 = move
        }
        else
        {
            ActivateShaderEffect(40);        //40 = no move
        }
    }

    /// <summary>
    /// Sets the animator's "Type" integer; with RandomSpeed the animator also gets a speed between
    /// 0.8 and 1.2, which stays in effect for later animations too.
    /// </summary>
    public void ActivateAnimation(int type, bool RandomSpeed = false)
    {
        animator.enabled = true;    //Stopping this messed with random speed and random start point happening at the same time, and it is iffy here as a result anyway
        animator.SetInteger("Type", type);
        if(RandomSpeed == true)
        {
            animator.speed = UnityEngine.Random.Range(0.8f, 1.2f);
        }
    }
    /// <summary>
    /// Each type code sets one shader property: 1 sine glow on, 2 a timed colour flash, 3 and 30
    /// outline on and off, 4 and 40 vibration on and off. Other codes only make sure the material
    /// copy exists.
    /// </summary>
    public void ActivateShaderEffect(int type)
    {
        if (ThisMaterial == null)
        {
            //Some things, e.g. the frog cast in 'superwaves' damage a lot of things at once, so there are many complete spells -> create a new material to prevent shared effects
            Material originalMaterial = GetComponent<SpriteRenderer>().material;
            GetComponent<SpriteRenderer>().material = Instantiate(originalMaterial);

            // Reads the material back from the renderer so ThisMaterial refers to the instance now
            // assigned, and caches the property IDs so the name lookup happens once per tile.
            ThisMaterial = GetComponent<SpriteRenderer>().material;
            SineGlowFade = Shader.PropertyToID("_SineGlowFade");
            AddColorFade = Shader.PropertyToID("_AddColorFade");
            OutlineFade = Shader.PropertyToID("_OuterOutlineFade");
            VibrateFade = Shader.PropertyToID("_VibrateFade");
            VibrateFrequency = Shader.PropertyToID("_VibrateFrequency");
        }

        if (type == 1)
        {
            ThisMaterial.SetFloat(SineGlowFade, 1);
        }
        else if (type == 2)
        {
            // Each call starts its own coroutine without stopping earlier ones, so flashes that
            // overlap each write AddColorFade in turn.
            StartCoroutine(AddColorGlow(7));
        }
        else if (type == 3)
        {
            ThisMaterial.SetFloat(OutlineFade, 0.75f);
        }
        else if (type == 30)
        {
            ThisMaterial.SetFloat(OutlineFade, 0);
        }
        else if (type == 4)
        {
            ThisMaterial.SetFloat(VibrateFade, 1);
            // The frequency is drawn anew on each activation, between 0.04 and 0.07.
            ThisMaterial.SetFloat(VibrateFrequency, UnityEngine.Random.Range(0.04f, 0.07f));
        }
        else if (type == 40)
        {
            ThisMaterial.SetFloat(VibrateFade, 0);
        }
    }

    /// <summary>
    /// Takes the tile out of the manager's active list at once, then plays a 0.35 second shrink
    /// with sound; the GameObject is destroyed only when that tween finishes, and OnDestroy then
    /// cleans up tooltips and tweens.
    /// </summary>
    public void DestroyThisDynamicTile()
    {
        ThisIsBeingDestroyed = true;
        BattleMapManager.instance.ActiveDynamicTiles.Remove(this);
        ActivateScalingAnimation(DynamicTileAnimation.DestructionScaling, 0.35f, 0, true);
    }

    public void Debug_EnableAnimator()  //This method / accessing the child animator is a bad idea, as one (or other) of the two animators used is always disabled
    {
        animator.enabled = true;
    }

    #region Dynamic tile animations (buildup and destruction)

    /// <summary>
    /// Comparing this with null uses Unity's overloaded equality, which is true once the object has
    /// been destroyed, so calls on a destroyed tile do nothing.
    /// </summary>
    public void ActivateScalingAnimation(DynamicTileAnimation type, float duration, float startdelay = 0, bool PlayAudio = true)
    {
        if(this == null)
        {
            return;
        }

        if(type == DynamicTileAnimation.SpawnScaling)
        {
            if(PlayAudio == true)
            {
                PlayAppearSoundIfApplicable();
            }

            // Spawning always starts from zero scale and takes over ActiveAnimationSequence.
            transform.localScale = Vector3.zero;

            ActiveAnimationSequence = DOTween.Sequence();
            // The ease and the start delay apply to the whole sequence. When it completes, the
            // same last-turn alpha rule as in AffectDuration is applied, so a tile spawned with 1
            // turn starts pulsing once it is fully grown.
            ActiveAnimationSequence.Append(transform.DOScale(GetCurrentDefaultScale(), duration)).SetEase(Ease.OutBack).PrependInterval(startdelay).OnComplete(()=> 
            {
                if (GlobalVariables.DynamicTilesCycleAlphaWithDuration)
                {
                    if (TurnsLeft == 1)
                    {
                        ToggleAlphaCycling(true);
                    }
                    else
                    {
                        ToggleAlphaCycling(false);
                    }
                }

                ActiveAnimationSequence = null;
            });
        }
        else if(type == DynamicTileAnimation.RefreshScaling)
        {
            if(ActiveAnimationSequence != null)
            {
                return; //Don't play animation if the tile is already doing something
            }

            if(PlayAudio == true)
            {
                PlayAppearSoundIfApplicable();
            }

            ActiveAnimationSequence = DOTween.Sequence();
            // Grows to 1.35 times the default scale, then settles back over twice the duration;
            // e.g. duration 0.2 gives 0.2 seconds up and 0.4 seconds down after startdelay.
            ActiveAnimationSequence.Append(transform.DOScale(GetCurrentDefaultScale() * 1.35f, duration)).SetEase(Ease.OutBack).PrependInterval(startdelay).Append(transform.DOScale(GetCurrentDefaultScale(), duration * 2)).OnComplete(() => { ActiveAnimationSequence = null; });
        }
        else if(type == DynamicTileAnimation.DestructionScaling)
        {
            if (PlayAudio == true)
            {
                AudioManager.instance.PlayEffect("DynamicTile_Disappear", 1);
            }

            // Kills a running spawn or refresh without letting its OnComplete run, so that
            // callback cannot set the field to null while the destruction tween is running.
            if(ActiveAnimationSequence != null)
            {
                ActiveAnimationSequence.Kill();
            }

            ActiveAnimationSequence = DOTween.Sequence();
            // Destroy runs only when the shrink completes, which in turn triggers OnDestroy.
            ActiveAnimationSequence.Append(transform.DOScale(Vector3.zero, duration).SetEase(Ease.OutQuad)).OnComplete(() => { Destroy(gameObject); });
        }

        // Chooses a sound by tile type; types not listed here play no sound.
        void PlayAppearSoundIfApplicable()
        {
            if (this.type == DynamicTileType.AcidMist)
            {
                AudioManager.instance.PlayEffect("DynamicTile_Appear_Acid", 1);
            }
            else if (this.type == DynamicTileType.Fire)
            {
                AudioManager.instance.PlayEffect("DynamicTile_Appear_Fire", 1);
            }
            else if (this.type == DynamicTileType.SpikeTrap)
            {
                AudioManager.instance.PlayEffect("DynamicTile_Appear_Spikes", 1);
            }
            else if (this.type == DynamicTileType.Tornado)
            {
                AudioManager.instance.PlayEffect("DynamicTile_Appear_Tornado", 1);
            }
            else if (this.type == DynamicTileType.Wall)
            {
                AudioManager.instance.PlayEffect("DynamicTile_Appear_Wall", 1);
            }
            else if (this.type == DynamicTileType.Water)
            {
                AudioManager.instance.PlayEffect("DynamicTile_Appear_Water", 1);
            }
            else if (this.type == DynamicTileType.ThickSmoke)
            {
                AudioManager.instance.PlayEffect("DynamicTile_Appear_Smoke", 1);
            }
            else if (this.type == DynamicTileType.Ice)
            {
                AudioManager.instance.PlayEffect("DynamicTile_Appear_Ice", 1);
            }
        }
    }

    /// <summary>
    /// Raises AddColorFade from 0 to 1 at 2 times speed per second, holds it for five frames, then
    /// lowers it to 0 at speed per second. With speed 7 the rise takes about 1/14 second and the
    /// fall about 1/7 second. The end values are set explicitly because the loops can overshoot.
    /// </summary>
    public IEnumerator AddColorGlow(float speed)
    {
        float t = 0;
        while (t < 1)
        {
            ThisMaterial.SetFloat(AddColorFade, t);
            yield return null;
            t += Time.deltaTime * 2 * speed;
        }
        ThisMaterial.SetFloat(AddColorFade, 1);
        //Hold
        yield return null;
        yield return null;
        yield return null;
        yield return null;
        yield return null;
        //Fade out
        t = 1;
        while (t > 0)
        {
            ThisMaterial.SetFloat(AddColorFade, t);
            yield return null;
            t -= Time.deltaTime * speed;
        }
        ThisMaterial.SetFloat(AddColorFade, 0);
    }

    #endregion

    #region Tooltips
    public void OnPointerEnter(PointerEventData eventData)
    {
        // Set before the preference check so IsMouseOverThis reports hovering correctly in both
        // hover mode and click mode.
        MouseIsOverThis = true;

        if (PlayerPreferences.instance.BattlefieldTooltipsNeedClick == true)
        {
            return;
        }

        OpenTooltip();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        MouseIsOverThis = false;
        // Leaving the tile closes tooltips that are not focused, in both modes.
        TooltipManager.instance.CloseUnfocusedTooltips();
    }

    /// <summary>
    /// In click mode a left click toggles this tile's tooltip: it closes the tooltip if it is
    /// already open, otherwise opens it. In hover mode clicks are ignored.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (PlayerPreferences.instance.BattlefieldTooltipsNeedClick == true)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                if (TooltipManager.instance.IsThisBasicTooltipActive(this) == true)
                {
                    TooltipManager.instance.CloseTooltipsFromThisOpener(this);
                    return;
                }
                else
                {
                    OpenTooltip();
                }
            }
        }
    }

    void OpenTooltip()
    {
        // Passes this tile as both the content and the opener, anchored at its world position.
        TooltipManager.instance.ShowTooltip(this, this, transform.position, false, 1, 1, false, true, true, true);
    }

    public bool IsMouseOverThis()
    {
        return MouseIsOverThis;
    }

    public GameObject ReturnOwnerObject()
    {
        return gameObject;
    }

    public bool ShouldImageBeForced()
    {
        return false;
    }

    /// <summary>
    /// Builds one combined text for every dynamic tile at this tile's rounded position, using the
    /// first string of each tile's details description. Tiles whose details give null are skipped,
    /// and descriptions after the first are separated by a small blank gap.
    /// </summary>
    public List<string> GetDescription()
    {
        // Unity's null check: a destroyed tile returns null instead of a list.
        if(this == null)
            return null;

        string toReturnTEMP = "";
        var v = BattleMapManager.instance.GetDynamicTilesOnTile(Vector2Int.RoundToInt(transform.position));
        int i = 0;
        foreach(DynamicTile dt in v)
        {
            var tdList = dt.details.GetDescription();
            if(tdList != null)
            {
                if(i > 0)
                {
                    toReturnTEMP += "<size=30%>\n\n</size>";
                }

                string result = tdList[0];

                // Replaces the exact token "<sprite index=0>" followed by the default duration
                // with the live count; e.g. default 3 with 1 turn left turns "<sprite index=0>3"
                // into "<sprite index=0>1". Text without that exact token stays unchanged.
                if(dt.TurnsLeft < 800)
                {
                    string newResult = "<sprite index=0>" + dt.TurnsLeft.ToString();
                    result = result.Replace("<sprite index=0>" + dt.details.DefaultDuration.ToString(), newResult);
                }

                if(dt.Spreading == true)
                {
                    string spreadingResult = "\n<size=90%><color=#FF888D>" + I2.Loc.LocalizationManager.GetTranslation("TILE_EFFECT/Spreading", true, 0, true, false, null, null, true) + "</size>";
                    spreadingResult += "</color>";

                    // Puts the label right after the first line of a multi-line description, or
                    // appends it to a single-line one.
                    if (result.Contains("\n"))
                    {
                        result = HelperMethods.ReplaceFirst(result, "\n", spreadingResult + "\n");  //This one fixes an issue where otherwise Simian Firecracker won't show spreading
                    }
                    else
                    {
                        result += spreadingResult;
                    }
                }
                if(dt.Moving == true)
                {
                    string spreadingResult = "\n<size=90%><color=#FF888D>" + I2.Loc.LocalizationManager.GetTranslation("TILE_EFFECT/Moving", true, 0, true, false, null, null, true) + "</size>";
                    spreadingResult += "</color>";

                    // Same placement as the spreading label, done through the regex helper.
                    if (result.Contains("\n"))
                    {
                        result = HelperMethods.ReplaceFirstRegex(result, "\n", spreadingResult + "\n");
                    }
                    else
                    {
                        result += spreadingResult;
                    }
                }

                toReturnTEMP += result;

                // v.Count includes tiles skipped for a null description, so the newline check
                // counts every tile on the cell.
                if (i < v.Count - 1)
                {
                    toReturnTEMP += "\n";
                }
                i++;
            }
        }

        var toReturn = new List<string>();
        toReturn.Add(toReturnTEMP);

        return toReturn;
    }

    public string GetName()
    {
        return "";  //Set in GetDescription via the details themselves
    }

    public Sprite GetImage()
    {
        return null;
    }

    public ITooltippable LinkToAnotherTooltip()
    {
        return null;
    }

    /// <summary>
    /// Collects child tooltips from every tile on the same cell; duplicates between tiles are kept.
    /// </summary>
    public List<ITooltippable> GetChildTooltips()
    {
        var toReturn = new List<ITooltippable>();

        var v = BattleMapManager.instance.GetDynamicTilesOnTile(Vector2Int.RoundToInt(transform.position));

        foreach (DynamicTile dt in v)
        {
            toReturn.AddRange(dt.details.GetChildTooltips());
        }

        return toReturn;
    }

    /// <summary>
    /// Unlike the description, the icons come from this tile's own details and flags only.
    /// </summary>
    public List<TooltipMiniIconType> GetIconLinksToShow()
    {
        var toReturn = new List<TooltipMiniIconType>();

        if(details.BlocksAllTiles == true)
        {
            toReturn.Add(TooltipMiniIconType.RemovesAllTiles);
        }
        if(details.DestroysFireTiles == true)
        {
            toReturn.Add(TooltipMiniIconType.RemovesFire);
        }
        if(details.HasPriorityOverLiquids == true)
        {
            toReturn.Add(TooltipMiniIconType.PreventsLiquids);
        }
        if(details.DestroysGasTiles == true)
        {
            toReturn.Add(TooltipMiniIconType.PreventsAerials);
        }
        if(details.BlocksNonGasTiles == true)
        {
            toReturn.Add(TooltipMiniIconType.PreventsNonAerials);
        }
        if(Spreading == true)
        {
            toReturn.Add(TooltipMiniIconType.HasSpreading);
        }
        if(Moving == true)
        {
            toReturn.Add(TooltipMiniIconType.HasMoving);
        }
        // A threshold of 99999 or more, or of 0 or less, counts as no spreading tied to duration;
        // the icon is also hidden when spreading is permanent.
        if(details.HasSpreadingAboveDuration < 99999 && PermanentSpreading == false && details.HasSpreadingAboveDuration > 0)
        {
            toReturn.Add(TooltipMiniIconType.HasSpreadingAtDuration);
        }
        if(details.HasMovingAboveDuration < 99999 && PermanentMoving == false && details.HasMovingAboveDuration > 0)
        {
            toReturn.Add(TooltipMiniIconType.HasMovingAtDuration);
        }
        if(details.SpawnTypeOnDurationEnd != DynamicTileType.None)
        {
            toReturn.Add(TooltipMiniIconType.SpawnTileWhenDurationEnds);
        }

        return toReturn;
    }

    /// <summary>
    /// 0 gives the spreading threshold, 1 the moving threshold, 2 the tile type spawned when the
    /// duration ends as an int; any other code gives 0.
    /// </summary>
    public int GetSpecialIntValue(int type = 0)
    {
        if(type == 0)
        {
            return details.HasSpreadingAboveDuration;
        }
        else if(type == 1)
        {
            return details.HasMovingAboveDuration;
        }
        else if(type == 2)
        {
            return (int)details.SpawnTypeOnDurationEnd;
        }
        return 0;
    }

    public Skill GetRelatedSkill()
    {
        return null;
    }

    #endregion

    /// <summary>
    /// Closes tooltips opened by this tile and kills any running tweens so none keeps running on a
    /// destroyed transform or renderer.
    /// </summary>
    private void OnDestroy()
    {
        TooltipManager.instance.CloseTooltipsFromThisOpener(this);

        if (ActiveAnimationSequence != null)
        {
            ActiveAnimationSequence.Kill();
        }

        if(AlphaCycleSequence != null)
        {
            AlphaCycleSequence.Kill();
        }
    }

}
