/*
 * Animates an experience bar whose fill is the X scale of XPSlider. A caller sets the start level,
 * fill and max level with InitializeXPBar, then passes level-up count and final fill to
 * IncreaseXP. The ProcessXPGain coroutine fills the bar once per level-up, firing a text fade,
 * frame flash, DOTween scale punch, callback and sound each time, then eases to the final fill.
 * Initialization runs once, from whichever of Start or InitializeXPBar comes first.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using I2.Loc;

public class XPBar : MonoBehaviour
{
    
    public Image FrameImage;
    public Transform XPSlider;
    /// <summary>
    /// Set to half of GlobalVariables.XPBarDefaultSpeed at initialization, and replaced outright by
    /// AdjustSpeedMultiplier.
    /// </summary>
    private float Speed;
    
    private Color VisibleLVLUPColor;
    private Color TransparentLVLUPColor;
    public TextMeshProUGUI LevelUpText;
    public TextMeshProUGUI LevelNumber;
    public TextMeshProUGUI MaxLevel;
    /// <summary>
    /// Cached ID for the _AddColorFade shader property, which FlashXPBar sets each frame.
    /// </summary>
    private int AddColorInt;
    public int CurrentLevel;
    public int MaxLevelInt;
    private AudioSource audioplayer;
    public UnityEngine.Events.UnityAction ActionOnLevelUp;//A function that gets called on each levelup

    private Sequence ActiveSequence;

    /// <summary>
    /// IncreaseXP compares against this to skip animating when there are no level-ups and the fill
    /// is unchanged.
    /// </summary>
    private float StartPercentage;

    private bool Initialized = false;
    private void Start()
    {
        if (Initialized)
        {
            return;
        }
        //if Initialize isn't called outside of this script beforehand, this will be the default startup.
        StartInitialization();
    }

    private void StartInitialization()
    {
        // Both colors keep the text's RGB and differ only in alpha, so ShowLevelUpText fades by
        // lerping between them.
        VisibleLVLUPColor = new Color(LevelUpText.color.r, LevelUpText.color.g, LevelUpText.color.b, 1);
        TransparentLVLUPColor = new Color(LevelUpText.color.r, LevelUpText.color.g, LevelUpText.color.b, 0);
        AddColorInt = Shader.PropertyToID("_AddColorFade");
        // Gives this bar its own material copy, so setting _AddColorFade changes only this frame.
        FrameImage.material = Instantiate(FrameImage.material);
        audioplayer = GetComponent<AudioSource>();

        Speed = 0.5f * GlobalVariables.XPBarDefaultSpeed;
        Initialized = true;
    }

    /// <summary>
    /// For example, 2 gives twice the default rate, while initialization uses 0.5.
    /// </summary>
    public void AdjustSpeedMultiplier(float multiplier)
    {
        Speed = multiplier * GlobalVariables.XPBarDefaultSpeed;
    }
    public void InitializeXPBar(int StartLevel,float startpercentage,int MaxLevelForThisUse, UnityEngine.Events.UnityAction LevelUpAction = null)
    {
        // Allows calling this before Start. Start then sees Initialized and returns early.
        if (Initialized == false) StartInitialization();
        ActionOnLevelUp = LevelUpAction;
        XPSlider.localScale = new Vector3(startpercentage, 1, 1);
                
        CurrentLevel = StartLevel;
        MaxLevelInt = MaxLevelForThisUse;
        LevelNumber.SetText(CurrentLevel.ToString());
        audioplayer.volume = AudioManager.instance.GetCurrentEffectsVolume() / 2f;
        StartPercentage = startpercentage;
        // The max-level label shows only if the bar already starts at or above the global
        // character cap.
        if (StartLevel >= GlobalVariables.CharacterMaxLevel)
        {
            MaxLevel.gameObject.SetActive(true);
        }
        else
        {
            MaxLevel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// For example, 2 and 0.3 fills the bar twice, then stops at 30 percent.
    /// </summary>
    public void IncreaseXP(int Levelups, float endpercentage)
    {
        if (Levelups == 0 && endpercentage == StartPercentage)
        {
            return;
        }
        StartCoroutine(ProcessXPGain(Levelups, endpercentage));
    }
   
    /// <summary>
    /// Moves the text down by shifting its pivot each frame, and fades it over the last 65 percent
    /// of t. A speed of 2 halves the duration.
    /// </summary>
    private IEnumerator ShowLevelUpText(float speed = 1)
    {
        LevelUpText.rectTransform.pivot = new Vector2(0.5f, 0.5f);
        
        LevelUpText.color = VisibleLVLUPColor;

        float t = 0;
        while (t <= 1)
        {
            LevelUpText.rectTransform.pivot -= new Vector2(0, 0.0025f); ;
            if (t > 0.35f)
            {
                // At t = 0.35 the factor is 0, and at t = 1 it is 0.65 × 1.54 ≈ 1.001, which
                // Color.Lerp clamps.
                LevelUpText.color = Color.Lerp(VisibleLVLUPColor, TransparentLVLUPColor, (t-0.35f) * 1.54f);//This should just make it so that it hits 1 at t = 1
            }
            yield return null;
            t += Time.deltaTime * speed;
        }
        LevelUpText.color = TransparentLVLUPColor;
    }
    
    /// <summary>
    /// Ramps the glow up to intensity at 5 × speed per second, holds for five frames, then ramps
    /// down at 2 × speed and ends at exactly 0.
    /// </summary>
    private IEnumerator FlashXPBar(float intensity, float speed)
    {
        float t = 0;
        while (t <= intensity)
        {
            FrameImage.material.SetFloat(AddColorInt, t);
            
            yield return null;
            t += Time.deltaTime * speed * 5;
        }
        yield return null;
        yield return null;
        yield return null;
        yield return null;
        yield return null;
        t = intensity;
        while (t > 0)
        {
            FrameImage.material.SetFloat(AddColorInt, t);

            yield return null;
            t -= Time.deltaTime * speed * 2;
        }
        
        FrameImage.material.SetFloat(AddColorInt, 0);
    }
    private IEnumerator ProcessXPGain(int Levelups, float EndTarget)
    {
        // The final fill is capped below full, so the bar never settles looking complete.
        EndTarget = Mathf.Clamp(EndTarget, 0,0.975f);
        // For example, from 0.4 with 2 level-ups ending at 0.3, the distance is 1.9. Scaling each
        // step by it makes the full-bar loops take about 1 / (1.25 × Speed) seconds in all,
        // whatever the gain.
        float totaldistance = Levelups + EndTarget - XPSlider.localScale.x;
        int Loops = Levelups;
        audioplayer.volume = AudioManager.instance.GetCurrentEffectsVolume() / 2f;

        while (Loops > 0)
        {
            audioplayer.pitch = 1;
            audioplayer.Play();
                
            // Pitch rises from 1 to 1.5 as the bar fills.
            while (XPSlider.localScale.x < 1f)
            {
                XPSlider.localScale += new Vector3(1.25f * totaldistance * Speed * Time.deltaTime, 0, 0);
                audioplayer.pitch = 1 + XPSlider.localScale.x * 0.5f;
                yield return null;
            }
            audioplayer.Stop();
            // Snaps to exactly full, since the last step overshoots 1.
            XPSlider.transform.localScale = new Vector3(1, 1, 1);

            // While more level-ups remain, the text, flash and scale punch run at double speed.
            StartCoroutine(ShowLevelUpText(Loops > 1 ? 2f : 1));
            StartCoroutine(FlashXPBar(1, Loops > 1 ? 2f: 1));

            //Scale the main bar + the lvl num + play the sound effect
            float oldscaletemp = transform.localScale.x;
            float oldscalelevelTemp = LevelNumber.transform.localScale.x;
            float speedDivisor = Loops > 1 ? 1 / 2f : 1;
            // Scales the bar 1.5× and the number 2× over 0.15 s, holds 0.1 s, then returns over
            // 0.4 s. Durations halve when more level-ups follow.
            ActiveSequence = DOTween.Sequence()
                .Append(transform.DOScale(oldscaletemp * 1.50f, 0.15f * speedDivisor))
                .Join(LevelNumber.transform.DOScale(oldscalelevelTemp *2, 0.15f * speedDivisor))
                .AppendInterval(0.1f)
                .Append(transform.DOScale(oldscaletemp, 0.40f * speedDivisor))
                .Join(LevelNumber.transform.DOScale(oldscalelevelTemp, 0.40f * speedDivisor))
                .OnComplete(() => {
                    ActiveSequence = null;
                });

            // The callback runs before CurrentLevel is incremented.
            ActionOnLevelUp?.Invoke();
            
            CurrentLevel += 1;
            LevelNumber.SetText(CurrentLevel.ToString());
            AudioManager.instance.PlayEffect("levelup", 1f);

            //Only shows the special levelup text thats slightly larger and stays on screen for oldschool weirdsies. It will stay at max level from here on!
            if (CurrentLevel == MaxLevelInt)
            {
                MaxLevel.transform.localScale = Vector3.zero;
                MaxLevel.gameObject.SetActive(true);
                MaxLevel.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack);
            }

            yield return new WaitForSeconds(0.5f);
            // Empties the bar for the next loop, or for the final ease when this was the last
            // level-up.
            XPSlider.localScale = new Vector3(0, 1, 1);
            Loops -= 1;
        }

        // This is the starting fill when there were no level-ups, otherwise 0.
        Vector3 OldScale = XPSlider.transform.localScale;
        Vector3 NewScale = new Vector3(EndTarget, 1, 1);
        
        float speedmultiplier = 1;
        // Shorter distances move faster: under 0.25 uses 1.5 and under 0.5 uses 1.25, so going
        // from 0 to 0.3 uses 1.25. Any decrease also counts as under 0.25.
        if (EndTarget - OldScale.x < 0.25f)
        {
            speedmultiplier = 1.5f;
        }
        else if (EndTarget - OldScale.x < 0.5f)
        {
            speedmultiplier = 1.25f;
        }
   
        audioplayer.pitch = 1;
        audioplayer.Play();

        float currentvolume = audioplayer.volume;
        
        float t = 0;
        while (t <= 1)
        {
            
            // Sine easing starts fast and slows near the target.
            XPSlider.localScale = Vector3.Lerp(OldScale, NewScale, Mathf.Sin(t*Mathf.PI/2f));
            audioplayer.pitch = 1 + XPSlider.localScale.x * 0.5f;
            if (t > 0.8f)
            {
                // Equals currentvolume × (1 − 5(t − 0.8)), reaching half at t = 0.9 and zero at t
                // = 1.
                audioplayer.volume = currentvolume - 5 * (t-0.8f) / (1 / currentvolume);
            }
            yield return null;
            t += Time.deltaTime * Speed*speedmultiplier;
        }
        // Snaps to the exact target, because the loop's last step stops short of t = 1.
        XPSlider.localScale = new Vector3(EndTarget, 1, 1);
        audioplayer.Stop();
    }
    private void OnDisable()
    {
        // Stops the level-up scale sequence if it is still running.
        ActiveSequence?.Kill();
    }
}
