/*
 * Plays the game's sound effects and music through two AudioSources on one scene instance, which
 * other code reaches through the static instance field. Callers name a sound with a string key.
 * PlayEffect maps that key to an inspector-assigned clip, or to a random or indexed entry of a
 * clip list, plus a per-sound base volume, and fires it as a one-shot on EffectPlayer. PlayMusic
 * swaps the clip on MusicPlayer and fades it in with DOTween to a level built from
 * PlayerPreferences, MusicIsLowered and LoweredMusicLevel. Map music rotates itself through a
 * coroutine whose handle sits in OnGoingTrackSwitch, and the Options and Get methods turn stored
 * volume settings into source levels and fade targets.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Clip fields are filled in the inspector; PlayEffect and PlayMusic only read them, so a missing
/// assignment surfaces at play time as a logged empty-clip message or an index exception.
/// </summary>
public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to run Awake; later instances destroy their own GameObject, so
    /// this points at the surviving one.
    /// </summary>
    public static AudioManager instance;

    /// <summary>
    /// Every effect shares this source through PlayOneShot, so its volume scales all effects at
    /// once and stopping it silences every overlapping effect.
    /// </summary>
    public AudioSource EffectPlayer;
    /// <summary>
    /// Holds one looping-or-not music clip at a time; PlayMusic replaces its clip and restarts
    /// playback, so starting a new track cuts the old one instead of crossfading.
    /// </summary>
    public AudioSource MusicPlayer;

    public AudioClip LevelUp;
    public AudioClip LevelUpEnd;


    public List<AudioClip> AudienceCheers;
    public List<AudioClip> Unit_Appear;
    public List<AudioClip> Unit_Death;

    public List<AudioClip> BarrelPush;
    public List<AudioClip> Impact_Minor;
    public List<AudioClip> Impact_Moderate;
    public List<AudioClip> Impact_Major;
    public List<AudioClip> Impact_Block;
    public List<AudioClip> Impact_Object;
    public List<AudioClip> Impact_Knockback_Minor;
    public List<AudioClip> Impact_Knockback_Moderate;
    public List<AudioClip> Impact_Knockback_Major;
    public List<AudioClip> Knockback;

    public List<AudioClip> DynamicTile_Enter_Fire;
    public List<AudioClip> DynamicTile_Enter_Spikes;
    public List<AudioClip> DynamicTile_Enter_Acid;
    public List<AudioClip> DynamicTile_Enter_Tornado;
    public List<AudioClip> DynamicTile_Appear_Fire;
    public List<AudioClip> DynamicTile_Appear_Spikes;
    public List<AudioClip> DynamicTile_Appear_Acid;
    public List<AudioClip> DynamicTile_Appear_Tornado;
    public List<AudioClip> DynamicTile_Appear_Wall;
    public List<AudioClip> DynamicTile_Appear_Water;
    public List<AudioClip> DynamicTile_Appear_Smoke;
    public List<AudioClip> DynamicTile_Appear_Ice;
    public List<AudioClip> DynamicTile_Disappear;
    public List<AudioClip> DynamicTile_FireSizzles;

    public List<AudioClip> DynamicTile_Move;

    public AudioClip Critical;
    public AudioClip ChargeGained;
    public AudioClip BarrelDestruction_EXP;
    public AudioClip BarrelDestruction_Fire;
    public AudioClip BarrelDestruction_Mystery;
    public AudioClip BarrelDestruction_Debuff;
    public AudioClip BarrelDestruction_KB;
    public AudioClip AnimalCageDestruction;
    public AudioClip Buff_General;
    public AudioClip Buff_Holy;
    public AudioClip Buff_Berserk;
    public AudioClip Buff_Shielded;
    public AudioClip Buff_Ambush;
    public AudioClip Debuff_General;
    public AudioClip Debuff_Fire;
    public AudioClip Debuff_Poison;
    public AudioClip Debuff_Rooted;
    public AudioClip Debuff_Bleeding;
    public AudioClip Debuff_Bleeding_Activation;
    public AudioClip Debuff_Petrified;
    public List<AudioClip> SkillButton_Hover;
    public List<AudioClip> SkillButton_Activate;
    public List<AudioClip> SkillButton_Clear;

    public AudioClip PassTurn;
    public AudioClip JumpLanding;

    public List<AudioClip> Movement_Normal;
    /// <summary>
    /// Indexed by direction in PlayEffect: entry 0 is left, 1 up, 2 right, 3 down, so the list
    /// needs at least four clips in that order.
    /// </summary>
    public List<AudioClip> TargetSelector;

    public AudioClip BattleEnds;
    public AudioClip BattleVictory;
    public AudioClip BattleDefeat;
    public AudioClip BattleTie;
    public AudioClip BattleIntroGate;
    public AudioClip BattleIntroDrums;
    public AudioClip BattleIntroFight;

    /// <summary>
    /// Beam, Missile and the element lists below are read by fixed index in PlayEffect, so each
    /// list must hold at least as many clips as its highest key suffix plus one: six for most,
    /// seven for Holy and Explosion, twelve for Special.
    /// </summary>
    [Space]
    public List<AudioClip> Beam;
    [Space]
    public List<AudioClip> Missile;

    public List<AudioClip> Fire;
    public List<AudioClip> Arcane;
    public List<AudioClip> Lightning;
    public List<AudioClip> Holy;
    public List<AudioClip> Dark;
    public List<AudioClip> Buff;
    public List<AudioClip> Debuff;
    public List<AudioClip> Blood;
    public List<AudioClip> Acid;
    public List<AudioClip> Explosion;
    public List<AudioClip> Summon;
    public List<AudioClip> Water;
    public List<AudioClip> Ice;
    public List<AudioClip> Wind;
    public List<AudioClip> Magic;
    public List<AudioClip> Special;
    public List<AudioClip> Device;
    public List<AudioClip> Nature;
    public List<AudioClip> Armor;
    public List<AudioClip> Drink;

    [Space]
    public List<AudioClip> UI_Click;
    public AudioClip UI_ToggleOn;
    public AudioClip UI_ToggleOff;
    public AudioClip UI_Slider;
    public AudioClip UI_Back;
    public AudioClip Tooltip_Open;
    public AudioClip UI_Error;
    public AudioClip UI_Notification;
    public AudioClip TransitionIn, TransitionOut;

    public List<AudioClip> UI_ButtonHover_On;
    public AudioClip UI_ButtonHover_Off;
    public AudioClip Tutorial_Appear;
    public AudioClip Tutorial_Disappear;
    public AudioClip NPC_Appear;
    public AudioClip NPC_Disappear;
    public List<AudioClip> NPC_Text;
    [Space]
    public List<AudioClip> MapEvent_Open;
    public List<AudioClip> MapEvent_PickChoise;
    public List<AudioClip> Buy;
    public List<AudioClip> Sell;
    public List<AudioClip> MoveItem;
    public List<AudioClip> MoveCharPortrait;
    public List<AudioClip> MapNode_MoveTo;
    public List<AudioClip> UseItem_Potion;
    public List<AudioClip> UseItem_Book;
    public List<AudioClip> UseItem_BookLearnSkill;

    public List<AudioClip> Footsteps_Map;

    public List<AudioClip> Levelup_PickItem;
    public AudioClip Levelup_OpenMenu;
    public AudioClip Levelup_SkipItem;

    public AudioClip ActivateConsumableUseMode;
    public AudioClip MapEvent_Close;

    public AudioClip MapNode_OpenShop;
    public AudioClip MapNode_OpenBattlePreview;
    public AudioClip MapNode_OpenTreasure;
    public AudioClip MapNode_Close;
    public AudioClip EnterBattle;

    public AudioClip InventoryOpen;
    public AudioClip InventoryClose;
    public AudioClip InventoryExtraDetailsOpen;
    public AudioClip InventoryExtraDetailsClose;

    public AudioClip RerollShop;
    public AudioClip ForgetSkill;
    public AudioClip RetireCharacter;

    public AudioClip ExtraChallenge_On;
    public AudioClip ExtraChallenge_Off;

    public AudioClip WinGame;
    public AudioClip LoseGame;

    public AudioClip CelebrateNewTournamentLevel;
    public AudioClip CelebrateNewTournamentLevel_NoParticles;

    public List<AudioClip> UnlockFeature;

    public AudioClip Demo_EnterMenu;

    public List<AudioClip> Chest_Preview;
    public List<AudioClip> Chest_Unlock;
    public List<AudioClip> Chest_Pickup;
    /// <summary>
    /// Read by fixed index, with rarity bonus keys 2 to 5 mapped to entries 0 to 3, so four clips
    /// are needed.
    /// </summary>
    public List<AudioClip> Chest_RarityBonusSounds;
    public AudioClip Chest_Buildup;
    public AudioClip Chest_Open;
    public AudioClip Chest_SmokeFadeOut;
    public AudioClip Chest_ShowDiscoverOptions;
    public AudioClip Chest_HideDiscoverOptions;

    public List<AudioClip> BattleMusic;
    public List<AudioClip> BattleMusic_Boss;
    /// <summary>
    /// One entry is picked at random on every "Map" request, including each automatic rotation, so
    /// the same track can play twice in a row.
    /// </summary>
    public List<AudioClip> MapMusic;
    public List<AudioClip> EventMusic;
    public AudioClip MainMenuMusic;
    public AudioClip BattleMusic_FinalBoss;
    public AudioClip MapMusicBeforeFinalBoss;
    public AudioClip VictoryAmbiance;
    /// <summary>
    /// Handle of the running map-rotation coroutine, or null. PlayMusic stops it before choosing a
    /// new clip so that at most one rotation is pending.
    /// </summary>
    private Coroutine OnGoingTrackSwitch;

    /// <summary>
    /// Public so other code can read it; it is also written by ToggleMusicToBackground and reset to
    /// false by most PlayMusic branches, but the "Map" and "VictoryAmbiance" branches keep its
    /// current value.
    /// </summary>
    public bool MusicIsLowered;
    /// <summary>
    /// Fraction of the normal music level used while lowered; it is zero until Start sets it, so a
    /// lowered volume computed before Start comes out as zero.
    /// </summary>
    private float LoweredMusicLevel;

    /// <summary>
    /// A second AudioManager entering the scene destroys itself, and the early return keeps it from
    /// overwriting instance.
    /// </summary>
    private void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
    }

    private void Start()
    {
        // With music at 0.8 and master at 0.5, a lowered level works out to 0.175 × 0.8 × 0.5 =
        // 0.07, against 0.4 when not lowered.
        LoweredMusicLevel = 0.175f;
    }

    /// <summary>
    /// Each call starts its own coroutine on this component, so several delayed effects can be
    /// pending at once and none can be cancelled individually.
    /// </summary>
    public void PlayEffectWithDelay(string effect, float delay, float volumemultiplier = 1)
    {
        StartCoroutine(PlayEffectAfterDelay(effect, delay, volumemultiplier));
    }

    /// <summary>
    /// WaitForSeconds runs on scaled time, so the delay stretches or freezes with Time.timeScale.
    /// </summary>
    private IEnumerator PlayEffectAfterDelay(string effect, float delay, float volumemultiplier = 1)
    {
        yield return new WaitForSeconds(delay);
        PlayEffect(effect, volumemultiplier);
    }

    // Effects are one-shots on the one EffectPlayer, so stopping it stops every effect still playing.
    public void StopEffect(string effect)
    {
        EffectPlayer.Stop();
    }

    /// <summary>
    /// The final one-shot volume is baseVolume × volumemultiplier, further scaled by
    /// EffectPlayer.volume. For example, "Critical" with a multiplier of 0.5 plays at 0.6 × 0.5 =
    /// 0.3 of the source level.
    /// </summary>
    public void PlayEffect(string effect, float volumemultiplier = 1)
    {
        // Starting clip at null lets an unmatched key fall through the switch to the log branch
        // instead of playing anything.
        AudioClip clip = null;
        // Cases that do not set baseVolume play at full base level, 1.
        float baseVolume = 1;

        // Keys match exactly and case-sensitively, so "levelup" works but "LevelUp" falls through
        // to the empty-clip log.
        switch (effect)
        {
            case "levelup": clip = LevelUp; baseVolume = 1; break;
            case "levelupend": clip = LevelUpEnd; baseVolume = 1; break;
            case "Critical": clip = Critical; baseVolume = 0.6f; break;
            case "ChargeGained": clip = ChargeGained; baseVolume = 0.25f; break;
            // The multiplier is folded into baseVolume here and applied again at play time, so a
            // multiplier of 0.5 gives 0.15 × 0.5 × 0.5 = 0.0375.
            case "JumpLanding": clip = JumpLanding; baseVolume = 0.15f * volumemultiplier; break;
            // Random.Range with int bounds excludes the upper bound, so the index runs from 0 to
            // Count − 1. An empty list gives index 0 and throws on access rather than logging.
            case "Knockback": clip = Knockback[UnityEngine.Random.Range(0, Knockback.Count)]; baseVolume = 0.3f; break;
            case "Unit_Appear": clip = Unit_Appear[UnityEngine.Random.Range(0, Unit_Appear.Count)]; baseVolume = 0.1f; break;
            case "Unit_Death": clip = Unit_Death[UnityEngine.Random.Range(0, Unit_Death.Count)]; baseVolume = 0.4f; break;

            case "Impact_Minor": clip = Impact_Minor[UnityEngine.Random.Range(0, Impact_Minor.Count)]; baseVolume = 0.7f; break;
            case "Impact_Moderate": clip = Impact_Moderate[UnityEngine.Random.Range(0, Impact_Moderate.Count)]; baseVolume = 0.85f; break;
            // No baseVolume here, so the major impact plays at 1, above the 0.7 and 0.85 used for
            // minor and moderate.
            case "Impact_Major": clip = Impact_Major[UnityEngine.Random.Range(0, Impact_Major.Count)]; break;
            case "Impact_Block": clip = Impact_Block[UnityEngine.Random.Range(0, Impact_Block.Count)]; baseVolume = 0.6f; break;
            case "Impact_Object": clip = Impact_Object[UnityEngine.Random.Range(0, Impact_Object.Count)]; baseVolume = 0.85f; break;

            case "Impact_Knockback_Minor": clip = Impact_Knockback_Minor[UnityEngine.Random.Range(0, Impact_Knockback_Minor.Count)]; baseVolume = 0.7f; break;
            case "Impact_Knockback_Moderate": clip = Impact_Knockback_Moderate[UnityEngine.Random.Range(0, Impact_Knockback_Moderate.Count)]; baseVolume = 0.85f; break;
            case "Impact_Knockback_Major": clip = Impact_Knockback_Major[UnityEngine.Random.Range(0, Impact_Knockback_Major.Count)]; break;

            case "DynamicTile_Enter_Fire": clip = DynamicTile_Enter_Fire[UnityEngine.Random.Range(0, DynamicTile_Enter_Fire.Count)]; baseVolume = 0.7f; break;
            case "DynamicTile_Enter_Acid": clip = DynamicTile_Enter_Acid[UnityEngine.Random.Range(0, DynamicTile_Enter_Acid.Count)]; break;
            case "DynamicTile_Enter_Spikes": clip = DynamicTile_Enter_Spikes[UnityEngine.Random.Range(0, DynamicTile_Enter_Spikes.Count)]; break;
            case "DynamicTile_Enter_Tornado": clip = DynamicTile_Enter_Tornado[UnityEngine.Random.Range(0, DynamicTile_Enter_Tornado.Count)]; baseVolume = 0.6f; break;

            case "DynamicTile_Appear_Fire": clip = DynamicTile_Appear_Fire[UnityEngine.Random.Range(0, DynamicTile_Appear_Fire.Count)]; baseVolume = 0.4f; break;
            case "DynamicTile_Appear_Acid": clip = DynamicTile_Enter_Acid[UnityEngine.Random.Range(0, DynamicTile_Enter_Acid.Count)]; baseVolume = 0.35f; break;
            case "DynamicTile_Appear_Spikes": clip = DynamicTile_Appear_Spikes[UnityEngine.Random.Range(0, DynamicTile_Appear_Spikes.Count)]; baseVolume = 0.7f; break;
            case "DynamicTile_Appear_Tornado": clip = DynamicTile_Appear_Tornado[UnityEngine.Random.Range(0, DynamicTile_Appear_Tornado.Count)]; baseVolume = 0.25f; break;
            case "DynamicTile_Appear_Wall": clip = DynamicTile_Appear_Wall[UnityEngine.Random.Range(0, DynamicTile_Appear_Wall.Count)]; baseVolume = 0.5f; break;
            case "DynamicTile_Appear_Smoke": clip = DynamicTile_Appear_Smoke[UnityEngine.Random.Range(0, DynamicTile_Appear_Smoke.Count)]; baseVolume = 0.5f; break;
            case "DynamicTile_Appear_Water": clip = DynamicTile_Appear_Water[UnityEngine.Random.Range(0, DynamicTile_Appear_Water.Count)]; baseVolume = 0.2f; break;
            case "DynamicTile_Appear_Ice": clip = DynamicTile_Appear_Ice[UnityEngine.Random.Range(0, DynamicTile_Appear_Ice.Count)]; baseVolume = 0.5f; break;

            case "DynamicTile_Disappear": clip = DynamicTile_Disappear[UnityEngine.Random.Range(0, DynamicTile_Disappear.Count)]; baseVolume = 0.35f; break;
            case "DynamicTile_FireSizzles": clip = DynamicTile_FireSizzles[UnityEngine.Random.Range(0, DynamicTile_FireSizzles.Count)]; baseVolume = 0.5f; break;

            case "DynamicTile_Move": clip = DynamicTile_Move[UnityEngine.Random.Range(0, DynamicTile_Move.Count)]; baseVolume = 0.4f; break;

            case "Buff_General": clip = Buff_General; baseVolume = 0.35f; break;
            case "Buff_Holy": clip = Buff_Holy; break;
            case "Buff_Berserk": clip = Buff_Berserk; break;
            case "Buff_Shielded": clip = Buff_Shielded; break;
            case "Buff_Ambush": clip = Buff_Ambush; break;

            case "Debuff_General": clip = Debuff_General; baseVolume = 0.35f; break;
            case "Debuff_Fire": clip = Debuff_Fire; baseVolume = 0.8f; break;
            case "Debuff_Poison": clip = Debuff_Poison; break;
            case "Debuff_Rooted": clip = Debuff_Rooted; baseVolume = 0.4f; break;
            case "Debuff_Bleeding": clip = Debuff_Bleeding; break;
            case "Debuff_Bleeding_Activation": clip = Debuff_Bleeding_Activation; break;
            case "Debuff_Petrified": clip = Debuff_Petrified; baseVolume = 0.8f; break;

            case "Movement_Normal": clip = Movement_Normal[UnityEngine.Random.Range(0, Movement_Normal.Count)]; baseVolume = 0.3f; break;

            // The four direction keys pick fixed entries, while the random key below draws from
            // the whole list, all at the same quiet 0.12 level.
            case "TargetSelector_Left": clip = TargetSelector[0]; baseVolume = 0.12f; break;
            case "TargetSelector_Up": clip = TargetSelector[1]; baseVolume = 0.12f; break;
            case "TargetSelector_Right": clip = TargetSelector[2]; baseVolume = 0.12f; break;
            case "TargetSelector_Down": clip = TargetSelector[3]; baseVolume = 0.12f; break;
            case "TargetSelector_Random": clip = TargetSelector[UnityEngine.Random.Range(0, TargetSelector.Count)]; baseVolume = 0.12f; break;

            // At 0.0375 this is the quietest base level in the switch, so a hover sound stays
            // faint even when triggered many times in quick succession.
            case "SkillButton_Hover": clip = SkillButton_Hover[UnityEngine.Random.Range(0, SkillButton_Hover.Count)]; baseVolume = 0.0375f; break;
            case "SkillButton_Activate": clip = SkillButton_Activate[UnityEngine.Random.Range(0, SkillButton_Activate.Count)]; baseVolume = 0.3f; break;
            case "SkillButton_Clear": clip = SkillButton_Clear[UnityEngine.Random.Range(0, SkillButton_Clear.Count)]; baseVolume = 0.15f; break;

            case "PassTurn": clip = PassTurn; baseVolume = 1; break;

            case "BarrelDestruction_EXP": clip = BarrelDestruction_EXP; break;
            case "BarrelDestruction_KB": clip = BarrelDestruction_KB; baseVolume = 0.65f; break;
            case "AnimalCageDestruction": clip = AnimalCageDestruction; baseVolume = 0.5f; break;
            case "BarrelDestruction_Fire": clip = BarrelDestruction_Fire; baseVolume = 0.85f; break;
            case "BarrelDestruction_Debuff": clip = BarrelDestruction_Debuff; break;
            case "BarrelDestruction_Mystery": clip = BarrelDestruction_Mystery; break;

            case "BattleEnds": clip = BattleEnds; baseVolume = 0.7f; break;
            case "BattleVictory": clip = BattleVictory; break;
            case "BattleDefeat": clip = BattleDefeat; break;
            case "BattleTie": clip = BattleTie; break;
            case "BattleIntroGate": clip = BattleIntroGate; baseVolume = 0.25f; break;
            case "BattleIntroDrums": clip = BattleIntroDrums; break;
            case "BattleIntroFight": clip = BattleIntroFight; break;

            // A suffix beyond the list's length throws ArgumentOutOfRangeException, while a list
            // entry left empty in the inspector yields a null clip and only a log line.
            case "Missile0": clip = Missile[0]; break;
            case "Missile1": clip = Missile[1]; break;
            case "Missile2": clip = Missile[2]; break;
            case "Missile3": clip = Missile[3]; break;
            case "Missile4": clip = Missile[4]; break;
            case "Missile5": clip = Missile[5]; break;

            case "Beam0": clip = Beam[0]; break;
            case "Beam1": clip = Beam[1]; break;
            case "Beam2": clip = Beam[2]; break;
            case "Beam3": clip = Beam[3]; break;
            case "Beam4": clip = Beam[4]; break;
            case "Beam5": clip = Beam[5]; break;

            case "Debuff0": clip = Debuff[0]; break;
            case "Debuff1": clip = Debuff[1]; break;
            case "Debuff2": clip = Debuff[2]; break;
            case "Debuff3": clip = Debuff[3]; break;
            case "Debuff4": clip = Debuff[4]; break;
            case "Debuff5": clip = Debuff[5]; break;

            // Only the first entry of Buff has its own base level; the other Buff keys play at 1.
            case "Buff0": clip = Buff[0]; baseVolume = 0.8f; break;
            case "Buff1": clip = Buff[1]; break;
            case "Buff2": clip = Buff[2]; break;
            case "Buff3": clip = Buff[3]; break;
            case "Buff4": clip = Buff[4]; break;
            case "Buff5": clip = Buff[5]; break;

            case "Blood0": clip = Blood[0]; break;
            case "Blood1": clip = Blood[1]; break;
            case "Blood2": clip = Blood[2]; break;
            case "Blood3": clip = Blood[3]; break;
            case "Blood4": clip = Blood[4]; break;
            case "Blood5": clip = Blood[5]; break;

            case "Fire0": clip = Fire[0]; break;
            case "Fire1": clip = Fire[1]; break;
            case "Fire2": clip = Fire[2]; break;
            case "Fire3": clip = Fire[3]; break;
            case "Fire4": clip = Fire[4]; break;
            case "Fire5": clip = Fire[5]; break;

            case "Arcane0": clip = Arcane[0]; break;
            case "Arcane1": clip = Arcane[1]; break;
            case "Arcane2": clip = Arcane[2]; break;
            case "Arcane3": clip = Arcane[3]; break;
            case "Arcane4": clip = Arcane[4]; break;
            case "Arcane5": clip = Arcane[5]; break;

            case "Lightning0": clip = Lightning[0]; break;
            case "Lightning1": clip = Lightning[1]; break;
            case "Lightning2": clip = Lightning[2]; break;
            case "Lightning3": clip = Lightning[3]; break;
            case "Lightning4": clip = Lightning[4]; break;
            case "Lightning5": clip = Lightning[5]; break;

            case "Holy0": clip = Holy[0]; break;
            case "Holy1": clip = Holy[1]; break;
            case "Holy2": clip = Holy[2]; break;
            case "Holy3": clip = Holy[3]; break;
            case "Holy4": clip = Holy[4]; break;
            case "Holy5": clip = Holy[5]; break;
            case "Holy6": clip = Holy[6]; break;

            case "Dark0": clip = Dark[0]; break;
            case "Dark1": clip = Dark[1]; break;
            case "Dark2": clip = Dark[2]; break;
            case "Dark3": clip = Dark[3]; break;
            case "Dark4": clip = Dark[4]; break;
            case "Dark5": clip = Dark[5]; break;

            case "Acid0": clip = Acid[0]; break;
            case "Acid1": clip = Acid[1]; break;
            case "Acid2": clip = Acid[2]; break;
            case "Acid3": clip = Acid[3]; break;
            case "Acid4": clip = Acid[4]; break;
            case "Acid5": clip = Acid[5]; break;

            case "Explosion0": clip = Explosion[0]; break;
            case "Explosion1": clip = Explosion[1]; break;
            case "Explosion2": clip = Explosion[2]; break;
            case "Explosion3": clip = Explosion[3]; break;
            case "Explosion4": clip = Explosion[4]; break;
            case "Explosion5": clip = Explosion[5]; break;
            case "Explosion6": clip = Explosion[6]; break;

            case "Summon0": clip = Summon[0]; break;
            case "Summon1": clip = Summon[1]; break;
            case "Summon2": clip = Summon[2]; break;
            case "Summon3": clip = Summon[3]; break;
            case "Summon4": clip = Summon[4]; break;
            case "Summon5": clip = Summon[5]; break;

            case "Water0": clip = Water[0]; baseVolume = 0.85f; break;
            case "Water1": clip = Water[1]; break;
            case "Water2": clip = Water[2]; break;
            case "Water3": clip = Water[3]; break;
            case "Water4": clip = Water[4]; break;
            case "Water5": clip = Water[5]; break;

            case "Ice0": clip = Ice[0]; break;
            case "Ice1": clip = Ice[1]; break;
            case "Ice2": clip = Ice[2]; baseVolume = 0.3f; break;
            case "Ice3": clip = Ice[3]; break;
            case "Ice4": clip = Ice[4]; break;
            case "Ice5": clip = Ice[5]; break;

            case "Wind0": clip = Wind[0]; break;
            case "Wind1": clip = Wind[1]; break;
            case "Wind2": clip = Wind[2]; break;
            case "Wind3": clip = Wind[3]; break;
            case "Wind4": clip = Wind[4]; break;
            case "Wind5": clip = Wind[5]; baseVolume = 0.8f; break;

            case "Magic0": clip = Magic[0]; break;
            case "Magic1": clip = Magic[1]; break;
            case "Magic2": clip = Magic[2]; break;
            case "Magic3": clip = Magic[3]; break;
            case "Magic4": clip = Magic[4]; break;
            case "Magic5": clip = Magic[5]; break;

            case "Special0": clip = Special[0]; break;
            case "Special1": clip = Special[1]; break;
            case "Special2": clip = Special[2]; break;
            case "Special3": clip = Special[3]; break;
            case "Special4": clip = Special[4]; break;
            case "Special5": clip = Special[5]; break;
            case "Special6": clip = Special[6]; break;
            case "Special7": clip = Special[7]; break;
            case "Special8": clip = Special[8]; break;
            case "Special9": clip = Special[9]; break;
            case "Special10": clip = Special[10]; break;
            case "Special11": clip = Special[11]; break;

            case "Device0": clip = Device[0]; break;
            case "Device1": clip = Device[1]; break;
            case "Device2": clip = Device[2]; break;
            case "Device3": clip = Device[3]; break;
            case "Device4": clip = Device[4]; break;
            case "Device5": clip = Device[5]; break;

            case "Nature0": clip = Nature[0]; break;
            case "Nature1": clip = Nature[1]; break;
            case "Nature2": clip = Nature[2]; break;
            case "Nature3": clip = Nature[3]; break;
            case "Nature4": clip = Nature[4]; break;
            case "Nature5": clip = Nature[5]; break;

            case "Armor0": clip = Armor[0]; break;
            case "Drink0": clip = Drink[0]; break;

            case "UI_Click": clip = UI_Click[UnityEngine.Random.Range(0, UI_Click.Count)]; break;
            case "UI_Toggle_True": clip = UI_ToggleOn; baseVolume = 0.6f; break;
            case "UI_Toggle_False": clip = UI_ToggleOff; baseVolume = 0.3f; break;
            case "UI_Slider": clip = UI_Slider; baseVolume = 0.5f; break;
            case "UI_Back": clip = UI_Back; break;
            case "Tooltip_Open": clip = Tooltip_Open; baseVolume = 0.11f; break;
            case "UI_Error": clip = UI_Error; break;
            case "UI_Notification": clip = UI_Notification; break;
            case "TransitionIn": clip = TransitionIn; baseVolume = 0.6f; break;
            case "TransitionOut": clip = TransitionOut; baseVolume = 0.6f; break;
            case "UI_ButtonHover_On": clip = UI_ButtonHover_On[UnityEngine.Random.Range(0, UI_ButtonHover_On.Count)]; baseVolume = 0.18f; break;
            case "UI_ButtonHover_Off": clip = UI_ButtonHover_Off; baseVolume = 0.6f; break;
            case "Tutorial_Appear": clip = Tutorial_Appear; baseVolume = 0.3f; break;
            case "Tutorial_Disappear": clip = Tutorial_Disappear; baseVolume = 0.3f; break;
            case "NPC_Appear": clip = NPC_Appear; baseVolume = 0.6f; break;
            case "NPC_Disappear": clip = NPC_Disappear; baseVolume = 0.8f; break;
            case "NPC_Text": clip = NPC_Text[UnityEngine.Random.Range(0, NPC_Text.Count)]; baseVolume = 0.25f; break;

            case "MapEvent_Open": clip = MapEvent_Open[UnityEngine.Random.Range(0, MapEvent_Open.Count)]; break;
            case "MapEvent_PickChoise": clip = MapEvent_PickChoise[UnityEngine.Random.Range(0, MapEvent_PickChoise.Count)]; break;
            case "Buy": clip = Buy[UnityEngine.Random.Range(0, Buy.Count)]; break;
            case "Sell": clip = Sell[UnityEngine.Random.Range(0, Sell.Count)]; break;
            case "MoveItem": clip = MoveItem[UnityEngine.Random.Range(0, MoveItem.Count)]; baseVolume = 0.7f; break;
            case "MoveCharPortrait": clip = MoveCharPortrait[UnityEngine.Random.Range(0, MoveCharPortrait.Count)]; baseVolume = 0.7f; break;
            case "UseItem_Potion": clip = UseItem_Potion[UnityEngine.Random.Range(0, UseItem_Potion.Count)]; break;
            case "UseItem_Book": clip = UseItem_Book[UnityEngine.Random.Range(0, UseItem_Book.Count)]; break;
            case "UseItem_BookLearnSkill": clip = UseItem_BookLearnSkill[UnityEngine.Random.Range(0, UseItem_BookLearnSkill.Count)]; break;
            case "MapEvent_Close": clip = MapEvent_Close; break;
            case "MapNode_MoveTo": clip = MapNode_MoveTo[UnityEngine.Random.Range(0, MapNode_MoveTo.Count)]; baseVolume = 0.7f; break;
            case "MapNode_OpenShop": clip = MapNode_OpenShop; baseVolume = 0.7f; break;
            case "MapNode_OpenTreasure": clip = MapNode_OpenTreasure; baseVolume = 0.1f; break;
            case "MapNode_OpenBattlePreview": clip = MapNode_OpenBattlePreview; baseVolume = 0.7f; break;
            case "MapNode_Close": clip = MapNode_Close; baseVolume = 0.3f; break;
            case "EnterBattle": clip = EnterBattle; break;
            case "InventoryOpen": clip = InventoryOpen; break;
            case "InventoryClose": clip = InventoryClose; baseVolume = 0.5f; break;
            case "InventoryExtraDetailsOpen": clip = InventoryExtraDetailsOpen; break;
            case "InventoryExtraDetailsClose": clip = InventoryExtraDetailsClose; baseVolume = 0.7f; break;
            case "ActivateConsumableUseMode": clip = UseItem_BookLearnSkill[UnityEngine.Random.Range(0, UseItem_BookLearnSkill.Count)]; baseVolume = 0.35f; break;
            case "RerollShop": clip = RerollShop; break;
            case "ExtraChallenge_On": clip = ExtraChallenge_On; baseVolume = 0.4f; break;
            case "ExtraChallenge_Off": clip = ExtraChallenge_Off; baseVolume = 0.2f; break;
            case "ForgetSkill": clip = ForgetSkill; baseVolume = 0.75f; break;
            case "RetireCharacter": clip = RetireCharacter; break;

            case "Levelup_PickItem": clip = Levelup_PickItem[UnityEngine.Random.Range(0, Levelup_PickItem.Count)]; baseVolume = 0.25f; break;
            case "Levelup_OpenMenu": clip = Levelup_OpenMenu; baseVolume = 0.6f; break;
            case "Levelup_SkipItem": clip = Levelup_SkipItem; baseVolume = 0.2f; break;

            case "WinGame": clip = WinGame; break;
            case "LoseGame": clip = LoseGame; break;
            case "CelebrateNewTournamentLevel": clip = CelebrateNewTournamentLevel; break;
            case "CelebrateNewTournamentLevel_NoParticles": clip = CelebrateNewTournamentLevel_NoParticles; break;

            case "UnlockFeature": clip = UnlockFeature[UnityEngine.Random.Range(0, UnlockFeature.Count)]; baseVolume = 0.4f; break;
            case "Footsteps_Map": clip = Footsteps_Map[UnityEngine.Random.Range(0, Footsteps_Map.Count)]; baseVolume = 0.2f; break;

            case "Demo_EnterMenu": clip = Demo_EnterMenu; baseVolume = 0.6f; break;

            case "Chest_Preview": clip = Chest_Preview[UnityEngine.Random.Range(0, Chest_Preview.Count)]; break;
            case "Chest_Unlock": clip = Chest_Unlock[UnityEngine.Random.Range(0, Chest_Unlock.Count)]; baseVolume = 0.35f; break;
            case "Chest_Pickup": clip = Chest_Pickup[UnityEngine.Random.Range(0, Chest_Pickup.Count)]; baseVolume = 0.35f; break;
            case "Chest_Buildup": clip = Chest_Buildup; baseVolume = 0.5f; break;
            case "Chest_Open": clip = Chest_Open; baseVolume = 1.5f; break;
            case "Chest_ShowDiscoverOptions": clip = Chest_ShowDiscoverOptions; baseVolume = 0.4f; break;
            case "Chest_HideDiscoverOptions": clip = Chest_HideDiscoverOptions; baseVolume = 0.2f; break;
            case "Chest_SmokeFadeOut": clip = Chest_SmokeFadeOut; baseVolume = 0.75f; break;

            // The key number is the rarity and the index is rarity minus two, so
            // "Chest_RarityBonus_4" reads entry 2.
            case "Chest_RarityBonus_2": clip = Chest_RarityBonusSounds[0]; break;
            case "Chest_RarityBonus_3": clip = Chest_RarityBonusSounds[1]; break;
            case "Chest_RarityBonus_4": clip = Chest_RarityBonusSounds[2]; break;
            case "Chest_RarityBonus_5": clip = Chest_RarityBonusSounds[3]; break;
        }

        // Null here means an unknown key or an unassigned clip; both only log, so callers get no
        // error back.
        if (clip != null)
        {
            // PlayOneShot layers the clip over whatever is already playing on EffectPlayer instead
            // of replacing it.
            EffectPlayer.PlayOneShot(clip, baseVolume * volumemultiplier);
        }
        else
        {
            Debug.Log("Empty audio clip: " + effect);
        }
    }

    /// <summary>
    /// The delayed request is not tracked, so a later PlayMusic call does not cancel it and it can
    /// still replace the track once its delay ends.
    /// </summary>
    public void PlayMusicWithDelay(string music, float delay)
    {
        StartCoroutine(PlayMusicAfterDelay(music, delay));
    }

    private IEnumerator PlayMusicAfterDelay(string music, float delay)
    {
        yield return new WaitForSeconds(delay);
        PlayMusic(music);
    }

    /// <summary>
    /// Stopping a pending rotation first matters because the coroutine compares its clip with
    /// MusicPlayer.clip. Left running, it could fade out or replace a track it did not start.
    /// </summary>
    public void PlayMusic(string type)
    {
        if (OnGoingTrackSwitch != null)
        {
            StopCoroutine(OnGoingTrackSwitch);
            OnGoingTrackSwitch = null;
        }

        AudioClip clip = null;
        int selectTrack = 0;

        // Unmatched type strings leave clip null and end in the warning below without touching the
        // current track.
        if (type == "Map")
        {
            // The rotation coroutine is started only for this branch, so only regular map tracks
            // move on by themselves.
            selectTrack = UnityEngine.Random.Range(0, MapMusic.Count);
            clip = MapMusic[selectTrack];
            // For a 120-second clip the rotation wakes at 118 seconds and then fades out over 3
            // seconds.
            float track_Length = clip.length - 2f;
            OnGoingTrackSwitch = StartCoroutine(SwitchMapTrackIfViable(clip, track_Length));
        }
        else if (type == "Battle")
        {
            // Entering battle and menu music always returns to the full level, whatever was
            // lowered before.
            MusicIsLowered = false;
            selectTrack = UnityEngine.Random.Range(0, BattleMusic.Count);
            clip = BattleMusic[selectTrack];
        }
        else if (type == "Battle_Boss")
        {
            MusicIsLowered = false;
            selectTrack = UnityEngine.Random.Range(0, BattleMusic_Boss.Count);
            clip = BattleMusic_Boss[selectTrack];
        }
        else if (type == "Battle_FinalBoss")
        {
            MusicIsLowered = false;
            clip = BattleMusic_FinalBoss;
        }
        else if (type == "Map_BeforeFinalBoss")
        {
            MusicIsLowered = false;
            clip = MapMusicBeforeFinalBoss;
        }
        else if (type == "MainMenu")
        {
            MusicIsLowered = false;
            clip = MainMenuMusic;
        }
        else if (type == "VictoryAmbiance")
        {
            // Victory ambiance keeps the current MusicIsLowered value, so it starts lowered if the
            // music was in the background.
            clip = VictoryAmbiance;
        }

        // The implicit bool test on the AudioClip is Unity's object check, false for null or
        // destroyed clips.
        if (clip)
        {
            MusicPlayer.clip = clip;
            // Zeroing the volume before Play makes every new track fade in over 2 seconds from
            // silence to the level GetCurrentMusicVolume returns, which is 0 when muted.
            MusicPlayer.volume = 0;
            FadeMusic(GetCurrentMusicVolume(), 2);
            MusicPlayer.Play();
        }
        else
        {
            Debug.LogWarning("Empty music clip: " + type);
        }
    }

    /// <summary>
    /// Only the flag and the fade are handled here. With PerformFade false the source keeps its
    /// present volume until OptionsSetMusicVolume or the next PlayMusic applies the new level.
    /// </summary>
    public void ToggleMusicToBackground(bool toggle, bool PerformFade = true)
    {
        MusicIsLowered = toggle;

        // Fading over 1 second to the recomputed level moves music into or out of the background;
        // with lowered off this restores the full music × master level.
        if (PerformFade)
        {
            FadeMusic(GetCurrentMusicVolume(), 1);
        }
    }

    /// <summary>
    /// Runs as the map-rotation loop: each pass fades the current track out near its end and calls
    /// PlayMusic("Map"), which starts the next pass.
    /// </summary>
    private IEnumerator SwitchMapTrackIfViable(AudioClip TrackToSwitch, float delay)
    {
        // The pre-final-boss clip is excluded from rotation, so if it is ever passed here it keeps
        // playing instead of being switched.
        if (TrackToSwitch == null || TrackToSwitch == MapMusicBeforeFinalBoss)
        {
            yield break;
        }

        // Waits on scaled game time, so a paused timescale also pauses the rotation countdown.
        yield return new WaitForSeconds(delay);
        // If another track replaced the clip during the wait, the rotation is dropped instead of
        // fading out music it did not start.
        if (TrackToSwitch == MusicPlayer.clip)
        {
            // The fade runs as a DOTween tween while the coroutine waits the same 3 seconds for it
            // to finish.
            FadeMusic(0, 3);
            yield return new WaitForSeconds(3);
            // Checked again because a different track may have been set during the 3-second fade.
            if (TrackToSwitch == MusicPlayer.clip)
            {
                // Clearing the handle before calling PlayMusic keeps PlayMusic from stopping this
                // very coroutine. The new rotation it starts is then stored in OnGoingTrackSwitch
                // and this one ends.
                OnGoingTrackSwitch = null;
                PlayMusic("Map");
                yield break;
            }
        }
        // Reached when the clip changed underneath the rotation; the handle is cleared so
        // PlayMusic does not stop a finished coroutine.
        OnGoingTrackSwitch = null;
    }

    /// <summary>
    /// DOFade tweens MusicPlayer.volume from its current value to target over duration seconds, so
    /// target is an absolute level, not a multiplier.
    /// </summary>
    public void FadeMusic(float target, float duration)
    {
        MusicPlayer.DOFade(target, duration);
    }

    /// <summary>
    /// Master volume has no source of its own; it is part of both products, so both sources are
    /// recomputed.
    /// </summary>
    public void OptionsSetMasterVolume()
    {
        OptionsSetEffectsVolume();
        OptionsSetMusicVolume();
    }

    /// <summary>
    /// Sets the level directly from the stored effects and master values, for example 0.6 × 0.5 =
    /// 0.3; the mute setting is read only by the Get methods.
    /// </summary>
    public void OptionsSetEffectsVolume()
    {
        EffectPlayer.volume = PlayerPreferences.instance.LatestEffectsVolume * PlayerPreferences.instance.LatestMasterVolume;
    }

    /// <summary>
    /// Applies the same product as GetCurrentMusicVolume without the mute check and without a fade,
    /// so the change is heard at once.
    /// </summary>
    public void OptionsSetMusicVolume()
    {
        if (MusicIsLowered)
        {
            MusicPlayer.volume = LoweredMusicLevel * PlayerPreferences.instance.LatestMusicVolume * PlayerPreferences.instance.LatestMasterVolume;
        }
        else
        {
            MusicPlayer.volume = PlayerPreferences.instance.LatestMusicVolume * PlayerPreferences.instance.LatestMasterVolume;
        }
    }

    /// <summary>
    /// Returns the effects level a caller can apply or fade to: zero when muted, otherwise effects
    /// × master.
    /// </summary>
    public float GetCurrentEffectsVolume()
    {
        if (PlayerPreferences.instance.LatestMuteSetting)
        {
            return 0;
        }

        return PlayerPreferences.instance.LatestEffectsVolume * PlayerPreferences.instance.LatestMasterVolume;
    }

    /// <summary>
    /// Returns the target level for music fades. Mute wins over everything, and otherwise the
    /// lowered state multiplies in LoweredMusicLevel.
    /// </summary>
    public float GetCurrentMusicVolume()
    {
        if (PlayerPreferences.instance.LatestMuteSetting)
        {
            return 0;
        }

        // The flag is read when the level is computed, so toggling it later does not affect a fade
        // that is already running.
        if (MusicIsLowered)
        {
            return LoweredMusicLevel * PlayerPreferences.instance.LatestMusicVolume * PlayerPreferences.instance.LatestMasterVolume;
        }
        else
        {
            return PlayerPreferences.instance.LatestMusicVolume * PlayerPreferences.instance.LatestMasterVolume;
        }
    }
}
