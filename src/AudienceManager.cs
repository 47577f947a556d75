/*
 * Seats and animates the crowd around the battle map and drives its cheering sound.
 * InitializeAudience sets up the throne for a royalty member or the emperor, maps the excitement
 * level to a cheer clip and a per-seat fill chance, then has CreateAvailableSeats lay out jittered
 * seat rows and FillSeats spawn members into them. StartCheer adds seconds to a countdown that
 * CheeringOnGoing runs down frame by frame before fading the sound and the crowd out. Both rely on
 * the cheer fields and on the clip length set in InitializeAudience. Only one instance is kept,
 * reachable through the static instance field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using Random = UnityEngine.Random;

public class AudienceManager : MonoBehaviour
{
    /// <summary>
    /// Members are drawn at random from these three pools; royalty picks outside Endless mode skip
    /// IDs of bosses already fought.
    /// </summary>
    public List<AudienceCharacterDetails> PotentialAudienceCharacters = new List<AudienceCharacterDetails>();
    public List<AudienceCharacterDetails> PotentialAudienceCharactersRare = new List<AudienceCharacterDetails>();
    public List<AudienceCharacterDetails> PotentialAudienceCharactersRoyalty = new List<AudienceCharacterDetails>();

    public static AudienceManager instance;

    public GameObject AudienceCharacterPrefab;
    public Transform AudienceParent;

    public AudioSource AudienceSounds;
    public float AudienceVolumeMultiplier;
    public float AudienceTargetVolume;

    /// <summary>
    /// Seat positions laid out by CreateAvailableSeats; this class only ever appends to the list.
    /// </summary>
    public List<Vector2> AvailableAudienceSeats = new List<Vector2>();
    /// <summary>
    /// Non-royalty members only; cheering and the three-member minimum count this list.
    /// </summary>
    public List<AudienceCharacter> SpawnedAudience = new List<AudienceCharacter>();

    private Coroutine OnGoingCheer;
    /// <summary>
    /// Seconds of cheering still queued; StartCheer adds to it and CheeringOnGoing runs it down.
    /// </summary>
    private float OnGoingCheerDuration;
    private float OnGoingCheerIntensity;

    private Coroutine OnGoingCheerFadeOut;
    private float CheerClipLength;
    /// <summary>
    /// How far into the cheer clip the queued cheering reaches, random start offset included;
    /// StartCheer budgets against it and FadeOutCheerSounds resets it.
    /// </summary>
    private float OnGoingCheerTotalDuration;

    private void Awake()
    {
        // Keeps the first instance; a later one destroys its whole GameObject before it can
        // overwrite instance.
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
    }

    public Animator ThroneAnimator;
    public float EmperorCurrentDelayToNextIdleAnimation = 0f;

    public void SpawnAudienceMember(Vector2 pos, bool Royalty = false)
    {
        AudienceCharacterDetails GetRoyalty()
        {
            AudienceCharacterDetails royaltyGet;
            // Stays empty in Endless mode, so there the first pick is always accepted.
            List<int> bossesForMode = new List<int>();
            
            if (ProgressManager.instance.GameMode != GameMode.Endless)
            {
                bossesForMode.AddRange(ProgressManager.instance.BossesFought);
            }
            
            

            // Up to 50 random picks that skip bosses already fought; after that a warning is
            // logged and any royalty entry is returned, fought or not. The list must not be empty.
            var antiInfinitLoop = 0;
            while (true)
            {
                if (antiInfinitLoop >= 50)
                {
                    Debug.LogWarning("!!! ISSUE WITH PICKING ROYALTY AUDIENCE");
                    break;
                }
                royaltyGet = PotentialAudienceCharactersRoyalty[
                    UnityEngine.Random.Range(0, PotentialAudienceCharactersRoyalty.Count)];
                if (!bossesForMode.Contains(royaltyGet.AudienceID))
                {
                    return royaltyGet;
                }
                else
                {
                    antiInfinitLoop++;
                }
            }

            return PotentialAudienceCharactersRoyalty[
                UnityEngine.Random.Range(0, PotentialAudienceCharactersRoyalty.Count)];
        }

        GameObject ob = Instantiate(AudienceCharacterPrefab, pos, Quaternion.identity, AudienceParent);
        AudienceCharacter aud = ob.GetComponent<AudienceCharacter>();

        AudienceCharacterDetails potentialCharacter = null;

        // Royalty also raises the throne and stays out of SpawnedAudience.
        if (Royalty)
        {
            potentialCharacter = GetRoyalty();
            SpawnThroneForRoyalty(pos);
        }
        else if (UnityEngine.Random.value < GlobalVariables.ChanceToSpawnRareAudienceMember)
        {
            // Rare members come at the rate GlobalVariables.ChanceToSpawnRareAudienceMember sets,
            // the rest from the common pool.
            potentialCharacter =
                PotentialAudienceCharactersRare[UnityEngine.Random.Range(0, PotentialAudienceCharactersRare.Count)];
        }
        else
        {
            potentialCharacter = PotentialAudienceCharacters[UnityEngine.Random.Range(0, PotentialAudienceCharacters.Count)];
        }

        aud.InitializeAudienceMember(potentialCharacter);

        if (!Royalty)
        {
            SpawnedAudience.Add(aud);
        }
    }

    public void InitializeAudience(float ExcitementLevel, Vector2 SpawnRoyaltyLocation)
    {
        //SET THRONE FOR ROYALTY
        if (SpawnRoyaltyLocation != Vector2.zero)
        {
            // Boss fights always get the emperor; elsewhere he replaces the royalty member at a
            // set chance.
            if (ProgressManager.instance.CurrentMapNodeType == MapDotType.BossFight ||
                UnityEngine.Random.value < GlobalVariables.ChanceForEmperorToReplaceRoyalty)
            {
                SpawnEmperorAsRoyalty(SpawnRoyaltyLocation);
            }
            else
            {
                SpawnAudienceMember(SpawnRoyaltyLocation, true);
            }
        }
        else
        {
            // Vector2.zero means no royalty seat, so the throne is hidden. The throne is handled
            // before the ShowAudience check, so it is set up even with the crowd turned off.
            ThroneAnimator.gameObject.SetActive(false);
        }

        //IF THE AUDIENCE IS NOT NEEDED, DO NOT INITIALIZE ANYTHING
        if (PlayerPreferences.instance.ShowAudience == false || ExcitementLevel < 0)
            return;

        //MAX CHEER
        ExcitementLevel = UnityEngine.Mathf.Lerp(0.05f, 1f, ExcitementLevel);

        // Volume starts at 0 so FadeInCheerSounds can raise it toward 0.7 of the effects volume.
        AudienceVolumeMultiplier = 0.7f;
        AudienceSounds.volume = 0f;

        // Excitement 0.5 became 0.525 above; with 4 clips that gives floor(2.1) = 2, while
        // excitement 1 gives 4, clamped to the last index 3. AudienceCheers must not be empty.
        int audienceID = Mathf.Clamp(Mathf.FloorToInt(ExcitementLevel * AudioManager.instance.AudienceCheers.Count), 0,
            AudioManager.instance.AudienceCheers.Count - 1);
        AudienceSounds.clip = AudioManager.instance.AudienceCheers[audienceID];

        // StartCheer budgets every cheer against this length.
        CheerClipLength = AudienceSounds.clip.length;

        //CREATE AVAILABLE SEATS
        bool includeRight = BattleMapManager.instance.SpawnAudience_Right;
        bool includeLeft = BattleMapManager.instance.SpawnAudience_Left;
        bool includeTop = BattleMapManager.instance.SpawnAudience_Top;

        CreateAvailableSeats(includeRight, includeLeft, includeTop);

        //FILL UP ALL SEATS
        if (AvailableAudienceSeats.Count > 0)
            FillSeats(ExcitementLevel);
    }

    public void SpawnThroneForRoyalty(Vector2 SpawnRoyaltyLocation)
    {
        // Royalty and emperor use different animator ids and different offsets below the seat.
        ThroneAnimator.SetInteger("id", 2);
        ThroneAnimator.transform.position = SpawnRoyaltyLocation + Vector2.down * 0.16f;
        ThroneAnimator.gameObject.SetActive(true);
    }

    public void SpawnEmperorAsRoyalty(Vector2 SpawnRoyaltyLocation)
    {
        // Guards against the unset default, the same value InitializeAudience treats as no throne.
        if (SpawnRoyaltyLocation == Vector2.zero)
        {
            Debug.LogWarning("!!! Emperor spawn location was not specified");
            return;
        }

        ThroneAnimator.SetInteger("id", 1);
        ThroneAnimator.transform.position = SpawnRoyaltyLocation + Vector2.down * 0.25f;
        ThroneAnimator.gameObject.SetActive(true);

        // The idle loop has no exit condition, so it runs until Unity stops this component's
        // coroutines.
        StartCoroutine(EmperorIdleAnimation());

        // Only in the second tournament level's boss fight in Traditional mode does a one-off
        // taunt show, 3.5 s later.
        if ((ProgressManager.instance.CurrentMapNodeType == MapDotType.BossFight) &&
            ProgressManager.instance.CurrentTournamentLevel == 2 && 
            ProgressManager.instance.GameMode == GameMode.Traditional)
        {
           
                string text = "<wave>" + LocalizationManager.GetTranslation("TAUNTS/Emperor_SecondBoss_0");
                StartCoroutine(DelayTaunt(3.5f, text));
           
        }
    }

    public void PlayEmperorAnimation(string text)
    {
        ThroneAnimator.SetTrigger(text);
    }

    public IEnumerator EmperorIdleAnimation()
    {
        // The first idle animation comes after 10 s, later ones every 5 to 15 s.
        EmperorCurrentDelayToNextIdleAnimation = 10f;
        while (true)
        {
            yield return new WaitForSeconds(EmperorCurrentDelayToNextIdleAnimation);

            PlayEmperorAnimation("anim2"); //anim2 is the idle animation

            EmperorCurrentDelayToNextIdleAnimation = UnityEngine.Random.Range(5f, 15f);

            {
                // From turn 9 on, a bored taunt may follow each idle animation, at a chance that
                // grows in step with the turn number, and only while GameShouldEnd is 0.
                if (TurnHandler.instance.TurnNumber > 8)
                {
                    if (UnityEngine.Random.value <
                        TurnHandler.instance.TurnNumber * GlobalVariables.TauntChanceFromEmperorAsViewerMultipliedByTurnNumber)
                    {
                        if (TurnHandler.instance.GameShouldEnd == 0)
                        {
                            // Integer Random.Range excludes its upper bound, so the keys end in 0
                            // to 9.
                            string text = "<wave>" + LocalizationManager.GetTranslation("TAUNTS/Emperor_Bored_" +
                                                                                       Random.Range(0, 10).ToString());
                            TextTaunts.instance.ShowTaunt(Camera.main.WorldToScreenPoint(ThroneAnimator.transform.position),
                                Vector2.right * 10, text, TextTaunts.instance.GetDefaultColorForTauntType(TauntType.Emperor),
                                0.7f, 5f, 1);
                        }
                    }
                }
            }
        }
    }


    /// <summary>
    /// Seats are appended without clearing earlier ones; yMin and yMax serve as the random 0.7 to
    /// 1.1 gap between neighbours along every row and column.
    /// </summary>
    public void CreateAvailableSeats(bool IncludeRight = true, bool IncludeLeft = true, bool IncludeTop = true)
    {
        //ADD TOP AVAILABLE SEATS
        float yMin = 0.7f;
        float yMax = 1.1f;

        if (IncludeTop)
        {
            float startX = 1.0f;
            float endX = 8.0f;

            // Four rows at y 13.7, 14.0, 14.3 and 14.6; each starts 0 to 0.45 past x 1.0, and odd
            // rows a further 0.5, so neighbouring rows stagger. Seats stop before x 8.
            for (int i = 0; i < 4; i++)
            {
                float startY = 13.7f + 0.3f * i;
                float X = startX;
                X += Random.Range(0f, 0.45f);

                if (i % 2 == 1) X += 0.5f;

                while (X < endX)
                {
                    AvailableAudienceSeats.Add(new Vector2(X, startY));

                    X += Random.Range(yMin, yMax);
                }
            }
        }

        if (IncludeLeft)
        {
            float startY = 1.3f;
            float endY = 11.7f;

            // Four columns at x -1.65, -1.95, -2.25 and -2.55, each starting 0.2 higher than the
            // last and also ending 0.2 higher, since endY grows after every column.
            for (int i = 0; i < 4; i++)
            {
                float X = -1.65f - 0.3f * i;
                float Y = startY + i * 0.2f;
                Y += Random.Range(0f, 0.45f);

                if (i % 2 == 1) Y += 0.5f;

                while (Y < endY)
                {
                    AvailableAudienceSeats.Add(new Vector2(X, Y));

                    Y += Random.Range(yMin, yMax);
                }

                endY += 0.2f;
            }
        }

        if (IncludeRight)
        {
            float startY = 1.3f;
            float endY = 11.7f;

            // Mirror of the left side, with columns at x 10.65 to 11.55 and the same vertical
            // offsets.
            for (int i = 0; i < 4; i++)
            {
                float X = 10.65f + 0.3f * i;
                float Y = startY + i * 0.2f;
                Y += Random.Range(0f, 0.45f);

                if (i % 2 == 1) Y += 0.5f;

                while (Y < endY)
                {
                    AvailableAudienceSeats.Add(new Vector2(X, Y));

                    Y += Random.Range(yMin, yMax);
                }

                endY += 0.2f;
            }
        }
    }

    /// <summary>
    /// chance is the per-seat spawn probability; InitializeAudience passes the lerped excitement,
    /// which is never below 0.05.
    /// </summary>
    public void FillSeats(float chance)
    {
        int minimumSeats = 3;
        foreach (var seat in AvailableAudienceSeats)
        {
            if (Random.value < chance)
            {
                SpawnAudienceMember(seat);
            }
        }

        if (chance > 0 && SpawnedAudience.Count < minimumSeats)
        {
            //make sure we have a minimum amount of audience to fullfill minimum
            List<Vector2> alreadyPicked = new List<Vector2>();
            // Tops up to three members with random seats not yet picked in this loop; it ends only
            // once three members exist, so the seat list must offer enough distinct seats.
            while (SpawnedAudience.Count < minimumSeats)
            {
                Vector2 picked = AvailableAudienceSeats[Random.Range(0, AvailableAudienceSeats.Count)];
                if (alreadyPicked.Contains(picked)) continue;

                SpawnAudienceMember(picked);

                alreadyPicked.Add(picked);
            }
        }
    }

    public void StartCheer(float intensity, float duration)
    {
        //dont play if there's no audience
        if (SpawnedAudience.Count <= 0)
            return;

        //MAKE SURE THERE'S NO MORE THAN HALF OF CHEERING TIME, LEAVE THE REST FOR A FADEOUT
        if (OnGoingCheerTotalDuration + duration > CheerClipLength * 0.5f)
        {
            // With a 20 s clip and nothing queued, a 12 s cheer exceeds 10 s and becomes 6 s.
            duration *= 0.5f;
        }

        // Keeps 2.5 s of clip spare after all queued cheering: here 20 - 0 - 2.5 = 17.5, so the 6
        // s stay.
        duration = Mathf.Clamp(duration, 0f, CheerClipLength - OnGoingCheerTotalDuration - 2.5f);

        //ADD TO A CHECK THAT CHECKS LONGEST DURATION HAPPENING, USED TO START A FADEOUT
        OnGoingCheerDuration += duration;
        // The first value counts down; the second only grows until a fade-out resets it.
        OnGoingCheerTotalDuration += duration;

        //ADJUST ANIMATION SPEED OF CHARACTER ANIMATIONS
        foreach (var aud in SpawnedAudience)
        {
            // Speed only rises when the new intensity beats OnGoingCheerIntensity, which
            // CheeringOnGoing resets to 0; every member vibrates regardless.
            if (intensity > OnGoingCheerIntensity) aud.AdjustAnimationSpeed(intensity);

            aud.ToggleVibrate(1f);
        }

        // If a cheer is already running, only its countdown is extended and the sound keeps
        // playing.
        if (OnGoingCheer == null)
        {
            OnGoingCheer = StartCoroutine(CheeringOnGoing());

            if (OnGoingCheerFadeOut != null)
            {
                // A cheer during a fade-out cancels it and fades back in from the current volume
                // and clip position.
                StopCoroutine(OnGoingCheerFadeOut);
                OnGoingCheerFadeOut = null;
            }
            else
            {
                // Short cheers start the clip 5 to 25 percent in, and that offset counts toward
                // the total so later clamps still leave room.
                if (duration < 2.8f * GlobalVariables.CheeringDurationMultiplier)
                {
                    //sometimes, start the audio on a random point
                    float randomStart = CheerClipLength * Random.Range(0.05f, 0.25f);
                    OnGoingCheerTotalDuration += randomStart;
                    AudienceSounds.time = randomStart;
                }
            }

            //PLAY FADE IN OF SOUNDS
            StartCoroutine(FadeInCheerSounds());
        }
    }

    public void UpdateAudienceTargetVolume()
    {
        // The effects volume scaled by the multiplier, which InitializeAudience sets to 0.7.
        AudienceTargetVolume = AudioManager.instance.GetCurrentEffectsVolume() * AudienceVolumeMultiplier;
    }

    private IEnumerator FadeInCheerSounds()
    {
        if (AudienceSounds.isPlaying == false)
            AudienceSounds.Play();

        UpdateAudienceTargetVolume();
        // Volume rises by 0.85 to 1.25 per second, so a 0.7 target takes about 0.56 to 0.82 s; the
        // target is read once, before the loop.
        float RandomFadeInMultiplier = Random.Range(0.85f, 1.25f);
        while (AudienceSounds.volume < AudienceTargetVolume)
        {
            AudienceSounds.volume += Time.deltaTime * RandomFadeInMultiplier;
            yield return null;
        }
    }

    private IEnumerator FadeOutCheerSounds()
    {
        // Zeroes the clip budget at once, so a cheer started during the fade is budgeted from a
        // fresh start.
        OnGoingCheerTotalDuration = 0f;
        // Volume falls by 0.05 to 0.175 per second, so from 0.7 the fade takes 4 to 14 s.
        float RandomFadeOutMultiplier = Random.Range(0.05f, 0.175f);
        while (AudienceSounds.volume > 0f)
        {
            AudienceSounds.volume -= Time.deltaTime * RandomFadeOutMultiplier;
            yield return null;
        }

        // Stops the clip only once it is silent, then frees the handle so StartCheer no longer
        // finds a fade to cancel.
        AudienceSounds.Stop();
        OnGoingCheerFadeOut = null;
    }

    private IEnumerator CheeringOnGoing()
    {
        //YIELD WHILE LONGEST DURATION IS GREATER THAN 0
        while (OnGoingCheerDuration > 0)
        {
            // Frame time runs the queued seconds down; time that StartCheer adds meanwhile extends
            // the wait.
            OnGoingCheerDuration -= Time.deltaTime;
            yield return null;
        }

        //STOP CHEERING WITH FADE OUT.
        OnGoingCheerFadeOut = StartCoroutine(FadeOutCheerSounds());
        foreach (var aud in SpawnedAudience)
        {
            // Each member gets its own random values for fading its cheer.
            aud.FadeAwayCheering(Random.Range(0f, 0.5f), Random.Range(3f, 8f));
        }

        // Cleared so that the next StartCheer begins a new countdown and fade-in.
        OnGoingCheer = null;
        OnGoingCheerDuration = 0f;
        OnGoingCheerIntensity = 0f;
    }

    private IEnumerator DelayTaunt(float delay, string taunt)
    {
        yield return new WaitForSeconds(delay);
        // Placed at the throne's screen position, so the throne must already be set up by
        // SpawnEmperorAsRoyalty.
        TextTaunts.instance.ShowTaunt(Camera.main.WorldToScreenPoint(ThroneAnimator.transform.position),
            Vector2.right * 10, taunt, TextTaunts.instance.GetDefaultColorForTauntType(TauntType.Emperor), 0.7f, 8f, 1);
    }
}
