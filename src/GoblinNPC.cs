/*
 * Shows two goblin characters that pop up with short localized lines: a sponsor that reacts to
 * game events, and an accountant that comments on run and lifetime statistics. Sponsor_Say and
 * Accountant_Say decide whether to speak and build the text. Both then pass it to ShowTextReply,
 * which builds a DOTween sequence that fades and scales the goblin and its text box in, holds
 * them, and fades them out. Each goblin keeps its live sequence in its own Active field, which
 * that sequence's OnComplete or OnKill sets back to null; while the field is set, new lines are
 * refused, except a sponsor Newcomer line, which kills the old one first. A scene load kills both
 * live sequences and clears the accountant's cooldown flag.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using DG.Tweening;

public class GoblinNPC : MonoBehaviour
{
    #region Instance
    public static GoblinNPC instance;
    /// <summary>
    /// Keeps the first instance as the shared singleton; any later copy destroys its own GameObject
    /// and returns before it can overwrite instance.
    /// </summary>
    private void Awake()
    {
        if (instance != null)
        {
            Destroy(this.gameObject);
            return;
        }

        instance = this;
    }
    #endregion

    #region Variable Declaration

    float GoblinNPC_Sponsor_DefaultChanceAccumulation = 0.05f;
    /// <summary>
    /// Bonus added to the sponsor's roll chance; it grows after each failed roll and resets to zero
    /// after a success.
    /// </summary>
    float GoblinNPC_Sponsor_AccumulatedChance;

    /// <summary>
    /// True for 20 seconds after each accountant attempt; while it is set, Accountant_Say returns
    /// at once.
    /// </summary>
    bool GoblinNPC_Accountant_Cooldown;

    Sequence ActiveSponsorSequence;
    Sequence ActiveAccountantSequence;
    Sequence ActiveAccountantCooldownSequence;

    public TextMeshProUGUI SponsorText;
    public TextMeshProUGUI AccountantText;

    public ParticleSystem SponsorAppearSmoke;

    public GameObject SponsorGoblin;
    public GameObject AccountantGoblin;
    CanvasGroup SponsorGoblinAlpha;
    public CanvasGroup EmptyCanvas;

    float defaultUnitScale;
    int RepliesCount;
    #endregion
    #region Initializer
    void Start()
    {
        GoblinNPC_Sponsor_AccumulatedChance = 0f;
        GoblinNPC_Sponsor_DefaultChanceAccumulation = 0.05f;
        defaultUnitScale = 2f;

        SponsorGoblinAlpha = SponsorGoblin.GetComponent<CanvasGroup>();

        // Registering here means OnSceneLoaded runs on every later scene load, so lines still
        // playing from the previous scene are cut off.
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    public void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if(ActiveSponsorSequence != null)
        {
            // Killing runs the sequence's OnKill, which clears its text and sets the matching
            // Active field back to null.
            ActiveSponsorSequence.Kill();
        }
        
        if(ActiveAccountantSequence != null)
        {
            ActiveAccountantSequence.Kill();
        }

        GoblinNPC_Accountant_Cooldown = false;
    }
    #endregion

    #region Triggers

    public void DebugEmit(int number)
    {
        SponsorAppearSmoke.Emit(number);
    }

    #region Textbox
    /// <summary>
    /// Builds and starts the appear, hold and disappear animation for one goblin, and records it as
    /// that goblin's active sequence; goblin types other than Accountant and Sponsor show nothing.
    /// </summary>
    void ShowTextReply(string text, float duration, GoblinNPC_Types goblin, float initialdelay=0f)
    {
        //Set this correctly
        TextMeshProUGUI NewReply;
        if(goblin == GoblinNPC_Types.Accountant)
        {
            NewReply = AccountantText;
        }
        else if(goblin == GoblinNPC_Types.Sponsor)
        {
            NewReply = SponsorText;
        }
        else
        {
            return;
        }
        CanvasGroup NewReplyCanvas;
        NewReplyCanvas = NewReply.GetComponent<CanvasGroup>();
        
        CanvasGroup NpcCG;
        // Only the sponsor's own body fades and scales; the accountant animates EmptyCanvas
        // instead, so the accountant sprite itself stays as it is.
        NpcCG = goblin == GoblinNPC_Types.Sponsor ? SponsorGoblinAlpha : EmptyCanvas;

        
        //Initial Values
        NewReplyCanvas.alpha = 0f;
        NpcCG.alpha = 0f;
        // Starting near zero scale lets the later DOScale grow the goblin to defaultUnitScale with
        // an OutBack overshoot.
        NpcCG.transform.localScale = new Vector3(0.01f,0.01f,0.01f);

        NewReply.SetText("<wave>" + text);
        NewReply.transform.localScale = new Vector3(0.01f,0.01f,0.01f);


        Sequence NewNpcSequence = DOTween.Sequence();
        
        if(initialdelay > 0)
        {
            NewNpcSequence.AppendInterval(initialdelay);
        }

        // Timeline for an 8 s sponsor line with no delay: sounds and 40 smoke particles at 0 s,
        // goblin scaled in by 0.45 s, text scaled in by 0.95 s, hold until 8.95 s, fade out by
        // 9.95 s. The OnComplete and OnKill handlers do the same reset, so a line that finishes
        // and a line that is interrupted both leave the text empty and the Active field null.
        NewNpcSequence.AppendCallback(() => {AudioManager.instance.PlayEffectWithDelay("NPC_Text",0.45f);    if(goblin == GoblinNPC_Types.Sponsor){AudioManager.instance.PlayEffect("NPC_Appear");SponsorAppearSmoke.Emit(40);}})
        .Append(NpcCG.DOFade(1f, 0.1f)).Join(NpcCG.transform.DOScale(defaultUnitScale,0.45f).SetEase(Ease.OutBack))
        .Append(NewReply.transform.DOScale(1f,0.5f)).Join(NewReplyCanvas.DOFade(1f, 0.1f))
        .AppendInterval(duration)
        .AppendCallback(() => {if(goblin == GoblinNPC_Types.Sponsor){AudioManager.instance.PlayEffect("NPC_Disappear");}})
        .Append(NewReplyCanvas.DOFade(0f, 1f)).Join(NpcCG.DOFade(0,1f))
        .OnComplete(() => {NewReplyCanvas.alpha = 0f; NewReply.SetText(""); if(goblin == GoblinNPC_Types.Accountant){ActiveAccountantSequence = null;} if(goblin == GoblinNPC_Types.Sponsor){SponsorGoblinAlpha.alpha = 0f;ActiveSponsorSequence = null;}})
        .OnKill(() => {NewReplyCanvas.alpha = 0f; NewReply.SetText(""); if(goblin == GoblinNPC_Types.Accountant){ActiveAccountantSequence = null;} if(goblin == GoblinNPC_Types.Sponsor){SponsorGoblinAlpha.alpha = 0f;ActiveSponsorSequence = null;}});
        
        // The reference is stored only after the sequence is fully built, and the goblin check
        // decides which slot later calls and OnSceneLoaded will see.
        if(goblin == GoblinNPC_Types.Accountant)
        {
            ActiveAccountantSequence = NewNpcSequence;
        }
        if(goblin == GoblinNPC_Types.Sponsor)
        {
            ActiveSponsorSequence = NewNpcSequence;
        }
    }
    #endregion

    #region Sponsor

    /// <summary>
    /// Gate order: the sponsor object must be active, the player preference must be on, no other
    /// line may be playing (Newcomer excepted), and the chance roll must pass.
    /// </summary>
    public void Sponsor_Say(Sponsor_Occasions occasion, int specificID = -1, float Chance = 1f, float startDelay = 0f)
    {
        if (!SponsorGoblin.activeSelf)
        {
            return;
        }
        else
        {
            if (!PlayerPreferences.instance.GoblinSponsor)
                return;
        }
        if(ActiveSponsorSequence != null)
        {
            // A newcomer line interrupts a line already playing; every other occasion is dropped
            // while one is playing.
            if(occasion == Sponsor_Occasions.Newcomer)
            {
                //We discard all other sponsor texts...
                ActiveSponsorSequence.Kill();
            }
            else
            {
                return;
            }
        }

        // Calls with Chance of 0.99 or more skip the roll and leave the accumulated bonus
        // untouched. Example: with Chance 0.3, a miss raises the bonus to 0.05, so the next roll
        // succeeds below 0.35, then 0.40, and so on until a hit resets it.
        if(Chance < 0.99f)
        {
            if(Random.value < (Chance + GoblinNPC_Sponsor_AccumulatedChance))
            {
                GoblinNPC_Sponsor_AccumulatedChance = 0;
            }
            else
            {
                GoblinNPC_Sponsor_AccumulatedChance += GoblinNPC_Sponsor_DefaultChanceAccumulation;
                return;
            }
        }
        

        // An occasion the switch does not list leaves this empty, and ShowTextReply still runs
        // with a blank line.
        string TextToShow = "";
        #region Sponsor Say Script

        // Any exception from a lookup is caught below, so nothing is shown; an accumulated bonus
        // that was just reset stays at zero.
        try
        {
            switch(occasion)
            {
            case Sponsor_Occasions.Newcomer:
            {
                // Newcomer lines use a caller-chosen line id; the other occasions pick one at
                // random. Random.Range with ints excludes the upper bound, so (0,12) yields 0 to
                // 11 and must match the keys that exist.
                TextToShow = I2.Loc.LocalizationManager.GetTranslation("NPC/Sponsor_" + occasion.ToString() + "_" + specificID.ToString());

                break;
            }
            case Sponsor_Occasions.FirstChest:
            case Sponsor_Occasions.NewLevel:
            case Sponsor_Occasions.FightWin:
            {
                TextToShow = I2.Loc.LocalizationManager.GetTranslation("NPC/Sponsor_" + occasion.ToString() + "_" + Random.Range(0,12));
                break;
            }
            case Sponsor_Occasions.FinalBoss:
            {
                TextToShow = I2.Loc.LocalizationManager.GetTranslation("NPC/Sponsor_" + occasion.ToString() + "_" + Random.Range(0,10));
                break;
            }
            case Sponsor_Occasions.FightLost:
            {
                TextToShow = I2.Loc.LocalizationManager.GetTranslation("NPC/Sponsor_" + occasion.ToString() + "_" + Random.Range(0,11));
                break;
            }
            case Sponsor_Occasions.WinGame:
            case Sponsor_Occasions.LoseGame:
            {
                TextToShow = I2.Loc.LocalizationManager.GetTranslation("NPC/Sponsor_" + occasion.ToString() + "_" + Random.Range(0,8));
                break;
            }
            case Sponsor_Occasions.FightTie:
            case Sponsor_Occasions.Boon:
            case Sponsor_Occasions.Treasure:
            {
                TextToShow = I2.Loc.LocalizationManager.GetTranslation("NPC/Sponsor_" + occasion.ToString() + "_" + Random.Range(0,6));
                break;
            }
            default:
            {
                break;
            }
            }
        }
        catch
        {
            Debug.LogWarning("!!! Issue with goblin NPC: " + occasion.ToString() );
            return;
        }
        
        #endregion

        // Every sponsor line is held for 8 seconds before it fades.
        ShowTextReply(TextToShow,8f,GoblinNPC_Types.Sponsor,startDelay);
    }
    #endregion
    #region Accountant

    /// <summary>
    /// The type and id together form the localization key "NPC/Accountant_" + type + "_" + id, so a
    /// type must match an existing key prefix.
    /// </summary>
    class DialogueLine
    {
        public string type;
        public int id;

        public DialogueLine(string s, int i)
        {
            type = s;
            id = i;
        }
    }
    /// <summary>
    /// Speaks only when no accountant line is playing, the accountant object is active and the
    /// cooldown is clear. The cooldown starts before any text is chosen, so an attempt that ends up
    /// showing nothing still blocks the next 20 seconds.
    /// </summary>
    public void Accountant_Say(Accountant_Occasions occasion, float Chance = 1f, float startDelay = 0f)
    {
        if(ActiveAccountantSequence != null)
        {
            //This is a nice contemplative NPC, no need to talk so soon after anything
            return;
        }
        if(!AccountantGoblin.activeSelf)
        {
            return;
        }

        if(GoblinNPC_Accountant_Cooldown)
        {
            return;
        }
        else
        {
            GoblinNPC_Accountant_Cooldown = true;

            Sequence NewAccountantSequence = DOTween.Sequence();
            // OnComplete and OnKill both clear the flag and the reference, so the cooldown ends
            // however the timer stops.
            NewAccountantSequence.AppendInterval(20f).OnComplete(() => {ActiveAccountantCooldownSequence = null;GoblinNPC_Accountant_Cooldown = false;}).OnKill(() => {ActiveAccountantCooldownSequence = null;GoblinNPC_Accountant_Cooldown = false;});
            ActiveAccountantCooldownSequence = NewAccountantSequence;
        }

        //Itemized list of dialogue lines smile :)
        List<DialogueLine> DialoguesToPick = new List<DialogueLine>();

        string TextToShow = "";
        float Duration = 8f;

        //Adding all numbers lines
        for(int i=0;i<11;i++)
        {
            // Ids 0, 1 and 3 are left out before any map node is visited, and id 3 also while
            // there are no knockouts, so their numbers are never computed from empty progress.
            if(ProgressManager.instance.MapNodesVisited == 0 && (i == 0 || i == 1 || i == 3))
            {
                continue;
            }
            if(ProgressManager.instance.TotalKnockouts == 0 && i == 3)
            {
                continue;
            }
            DialoguesToPick.Add(new DialogueLine("Numbers",i));
        }
        //Adding general lines
        for(int i=0;i<3;i++)
        {
            DialoguesToPick.Add(new DialogueLine("General",i));
        }
        //Aditional, conditional lines
        for(int i=0;i<2;i++)
        {
            if(ProgressManager.instance.CurrentTotalProgressionValue > 0.25f && ProgressManager.instance.HowManyCharactersAreInPlayerTeamOrRoster() > 0)
            {
                DialoguesToPick.Add(new DialogueLine("MVP",0));
            }
            if(ProgressManager.instance.PlayerTotalGold > 1600)
            {
                DialoguesToPick.Add(new DialogueLine("ExtraGold",0));
                DialoguesToPick.Add(new DialogueLine("ExtraGold",1));
                DialoguesToPick.Add(new DialogueLine("ExtraGold",2));
            }
            if(ProgressManager.instance.ActiveRunModifiers.Count > 2)
            {
                DialoguesToPick.Add(new DialogueLine("Challenges",0));
            }
            if(ProgressManager.instance.GloryLevel > 2)
            {
                DialoguesToPick.Add(new DialogueLine("Glory",0));
            }
            if(ProgressManager.instance.GameDifficulty == GameDifficulty.Master)
            {
                DialoguesToPick.Add(new DialogueLine("Difficulty",0));
            }
            if(ProgressManager.instance.HowManyItemsInInventory() > 16)
            {
                DialoguesToPick.Add(new DialogueLine("FullInventory",0));
            }
        }
        

        // After shuffling, the loop below takes the first entry whose lookup and substitutions
        // finish without an exception, then breaks.
        HelperMethods.Shuffle(DialoguesToPick);

        for(int i=0;i<DialoguesToPick.Count;i++)
        {
            try
            {
                int refnum = DialoguesToPick[i].id;
                TextToShow = I2.Loc.LocalizationManager.GetTranslation("NPC/Accountant_" + DialoguesToPick[i].type + "_" + refnum);
                
                //Adjustments
                if(DialoguesToPick[i].type == "Numbers")
                {
                    //Define number for the stat
                    if(refnum == 0)
                    {
                        // Progression is stored as a fraction, so 0.374 becomes "37".
                        TextToShow = TextToShow.Replace("<NUMBER>",Mathf.RoundToInt(100*ProgressManager.instance.CurrentTotalProgressionValue).ToString());
                    }
                    if(refnum == 1)
                    {
                        // Percentage of finished fights that were won: 6 won, 1 tied and 3 lost
                        // gives 600/10, so "60".
                        TextToShow = TextToShow.Replace("<NUMBER>",Mathf.RoundToInt(((float)100*(float)ProgressManager.instance.FightsWon)/((float)ProgressManager.instance.FightsWon+(float)ProgressManager.instance.FightsTied+(float)ProgressManager.instance.FightsLost)).ToString());
                    }
                    if(refnum == 2)
                    {
                        // Share of collected gold that was spent, as a percent: 300 spent of 400
                        // collected gives "75".
                        TextToShow = TextToShow.Replace("<NUMBER>",Mathf.RoundToInt(((float)100*(float)ProgressManager.instance.GoldSpent)/(float)ProgressManager.instance.GoldCollected).ToString());
                    }
                    if(refnum == 3)
                    {
                        // Average damage per knockout: 1000 damage over 3 knockouts rounds to
                        // "333".
                        TextToShow = TextToShow.Replace("<NUMBER>",Mathf.RoundToInt((float)ProgressManager.instance.TotalDamageDealt/(float)ProgressManager.instance.TotalKnockouts).ToString());
                    }
                    if(refnum == 4)
                    {
                        // Ids 4 to 10 insert lifetime counters from PlayerLifetimeStats without
                        // any conversion.
                        TextToShow = TextToShow.Replace("<NUMBER>",PlayerLifetimeStats.instance.LifetimeKnockouts.ToString());
                    }
                    if(refnum == 5)
                    {
                        TextToShow = TextToShow.Replace("<NUMBER>",PlayerLifetimeStats.instance.LifetimeDamageDealt.ToString());
                    }
                    if(refnum == 6)
                    {
                        TextToShow = TextToShow.Replace("<NUMBER>",PlayerLifetimeStats.instance.LifetimeRunsWon.ToString());
                    }
                    if(refnum == 7)
                    {
                        TextToShow = TextToShow.Replace("<NUMBER>",PlayerLifetimeStats.instance.LifetimeBattleVictories.ToString());
                    }
                    if(refnum == 8)
                    {
                        TextToShow = TextToShow.Replace("<NUMBER>",PlayerLifetimeStats.instance.LifetimeBattleLosses.ToString());
                    }
                    if(refnum == 9)
                    {
                        TextToShow = TextToShow.Replace("<NUMBER>",PlayerLifetimeStats.instance.LifetimeBattleTies.ToString());
                    }
                    if(refnum == 10)
                    {
                        TextToShow = TextToShow.Replace("<NUMBER>",PlayerLifetimeStats.instance.TotalGamesStarted.ToString());
                    }
                }
                else if(DialoguesToPick[i].type == "MVP")
                {
                    // The <NAME> placeholder gets the CharName of the character chosen by
                    // GetMostValuableCharacterInTeamOrRoster.
                    TextToShow = TextToShow.Replace("<NAME>", ProgressManager.instance.GetMostValuableCharacterInTeamOrRoster().CharName);
                }
            }
            catch
            {
                Debug.LogWarning("!!! Issue with goblin NPC: " + occasion.ToString() );
                // A failed entry moves on to the next shuffled candidate instead of ending the
                // search.
                continue;
            }
            // Reached only when the entry succeeds, so the first usable line wins.
            break;
        }
        

        if(TextToShow == "")
        {
            //There's nothing to show! NOT AN ERROR
            return;
        }

        ShowTextReply(TextToShow,Duration,GoblinNPC_Types.Accountant,startDelay);
        
    }
    #endregion

    #endregion
}
