/*
 * Runs the treasure chest reward screen: it shows a chest, animates it opening, builds randomized
 * rewards from a point budget, places reward cards in a ring around the chest, and handles
 * picking, discover choices and selling whatever is left. Control runs from ShowChest or
 * SpawnChestAtLocation through ChestAppearAnimation to OpenChest, then ChestOpeningAnimation,
 * which starts SpawnRewards. SpawnRewards only displays what the reward lists hold at that moment,
 * so CreateRewards (which first runs CreateExtraRewards) has to fill them before the chest opens.
 * The screen closes through TreasureWasPicked or SellTheRest and SpinReward, both ending in
 * EndTreasurePicking, which clears the lists and fires the one-shot after-chest callback. The
 * reward lists, the uniqueness ID lists and ProgressManager's preset reward lists are shared
 * across these steps, and one instance is reachable through the static field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using DG.Tweening;

/// <summary>
/// A scene singleton that drives its animations through coroutines and DOTween, so it must stay on
/// an active GameObject while a chest is running.
/// </summary>
public class TreasureChest : MonoBehaviour
{
    /// <summary>
    /// Set in Awake by the first copy to wake; any later copy destroys its own GameObject and
    /// leaves this reference unchanged.
    /// </summary>
    public static TreasureChest instance;

    /// <summary>
    /// Root of the whole chest screen; ShowChest turns it on, and FadeAwayRewardPickingScreen turns
    /// it off once the cards have faded.
    /// </summary>
    public GameObject TreasureSection;

    public Image Chest;
    /// <summary>
    /// Taken from Chest.material in Start; every shader animation here (squeeze, vibrate,
    /// brightness, outline fade and width) writes its floats through this reference.
    /// </summary>
    Material ChestMaterial;
    /// <summary>
    /// One sprite list per chest look, indexed by animation frame: frame 0 is shown by ShowChest
    /// and frames 1 to 3 by PlayChestSpriteAnimation, so each list used for opening needs at least
    /// four entries. The ChestType-to-list mapping is not in numeric order (see
    /// GetProperChestSprite).
    /// </summary>
    public List<Sprite> Chest1Sprites = new List<Sprite>();
    public List<Sprite> Chest2Sprites = new List<Sprite>();
    public List<Sprite> Chest3Sprites = new List<Sprite>();
    public List<Sprite> Chest4Sprites = new List<Sprite>();
    public List<Sprite> Chest5Sprites = new List<Sprite>();
    public List<Sprite> Chest6Sprites = new List<Sprite>();
    public List<Sprite> Chest7Sprites = new List<Sprite>();
    public Button ChestButton;
    public Button SkipButton;
    /// <summary>
    /// Set by ShowChest; it picks the sprite list, sets the outline width to type/100 and, above 1,
    /// names the rarity bonus sound played on opening and stopped in SellTheRest.
    /// </summary>
    public int ChestType;
    /// <summary>
    /// Set to the number of reward cards in SpawnRewards and decremented by TreasureWasPicked; at
    /// zero or below the picking screen ends.
    /// </summary>
    public int TreasuresRemaining;
    public CanvasGroup ChestCanvas;

    public ParticleSystem ChestOpenParticles;
    public ParticleSystem LootingBackgroundGlimmer;
    public ParticleSystem RewardPickParticles;
    public ParticleSystem RewardSellParticles;
    /// <summary>
    /// Cached in Start; Unity's particle module structs pass writes straight through to their
    /// particle system, so setting rateOverTime on these copies changes the live emitters.
    /// </summary>
    public ParticleSystem.EmissionModule RewardPickParticles_Emission;
    public ParticleSystem.EmissionModule RewardSellParticles_Emission;

    /// <summary>
    /// Shader property IDs resolved once in Start with Shader.PropertyToID so the per-frame
    /// SetFloat calls avoid string lookups.
    /// </summary>
    int ShaderSqueeze;
    int ShaderVibrate;
    int ShaderBrightness;

    int OuterOutlineFade;
    int OuterOutlineWidth;
    /// <summary>
    /// The looping outline pulse shown while the chest waits for a click; killing it runs its
    /// OnKill callback, which stores a fade-out tween in ActiveOutlineKillTween.
    /// </summary>
    Sequence ActiveOutlinePulseSequence;
    Tween ActiveOutlineKillTween;

    public ParticleSystem SmokeGenerator;
    /// <summary>
    /// Cached main module whose simulationSpeed AnimateSmokeSpeed animates while the chest opens
    /// and when the screen closes.
    /// </summary>
    public ParticleSystem.MainModule SmokeGeneratorMain;

    public Transform RewardParent;
    /// <summary>
    /// Faded in by SpawnRewards and out by FadeAwayRewardPickingScreen; the reward cards sit under
    /// it.
    /// </summary>
    public CanvasGroup RewardsCanvas;
    /// <summary>
    /// Fixed pool of reward cards. SpawnRewards fills them in a set order, and the count caps how
    /// many rewards CreateRewards generates.
    /// </summary>
    public List<ChestReward> RewardSlots = new List<ChestReward>();
    /// <summary>
    /// Cards used for a discover choice; ShowDiscoverOptions uses the first
    /// NumberOfRewardDiscoverOptionsToShow of them.
    /// </summary>
    public List<ChestReward> DiscoverSlots = new List<ChestReward>();
    
    public GameObject DiscoverBackground;
    /// <summary>
    /// Alpha groups for the discover backdrop and hide button, set to 1 when options open and faded
    /// to 0 after a choice.
    /// </summary>
    public CanvasGroup DiscoverBackgroundAlpha;
    public CanvasGroup DiscoverHideButtonAlpha;
    public Button DiscoverHideButton;

    /// <summary>
    /// Filled by CreateRewards and CreateExtraRewards, read by SpawnRewards, emptied by
    /// ClearRewardLists. Each inner list of DiscoverItemSets is one discover reward with one item
    /// per option, and its outer index is the DiscoverIndex given to its reward card.
    /// </summary>
    public List<Item> ItemRewards = new List<Item>();
    public List<Character> CharacterRewards = new List<Character>();
    public List<int> GoldRewards = new List<int>();
    public List<List<Item>> DiscoverItemSets = new List<List<Item>>();
    public List<List<Character>> DiscoverCharacterSets = new List<List<Character>>();

    /// <summary>
    /// IDs already placed in the current chest, used so rewards don't repeat skills or items across
    /// cards; spellbooks are tracked by skill ID, other items by item ID.
    /// </summary>
    public List<int> UniqueSkillIDs = new List<int>();
    public List<int> UniqueItemIDs = new List<int>();

    /// <summary>
    /// One-shot callbacks: RunOnChestOpen fires in OpenChest and RunAfterChest at the end of
    /// EndTreasurePicking, and each is set to null after it runs.
    /// </summary>
    public UnityAction RunOnChestOpen;
    public UnityAction RunAfterChest;

    /// <summary>
    /// Handle to the running opening coroutine so EndTreasurePicking can stop it if the player ends
    /// the screen early; it is null once the animation finishes.
    /// </summary>
    Coroutine ActiveChestOpeningAnimation;

    void Awake()
    {
        // A second TreasureChest destroys its own GameObject and returns, so the first instance
        // stays the one reached through instance.
        if (instance != null)
        {
            Destroy(this.gameObject);
            return;
        }
        instance = this;
    }

    void Start()
    {
        // The chest image stays hidden until ChestAppearAnimation turns it on.
        Chest.gameObject.SetActive(false);
        // Caches the smoke main module; AnimateSmokeSpeed and the opening sequence change its
        // simulation speed through this copy.
        SmokeGeneratorMain = SmokeGenerator.GetComponent<ParticleSystem>().main;

        RewardPickParticles_Emission = RewardPickParticles.emission;
        RewardSellParticles_Emission = RewardSellParticles.emission;

        ChestMaterial = Chest.material;

        ShaderSqueeze = Shader.PropertyToID("_SqueezeFade");
        ShaderVibrate = Shader.PropertyToID("_VibrateFade");
        ShaderBrightness = Shader.PropertyToID("_Brightness");

        OuterOutlineFade = Shader.PropertyToID("_OuterOutlineFade");
        OuterOutlineWidth = Shader.PropertyToID("_OuterOutlineWidth");

        // The whole treasure screen starts hidden; ShowChest is the way it becomes visible.
        TreasureSection.SetActive(false);
    }

    #region - Chest spawning -

    /// <summary>
    /// Resets both callbacks to null, so SetActionForChestOpening and SetActionForAfterChest must
    /// be called after ShowChest. If AutomaticOpen is true, OpenChest runs once the fade-in
    /// finishes instead of enabling the button. AdjustDimness false leaves the background dimming
    /// to the caller.
    /// </summary>
    public void ShowChest(int type = 1, bool AutomaticOpen = false, bool AdjustDimness = true)
    {
        // The outline width grows with chest type, e.g. type 3 gives 0.03 and type 7 gives 0.07.
        ChestMaterial.SetFloat(OuterOutlineWidth, type / 100f);

        RunOnChestOpen = null;
        RunAfterChest = null;

        // Skip and discover-hide buttons are locked for the intro; the skip button unlocks only at
        // the end of ChestOpeningAnimation.
        SkipButton.interactable = false;
        DiscoverHideButton.interactable = false;

        TreasureSection.SetActive(true);
        ChestType = type;
        // Frame 0 of the chosen sprite list is shown until the opening frames play.
        Chest.sprite = GetProperChestSprite(0);

        // Locked until ChestAppearAnimation finishes its fade, so a click can't start opening
        // mid-fade.
        ChestButton.interactable = false;

        if (AdjustDimness)
        {
            DimmingCanvas.instance.AdjustBackgroundDimness(0.5f);
        }      

        // A speed of 3 makes the fade-in last about a third of a second.
        StartCoroutine(ChestAppearAnimation(3, AutomaticOpen));
    }

    /// <summary>
    /// Places the chest at a world position at 0.65 scale, mirrored on x when FlipTreasureChest is
    /// set. Because |0.65 − 1| = 0.35 is above 0.1, OpenChest later flies this chest to the centre
    /// before opening it. Dimming is skipped here and applied by MoveChestToMiddleOfScreenAndOpen
    /// instead.
    /// </summary>
    public void SpawnChestAtLocation(Vector2 loc, int ChestType = 1)
    {
        Chest.transform.position = loc;
        if (GlobalVariables.FlipTreasureChest)
        {
            Chest.transform.localScale = new Vector3(-0.65F, 0.65F, 1);
        }
        else
        {
            Chest.transform.localScale = new Vector3(0.65F, 0.65F, 1);
        }

        ShowChest(ChestType, AdjustDimness: false);
    }

    public void DebugChestParentLocation()
    {
        // Logs the chest parent's world and local positions.
        Debug.Log(Chest.transform.parent.position.ToString() + " " + Chest.transform.parent.localPosition.ToString());
    }

    /// <summary>
    /// Multiplies the current scale, so repeated calls compound (0.65 × 1.2 × 1.2 = 0.936). The
    /// resulting y scale decides which branch OpenChest takes.
    /// </summary>
    public void AdjustChestSize(float newMultiplier)
    {
        Chest.transform.localScale *= newMultiplier;
    }

    /// <summary>
    /// Must follow ShowChest, which clears this callback.
    /// </summary>
    public void SetActionForChestOpening(UnityAction action)
    {
        this.RunOnChestOpen = action;
    }

    /// <summary>
    /// Must follow ShowChest, which clears this callback; EndTreasurePicking runs it once.
    /// </summary>
    public void SetActionForAfterChest(UnityAction action)
    {
        this.RunAfterChest = action;
    }
    #endregion

    #region - Animations -
    /// <summary>
    /// Runs from the chest button, or from ChestAppearAnimation when AutomaticOpen is set. It plays
    /// the unlock sounds, fires the one-shot open callback, locks the button and picks the opening
    /// path from the chest's scale.
    /// </summary>
    public void OpenChest()
    {
        AudioManager.instance.PlayEffect("Chest_Unlock");
        AudioManager.instance.PlayEffect("Chest_Buildup");

        if (RunOnChestOpen != null)
        {
            RunOnChestOpen.Invoke();
            RunOnChestOpen = null;
        }

        // Locking the button stops further clicks from starting a second opening animation.
        ChestButton.interactable = false;

        // A chest already near full size (y scale within 0.1 of 1) opens where it is; a smaller
        // one, such as 0.65 from SpawnChestAtLocation, first moves and scales to the centre. On
        // that path ActiveChestOpeningAnimation stays unset until the move finishes.
        if (Mathf.Abs(Chest.transform.localScale.y - 1) > 0.1F)
        {
            StartCoroutine(MoveChestToMiddleOfScreenAndOpen(3));
        }
        else
        {
            ActiveChestOpeningAnimation = StartCoroutine(ChestOpeningAnimation(1f));
        }      
    }

    public void TestChestAnimationParticles()
    {
        // Emits a one-off burst of 50 opening particles.
        ChestOpenParticles.Emit(50);
    }

    /// <summary>
    /// Runs the move-and-open path directly, without OpenChest's sounds, callback or button lock.
    /// </summary>
    public void DebugTest(float speed = 1)
    {
        StartCoroutine(MoveChestToMiddleOfScreenAndOpen(speed));
    }

    /// <summary>
    /// Moves and scales the chest from its current pose to local (0,0,1) at scale 1 (x mirrored to
    /// −1 when flipped), then starts the opening animation. The move lasts about 1/speed seconds:
    /// speed 3 gives about 0.33 s, and QuickChest doubles speed to about 0.17 s.
    /// </summary>
    IEnumerator MoveChestToMiddleOfScreenAndOpen(float speed)
    {
        if (PlayerPreferences.instance.QuickChest)
        {
            speed *= 2;
        }

        // Dims the background here because SpawnChestAtLocation opens the chest without dimming.
        DimmingCanvas.instance.AdjustBackgroundDimness(0.5f);

        Vector3 Start = Chest.transform.localPosition;
        Vector3 End = new Vector3(0, 0, 1);

        Vector3 StartScale = Chest.transform.localScale;
        Vector3 EndScale = new Vector3(1, 1, 1);

        if (GlobalVariables.FlipTreasureChest)
        {
            EndScale = new Vector3(-1, 1, 1);
        }

        for (float t = 0; t < 1; t += Time.deltaTime * speed)
        {
            // −(cos(πt) − 1)/2 is an ease-in-out curve (t 0 → 0, 0.5 → 0.5, 1 → 1). The target
            // drifts by (−t, 3t) as t grows, so the path bows left and upward: at t = 0.5 the
            // chest is halfway to End + (−0.5, 1.5). Vector2.Lerp drops z, so local z is 0 during
            // the move.
            Chest.transform.localPosition = Vector2.Lerp(Start, End + new Vector3(-t, t * 3f, 0), -(Mathf.Cos(Mathf.PI * t) - 1) / 2);
            Chest.transform.localScale = Vector3.Lerp(StartScale, EndScale, -(Mathf.Cos(Mathf.PI * t) - 1) / 2);

            yield return null;
        }
        // The loop stops at the last t below 1, so the exact end pose (z 1 included) is set after
        // it.
        Chest.transform.localPosition = End;
        Chest.transform.localScale = EndScale;

        // Stored so EndTreasurePicking can stop the opening if the player skips early.
        ActiveChestOpeningAnimation = StartCoroutine(ChestOpeningAnimation(1f));       
    }

    /// <summary>
    /// Resets the shader to neutral (brightness 1, no vibrate or squeeze) and fades the chest
    /// canvas in over about 1/speed seconds. It then either opens the chest automatically or
    /// enables the button and starts the outline pulse.
    /// </summary>
    IEnumerator ChestAppearAnimation(float speed, bool AutomaticOpen = false)
    {
        ChestCanvas.alpha = 0;
        ChestMaterial.SetFloat(ShaderBrightness, 1);
        ChestMaterial.SetFloat(ShaderVibrate, 0);
        ChestMaterial.SetFloat(ShaderSqueeze, 0);

        Chest.gameObject.SetActive(true);
        for (float t =0; t < 1; t += Time.deltaTime*speed)
        {
            ChestCanvas.alpha = t;
            yield return null;
        }
        // Sets alpha to exactly 1, since the loop ends on its last value below 1.
        ChestCanvas.alpha = 1;

        if (AutomaticOpen)
        {
            OpenChest();
        }
        else
        {
            ChestButton.interactable = true;
            // The pulse runs only while waiting for a click; ChestOpeningAnimation kills it when
            // opening starts.
            ShowOutlinePulse();
        }
    }

    /// <summary>
    /// Waits two frames, then steps through frames 1, 2 and 3 with 0.08/speed seconds between them
    /// (0.08 s at speed 1). Frame 3 stays on the chest until it is hidden.
    /// </summary>
    IEnumerator PlayChestSpriteAnimation(float speed)
    {
        yield return null;
        yield return null;
        Chest.sprite = GetProperChestSprite(1);
        yield return new WaitForSeconds(0.08F / speed);
        Chest.sprite = GetProperChestSprite(2);
        yield return new WaitForSeconds(0.08F / speed);
        Chest.sprite = GetProperChestSprite(3);
    }

    /// <summary>
    /// Lowers the smoke simulation speed from 'from' to 'to' at speed × 3.5 units per second, then
    /// sets 'to' exactly. It only counts down, so when 'from' is not above 'to' the loop is skipped
    /// and the speed jumps to 'to' at once, as with EndTreasurePicking's (0.5, 4). With (5, 0.5,
    /// 1.3) the drop of 4.5 units at 4.55 per second takes about one second.
    /// </summary>
    IEnumerator AnimateSmokeSpeed(float from, float to, float speed)
    {
        for (float t = from; t > to; t -= Time.deltaTime * speed * 3.5f)
        {
            SmokeGeneratorMain.simulationSpeed = t;
            yield return null;
        }
        SmokeGeneratorMain.simulationSpeed = to;
    }

    /// <summary>
    /// Four phases. Build-up: about 1.33 s at speed 1, with vibrate and squeeze rising to 1,
    /// brightness rising from 1 to 1.5 and a growing rotation. Burst: the sprite frames and smoke
    /// start, vibrate and squeeze fall back, and the scale swells for about 0.07 s. Settle: rewards
    /// spawn and the scale and brightness ease back over about 0.33 s. Then, after 0.5 s, the chest
    /// fades out over about 0.8 s. QuickChest triples speed for every phase.
    /// </summary>
    IEnumerator ChestOpeningAnimation(float speed)
    {
        if (PlayerPreferences.instance.QuickChest)
        {
            speed *= 3;
        }

        // Killing the pulse runs its OnKill callback, which fades the outline back to 0 while the
        // chest builds up.
        ActiveOutlinePulseSequence.Kill(false);

        Vector3 OriginalScale = Chest.transform.localScale;
        for (float t = 0; t < 1; t += Time.deltaTime * speed * 0.75f)
        {
            ChestMaterial.SetFloat(ShaderVibrate, t);
            ChestMaterial.SetFloat(ShaderBrightness, 1 + t / 2);
            ChestMaterial.SetFloat(ShaderSqueeze, t);

            // Each frame rotates by t × 0.02 degrees, so the total twist depends on frame rate;
            // the rotation is reset when the chest is hidden or the coroutine is stopped.
            Chest.transform.Rotate(new Vector3(0, 0, t * 0.02F));
            yield return null;
        }

        // The sprite frames play in parallel with the burst below.
        StartCoroutine(PlayChestSpriteAnimation(1));

        SmokeGenerator.gameObject.SetActive(true);
        SmokeGenerator.Play();
        // Smoke starts at 5× speed and slows to 0.5× over about a second, so the puff bursts out
        // and then hangs.
        StartCoroutine(AnimateSmokeSpeed(5, 0.5f, 1.3f));

        for (float t = 0; t < 1; t+= Time.deltaTime*speed*15)
        {
            ChestMaterial.SetFloat(ShaderVibrate, 1- t);
            ChestMaterial.SetFloat(ShaderSqueeze, 1-t);

            // Each frame adds OriginalScale × t × 0.015 to the current scale, so the swell builds
            // on itself and its final size depends on frame rate.
            Chest.transform.localScale += OriginalScale * t * 0.015f;

            yield return null;
        }
        // Zeroed exactly because the burst loop stops just short of t = 1.
        ChestMaterial.SetFloat(ShaderVibrate, 0);
        ChestMaterial.SetFloat(ShaderSqueeze, 0);
        // The swollen scale is recorded so the settle phase can lerp from it back to
        // OriginalScale.
        Vector3 CurrentScale = Chest.transform.localScale;

        // Rewards spawn while the chest is still settling; SpawnRewards reads whatever the reward
        // lists hold now.
        StartCoroutine(SpawnRewards());

        AudioManager.instance.PlayEffect("Chest_Open");

        if (ChestType > 1)
        {
            // For chest types above 1 a type-specific bonus sound follows 0.1 s later, e.g. type 3
            // plays "Chest_RarityBonus_3"; SellTheRest stops it by the same name.
            AudioManager.instance.PlayEffectWithDelay("Chest_RarityBonus_" + ChestType.ToString(), 0.1f);
        }

        for (float t = 0; t < 1; t += Time.deltaTime * speed * 3)
        {          
            Chest.transform.localScale = Vector3.Lerp(CurrentScale, OriginalScale, t);
            ChestMaterial.SetFloat(ShaderBrightness, 1.5f - t / 2);
            yield return null;
        }
        // The background glimmer is skipped in debug mode.
        if (!PlayerPreferences.instance.Debugmode)
        {
            LootingBackgroundGlimmer.Play();
        }
        ChestMaterial.SetFloat(ShaderBrightness, 1);
        Chest.transform.localScale = OriginalScale;

        yield return new WaitForSeconds(0.5F);

        // The inventory button fades in as the chest itself fades out.
        PlayerProgressUI.instance.FadeInInventoryOpenButton();
        for (float t = 1; t > 0; t -= Time.deltaTime * speed * 1.25f)
        {
            ChestCanvas.alpha = t;
            yield return null;
        }
        ChestCanvas.alpha = 0;

        // Clears the rotation built up during the build-up so the next chest starts upright, then
        // unlocks skipping and clears the handle that EndTreasurePicking checks.
        Chest.transform.localRotation = Quaternion.identity;
        Chest.gameObject.SetActive(false);
        SkipButton.interactable = true;
        ActiveChestOpeningAnimation = null;
    }
    #endregion

    #region - Reward generation -

    /// <summary>
    /// Rolls a rarity from a distribution table row chosen by progression. Progression is clamped
    /// to 0–1, row = floor(p / 0.2), and each weight is lerped toward the next row by the fraction
    /// (p × 5) % 1: p = 0.5 gives row 2 blended halfway to row 3, and p = 1 gives row 5 alone. The
    /// tables therefore need rows 0 to 5. The raw roll is multiplied by raritymultiplier before the
    /// cumulative scan, which pushes results toward later entries.
    /// </summary>
    private Rarity GetRandomRarity(float Progression, bool ThreeTierRarities, float raritymultiplier = 1.35F)
    {
        Progression = Mathf.Clamp(Progression, 0, 1);
        List<float> probabilities = new List<float>();
        int range = Mathf.FloorToInt(Progression / 0.2f);

        float perc = (Progression * 5) % 1;

        if (ThreeTierRarities)
        {
            // Three-tier mode pads zero weights at both ends so the list still has five entries.
            // Since the index maps to the enum value, this mode can only return rarities 2 to 4.
            probabilities.Add(0);
            // 3 tier rarities
            for (int i = 0; i < 3; i++)
            {
                probabilities.Add(Mathf.Lerp(GlobalVariables.ShopRarityDistributionTable_ThreeRarities[range, i], GlobalVariables.ShopRarityDistributionTable_ThreeRarities[Mathf.Clamp(range + 1, 0, 5), i], perc));
            }
            probabilities.Add(0);
        }
        else
        {
            // 5 tier rarities
            for (int i = 0; i < 5; i++)
            {
                probabilities.Add(Mathf.Lerp(GlobalVariables.ShopRarityDistributionTable[range, i], GlobalVariables.ShopRarityDistributionTable[Mathf.Clamp(range + 1, 0, 5), i], perc));
            }
        }

        float totalprobabilities = 0;
        probabilities.ForEach(x => totalprobabilities += x);
        // With the default multiplier 1.35 and a weight total of 100, a raw roll of 60 becomes 81.
        // Any raw roll above about 74 is clamped to 100, which lands on the last entry with
        // nonzero weight, so that entry always has at least about a 26% chance.
        float selected_value = UnityEngine.Random.Range(0, totalprobabilities);
        selected_value = Mathf.Clamp(selected_value*raritymultiplier, 0, totalprobabilities);
        float cumulativeProbability = 0;

        int index = 0;
        foreach (float probability in probabilities)
        {
            // The index is increased before the check, so the first weight maps to (Rarity)1 and
            // the fifth to (Rarity)5.
            index++;
            cumulativeProbability += probability;
            if (selected_value <= cumulativeProbability)
            {
                return (Rarity)index;
            }
        }

        // Reached only if the scan ends without any cumulative sum reaching the roll.
        Debug.LogWarning("GetRandomRarity: This should not happen!");
        return Rarity.Uncommon;
    }

    // Created when player chooses extra reward
    public void DecideExtraChallengeRewards(float RewardMultiplier)
    {
        // Estimated point cost per item kind and rarity. Any combination without a return, such as
        // a Common relic or a Legendary spellbook, falls through to 300.
        int EstimateValue(ItemType type, Rarity rarity)
        {
            if (type == ItemType.Equippable)
            {
                switch (rarity)
                {
                    case Rarity.Cursed:
                        break; // fallback

                    case Rarity.Common:
                        return GlobalVariables.EstimatedItemPriceForCommon;

                    case Rarity.Uncommon:
                        return GlobalVariables.EstimatedItemPriceForUncommon;

                    case Rarity.Rare:
                        return GlobalVariables.EstimatedItemPriceForRare;

                    case Rarity.Epic:
                        return GlobalVariables.EstimatedItemPriceForEpic;

                    case Rarity.Legendary:
                        return GlobalVariables.EstimatedItemPriceForLegendary;
                }
            }
            else if (type == ItemType.Relic || type == ItemType.BattleUsable)
            {
                switch (rarity)
                {
                    case Rarity.Cursed:
                    case Rarity.Common:
                        break; // fallback

                    case Rarity.Uncommon:
                        return GlobalVariables.PresetUncommonRelicPrice;

                    case Rarity.Rare:
                        return GlobalVariables.PresetRareRelicPrice;

                    case Rarity.Epic:
                        return GlobalVariables.PresetEpicRelicPrice;

                    case Rarity.Legendary:
                        return GlobalVariables.PresetLegendaryRelicPrice;
                }
            }
            else if (type == ItemType.Spellbook)
            {
                switch (rarity)
                {
                    case Rarity.Cursed:
                    case Rarity.Common:
                    case Rarity.Legendary:
                        break; // fallback

                    case Rarity.Uncommon:
                        return GlobalVariables.DefaultPriceForUncommonSkill;

                    case Rarity.Rare:
                        return GlobalVariables.DefaultPriceForRareSkill;

                    case Rarity.Epic:
                        return GlobalVariables.DefaultPriceForEpicSkill;
                }
            }
            return 300; // fallback value if nothing happens
        }


        ProgressManager.instance.CurrentBattle_ExtraChallenge_DiscoveryRewards.Clear(); // only replace after succesful bounty attempt

        float Progression = ProgressManager.instance.CurrentTotalProgressionValue;

        int rewardpoints = 0;
        // Budget = round(RewardMultiplier × lerpUnclamped(NoProgression, FullProgression, x)),
        // with x from the enemy quality curve or raw progression. For example, qualities 100 and
        // 500, x = 0.5 and multiplier 1 give 300. Unclamped lerp lets x above 1 push the budget
        // past the full-progression value.
        if (GlobalVariables.UseEnemyQualityCurveForRewardsAlso)
        {
            rewardpoints = Mathf.RoundToInt(RewardMultiplier * Mathf.LerpUnclamped(GlobalVariables.RewardQuality_NoProgression, GlobalVariables.RewardQuality_FullProgression, ProgressManager.instance.EnemyQualityCurve.Evaluate(Progression)));
        }
        else
        {
            rewardpoints = Mathf.RoundToInt(RewardMultiplier * Mathf.LerpUnclamped(GlobalVariables.RewardQuality_NoProgression, GlobalVariables.RewardQuality_FullProgression, Progression));
        }       

        // Only one length rule applies: Short adds the tournament value, Long subtracts it,
        // otherwise the chosen duration's table entry v adds 1 − v (v = 0.8 gives 1.2).
        float lengthmult = 1;
        if (ProgressManager.instance.ActiveRunModifiers.Contains(RunModifier.ShortTournament))
        {
            lengthmult += GlobalVariables.TournamentLengthMultiplierValue;
        }
        else if (ProgressManager.instance.ActiveRunModifiers.Contains(RunModifier.LongTournament))
        {
            lengthmult -= GlobalVariables.TournamentLengthMultiplierValue;
        }
        else if (GlobalVariables.PlayerCanAdjustGameDuration)
        {
            lengthmult += 1 - GlobalVariables.TournamentLengthMultipliers_treasure[ProgressManager.instance.GameDuration];
        }
        rewardpoints = Mathf.RoundToInt(rewardpoints * lengthmult);

        // Once the remaining points drop below 30% of the starting budget, the rest is paid out as
        // gold.
        float minpoints = 0.3f * rewardpoints;
        Debug.Log("Total Extra challenge reward points: " + rewardpoints.ToString());

        // Early on the weights total 1.0, so an Item is picked 40% of the time; past progression
        // 0.2 three more kinds join, the total becomes 1.6 and Item falls to 25%.
        Dictionary<RewardType, float> possiblerewards = new Dictionary<RewardType, float>();
        possiblerewards.Add(RewardType.Item, 0.4f);
        possiblerewards.Add(RewardType.DiscoverableWeapon, 0.2f);
        possiblerewards.Add(RewardType.DiscoverableArmor, 0.2f);
        possiblerewards.Add(RewardType.DiscoverableSpellbook, 0.2f);

        if (Progression > 0.2F)
        {
            possiblerewards.Add(RewardType.DiscoverableJewellery, 0.2f);
            possiblerewards.Add(RewardType.DiscoverableRelic, 0.2f);
            possiblerewards.Add(RewardType.DiscoverableBattleUsable, 0.2f);
        }

        float probabilitytotal = 0;
        foreach (KeyValuePair<RewardType, float> entry in possiblerewards)
        {
            probabilitytotal += entry.Value;
        }

        // Counts rejected picks across the whole loop; accepted picks do not increase it.
        int loopattempts = 0;

        while (true)
        {
            if (rewardpoints <= 5)
            {
                // A remainder of 5 or fewer points becomes gold clamped to 2–5, so 0 points still
                // pays 2 gold. Either exit assigns the gold amount rather than adding to it.
                BattlePreviewManager.instance.ExtraChallengeGoldRewardAmount = Mathf.Clamp(rewardpoints, 2, 5);
                break;
            }
            else if (rewardpoints < minpoints || loopattempts > 10)
            {
                // Loop past attempts limit, add gold instead of random rewards
                BattlePreviewManager.instance.ExtraChallengeGoldRewardAmount = rewardpoints;
                break;
            }

            // Weighted pick: the first entry whose running sum reaches the roll wins. With weights
            // 0.4, 0.2, 0.2 and a roll of 0.55, the second entry visited is chosen.
            float selected_prob = UnityEngine.Random.Range(0, probabilitytotal);
            RewardType selecteddrop = RewardType.None;
            float cumulativeprobability = 0;

            foreach (KeyValuePair<RewardType, float> entry in possiblerewards)
            {
                cumulativeprobability += entry.Value;
                if (selected_prob <= cumulativeprobability)
                {
                    selecteddrop = entry.Key;
                    break;
                }
            }

            int estimatedreward = 0;
            // These defaults apply only to the default case, which costs 0 and leaves the budget
            // unchanged.
            Rarity rarity = Rarity.Uncommon;

            switch (selecteddrop)
            {
                case RewardType.Item:

                    rarity = GetRandomRarity(Progression, false);
                    // Item rewards are instantiated now and priced at 75% of their value, e.g. a
                    // value of 200 costs 150 points.
                    Item nitem = GlobalItemDatabase.instance.GetRandomInstantiatedItem(rarity,true);

                    estimatedreward = Mathf.RoundToInt(nitem.InternalValueWithPriceMultiplier * 0.75F);

                    // A reward that costs more than the remaining points is thrown away, counted
                    // as a failed attempt, and a new type is rolled.
                    if (rewardpoints - estimatedreward < 0)
                    {
                        loopattempts ++;
                        continue;
                    }

                    // Accepted items are appended to the battle preview's preset list right away;
                    // the discover cases below store only type and rarity.
                    BattlePreviewManager.instance.ExtraChallenge_PresetItemRewards.Add(nitem);
                    break;

                case RewardType.DiscoverableWeapon:

                    rarity = GetRandomRarity(Progression, false);
                    estimatedreward = EstimateValue(ItemType.Equippable, rarity);

                    if (rewardpoints - estimatedreward < 0)
                    {
                        loopattempts++;
                        continue;
                    }

                    RewardDetails new_weapons = new RewardDetails();
                    new_weapons.type = selecteddrop;
                    new_weapons.rarity = rarity;
                    // Stored details are built into real option sets later by CreateExtraRewards
                    // when the treasure is created.
                    ProgressManager.instance.CurrentBattle_ExtraChallenge_DiscoveryRewards.Add(new_weapons);

                    break;

                case RewardType.DiscoverableArmor:

                    rarity = GetRandomRarity(Progression, false);
                    estimatedreward = EstimateValue(ItemType.Equippable, rarity);

                    if (rewardpoints - estimatedreward < 0)
                    {
                        loopattempts++;
                        continue;
                    }

                    RewardDetails new_armor = new RewardDetails();
                    new_armor.type = selecteddrop;
                    new_armor.rarity = rarity;
                    ProgressManager.instance.CurrentBattle_ExtraChallenge_DiscoveryRewards.Add(new_armor);

                    break;


                case RewardType.DiscoverableRelic:

                    // Relics, battle usables, spellbooks and jewellery use the three-tier table,
                    // so they only roll rarities 2 to 4.
                    rarity = GetRandomRarity(Progression, true);                    
                    estimatedreward = EstimateValue(ItemType.Relic, rarity);

                    if (rewardpoints - estimatedreward < 0)
                    {
                        loopattempts++;
                        continue;
                    }

                    RewardDetails new_relic = new RewardDetails();
                    new_relic.type = selecteddrop;
                    new_relic.rarity = rarity;
                    ProgressManager.instance.CurrentBattle_ExtraChallenge_DiscoveryRewards.Add(new_relic);

                    break;

                case RewardType.DiscoverableBattleUsable:

                    rarity = GetRandomRarity(Progression, true);                   
                    estimatedreward = EstimateValue(ItemType.BattleUsable, rarity);

                    if (rewardpoints - estimatedreward < 0)
                    {
                        loopattempts++;
                        continue;
                    }

                    RewardDetails new_battleusable = new RewardDetails();
                    new_battleusable.type = selecteddrop;
                    new_battleusable.rarity = rarity;
                    ProgressManager.instance.CurrentBattle_ExtraChallenge_DiscoveryRewards.Add(new_battleusable);

                    break;

                case RewardType.DiscoverableSpellbook:

                    rarity = GetRandomRarity(Progression, true);                  
                    estimatedreward = EstimateValue(ItemType.Spellbook, rarity);

                    if (rewardpoints - estimatedreward < 0)
                    {
                        loopattempts++;
                        continue;
                    }

                    RewardDetails new_spellbook = new RewardDetails();
                    new_spellbook.type = selecteddrop;
                    new_spellbook.rarity = rarity;
                    ProgressManager.instance.CurrentBattle_ExtraChallenge_DiscoveryRewards.Add(new_spellbook);

                    break;

                case RewardType.DiscoverableJewellery:

                    rarity = GetRandomRarity(Progression, true);                    
                    // Jewellery is charged 1.75 times the equippable estimate, e.g. an estimate of
                    // 200 becomes 350.
                    estimatedreward = Mathf.RoundToInt(EstimateValue(ItemType.Equippable, rarity)*1.75F);

                    if (rewardpoints - estimatedreward < 0)
                    {
                        loopattempts++;
                        continue;
                    }

                    RewardDetails new_jewellery = new RewardDetails();
                    new_jewellery.type = selecteddrop;
                    new_jewellery.rarity = rarity;
                    ProgressManager.instance.CurrentBattle_ExtraChallenge_DiscoveryRewards.Add(new_jewellery);

                    break;

                default:

                    break;
            }

            // Deducted only for accepted rewards, because every rejected branch uses continue and
            // skips this line.
            rewardpoints -= estimatedreward;            
        }
    }

    //Created when player has attempted special case reward, doesn't actually create items themselves
    public List<RewardDetails> DecideSpecialCaseRewardDetails(SpecialCaseReward type, int value)
    {
        List<RewardDetails> rewards = new List<RewardDetails>();

        // Local function for generating a random discover reward type
        RewardType GetRandomDiscoverType(bool includeRelic)
        {
            Dictionary<RewardType,float> possiblerewards = new Dictionary<RewardType, float>();
            possiblerewards.Add(RewardType.DiscoverableWeapon, 0.2f);
            possiblerewards.Add(RewardType.DiscoverableArmor, 0.2f);
            possiblerewards.Add(RewardType.DiscoverableSpellbook, 0.25f);
            possiblerewards.Add(RewardType.DiscoverableJewellery, 0.05f);
            possiblerewards.Add(RewardType.DiscoverableBattleUsable, 0.2f);

            if (includeRelic)
            {
                possiblerewards.Add(RewardType.DiscoverableRelic, 0.2f);
            }

            if (GlobalVariables.IncludeCharactersInRewards)
            {
                possiblerewards.Add(RewardType.DiscoverableCharacter, 0.2f);
            }

            float probabilitytotal = 0;

            foreach (KeyValuePair<RewardType, float> entry in possiblerewards)
            {
                probabilitytotal += entry.Value;
            }

            float selected_prob = UnityEngine.Random.Range(0, probabilitytotal);
            RewardType selecteddrop = RewardType.None;
            float cumulativeprobability = 0;

            foreach (KeyValuePair<RewardType, float> entry in possiblerewards)
            {
                cumulativeprobability += entry.Value;
                if (selected_prob <= cumulativeprobability)
                {
                    selecteddrop = entry.Key;
                    break;
                }
            }
            // Falls back to a spellbook if no entry was matched.
            if (selecteddrop == RewardType.None)
            {
                Debug.LogWarning("!!! Issue with selecting discoverable type");
                selecteddrop = RewardType.DiscoverableSpellbook;
            }
            return selecteddrop;          
        }

        
        switch(type)
        {
            case SpecialCaseReward.MapNodeTreasure:

                rewards.Add(new RewardDetails() { type = RewardType.DiscoverableRelic, rarity = (Rarity)value });

                rewards.Add(new RewardDetails() { type = GetRandomDiscoverType(false), rarity = (Rarity)value });
                rewards.Add(new RewardDetails() { type = GetRandomDiscoverType(false), rarity = (Rarity)value });

                break;
            case SpecialCaseReward.EventTreasure:

                break;                
        }

        return rewards;

    }

    /// <summary>
    /// Empties only this component's lists; ProgressManager's preset and extra-challenge lists are
    /// left alone.
    /// </summary>
    public void ClearRewardLists()
    {
        ItemRewards.Clear();
        CharacterRewards.Clear();
        GoldRewards.Clear();
        DiscoverItemSets.Clear();
        DiscoverCharacterSets.Clear();
        UniqueItemIDs.Clear();
        UniqueSkillIDs.Clear();
    }

    // Created when chest is created
    public void CreateRewards()
    {
        // Clearing first also empties UniqueSkillIDs and UniqueItemIDs, so uniqueness is tracked
        // only within this chest.
        ClearRewardLists();

        // If it is the final boss, return early
        if (ProgressManager.instance.CurrentMapNodeType == MapDotType.BossFight && ProgressManager.instance.CurrentTournamentLevel == ProgressManager.instance.NumberOfMapsThisRun)
        {          
            Item item = GlobalItemDatabase.instance.GetSpecialStoryItem(999999);
            ItemRewards.Add(item);
            ProgressManager.instance.CurrentBattle_GoldRewards.Clear();
            return;         
        }

        // Extra rewards are built first so their sets take the lowest DiscoverItemSets indices;
        // SpawnRewards badges sets whose index is below the extra-challenge count, which relies on
        // each such entry adding one set in order.
        CreateExtraRewards(ProgressManager.instance.CurrentBattle_ExtraChallenge_DiscoveryRewards);

        // Slots already taken by preset and extra-challenge rewards; only RewardSlots.Count minus
        // this many slots are filled below.
        int presetrewards = (ProgressManager.instance.CurrentBattle_GoldRewards.Count + ProgressManager.instance.CurrentBattle_PresetItemRewards.Count + ProgressManager.instance.CurrentBattle_PresetCharacterRewards.Count + ProgressManager.instance.CurrentBattle_ExtraChallenge_DiscoveryRewards.Count);
        float CurrentProgressValue = ProgressManager.instance.CurrentTotalProgressionValue;

        int rewardpoints = 0;
        if (GlobalVariables.UseEnemyQualityCurveForRewardsAlso)
        {
            // Beyond progression 1 the excess is added to the curve value, e.g. progression 1.3
            // evaluates curve(1.3) + 0.3, so the unclamped lerp keeps raising the budget.
            float CurveEval = ProgressManager.instance.EnemyQualityCurve.Evaluate(CurrentProgressValue);
            if (CurrentProgressValue > 1)
            {
                float a = CurrentProgressValue - 1;
                CurveEval += a;
            }

            rewardpoints = Mathf.RoundToInt(Mathf.LerpUnclamped(GlobalVariables.RewardQuality_NoProgression, GlobalVariables.RewardQuality_FullProgression, CurveEval));
        }
        else
        {
            rewardpoints = Mathf.RoundToInt(Mathf.LerpUnclamped(GlobalVariables.RewardQuality_NoProgression, GlobalVariables.RewardQuality_FullProgression, CurrentProgressValue));
        }

        float lengthmult = 1;
        // Each living team member with BetterRewards adds 10%, e.g. two such members give 1.2
        // before the tournament length rule adds to the same multiplier.
        foreach (Character p in ProgressManager.instance.PlayerTeam)
        {
            if (p && p.DoesCharacterHaveThisSpeciality(CharacterSpeciality.BetterRewards))
            {
                lengthmult += 0.1f;
            }
        }

        if (ProgressManager.instance.ActiveRunModifiers.Contains(RunModifier.ShortTournament))
        {
            lengthmult += GlobalVariables.TournamentLengthMultiplierValue;
        }
        else if (ProgressManager.instance.ActiveRunModifiers.Contains(RunModifier.LongTournament))
        {
            lengthmult -= GlobalVariables.TournamentLengthMultiplierValue;
        }
        else if (GlobalVariables.PlayerCanAdjustGameDuration)
        {
            lengthmult += 1 - GlobalVariables.TournamentLengthMultipliers_treasure[ProgressManager.instance.GameDuration];
        }
        // The fight reward multiplier and length multiplier scale the budget together before
        // rounding.
        rewardpoints = Mathf.RoundToInt(ProgressManager.instance.CurrentFightRewardMultiplier*rewardpoints *  lengthmult);

        // Reward_Increase effects add flat points after the multipliers, so they aren't scaled.
        foreach (FightStartEffect effect in ProgressManager.instance.NextFightEffects)
        {
            if (effect.type == FightStartEffecType.Reward_Increase)
            {
                rewardpoints += effect.value;
            }
        }

        // Snapshot of the full budget, used later to size random gold rolls while rewardpoints
        // shrinks.
        int TotalPointsForRewards = rewardpoints;
        // The cutoff fraction shrinks as budgets grow: 0 points gives 0.45, 100 gives 0.40 (cutoff
        // 40), 200 gives 0.35 (cutoff 70), and 600 or more bottoms out at 0.15 (cutoff 90 at 600).
        float min = Mathf.Clamp((0.45f - (rewardpoints * 0.0005f)), 0.15f, 0.45f);
        float minpoints = min * rewardpoints;
        float MultiplierToAdjustCostPerCard = 0.75f;

        Debug.Log("Total reward points: " + rewardpoints.ToString() + ". Cutoff: " + Mathf.RoundToInt(minpoints).ToString());

       
        // Base weights total 1.35, so an Item is picked 0.6 / 1.35 ≈ 44% of the time; past
        // progression 0.2 the total becomes 1.85 and the optional character entries add 0.45 more.
        Dictionary<RewardType, float> initialrewardtypeprobability = new Dictionary<RewardType, float>();
        initialrewardtypeprobability.Add(RewardType.Gold, 0.2f);
        initialrewardtypeprobability.Add(RewardType.Item, 0.6f);
        initialrewardtypeprobability.Add(RewardType.DiscoverableWeapon, 0.2f);
        initialrewardtypeprobability.Add(RewardType.DiscoverableArmor, 0.2f);
        initialrewardtypeprobability.Add(RewardType.DiscoverableSpellbook, 0.15f);
        if (CurrentProgressValue > 0.2f)
        {
            initialrewardtypeprobability.Add(RewardType.DiscoverableJewellery, 0.1f);
            initialrewardtypeprobability.Add(RewardType.DiscoverableRelic, 0.2f);
            initialrewardtypeprobability.Add(RewardType.DiscoverableBattleUsable, 0.2f);
        }

        if (GlobalVariables.IncludeCharactersInRewards)
        {
            initialrewardtypeprobability.Add(RewardType.Character, 0.15f);
            initialrewardtypeprobability.Add(RewardType.DiscoverableCharacter, 0.3f);
        }

        float initialprobabilitytotal = 0;
        foreach (KeyValuePair<RewardType, float> entry in initialrewardtypeprobability)
        {
            initialprobabilitytotal += entry.Value;
        }

        int loopattempts = 0;

        // Create rewards for all the empty slots
        for (int empty_slot = 0; empty_slot < RewardSlots.Count - presetrewards; empty_slot ++)
        {
            // At 5 points or fewer generation stops, and those few points are not paid out.
            if (rewardpoints <= 5)
            {                       
                break;
            }
            else if (rewardpoints < minpoints || empty_slot + presetrewards == RewardSlots.Count - 1 || loopattempts > 10)
            {
                // Put all the remaining excess points as gold into Reward slots in chunks ~1% of total points
                int groups = Mathf.Clamp(1 + rewardpoints / 100, 1, RewardSlots.Count - presetrewards - empty_slot);
                // The split is done by ProgressManager; rewardpoints is passed by ref, so the call
                // can change it, and the leftover warning at the end reads the result.
                var divided = ProgressManager.instance.DividePointsIntoRandomGroups(groups, 2, 99999, 1, ref rewardpoints);

                foreach (var a in divided)
                {
                    GoldRewards.Add(a);
                }

                break;
            }


            // Same weighted pick as elsewhere: the first entry whose running weight reaches the
            // roll is chosen.
            float selected_value = UnityEngine.Random.Range(0, initialprobabilitytotal);
            RewardType reward_type = RewardType.None;
            float cumulativeprobability = 0;

            foreach (KeyValuePair<RewardType, float> entry in initialrewardtypeprobability)
            {
                cumulativeprobability += entry.Value;
                if (selected_value <= cumulativeprobability)
                {
                    reward_type = entry.Key;
                    break;
                }
            }

            // Falls back to an Item if no entry was matched.
            if (reward_type == RewardType.None)
            {
                Debug.LogWarning("!!! ISSUE WITH SELECTING TREASURE TYPE");
                reward_type = RewardType.Item;
            }

            // The point cost of this card, deducted at the bottom of the loop unless the branch
            // rejected the pick.
            int usedattempts = 0;

            Rarity rarity = Rarity.Uncommon;

            switch (reward_type)
            {
                case RewardType.None:

                    Debug.LogError("SOMETHING WENT WRONG WITH DETERMINING TREASURE TYPE");

                    break;

                // Gold amount depends on the total reward points
                case RewardType.Gold:

                    // The integer Random.Range excludes its max, so with a starting budget of 300
                    // and 80 points left the cap is clamp(100, 3, 80) = 80 and gold is 2 to 79.
                    int gold = UnityEngine.Random.Range(2, Mathf.Clamp(Mathf.RoundToInt(TotalPointsForRewards / 3f), 3, rewardpoints));

                    // Random gold is merged into the first gold entry, so a second Gold pick uses
                    // up a free slot without adding a card.
                    if (GoldRewards.Count > 0)
                    {
                        GoldRewards[0] += gold;
                    }
                    else
                    {
                        GoldRewards.Add(gold);
                    }
                  
                    usedattempts = gold;                    
                    break;

                // Item determines value based on value        
                case RewardType.Item:

                    rarity = GetRandomRarity(CurrentProgressValue, false);

                    Item item = null;
                    // Redraws until the item is new to this chest: spellbooks are checked by skill
                    // ID, other items by item ID.
                    while (true)
                    {
                        item = GlobalItemDatabase.instance.GetRandomInstantiatedItem(rarity,true);
                        if (item.Type == ItemType.Spellbook)
                        {
                            if (UniqueSkillIDs.Contains(item.GivesSkill.ID))
                            {
                                continue;
                            }
                            break;
                        }
                        else if (!UniqueItemIDs.Contains(item.ItemID))
                        {
                            break;
                        }
                    }          

                    // Items cost 75% of their value, e.g. a value of 200 costs 150 points.
                    usedattempts = Mathf.RoundToInt(item.InternalValueWithPriceMultiplier * MultiplierToAdjustCostPerCard);

                    if (rewardpoints - usedattempts < 0)
                    {
                        loopattempts++;
                        empty_slot --;
                        continue;
                    }

                    // IDs are recorded only for accepted items, so a rejected item does not block
                    // the same ID later.
                    if (item.Type == ItemType.Spellbook)
                    {
                        UniqueSkillIDs.Add(item.GivesSkill.ID);
                    }
                    else
                    {
                        UniqueItemIDs.Add(item.ItemID);
                    }

                    ItemRewards.Add(item);
                    break;

                // Random weapon discover options
                case RewardType.DiscoverableWeapon:

                    rarity = GetRandomRarity(CurrentProgressValue, false);
                    // Decides, using the current budget, whether the weapon options may carry
                    // extra skills; the same value goes to every option in the set.
                    int extraskillchance = RollForSkillInclusion(rarity, rewardpoints);                   

                    List<Item> weapons = new List<Item>();
                    int avwvalue = 0;
                    List<int> usedids = new List<int>();

                    // Each option gets at most 11 draws to avoid repeating an item ID within the
                    // set, after which the last draw is kept even if it repeats.
                    for (int i = 0; i < ProgressManager.instance.NumberOfRewardDiscoverOptionsToShow; i++)
                    {
                        int tries = 0;
                        Item itm = null;
                        do
                        {
                            tries++;
                            itm = GlobalItemDatabase.instance.GetRandomInstantiatedWeapon(rarity, extraskillchance, false);
                        }
                        while (usedids.Contains(itm.ItemID) && tries <= 10);
                       
                        weapons.Add(itm);
                        avwvalue += itm.InternalValueWithPriceMultiplier;
                        usedids.Add(itm.ItemID);
                    }                   

                    // The set costs the integer average of its options at full value, e.g. 90, 100
                    // and 125 give 315 / 3 = 105.
                    usedattempts = avwvalue / ProgressManager.instance.NumberOfRewardDiscoverOptionsToShow;

                    if (rewardpoints - usedattempts < 0)
                    {
                        loopattempts++;
                        empty_slot--;
                        continue;
                    }

                    DiscoverItemSets.Add(weapons);                    
                    break;

                // Random armor discover options
                case RewardType.DiscoverableArmor:

                    rarity = GetRandomRarity(CurrentProgressValue, false);
                    // Armor sets follow the same skill roll, retry and average-cost rules as
                    // weapons.
                    int extraskillchance2 = RollForSkillInclusion(rarity, rewardpoints);

                    List<Item> items = new List<Item>();
                    int avwvalue2 = 0;
                    List<int> usedids2 = new List<int>();

                    for (int i = 0; i < ProgressManager.instance.NumberOfRewardDiscoverOptionsToShow; i++)
                    {
                        int tries = 0;
                        Item itm = null;
                        do
                        {
                            tries++;
                            itm = GlobalItemDatabase.instance.GetRandomInstantiatedArmor(rarity, extraskillchance2, false);
                        }
                        while (usedids2.Contains(itm.ItemID) && tries <= 10);
                        items.Add(itm);
                        avwvalue2 += itm.InternalValueWithPriceMultiplier;
                        usedids2.Add(itm.ItemID);
                    }

                    usedattempts = avwvalue2 / ProgressManager.instance.NumberOfRewardDiscoverOptionsToShow;

                    if (rewardpoints - usedattempts < 0)
                    {
                        loopattempts++;
                        empty_slot --;
                        continue;
                    }

                    DiscoverItemSets.Add(items);
                    break;

                case RewardType.DiscoverableRelic:

                    // Relic sets use the three-tier rarity roll and charge the average value of
                    // their options.
                    rarity = GetRandomRarity(CurrentProgressValue, true);

                    List<Item> relics = new List<Item>();
                    int avwvalue44 = 0;
                    List<int> usedids44 = new List<int>();

                    for (int i = 0; i < ProgressManager.instance.NumberOfRewardDiscoverOptionsToShow; i++)
                    {
                        int tries = 0;
                        Item itm = null;
                        do
                        {
                            tries++;
                            itm = GlobalItemDatabase.instance.GetRandomInstantiatedRelic(rarity);
                        }
                        while (usedids44.Contains(itm.ItemID) && tries <= 10);

                        relics.Add(itm);
                        avwvalue44 += itm.InternalValueWithPriceMultiplier;
                        usedids44.Add(itm.ItemID);
                    }

                    usedattempts = avwvalue44 / ProgressManager.instance.NumberOfRewardDiscoverOptionsToShow;

                    if (rewardpoints - usedattempts < 0)
                    {
                        loopattempts++;
                        empty_slot --;
                        continue;
                    }

                    DiscoverItemSets.Add(relics);
                    break;

                // Random spellbook discover options
                case RewardType.DiscoverableSpellbook:

                    // Spellbook options avoid skills used anywhere in this chest or earlier in
                    // this set; after 11 draws the last one is kept.
                    rarity = GetRandomRarity(CurrentProgressValue, true);

                    List<Item> spellbooks = new List<Item>();
                    int avwvalue3 = 0;
                    List<int> usedids3 = new List<int>();

                    for (int i = 0; i < ProgressManager.instance.NumberOfRewardDiscoverOptionsToShow; i++)
                    {
                        int tries = 0;
                        Item itm = null;
                        do
                        {
                            tries++;
                            itm = GlobalItemDatabase.instance.GetRandomInstantiatedSpellbook(rarity, SkillCategory.Unspecified);
                            if (!UniqueSkillIDs.Contains(itm.GivesSkill.ID) && !usedids3.Contains(itm.GivesSkill.ID))
                            {
                                break;
                            }
                        }
                        while (tries <= 10);
                        spellbooks.Add(itm);
                        avwvalue3 += itm.InternalValueWithPriceMultiplier;
                        usedids3.Add(itm.GivesSkill.ID);
                    }

                    usedattempts = avwvalue3 / ProgressManager.instance.NumberOfRewardDiscoverOptionsToShow;

                    if (rewardpoints - usedattempts < 0)
                    {
                        loopattempts++;
                        empty_slot --;
                        continue;
                    }
                    // Skill IDs are reserved only once the set is accepted, so a rejected set
                    // leaves them free for later picks.
                    foreach (Item sss in spellbooks)
                    {
                        UniqueSkillIDs.Add(sss.GivesSkill.ID);
                    }
                    DiscoverItemSets.Add(spellbooks);
                    break;

                case RewardType.DiscoverableJewellery:

                    // Jewellery sets use the three-tier rarity roll and the same average cost
                    // rule.
                    rarity = GetRandomRarity(CurrentProgressValue, true);

                    List<Item> Rings = new List<Item>();
                    int avwvalue66 = 0;
                    List<int> usedids66 = new List<int>();

                    for (int i = 0; i < ProgressManager.instance.NumberOfRewardDiscoverOptionsToShow; i++)
                    {
                        int tries = 0;
                        Item itm = null;
                        do
                        {
                            tries++;
                            itm = GlobalItemDatabase.instance.GetRandomInstantiatedJewellery(rarity);
                        }
                        while (usedids66.Contains(itm.ItemID) && tries <= 10);
                        Rings.Add(itm);
                        avwvalue66 += itm.InternalValueWithPriceMultiplier;
                        usedids66.Add(itm.ItemID);
                    }                 

                    usedattempts = avwvalue66 / ProgressManager.instance.NumberOfRewardDiscoverOptionsToShow;

                    if (rewardpoints - usedattempts < 0)
                    {
                        loopattempts++;
                        empty_slot--;
                        continue;
                    }

                    DiscoverItemSets.Add(Rings);
                    break;

                case RewardType.DiscoverableBattleUsable:

                    // Battle-usable sets use the three-tier rarity roll and the same average cost
                    // rule.
                    rarity = GetRandomRarity(CurrentProgressValue, true);

                    List<Item> battleusables = new List<Item>();
                    int avwvalue55 = 0;
                    List<int> usedids55 = new List<int>();

                    for (int i = 0; i < ProgressManager.instance.NumberOfRewardDiscoverOptionsToShow; i++)
                    {                       
                        int tries = 0;
                        Item itm = null;
                        do
                        {
                            tries++;
                            itm = GlobalItemDatabase.instance.GetRandomInstantiatedBattleUsable(rarity);
                        }
                        while (usedids55.Contains(itm.ItemID) && tries <= 10);
                        
                        battleusables.Add(itm);
                        avwvalue55 += itm.InternalValueWithPriceMultiplier;
                        usedids55.Add(itm.ItemID);
                    }

                    usedattempts = avwvalue55 / ProgressManager.instance.NumberOfRewardDiscoverOptionsToShow;

                    if (rewardpoints - usedattempts < 0)
                    {
                        loopattempts++;
                        empty_slot --;
                        continue;
                    }

                    DiscoverItemSets.Add(battleusables);
                    break;

                // RandomSpecificCharacter
                case RewardType.Character:

                    // A character scaled to current progression, initialized and put on team 0; it
                    // costs 75% of its CharacterValue.
                    Character newCharacter = GlobalCharacterData.instance.GetRandomInstantiatedCharacter(ProgressManager.instance.CurrentTotalProgressionValue);
                    newCharacter.InitializeCharacter(false, true, true);
                    newCharacter.Team = 0;                    

                    usedattempts = Mathf.RoundToInt(MultiplierToAdjustCostPerCard * newCharacter.CharacterValue);

                    if (rewardpoints - usedattempts < 0)
                    {
                        loopattempts++;
                        empty_slot --;
                        continue;
                    }

                    CharacterRewards.Add(newCharacter);
                    break;

                // Picking this type adds no reward and costs nothing, so its slot stays empty.
                case RewardType.DiscoverableCharacter:                  
                    break;
                
            }
            // Deduce costs of the card selected (with the multiplier to adjust the cost)
            rewardpoints -= usedattempts;          

        }

        // On tournament level 1 with fewer than 3 map nodes visited, bonus gold is merged into the
        // first gold entry, or added as a new one; it takes no points from the budget.
        if (GlobalVariables.ExtraGoldInFirstTwoFights > 0 && ProgressManager.instance.CurrentTournamentLevel == 1 && ProgressManager.instance.MapNodesVisited < 3)
        {
            if (GoldRewards.Count > 0)
            {
                GoldRewards[0] += GlobalVariables.ExtraGoldInFirstTwoFights;
            }
            else
            {
                GoldRewards.Add(GlobalVariables.ExtraGoldInFirstTwoFights);
            }
        }

        // A leftover above 5 points means the loop ended without spending the budget; it is only
        // logged.
        if (rewardpoints > 5)
        {
            Debug.LogWarning("!!! TOO MANY POINTS LEFT IN TREASURE CREATION");
        }
    }

    //Determines if a discover card included in a rarity gear has extra skills
    private int RollForSkillInclusion(Rarity ItemRarity, int RewardPointsToSpend)
    {
        float s3_chance = 0;
        float d3_chance = 0;
        float x3_chance = 0;
        int gearsellprice = 999;

        switch(ItemRarity)
        {
            case Rarity.Uncommon:

                gearsellprice = GlobalVariables.EstimatedItemPriceForUncommon;
                s3_chance = 0.1f;
                break;

            case Rarity.Rare:
                gearsellprice = GlobalVariables.EstimatedItemPriceForRare;
                s3_chance = 0.2f;
                d3_chance = 0.1f;
                break;

            case Rarity.Epic:
                gearsellprice = GlobalVariables.EstimatedItemPriceForEpic;
                s3_chance = 0.225f;
                d3_chance = 0.175f;
                x3_chance = 0.075f;
                break;

            case Rarity.Legendary:
                gearsellprice = GlobalVariables.EstimatedItemPriceForLegendary;
                s3_chance = 0.3f;
                d3_chance = 0.25f;
                x3_chance = 0.15f;
                break;
        }

        float roll = UnityEngine.Random.value;
        if (roll < x3_chance && RewardPointsToSpend > (gearsellprice + GlobalVariables.DefaultPriceForEpicSkill * GlobalVariables.DiscountMultiplierForSkillInGear))
        {
            return 4;
        }
        else if (roll < d3_chance && RewardPointsToSpend > (gearsellprice + GlobalVariables.DefaultPriceForRareSkill * GlobalVariables.DiscountMultiplierForSkillInGear))
        {
            return 3;
        }
        else if (roll < s3_chance && RewardPointsToSpend > (gearsellprice + GlobalVariables.DefaultPriceForUncommonSkill * GlobalVariables.DiscountMultiplierForSkillInGear))
        {
            return 2;
        }
        return 0;
    }
    
    // These are the rewards that have been pre-determined as a result of something else in the game (replacing a reward in a previous treasure and/or a bounty treasure challenge success)
    public void CreateExtraRewards(List<RewardDetails> ExtraRewards)
    {
        int tries = 0;

        foreach(RewardDetails item in ExtraRewards)
        {
            switch (item.type)
            {
                case RewardType.DiscoverableWeapon:

                    // 9999 stands in for the budget, so the tier check fails only if gear plus
                    // skill price exceed it.
                    int extraskillchance = RollForSkillInclusion(item.rarity, 9999);                  

                    List<Item> weapons = new List<Item>();                 
                    List<int> usedids = new List<int>();

                    // Each option gets at most 11 draws to avoid repeating an item ID within the
                    // set, the same retry rule as CreateRewards.
                    for (int i = 0; i < ProgressManager.instance.NumberOfRewardDiscoverOptionsToShow; i++)
                    {
                        tries = 0;
                        Item itm = null;
                        do
                        {
                            tries++;
                            itm = GlobalItemDatabase.instance.GetRandomInstantiatedWeapon(item.rarity, extraskillchance, false);
                        }
                        while (usedids.Contains(itm.ItemID) && tries <= 10);

                        weapons.Add(itm);                      
                        usedids.Add(itm.ItemID);
                    }

                    DiscoverItemSets.Add(weapons);
                    break;

                // Random armor discover options
                case RewardType.DiscoverableArmor:                

                    int extraskillchance2 = RollForSkillInclusion(item.rarity, 9999);

                    List<Item> items = new List<Item>();                 
                    List<int> usedids2 = new List<int>();

                    for (int i = 0; i < ProgressManager.instance.NumberOfRewardDiscoverOptionsToShow; i++)
                    {
                        tries = 0;
                        Item itm = null;
                        do
                        {
                            tries++;
                            itm = GlobalItemDatabase.instance.GetRandomInstantiatedArmor(item.rarity, extraskillchance2, false);
                        }
                        while (usedids2.Contains(itm.ItemID) && tries <= 10);

                        items.Add(itm);                       
                        usedids2.Add(itm.ItemID);
                    }

                    DiscoverItemSets.Add(items);
                    break;

                case RewardType.DiscoverableRelic:

                    List<Item> relics = new List<Item>();
                    List<int> usedids44 = new List<int>();

                    for (int i = 0; i < ProgressManager.instance.NumberOfRewardDiscoverOptionsToShow; i++)
                    {
                        tries = 0;
                        Item itm = null;
                        do
                        {
                            tries++;
                            itm = GlobalItemDatabase.instance.GetRandomInstantiatedRelic(item.rarity);
                        }
                        while (usedids44.Contains(itm.ItemID) && tries <= 10);
                        relics.Add(itm);
                        usedids44.Add(itm.ItemID);
                    }

                    DiscoverItemSets.Add(relics);
                    break;

                // Random spellbook discover options
                case RewardType.DiscoverableSpellbook:

                    // Unlike CreateRewards, spellbooks here are checked only against
                    // UniqueSkillIDs; adding each skill right after drawing it also keeps the set
                    // itself free of repeats.
                    List<Item> spellbooks = new List<Item>();                    

                    for (int i = 0; i < ProgressManager.instance.NumberOfRewardDiscoverOptionsToShow; i++)
                    {
                        tries = 0;
                        Item itm = null;
                        do
                        {
                            tries++;
                            itm = GlobalItemDatabase.instance.GetRandomInstantiatedSpellbook(item.rarity, SkillCategory.Unspecified);
                        }
                        while (UniqueSkillIDs.Contains(itm.GivesSkill.ID) && tries <= 10);
                        spellbooks.Add(itm);
                        UniqueSkillIDs.Add(itm.GivesSkill.ID);
                    }
                    DiscoverItemSets.Add(spellbooks);
                    break;

                // The category-specific spellbook kinds restrict the draw to Physical, Magic or
                // Support skills and otherwise follow the plain spellbook rules.
                case RewardType.DiscoverableSpellbook_Physical:

                    List<Item> spellbooks44 = new List<Item>();

                    for (int i = 0; i < ProgressManager.instance.NumberOfRewardDiscoverOptionsToShow; i++)
                    {
                        tries = 0;
                        Item itm = null;
                        do
                        {
                            tries++;
                            itm = GlobalItemDatabase.instance.GetRandomInstantiatedSpellbook(item.rarity, SkillCategory.Physical);
                        }
                        while (UniqueSkillIDs.Contains(itm.GivesSkill.ID) && tries <= 10);
                        spellbooks44.Add(itm);
                        UniqueSkillIDs.Add(itm.GivesSkill.ID);
                    }
                    DiscoverItemSets.Add(spellbooks44);
                    break;

                case RewardType.DiscoverableSpellbook_Magic:

                    List<Item> spellbooks443 = new List<Item>();

                    for (int i = 0; i < ProgressManager.instance.NumberOfRewardDiscoverOptionsToShow; i++)
                    {
                        tries = 0;
                        Item itm = null;
                        do
                        {
                            tries++;
                            itm = GlobalItemDatabase.instance.GetRandomInstantiatedSpellbook(item.rarity, SkillCategory.Magic);
                        }
                        while (UniqueSkillIDs.Contains(itm.GivesSkill.ID) && tries <= 10);
                        spellbooks443.Add(itm);
                        UniqueSkillIDs.Add(itm.GivesSkill.ID);
                    }
                    DiscoverItemSets.Add(spellbooks443);
                    break;

                case RewardType.DiscoverableSpellbook_Support:

                    List<Item> spellbooks445 = new List<Item>();

                    for (int i = 0; i < ProgressManager.instance.NumberOfRewardDiscoverOptionsToShow; i++)
                    {
                        tries = 0;
                        Item itm = null;
                        do
                        {
                            tries++;
                            itm = GlobalItemDatabase.instance.GetRandomInstantiatedSpellbook(item.rarity, SkillCategory.Support);
                        }
                        while (UniqueSkillIDs.Contains(itm.GivesSkill.ID) && tries <= 10);
                        spellbooks445.Add(itm);
                        UniqueSkillIDs.Add(itm.GivesSkill.ID);
                    }
                    DiscoverItemSets.Add(spellbooks445);
                    break;

                // Jewellery and battle-usable sets check repeats only by item ID within the set.
                case RewardType.DiscoverableJewellery:

                    List<Item> Rings = new List<Item>();    
                    List<int> usedids66 = new List<int>();

                    for (int i = 0; i < ProgressManager.instance.NumberOfRewardDiscoverOptionsToShow; i++)
                    {
                        tries = 0;
                        Item itm = null;
                        do
                        {
                            tries++;
                            itm = GlobalItemDatabase.instance.GetRandomInstantiatedJewellery(item.rarity);
                        }
                        while (usedids66.Contains(itm.ItemID) && tries <= 10);
                        Rings.Add(itm);
                        usedids66.Add(itm.ItemID);
                    }
                    DiscoverItemSets.Add(Rings);
                    break;

                case RewardType.DiscoverableBattleUsable:

                    List<Item> battleusables = new List<Item>();
                    List<int> usedids55 = new List<int>();

                    for (int i = 0; i < ProgressManager.instance.NumberOfRewardDiscoverOptionsToShow; i++)
                    {
                        tries = 0;
                        Item itm = null;
                        do
                        {
                            tries++;
                            itm = GlobalItemDatabase.instance.GetRandomInstantiatedBattleUsable(item.rarity);
                        }
                        while (usedids55.Contains(itm.ItemID) && tries <= 10);

                        battleusables.Add(itm);                    
                        usedids55.Add(itm.ItemID);
                    }

                    DiscoverItemSets.Add(battleusables);
                    break;
                    

            }
        }
    }

    /// <summary>
    /// Logs one line per discover set currently held.
    /// </summary>
    public void DebugCheckDiscoverTreasures()
    {
        // For debug testing
        foreach(List<Item> set in DiscoverItemSets)
        {
            Debug.Log("Discoverable item in treasure");
        }
    }
    #endregion

    #region - Reward picking -
    /// <summary>
    /// Lays out every reward as a card. Slots are filled in a fixed order: generated items,
    /// discover sets, characters, gold, then preset items, preset characters and preset gold, so
    /// RewardSlots must hold at least totalRewards cards. The cards are then spread in a ring
    /// around the chest and faded in over about a third of a second, with tooltips off during the
    /// fade.
    /// </summary>
    IEnumerator SpawnRewards()
    {
        RewardsCanvas.alpha = 0;

        TooltipManager.instance.DisableTooltips();

        int totalRewards = ProgressManager.instance.CurrentBattle_GoldRewards.Count + ProgressManager.instance.CurrentBattle_PresetItemRewards.Count + ProgressManager.instance.CurrentBattle_PresetCharacterRewards.Count + ItemRewards.Count + CharacterRewards.Count + DiscoverItemSets.Count + DiscoverCharacterSets.Count + GoldRewards.Count;

        // Resets DiscoverIndex to −1 on every card so only discover cards can match the lookup in
        // ThisDiscoverOptionWasCollected.
        foreach (ChestReward a in RewardSlots)
        {
            a.DiscoverIndex = -1;
            a.BackgroundGlow.gameObject.SetActive(false);
        }

        int slot = 0;

        for (int i = 0; i < ItemRewards.Count; i++)
        {
            RewardSlots[slot].AdjustRarityVisuals(ItemRewards[i].ItemRarity);
            RewardSlots[slot].Slot.InitializeSlot(ItemRewards[i]);
            RewardSlots[slot].ToggleExtraChallengeBadge(false);

            slot++;
        }

        for (int i = 0; i < DiscoverItemSets.Count; i ++)
        {
            // A discover card shows the first option's type and rarity as a placeholder;
            // DiscoverIndex = i ties it to DiscoverItemSets[i] for ShowDiscoverOptions.
            RewardSlots[slot].Slot.InitializeSlot(null, null, GetRewardDetailsBasedOnItem(DiscoverItemSets[i][0]));
            RewardSlots[slot].AdjustRarityVisuals(DiscoverItemSets[i][0].ItemRarity);
            RewardSlots[slot].ToggleExtraChallengeBadge(false);
            RewardSlots[slot].DiscoverIndex = i;

            // Extra-challenge sets were built first, so the first N sets, N being the
            // extra-challenge count, carry the badge.
            if (i < ProgressManager.instance.CurrentBattle_ExtraChallenge_DiscoveryRewards.Count)
            {
                RewardSlots[slot].ToggleExtraChallengeBadge(true);
            }           

            slot ++;
        }

        for (int i = 0; i < CharacterRewards.Count; i ++)
        {
            RewardSlots[slot].Slot.InitializeSlot(null, CharacterRewards[i]);
            RewardSlots[slot].ToggleExtraChallengeBadge(false);
            slot ++;
        }

        for ( int i = 0; i < GoldRewards.Count; i ++)
        {
            RewardSlots[slot].Slot.InitializeSlot(null, null, null, GoldRewards[i]);
            RewardSlots[slot].ToggleExtraChallengeBadge(false);
            slot++;
        }

        // Preset item slots adjust by progression, can have mix of everything
        for (int i = 0; i < ProgressManager.instance.CurrentBattle_PresetItemRewards.Count; i ++)
        {
            Item item = ProgressManager.instance.CurrentBattle_PresetItemRewards[i]; 
            RewardSlots[slot].AdjustRarityVisuals(item.ItemRarity);
            RewardSlots[slot].Slot.InitializeSlot(item);
            RewardSlots[slot].ToggleExtraChallengeBadge(true);
            slot++;
        }

        for (int i = 0; i < ProgressManager.instance.CurrentBattle_PresetCharacterRewards.Count; i++)
        {
            RewardSlots[slot].Slot.InitializeSlot(null, ProgressManager.instance.CurrentBattle_PresetCharacterRewards[i]);
            RewardSlots[slot].ToggleExtraChallengeBadge(true);
            slot++;
        }

        for (int i=0; i < ProgressManager.instance.CurrentBattle_GoldRewards.Count; i++)
        {
            RewardSlots[slot].Slot.InitializeSlot(null, null, null, ProgressManager.instance.CurrentBattle_GoldRewards[i]);
            RewardSlots[slot].ToggleExtraChallengeBadge(true);
            slot++;
        }


        // Full circle rotation if over 1 is present
        Vector2 originpoint = Chest.transform.position;
        // Cards are spaced evenly around the chest with a random 1–44 degree offset (integer
        // Random.Range excludes 45) and radius 3 + 0.25 per card: 4 rewards sit 90° apart at
        // radius 4.
        float rotationspace = 360f / totalRewards;
        float randomrot = UnityEngine.Random.Range(1, 45);

        if (totalRewards == 1)
        {
            // A single reward sits on the chest position instead of in the ring.
            RewardSlots[0].transform.position = originpoint;
            RewardSlots[0].ToggleVisibility(true);
        }
        else
        {          
            List<int> shuffledslots = new List<int>();
            for (int i = 0; i < totalRewards; i++)
            {
                shuffledslots.Add(i);
            }
            // Shuffling which card gets which angle mixes reward kinds around the ring instead of
            // grouping them in fill order.
            HelperMethods.Shuffle(shuffledslots);

            for (int i = 0; i < totalRewards; i++)
            {
                RewardSlots[shuffledslots[i]].transform.position = (Vector3)originpoint + Quaternion.Euler(0, 0, i * rotationspace + randomrot) * Vector3.right * (3 + totalRewards * 0.25f);
                RewardSlots[shuffledslots[i]].ToggleVisibility(true);
            }
        }
        // Every card shown must be picked, or sold through SellTheRest, before the screen closes
        // by itself.
        TreasuresRemaining = totalRewards;

        for (float t = 0; t < 1; t += Time.deltaTime * 3)
        {
            RewardsCanvas.alpha = t;
            yield return null;
        }
        RewardsCanvas.alpha = 1;

        TooltipManager.instance.EnableTooltips();
    }

    // All reward elements use an interface-type access to find the reward type
    // This is handy when re-adding things back to the pool with limited extra detail

    // Function for deciding reward type from item, this doesn't provide a proper rarity for skills etc.
    private RewardDetails GetRewardDetailsBasedOnItem(Item item)
    {
        RewardDetails newreward = new RewardDetails();
        //Set rarity
        newreward.rarity = item.ItemRarity;
        //Set type
        switch (item.Type)
        {
            case ItemType.Spellbook:

                if (item.SkillCategory == SkillCategory.Physical)
                {
                    newreward.type = RewardType.DiscoverableSpellbook_Physical;
                }
                else if (item.SkillCategory == SkillCategory.Magic)
                {
                    newreward.type = RewardType.DiscoverableSpellbook_Magic;
                }
                else if (item.SkillCategory == SkillCategory.Support)
                {
                    newreward.type = RewardType.DiscoverableSpellbook_Support;
                }
                else
                {
                    newreward.type = RewardType.DiscoverableSpellbook;
                }
                break;

            case ItemType.Equippable:

                if (item.EquippableSlot == 0)
                {
                    newreward.type = RewardType.DiscoverableWeapon;
                }
                else if (item.EquippableSlot == 1)
                {
                    newreward.type = RewardType.DiscoverableArmor;
                }
                else
                {
                    newreward.type = RewardType.DiscoverableJewellery;
                }
                break;
            case ItemType.Relic:

                newreward.type = RewardType.DiscoverableRelic;
                break;

            case ItemType.BattleUsable:

                newreward.type = RewardType.DiscoverableBattleUsable;
                break;

            case ItemType.SpecialEquippable:

                if (item.EquippableSlot == 0)
                {
                    newreward.type = RewardType.DiscoverableWeapon;
                }
                else if (item.EquippableSlot == 1)
                {
                    newreward.type = RewardType.DiscoverableArmor;
                }
                else
                {
                    newreward.type = RewardType.DiscoverableJewellery;
                }
                break;
            case ItemType.Static:
                break;
        }
        return newreward;
    }

    /// <summary>
    /// Chest type picks a sprite list in non-numeric order: 3 uses Chest5Sprites, 4 uses
    /// Chest3Sprites and 5 uses Chest4Sprites, while 1, 2, 6 and 7 use their own lists and any
    /// other type falls back to Chest1Sprites. GetChestSprite uses the same mapping, so the two
    /// should change together.
    /// </summary>
    Sprite GetProperChestSprite(int AnimationPhase)
    {
        List<Sprite> spritearray;
        if (ChestType == 1)
        {
            spritearray = Chest1Sprites;
        }
        else if (ChestType == 2)
        {
            spritearray = Chest2Sprites;
        }
        else if (ChestType == 3)
        {
            spritearray = Chest5Sprites;
        }
        else if (ChestType == 4)
        {
            spritearray = Chest3Sprites;
        }
        else if (ChestType == 5)
        {
            spritearray = Chest4Sprites;
        }
        else if (ChestType == 6)
        {
            spritearray = Chest6Sprites;
        }
        else if (ChestType == 7)
        {
            spritearray = Chest7Sprites;
        }
        else
        {
            spritearray = Chest1Sprites;
        }
        return spritearray[AnimationPhase];
    }

    // Called by pause menu
    public void SkipButtonPressed()
    {
        AudioManager.instance.PlayEffect("UI_Click");
        SellTheRest();
    }

    // Called by skip button or pause menu
    public void SellTheRest()
    {
        if (ChestType > 1)
        {
            AudioManager.instance.StopEffect("Chest_RarityBonus_" + ChestType.ToString());
        }
        SkipButton.interactable = false;

        List<ChestReward> RewardsToProcess = new List<ChestReward>();

        foreach (ChestReward a in RewardSlots)
        {
            if (a.gameObject.activeSelf && a.ThisButton.interactable)
            {
                RewardsToProcess.Add(a);                
            }
            a.ThisButton.interactable = false;
        }

        // Shuffle the order of the rewards to make it feel slightly more interesting
        HelperMethods.Shuffle(RewardsToProcess);
        StartCoroutine(SpinReward(RewardsToProcess));
    }

    // Selling rewards
    IEnumerator SpinReward(List<ChestReward> RewardsToProcess)
    {
        int GoldToAdd = 0;

        foreach (ChestReward reward in RewardsToProcess)
        {
            StartCoroutine(SellRewardAnimation(reward));

            int cost = reward.GetSellValueOfContent();
            // Particle rate is twice the sell value; a value of 0 shows none because
            // ShowTreasureSoldParticlesHere returns early.
            ShowTreasureSoldParticlesHere(reward.transform.position, cost * 2);
            GoldToAdd += cost; // Discover type rewards: user gets sell price of an item

            AudioManager.instance.PlayEffect("Sell");
            yield return new WaitForSeconds(0.31F); // Time for sold card to fade away before other one is removed
        }

        ProgressManager.instance.AdjustPlayerGold(GoldToAdd);
        yield return new WaitForSeconds(0.31F); // Extra wait so cards don't just fade straight away

        EndTreasurePicking();
    }

    IEnumerator SellRewardAnimation(ChestReward reward)
    {
        yield return new WaitForSeconds(0.15F);
        reward.ThisWasSold();
        StartCoroutine(reward.Slot.FadeDissolveAnimation(1f));
    }

    // Called at player collection, skip or pause menu
    public void EndTreasurePicking()
    {
        TooltipManager.instance.ForceCloseAllTooltips();
        LootingBackgroundGlimmer.Stop();

        SmokeGenerator.Stop();
        // With 'from' below 'to', AnimateSmokeSpeed skips its loop and sets the smoke speed to 4
        // at once, so the stopped smoke clears quickly.
        StartCoroutine(AnimateSmokeSpeed(0.5f, 4f, 1f));

        DimmingCanvas.instance.AdjustBackgroundDimness(0, false);      

        SkipButton.interactable = false;

        AudioManager.instance.PlayEffect("Chest_SmokeFadeOut");

        // This coroutine can still be active if the player skips the animation quickly, must be stopped
        if (ActiveChestOpeningAnimation != null)
        {
            StopCoroutine(ActiveChestOpeningAnimation);
            // Rotation is reset because the build-up phase rotates the chest every frame and would
            // leave it tilted.
            Chest.transform.localRotation = Quaternion.identity;
        }
        HideDiscoverOptions();
        StartCoroutine(FadeAwayRewardPickingScreen());
        ClearRewardLists();

        if (RunAfterChest != null)
        {
           RunAfterChest.Invoke();
           RunAfterChest = null;
        }
    }

    IEnumerator FadeAwayRewardPickingScreen()
    {
        for (float t = 1; t > 0; t-=Time.deltaTime*1.5F)
        {
            RewardsCanvas.alpha = t;
            yield return null;
        }
        RewardsCanvas.alpha = 0;
        yield return new WaitForSeconds(1);

        foreach (ChestReward a in RewardSlots)
        {
            a.ToggleVisibility(false);
        }
        TreasureSection.SetActive(false);       
    }

    public void ToggleTreasureSectionVisibility(bool toggle)
    {
        TreasureSection.SetActive(toggle);
    }


    // Reward pickings and selling
    public void ShowTreasurePickedParticlesHere(Vector2 Location, int amount)
    {
        RewardPickParticles.transform.position = Location;
        RewardPickParticles_Emission.rateOverTime = (float)amount;
        RewardPickParticles.Play();
    }
    /// <summary>
    /// Sold particles use an emission rate clamped to 10–1000, e.g. a card worth 3 (amount 6) still
    /// emits at 10.
    /// </summary>
    public void ShowTreasureSoldParticlesHere(Vector2 Location, int amount)
    {
        if (amount <= 0)
        {
            return;
        }
        RewardSellParticles.transform.position = Location;
        RewardSellParticles_Emission.rateOverTime = (float)Mathf.Clamp(amount, 10, 1000);
        RewardSellParticles.Play();
    }

    // Helpers
    public void DEBUG_PositionInfo(GameObject obj)
    {
        Debug.Log(obj.transform.position.ToString() + " / " + obj.transform.localPosition.ToString());
        Debug.Log(Camera.main.WorldToScreenPoint(obj.transform.position).ToString() + " / " + Camera.main.WorldToScreenPoint(obj.transform.localPosition).ToString());
        Debug.Log(Camera.main.ScreenToWorldPoint(obj.transform.position).ToString() + " / " + Camera.main.ScreenToWorldPoint(obj.transform.localPosition).ToString());
        Debug.Log(Camera.main.WorldToViewportPoint(obj.transform.position).ToString() + " / " + Camera.main.WorldToViewportPoint(obj.transform.localPosition).ToString());
        Debug.Log(Camera.main.ViewportToWorldPoint(obj.transform.position).ToString() + " / " + Camera.main.ViewportToWorldPoint(obj.transform.localPosition).ToString());
    }

    /// <summary>
    /// adjust picks one camera conversion (1 world→screen, 2 world→viewport, 3 screen→world, 4
    /// screen→viewport, 5 viewport→world, 6 viewport→screen); any other value logs the location
    /// unchanged. Results are stored in a Vector2, so z is dropped.
    /// </summary>
    public void DEBUG_TransformLocation(GameObject obj, Vector2 Location, int adjust = 0)
    {
        if (adjust == 1)
        {
            Location = Camera.main.WorldToScreenPoint(Location);
        }
        else if (adjust == 2)
        {
            Location = Camera.main.WorldToViewportPoint(Location);
        }
        else if (adjust == 3)
        {
            Location = Camera.main.ScreenToWorldPoint(Location);
        }
        else if (adjust == 4)
        {
            Location = Camera.main.ScreenToViewportPoint(Location);
        }
        else if (adjust == 5)
        {
            Location = Camera.main.ViewportToWorldPoint(Location);
        }
        else if (adjust == 6)
        {
            Location = Camera.main.ViewportToScreenPoint(Location);
        }
        Debug.Log(Location);
    }
    #endregion

    #region - Discover options -
    public void TreasureWasPicked()
    {
        TreasuresRemaining--;

        AudioManager.instance.PlayEffect("Chest_Pickup");
        AudioManager.instance.PlayEffect("MoveItem");
        if (TreasuresRemaining <= 0)
        {
            EndTreasurePicking();
        }
    }

    /// <summary>
    /// Shows the options of discover set 'index' (item sets when Item is true, character sets
    /// otherwise) on the first NumberOfRewardDiscoverOptionsToShow discover cards. They sit in a
    /// centred row 250 apart: 3 options land at x −250, 0 and 250. The chosen set must hold at
    /// least that many entries.
    /// </summary>
    public void ShowDiscoverOptions(bool Item, int index)
    {
        AudioManager.instance.PlayEffect("Chest_ShowDiscoverOptions");

        DiscoverBackgroundAlpha.alpha = 1;
        DiscoverHideButtonAlpha.alpha = 1;
        DiscoverBackground.SetActive(true);
        DiscoverHideButton.interactable=true;

        int reward_count = ProgressManager.instance.NumberOfRewardDiscoverOptionsToShow;

        float separation = 250;
        Vector2 shownLocation = new Vector2(-(reward_count - 1) * separation / 2, 0);
        for (int i = 0; i < reward_count; i++)
        {

            if (Item)
            {
                DiscoverSlots[i].Slot.InitializeSlot(DiscoverItemSets[index][i]);
                DiscoverSlots[i].AdjustRarityVisuals(DiscoverItemSets[index][i].ItemRarity);
                DiscoverSlots[i].ToggleExtraChallengeBadge(false);
            }
            else
            {
                DiscoverSlots[i].Slot.InitializeSlot(null, DiscoverCharacterSets[index][i]);
                DiscoverSlots[i].AdjustRarityVisuals(DiscoverCharacterSets[index][i].CharacterRarity);
                DiscoverSlots[i].ToggleExtraChallengeBadge(false);
            }
            // The +100 offset keeps these cards apart from reward cards (−1 or set indices);
            // ThisDiscoverOptionWasCollected subtracts it to find the matching reward card.
            DiscoverSlots[i].DiscoverIndex = index + 100; // For identifying correct card, operation later
            DiscoverSlots[i].transform.localPosition = shownLocation + new Vector2(separation * i, 0);
            DiscoverSlots[i].ToggleVisibility(true);
        }
    }

    // Display purposes only, used by Discover slots
    public int GetAverageSellPriceForDiscoverOptions(bool Item, int index)
    {
        try
        {
            int reward_count = ProgressManager.instance.NumberOfRewardDiscoverOptionsToShow;
            int valuecounter = 0;
            for (int i = 0; i < reward_count; i++)
            {
                if (Item)
                {
                    valuecounter += DiscoverItemSets[index][i].GetSellPrice();
                }
                else
                {
                    valuecounter += DiscoverCharacterSets[index][i].GetSellPrice();
                }
            }
            return Mathf.RoundToInt((float)valuecounter / (float)reward_count);
        }
        catch
        {
            Debug.LogWarning("UNABLE TO GET SELL PRICE FOR DISCOVER OPTION! " + index.ToString() + " / " + DiscoverItemSets.Count.ToString());
            return 0;
        }
    }   

    IEnumerator FadeInDiscoverSection(float speed)
    {
        for (float t = 0; t < 1; t += Time.deltaTime * speed)
        {
            DiscoverBackgroundAlpha.alpha = t;
            DiscoverHideButtonAlpha.alpha = t;
            yield return null;
        }
        DiscoverBackgroundAlpha.alpha = 1;
        DiscoverHideButtonAlpha.alpha = 1;
    }

    public void ThisDiscoverOptionWasCollected(ChestReward ChosenOption)
    {
        TooltipManager.instance.DisableTooltips();

        // Fade away other options
        foreach (ChestReward reward in DiscoverSlots)
        {
            reward.ThisButton.interactable = false; // Needed for stopping fade-away animations being triggered on not-ready items AKA dead time issues

            if (reward.gameObject.activeSelf && reward != ChosenOption)
            {
                reward.OutlineGlow.enabled = false; // Prior implementation gives infinite memory leaks on Shadow->Material, not sure why
                StartCoroutine(reward.Slot.FadeDissolveAnimation(1f));
                StartCoroutine(reward.FadeAwayBackgroundGlow(1f));

            }
        }

        // Finds the reward card whose DiscoverIndex equals the chosen card's index minus 100,
        // which is the set's position in DiscoverItemSets.
        foreach (ChestReward reward in RewardSlots)
        {
            if (ChosenOption.DiscoverIndex - 100 == reward.DiscoverIndex)
            {
                reward.ToggleVisibility(false);
                break;
            }
        }

        StartCoroutine(FadeAwayDiscoverBackground(1.5f));
    }

    IEnumerator FadeAwayDiscoverBackground(float speed)
    {
        DiscoverHideButton.interactable = false;

        for (float t = 1; t > 0; t -= Time.deltaTime * speed)
        {
            DiscoverBackgroundAlpha.alpha = t;
            DiscoverHideButtonAlpha.alpha = t;
            yield return null;
        }
        DiscoverBackgroundAlpha.alpha = 0;
        DiscoverHideButtonAlpha.alpha = 0;

        HideDiscoverOptions();
        TooltipManager.instance.EnableTooltips();
    }
    #endregion

    #region - Chest Shine Animation -
    private void ShowOutlinePulse()
    {
        ActiveOutlinePulseSequence.Kill(false);
        ActiveOutlineKillTween.Kill(false);

        ChestMaterial.SetFloat(OuterOutlineFade, 0);
        ActiveOutlinePulseSequence = DOTween.Sequence().SetEase(Ease.InSine).SetLoops(10).OnKill(delegate {

            // Runs when the sequence is killed, such as when ChestOpeningAnimation starts, and
            // fades the outline to 0 over 1.2 s.
            ActiveOutlineKillTween = ChestMaterial.DOFloat(0, OuterOutlineFade, 1.2f);

        }).Append(ChestMaterial.DOFloat(1, OuterOutlineFade, 1.2f)).AppendInterval(0.3f).Append(ChestMaterial.DOFloat(0, OuterOutlineFade, 3));
    }
    #endregion

    #region - Discover hiding -
    public void DiscoverHideButtonClicked()
    {
        AudioManager.instance.PlayEffect("Chest_HideDiscoverOptions");
        HideDiscoverOptions();     
    }

    // Called by outer canvas and various rewards
    public void HideDiscoverOptions()
    {
        DiscoverBackground.SetActive(false);
        foreach (ChestReward reward in DiscoverSlots)
        {
            reward.ToggleVisibility(false);
        }
        DiscoverHideButton.interactable=false;
    }
    #endregion

    #region - Helpers -
    public Sprite GetChestSprite(int ChestID, int frame=0)
    {
        List<Sprite> spritearray;
        if (ChestID == 1)
        {
            spritearray = Chest1Sprites;
        }
        else if (ChestID == 2)
        {
            spritearray = Chest2Sprites;
        }
        else if (ChestID == 3)
        {
            spritearray = Chest5Sprites;
        }
        else if (ChestID == 4)
        {
            spritearray = Chest3Sprites;
        }
        else if (ChestID == 5)
        {
            spritearray = Chest4Sprites;
        }
        else if (ChestID == 6)
        {
            spritearray = Chest6Sprites;
        }
        else if (ChestID == 7)
        {
            spritearray = Chest7Sprites;
        }
        else
        {
            spritearray = Chest1Sprites;
        }
        return spritearray[frame];
    }
    #endregion
}
