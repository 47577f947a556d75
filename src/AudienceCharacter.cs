/*
 * Drives one crowd member's look and idle motion. Setup picks random vibrate settings, an optional
 * colour swap and a random animation speed on the sprite's own material, and later calls raise or
 * fade the vibration and speed. InitializeAudienceMember has to run first, since every other
 * method uses the material, animator and shader IDs it caches.
 */
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

public class AudienceCharacter : MonoBehaviour
{
    private AudienceCharacterDetails CharDetails;
    private SpriteRenderer CharSprite;
    private Material CharMaterial;
    private Animator CharAnimator;

    /// <summary>
    /// Shader property IDs are looked up once in setup, so later calls skip the string lookup.
    /// </summary>
    private int VibrateInt;
    private int ReplaceColorInt;
    private int ReplaceColorOldColorInt;
    private int ReplaceColorNewColorInt;
    private float DefaultAnimationSpeed;

    public void InitializeAudienceMember(AudienceCharacterDetails details)
    {
        CharSprite = GetComponent<SpriteRenderer>();
        // In Unity, Renderer.material gives this renderer its own material copy, so each member's
        // random vibrate and colour values don't leak to others.
        CharMaterial = CharSprite.material;

        CharAnimator = GetComponent<Animator>();

        VibrateInt = Shader.PropertyToID("_VibrateFade");
        ReplaceColorInt = Shader.PropertyToID("_ColorReplaceFade");

        ReplaceColorNewColorInt = Shader.PropertyToID("_ColorReplaceColor");
        ReplaceColorOldColorInt = Shader.PropertyToID("_ColorReplaceTargetColor");

        CharMaterial.SetFloat(Shader.PropertyToID("_VibrateOffset"), Random.Range(0.025f, 0.05f));
        CharMaterial.SetFloat(Shader.PropertyToID("_VibrateFrequency"), Random.Range(12f, 35f));

        if (details.AltColors.Count > 0)
        {
            if (details.AltColorHueTolerance > 0)
            {
                CharMaterial.SetFloat(Shader.PropertyToID("_ColorReplaceHueTolerance"),
                    details.AltColorHueTolerance);
            }
            else
            {
                CharMaterial.SetFloat(Shader.PropertyToID("_ColorReplaceHueTolerance"), 1f);
            }

            // The int overload of Range excludes the top value, so with 2 alt colours this picks
            // 0, 1 or 2 with equal odds. A result of 0 leaves the swap colours unset, and 2 uses
            // AltColors[1].
            var randomAltColor = Random.Range(0, 1 + details.AltColors.Count);
            if (randomAltColor > 0)
            {
                CharMaterial.SetColor(ReplaceColorOldColorInt, details.FromColor);
                CharMaterial.SetColor(ReplaceColorNewColorInt, details.AltColors[randomAltColor - 1]);
            }

            CharMaterial.SetFloat(ReplaceColorInt, 1);
        }
        else
        {
            CharMaterial.SetFloat(ReplaceColorInt, 0);
        }

        CharDetails = details;
        CharAnimator.SetInteger("AudienceID", details.AudienceID);

        //FLIP SPRITE IF NEEDED
        if (transform.position.x >= 5f)
        {
            transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
        }

        // This speed is stored per member, between half and one and a half times the global
        // default. AdjustAnimationSpeed with a negative speed restores it, and the speed fade ends
        // on it.
        DefaultAnimationSpeed = Random.Range(GlobalVariables.DefaultAudienceAnimationSpeed * 0.5f,
            GlobalVariables.DefaultAudienceAnimationSpeed * 1.5f);

        AdjustAnimationSpeed(DefaultAnimationSpeed);
    }

    public void ToggleVibrate(float Amount)
    {
        CharMaterial.SetFloat(VibrateInt, Amount);
    }

    public void AdjustAnimationSpeed(float speed)
    {
        if (speed < 0f)
        {
            speed = DefaultAnimationSpeed;
        }

        CharAnimator.speed = speed;
    }

    public void FadeAwayCheering(float delay, float speed)
    {
        StartCoroutine(FadeAwayVibrate(delay, speed));
        StartCoroutine(FadeAwayAnimationSpeed(delay, speed));
    }

    private IEnumerator FadeAwayVibrate(float delay, float speed)
    {
        yield return new WaitForSeconds(delay);

        float originalVibrateValue = CharMaterial.GetFloat(VibrateInt);
        float t = originalVibrateValue;
        // Counts down at speed units per second from the current value, so from 1 at speed 2 it
        // takes half a second. The final set pins it at exactly 0.
        while (t > 0)
        {
            CharMaterial.SetFloat(VibrateInt, t);
            yield return null;
            t -= Time.deltaTime * speed;
        }

        CharMaterial.SetFloat(VibrateInt, 0);
    }

    private IEnumerator FadeAwayAnimationSpeed(float delay, float speed)
    {
        yield return new WaitForSeconds(delay);

        float originalSpeed = CharAnimator.speed;
        float t = originalSpeed;
        // If the animator is already at or below the default, the loop is skipped and the speed
        // jumps straight to the default.
        while (t > DefaultAnimationSpeed)
        {
            CharAnimator.speed = t;
            yield return null;
            t -= Time.deltaTime * speed;
        }

        CharAnimator.speed = DefaultAnimationSpeed;
    }
}
