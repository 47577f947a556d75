/*
 * Holds lifetime player records on a single instance: fixed-size arrays for high scores, progress
 * counts and per-mode game stats, plus run and battle totals. Within these files, only
 * SubmitHighScore changes them.
 */
using UnityEngine;

public class PlayerLifetimeStats : MonoBehaviour
{
    /// <summary>
    /// Awake keeps the first instance and destroys the GameObject of any later copy.
    /// </summary>
    public static PlayerLifetimeStats instance;

    public int[] HighScores_Traditional = new int[4];
    public int[] HighScores_Endless = new int[4];

    public int[] ProgressNumbers_Easy = new int[5];
    public int[] ProgressNumbers_Normal = new int[5];
    public int[] ProgressNumbers_Hard = new int[5];
    public int[] ProgressNumbers_Master = new int[5];

    public int[] GameStats_Traditional_Easy = new int[3];
    public int[] GameStats_Traditional_Normal = new int[3];
    public int[] GameStats_Traditional_Hard = new int[3];
    public int[] GameStats_Traditional_Master = new int[3];
    public int[] GameStats_Endless = new int[17];

    //Battle Stats
    public int LifetimeRunsWon;
    public int LifetimeRunsLost;
    public int LifetimeBattleVictories;
    public int LifetimeBattleLosses;
    public int LifetimeBattleTies;
    public int LifetimeKnockouts;
    public int LifetimeDamageDealt;

    public int TotalGamesStarted;

    void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
        }
        else
        {
            instance = this;
        }
    }

    //true if high score, false if not
    public bool SubmitHighScore(GameMode mode, int difficulty, int score)
    {
        // difficulty indexes four-entry arrays, so only 0 to 3 are valid; other values throw. The
        // score must strictly beat the stored one: with 500 stored, 500 returns false and leaves
        // it unchanged. Modes other than these two return false.
        if(mode == GameMode.Traditional)
        {
            if(score > HighScores_Traditional[difficulty])
            {
                HighScores_Traditional[difficulty] = score;
                return true;
            }
            else
            {
                return false;
            }
        }
        else if(mode == GameMode.Endless)
        {
            if (score > HighScores_Endless[difficulty])
            {
                HighScores_Endless[difficulty] = score;
                return true;
            }
            else
            {
                return false;
            }
        }

        return false;

    }

}
