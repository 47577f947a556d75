/*
 * Drives one reward tile on a treasure chest screen. When DiscoverIndex is 0 to 99, a click opens
 * the chest's discover options. Otherwise a click grants the slot's item, character or gold
 * through ProgressManager and then plays the collect effects. AdjustRarityVisuals tints the
 * particle glow and raises its speed for the given rarity, writing to a per-tile copy of the glow
 * material. Awake and AdjustRarityVisuals each run InitializeThis while Initialized is false; it
 * caches the renderer, the main module and the shader property IDs that every later glow call
 * uses.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LeTai.TrueShadow;
using DG.Tweening;
using I2.Loc;

public class ChestReward : MonoBehaviour
{
    public VerticalBobbing BobbingAnimation;
    public RewardSlot Slot;

    /// <summary>
    /// Below 0 means the tile has no discover link. 0 to 99 opens normal discover options on click.
    /// 100 and up marks an optional discover option, which is reported to TreasureChest when
    /// collected.
    /// </summary>
    public int DiscoverIndex = -1;

    public ParticleSystem BackgroundGlow;
    /// <summary>
    /// MainModule is a struct wrapper around the live system, so setting simulationSpeed through
    /// this cached copy still changes the particle system.
    /// </summary>
    private ParticleSystem.MainModule BackgroundGlow_Main;
    private ParticleSystemRenderer BackgroundGlowRenderer;

    public Button ThisButton;

    int ShaderSmokeID;
    int BrightnessID;
    int SineGlowFrequencyID;
    int SineGlowColorID;
    bool Initialized;
    /// <summary>
    /// Rarity cast to int, kept so ThisWasCollected can scale the pick-up particle count.
    /// </summary>
    int CurrentRarity;

    public GameObject ExtraChallengeIcon;
    public TrueShadow OutlineGlow;

    private void Awake()
    {
        if (!Initialized)
            InitializeThis();
    }
    void InitializeThis()
    {
        BackgroundGlowRenderer = BackgroundGlow.GetComponent<ParticleSystemRenderer>();
        Material Mat = BackgroundGlowRenderer.material;
        // Swapping in a clone of the material gives this tile its own instance, so the shader
        // values set later change only this glow and not other renderers that use the same
        // material.
        BackgroundGlowRenderer.material = Object.Instantiate(Mat);

        BackgroundGlow_Main = BackgroundGlow.main;

        // IDs are looked up once so the per-frame SetFloat calls in FadeAwayBackgroundGlow don't
        // hash strings.
        ShaderSmokeID = Shader.PropertyToID("_SmokeAlpha");
        BrightnessID = Shader.PropertyToID("_Brightness");
        SineGlowFrequencyID = Shader.PropertyToID("_SineGlowFrequency");
        SineGlowColorID = Shader.PropertyToID("_SineGlowColor");

        // Resets scale to 1, because the collect tween in ThisWasCollected leaves the tile at 1.1.
        transform.localScale = Vector3.one;
    }

    public void ToggleExtraChallengeBadge(bool Toggle)
    {
        ExtraChallengeIcon.SetActive(Toggle);
    }

    public void ThisWasClicked()
    {
        // Tooltips are closed before either branch runs, so none stay open over the tile.
        TooltipManager.instance.ForceCloseAllTooltips();

        // 0-99 = Normal discover options
        // 100-199 = Optional discover options 
        if (DiscoverIndex >= 0 && DiscoverIndex < 100)
        {
            // Normal discover tiles grant nothing themselves: the chest shows the choices and this
            // tile is not collected here.
            TreasureChest.instance.ShowDiscoverOptions(true, DiscoverIndex);
            return;
        }

        // Content is checked in the order item, character, gold, and only the first match is
        // granted. A slot with none of these does nothing.
        if (Slot.ContainsItem != null)
        {
            // When there is no room, nothing is added and the tile stays collectable. The error
            // text appears one unit above the tile, converted to screen space.
            if (ProgressManager.instance.DoesPlayerHaveRoomForItem())
            {
                ProgressManager.instance.AddToInventory(Slot.ContainsItem);
                ThisWasCollected();
            }
            else
            {
                ErrorMessaging.instance.ShowErrorMessage(Camera.main.WorldToScreenPoint(this.transform.position + Vector3.up), LocalizationManager.GetTranslation("UI.ERROR/NoRoomItem"));
            }
        }
        else if (Slot.ContainsCharacter != null)
        {
            if (ProgressManager.instance.DoesPlayerHaveRoomForUnit(false))
            {
                ProgressManager.instance.AddToTeamOrRoster(Slot.ContainsCharacter);
                ThisWasCollected();
            }
            else
            {
                ErrorMessaging.instance.ShowErrorMessage(Camera.main.WorldToScreenPoint(this.transform.position + Vector3.up), LocalizationManager.GetTranslation("UI.ERROR/NoRoomCharacter"));
            }
        }
        else if (Slot.GoldRewardAmount > 0)
        {
            // Gold has no room check: any positive amount is added and the tile is collected.
            ProgressManager.instance.AdjustPlayerGold(Slot.GoldRewardAmount);
            ThisWasCollected();
        }
    }

    /// <summary>
    /// Uses the same order as ThisWasClicked, so the value matches what a click would grant. Normal
    /// discover tiles report the average sell price of their options, and an empty slot is worth 0.
    /// For example, a slot with 40 gold and no item or character returns 40.
    /// </summary>
    public int GetSellValueOfContent()
    {
        if (DiscoverIndex >= 0 && DiscoverIndex < 100)
        {
            return TreasureChest.instance.GetAverageSellPriceForDiscoverOptions(true, DiscoverIndex);
        }

        if (Slot.ContainsItem != null)
        {
            return Slot.ContainsItem.GetSellPrice(false);
        }
        else if (Slot.ContainsCharacter != null)
        {
            return Slot.ContainsCharacter.GetSellPrice();
        }
        else if (Slot.GoldRewardAmount > 0)
        {
            return Slot.GoldRewardAmount;
        }

        return 0;
    }

    public void ToggleVisibility(bool toggle)
    {
        OutlineGlow.enabled = true; //Peculiar coroutine fix if player completes a level too fast. Same issue 3 lines below.

        gameObject.SetActive(toggle);

        BobbingAnimation.enabled = toggle;
        ThisButton.interactable = toggle;

        // Showing the tile resets smoke alpha to 1, undoing a finished FadeAwayBackgroundGlow that
        // left it at 0.
        if (toggle)
            BackgroundGlowRenderer.material.SetFloat(ShaderSmokeID, 1f);
    }

    public void ThisWasCollected()
    {
        // The button is disabled first, so further clicks can't collect this tile again while the
        // effects play.
        ThisButton.interactable = false;
        OutlineGlow.enabled = false;

        Slot?.ThisWasPicked();

        // Only optional discover tiles (100 and up) report themselves to the chest. Normal ones
        // below 100 return early in ThisWasClicked and never get here from a click.
        if (DiscoverIndex >= 100) //Optional discover
        {
            TreasureChest.instance.ThisDiscoverOptionWasCollected(this);
        }

        if (!PlayerPreferences.instance.Debugmode)
        {
            // Particle count grows with rarity: 50 plus 30 per step. For example, a rarity that
            // casts to 2 gives 50 + 60 = 110.
            TreasureChest.instance.ShowTreasurePickedParticlesHere(transform.position, 50 + (30 * CurrentRarity));
        }

        StartCoroutine(Slot.FadeGlowAnimation(1.0f));
        StartCoroutine(FadeAwayBackgroundGlow(0.75f));
        // A quick pop to scale 1.3 over 0.1 s, then a slow settle to 1.1 over 1 s.
        DOTween.Sequence()
            .Append(transform.DOScale(1.3f, 0.1f))
            .Append(transform.DOScale(1.1f, 1.0f));

        // The chest is told last, after this tile's button, glow and animations have been set.
        TreasureChest.instance.TreasureWasPicked();
    }

    public void ThisWasSold()
    {
        OutlineGlow.enabled = false;
    }
    /// <summary>
    /// Alpha drops from 1 at speed × 2 per second. With speed 0.75 it falls 1.5 per second, so the
    /// fade takes about 0.67 s. The last value written inside the loop is always above 0, so the
    /// final call sets exactly 0.
    /// </summary>
    public IEnumerator FadeAwayBackgroundGlow(float speed)
    {
        float t = 1.0f;
        while (t > 0f)
        {
            BackgroundGlowRenderer.material.SetFloat(ShaderSmokeID, t);
            yield return null;
            t -= Time.deltaTime * speed * 2f;
        }
        BackgroundGlowRenderer.material.SetFloat(ShaderSmokeID, 0f);
    }


    /// <summary>
    /// Starts from white defaults, which stay in place for any rarity not listed. Each branch then
    /// sets its colours and adds to speed, brightness and sine frequency. For example, Epic gives
    /// simulation speed 1.7, brightness 3.0 and frequency 0.7.
    /// </summary>
    public void AdjustRarityVisuals(Rarity rarity)
    {
        if (!Initialized)
            InitializeThis();

        CurrentRarity = (int)rarity;

        Color BorderColor = Color.white;
        float SimulationSpeed = 1.0f;
        float BrightnessIncrease = 1.5f;
        float SineGlowFrequency = 0.5f;
        Color SineGlowColor = Color.white;

        if (rarity == Rarity.Uncommon)
        {
            BorderColor = new Color(0.4f, 1f, 0.4f);
            SineGlowColor = new Color(0.5f, 1f, 0.5f, 1f);
        }
        else if (rarity == Rarity.Rare)
        {
            BorderColor = new Color(0.3f, 0.6f, 1.0f);
            // Sine glow channels above 1 are passed to the shader as-is, so this colour can be
            // brighter than a plain 0–1 tint.
            SineGlowColor = new Color(0.25f, 0.5f, 2f, 1f);

            SimulationSpeed += 0.35f;
            BrightnessIncrease += 1.0f;
            SineGlowFrequency += 0.1f;
        }
        else if (rarity == Rarity.Epic)
        {
            BorderColor = new Color(0.8f, 0.3f, 1.0f);
            SineGlowColor = new Color(3f, 0.85f, 3.0f, 1f);

            SimulationSpeed += 0.7f;
            BrightnessIncrease += 1.5f;
            SineGlowFrequency += 0.2f;
        }
        else if (rarity == Rarity.Legendary)
        {
            BorderColor = new Color(1f, 0.6f, 0.3f);
            SineGlowColor = new Color(4, 2, 0.2f, 1f);

            SimulationSpeed += 1.05f;
            BrightnessIncrease += 2.0f;
            SineGlowFrequency += 0.3f;
        }
        else if (rarity == Rarity.Cursed)
        {
            // Cursed changes only the border colour, so speed, brightness and sine glow keep their
            // defaults. The glow is still shown because the colour is not white.
            BorderColor = new Color(1f, 0.15f, 0.15f);
        }

        ParticleSystem.ColorOverLifetimeModule col = BackgroundGlow.colorOverLifetime;

        Gradient gradient = new Gradient();
        // One colour key holds BorderColor for the whole lifetime. The alpha keys fade each
        // particle in over the first quarter and out over the last quarter.
        gradient.SetKeys(
            new GradientColorKey[] { new GradientColorKey(BorderColor, 0.0f) },
            new GradientAlphaKey[] { new GradientAlphaKey(0.0f, 0.0f), new GradientAlphaKey(1.0f, 0.25f), new GradientAlphaKey(1.0f, 0.75f), new GradientAlphaKey(0.0f, 1.0f) }
            );

        col.color = gradient;

        // A white border means no listed rarity matched: the glow object is hidden and the
        // material is left as it was.
        if (BorderColor != Color.white)
        {
            BackgroundGlow_Main.simulationSpeed = SimulationSpeed;
            BackgroundGlowRenderer.material.SetFloat(BrightnessID, BrightnessIncrease);
            BackgroundGlowRenderer.material.SetFloat(SineGlowFrequencyID, SineGlowFrequency);
            BackgroundGlowRenderer.material.SetColor(SineGlowColorID, SineGlowColor);

            BackgroundGlow.gameObject.SetActive(true);
        }
        else
        {
            BackgroundGlow.gameObject.SetActive(false);
        }
    }
}
