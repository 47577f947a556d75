/*
 * Holds the player's progress: XP and level, the highest glory level won, and per-difficulty lists
 * of completed challenge IDs, characters and glory levels won with. Awake keeps the first instance
 * as a static singleton and destroys later copies. Start then has SaveManager load preferences and
 * the profile before options and key bindings are initialized. The recording methods take a
 * difficulty from 0 (Easy) to 3 (Master) and add an ID to the matching list at most once.
 * HasPlayerCompletedAllChallenges checks every RunModifier value against all four challenge lists.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerProfile : MonoBehaviour // this facilitates saving all data, too
{

    public static PlayerProfile instance;

    //Profile Data
    public int PlayerCurrentXP;
    public int PlayerProgressLevel;
    public int HighestGloryLevelWon; // to unlock things
  
    // Challenges completed:
    public List<int> ChallengesCompleted_Easy; 
    public List<int> ChallengesCompleted_Normal;
    public List<int> ChallengesCompleted_Hard;
    public List<int> ChallengesCompleted_Master;

    // Character and Glory level victories
    public List<int> VictoryWithCharacters_Easy;
    public List<int> VictoryWithCharacters_Normal;
    public List<int> VictoryWithCharacters_Hard;
    public List<int> VictoryWithCharacters_Master;
    public List<int> VictoryWithGloryLevel_Easy;
    public List<int> VictoryWithGloryLevel_Normal;
    public List<int> VictoryWithGloryLevel_Hard;
    public List<int> VictoryWithGloryLevel_Master;

    public bool BonusForReachingFirstBossAvailable; // denotes if the player gets the trophy bonus since they will be single handedly reaching the first boss

    /// <summary>
    /// A duplicate destroys its whole game object, and the return keeps it from overwriting
    /// instance.
    /// </summary>
    void Awake()
    {
        if(instance != null)
        {
            Destroy(this.gameObject);
            return;
        }

        instance = this;
       
    }
   
    /// <summary>
    /// Runs once after Awake. Preferences and the profile are loaded before the options and key
    /// bindings are set up; each call needs its singleton instance to exist, or it throws.
    /// </summary>
    private void Start()
    {
        SaveManager.instance.LoadPreferences();
        SaveManager.instance.LoadProfile();
        OptionsMenu.instance.InitializeOptions();
        KeyBindingMenu.instance.LoadKeyBindings();
    }
    /// <summary>
    /// Gives progress toward the next level as a fraction, and at or above PlayerMaxLevel it always
    /// returns 1. For example, with a limit of 200 and 50 XP, the result is 0.25.
    /// </summary>
    public float GetCurrentXPPercentage()
    {
        if(this.PlayerProgressLevel >= GlobalVariables.PlayerMaxLevel)
        {
            return 1;
        }
        
        // Both casts are needed; integer division would return 0 until XP reached the limit.
        return (float)PlayerCurrentXP / (float)GetCurrentXPLimit();
    }

   /// <summary>
   /// The limit grows linearly with level. For example, with a base of 100 and a multiplier of 50,
   /// level 2 needs 200 XP.
   /// </summary>
   public int GetCurrentXPLimit()
    {
        return GlobalVariables.PlayerBaseXPLimit + GlobalVariables.PlayerProgressiveXPIncreaseMultiplier * PlayerProgressLevel;

    }

    /// <summary>
    /// The Contains checks keep each list free of duplicates, and difficulties outside 0 to 3
    /// change nothing.
    /// </summary>
    public void RunWasWonWithCharacter(int Character, int Difficulty)
    {
        switch (Difficulty)
        {
            case 0:
                if (!VictoryWithCharacters_Easy.Contains(Character))
                {
                     VictoryWithCharacters_Easy.Add(Character);
                }
                break;
            case 1:
                if (!VictoryWithCharacters_Normal.Contains(Character))
                {
                     VictoryWithCharacters_Normal.Add(Character);
                }
                break;
            case 2:
                if (!VictoryWithCharacters_Hard.Contains(Character))
                {
                     VictoryWithCharacters_Hard.Add(Character);
                }
                break;
            case 3:
                if (!VictoryWithCharacters_Master.Contains(Character))
                {
                     VictoryWithCharacters_Master.Add(Character);
                }
                break;
            default:
                break;

        }
       
    }
    /// <summary>
    /// Same set-like recording as RunWasWonWithCharacter, but for glory levels.
    /// </summary>
    public void RunWasWonWithGloryLevel(int GloryLevel, int Difficulty)
    {
        switch (Difficulty)
        {
            case 0:
                if (!VictoryWithGloryLevel_Easy.Contains(GloryLevel))
                {
                     VictoryWithGloryLevel_Easy.Add(GloryLevel);
                }
                break;
            case 1:
                if (!VictoryWithGloryLevel_Normal.Contains(GloryLevel))
                {
                     VictoryWithGloryLevel_Normal.Add(GloryLevel);
                }
                break;
            case 2:
                if (!VictoryWithGloryLevel_Hard.Contains(GloryLevel))
                {
                    VictoryWithGloryLevel_Hard.Add(GloryLevel);
                }
                break;
            case 3:
                if (!VictoryWithGloryLevel_Master.Contains(GloryLevel))
                {
                     VictoryWithGloryLevel_Master.Add(GloryLevel);
                }
                break;
            default:
                break;



        }
    }

    /// <summary>
    /// Only the list matching Difficulty can change; values outside 0 to 3 record nothing.
    /// </summary>
    public void ChallengeWasCompleted(int Challenge, int Difficulty)
    {
        if(Difficulty == 0 && !ChallengesCompleted_Easy.Contains(Challenge))
        {
             ChallengesCompleted_Easy.Add(Challenge);
        }
        if(Difficulty == 1 && !ChallengesCompleted_Normal.Contains(Challenge))
        {
             ChallengesCompleted_Normal.Add(Challenge);
        }
        if(Difficulty == 2 && !ChallengesCompleted_Hard.Contains(Challenge))
        {
             ChallengesCompleted_Hard.Add(Challenge);
        }
        if(Difficulty == 3 && !ChallengesCompleted_Master.Contains(Challenge))
        {
             ChallengesCompleted_Master.Add(Challenge);
        }
    }

    public bool HasPlayerCompletedAllChallenges()
    {
        // The loop treats IDs 0 to N-1 as the challenges, which matches RunModifier only while its
        // values run consecutively from 0.
        int NumberOfChallenges = System.Enum.GetValues(typeof(RunModifier)).Length;

       for(int i = 0; i < NumberOfChallenges; i++)
       {
            // ShortTournament and LongTournament are skipped when the game duration can be adjusted.
            if(GlobalVariables.PlayerCanAdjustGameDuration && (i == (int)RunModifier.ShortTournament || i == (int)RunModifier.LongTournament)) 
            {
                // can ignore this one since he can adjust game duration
                continue; 
            }

            // A challenge counts as done if it appears at any difficulty. The first challenge
            // absent from all four lists returns false, and an enum with no values yields true.
            if(!ChallengesCompleted_Easy.Contains(i) 
            && !ChallengesCompleted_Normal.Contains(i)
            && !ChallengesCompleted_Hard.Contains(i)
            && !ChallengesCompleted_Master.Contains(i))
            {
                return false;
            }
       }

        return true;
    }
}
