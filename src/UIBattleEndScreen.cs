/*
 * Runs the post-battle screen. ShowEndScreen picks the victory, tie or defeat text and badges,
 * then fills one portrait and XP bar per player-team slot. It then starts delayed coroutines.
 * FadeInEndScreen waits, spawns the reward chest on victory, fades the canvas in, enables the
 * leave button and animates the XP each character gained. On victory the leave button stays hidden
 * until the chest calls CreateLeaveButton. The particles slow over four seconds through a DOTween
 * tween that OnDisable kills, and the music switches to a victory ambiance. LeaveButtonClicked
 * returns to the map scene.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class UIBattleEndScreen : MonoBehaviour
{
    public List<XPBar> TeamXPBars = new List<XPBar>();
    public List<Image> TeamPortraits = new List<Image>();
    public Transform EndScreen;
    public Transform EndChestLocation;
    public CanvasGroup EndScreenCanvas;

    public TextMeshProUGUI VictoryText;
    public TextMeshProUGUI DefeatText;
    public TextMeshProUGUI TieText;

    public GameObject VictoryBadge;
    public GameObject DefeatBadge;
    public GameObject TieBadge;
    public GameObject ExtraChallengeBadge;

    public Button EndLeaveButton;

    public ParticleSystem VictoryParticles;

    /// <summary>
    /// Holds the running particle tween so OnDisable can kill it. OnComplete clears it.
    /// </summary>
    private Tween ActiveEndScreenTween;

    public void ShowEndScreen(GameEndResult result)
    {
        // Seconds before the fade-in starts. Victory particles start 0.5 s later, at 1.7 s.
        float waitForText = 1.2f;

        EndScreenCanvas.alpha = 0f;
        // The button stays non-interactable until FadeInEndScreen finishes the fade.
        EndLeaveButton.interactable = false;
        EndScreen.gameObject.SetActive(true);

        TutorialManager.instance.ShowTutorialTip_IfViable(new Vector2(0.83f, 0.67f), TutorialCategory.Characters, 3, 1.5f);

        if (result == GameEndResult.Victory)
        {
            VictoryText.gameObject.SetActive(true);
            DefeatText.gameObject.SetActive(false);
            TieText.gameObject.SetActive(false);

            VictoryBadge.SetActive(true);
            DefeatBadge.SetActive(false);
            TieBadge.SetActive(false);

            // On victory the leave button is hidden and only comes back through CreateLeaveButton,
            // which is registered as the chest's after-action.
            StartCoroutine(PlayVictoryParticles(waitForText + 0.5f));
            EndLeaveButton.gameObject.SetActive(false);

            TreasureChest.instance.CreateRewards();
            TutorialManager.instance.ShowTutorialTip_IfViable(new Vector2(0.76f, 0.33f), TutorialCategory.Battle, 10, 2.2f);
        }
        else if(result == GameEndResult.Tie)
        {
            VictoryText.gameObject.SetActive(false);
            DefeatText.gameObject.SetActive(false);
            TieText.gameObject.SetActive(true);

            VictoryBadge.SetActive(false);
            DefeatBadge.SetActive(false);
            TieBadge.SetActive(true);

            EndLeaveButton.gameObject.SetActive(true);
        }
        else
        {
            VictoryText.gameObject.SetActive(false);
            DefeatText.gameObject.SetActive(true);
            TieText.gameObject.SetActive(false);

            VictoryBadge.SetActive(false);
            DefeatBadge.SetActive(true);
            TieBadge.SetActive(false);

            EndLeaveButton.gameObject.SetActive(true);
        }

        if (ProgressManager.instance.ActiveBattleChallenge != BattleChallengeType.None) ExtraChallengeBadge.SetActive(true);
        else ExtraChallengeBadge.SetActive(false);

        // The index pairs each PlayerTeam slot with the same position in TeamXPBars and
        // TeamPortraits. A null slot hides both its bar and its portrait's parent.
        int index = 0;
        foreach (Character player in ProgressManager.instance.PlayerTeam)
        {
            if (player == null)
            {
                TeamXPBars[index].gameObject.SetActive(false);
                TeamPortraits[index].transform.parent.gameObject.SetActive(false);
            }
            else
            {
                TeamXPBars[index].gameObject.SetActive(true);
                TeamPortraits[index].transform.parent.gameObject.SetActive(true);
                // A cloned material per portrait keeps colour adjustments from spreading to other
                // images.
                TeamPortraits[index].material = Instantiate(TeamPortraits[index].material);
                TeamPortraits[index].sprite = player.Portrait;
                CharacterColorCustomizer.instance.AdjustColor(TeamPortraits[index].material, player);
                TeamXPBars[index].InitializeXPBar(player.CharacterLevel, player.GetCurrentXPPercentage(), GlobalVariables.CharacterMaxLevel, null);
            }

            index++;
        }

        StartCoroutine(FadeInEndScreen(result, waitForText));
    }


    private void OnDisable()
    {
        // Kill(false) stops the tween without completing it, so the OnComplete callback does not
        // run.
        if (ActiveEndScreenTween != null) ActiveEndScreenTween.Kill(false);
    }

    private System.Collections.IEnumerator PlayVictoryParticles(float delay)
    {
        yield return new WaitForSeconds(delay);

        // MainModule's setter writes straight to the particle system, so the captured copy lets
        // the tween change startSpeedMultiplier live. InQuad easing keeps the speed high at first,
        // then drops it to 0 over 4 s.
        ParticleSystem.MainModule ParticleMain = VictoryParticles.main;
        VictoryParticles.Play();
        // The music change comes 1.8 s after the particles start, about 3.5 s after ShowEndScreen.
        StartCoroutine(WwaitForMusic());
        ActiveEndScreenTween = DOTween.To(() => ParticleMain.startSpeedMultiplier, x => ParticleMain.startSpeedMultiplier = x, 0f, 4f).SetEase(Ease.InQuad).OnComplete(() => 
        {
            VictoryParticles.Stop();
            ActiveEndScreenTween = null;
        });
    }

    public void LeaveButtonClicked()
    {
        AudioManager.instance.PlayEffect("UI_Click");
        ProgressManager.instance.EnterMapScene();
    }

    public void CreateLeaveButton()
    {
        // Any exception from activating the button is swallowed.
        try
        {
            EndLeaveButton.gameObject.SetActive(true);
        }
        catch { }
    }

    private System.Collections.IEnumerator FadeInEndScreen(GameEndResult result, float startdelay)
    {
        yield return new WaitForSeconds(startdelay);

        if(result == GameEndResult.Victory)
        {
            // Unless the chest is flipped, its anchor moves 25 units right in local space before
            // the chest spawns there.
            if(!GlobalVariables.FlipTreasureChest)
            {
                EndChestLocation.localPosition += new Vector3(25, 0, 0);
            }
            
            TreasureChest.instance.SpawnChestAtLocation(EndChestLocation.position, ProgressManager.instance.CurrentFightChestLevel);
            TreasureChest.instance.SetActionForAfterChest(CreateLeaveButton);
        }

        // The effect name comes from the enum, for example "BattleVictory".
        AudioManager.instance.PlayEffect("Battle" + result.ToString());

        // Alpha rises at 2 per second, so the fade takes about 0.5 s. The loop exits below 1, so
        // the next line sets full opacity.
        for (float f = 0f; f < 1f; f += Time.deltaTime * 2f)
        {
            EndScreenCanvas.alpha = f;
            yield return null;
        }
        EndScreenCanvas.alpha = 1f;
        EndLeaveButton.interactable = true;

        // The index advances even for inactive bars, so each bar stays aligned with its PlayerTeam
        // slot and null slots are skipped.
        int index = 0;
        foreach (XPBar xpbar in TeamXPBars)
        {
            if(xpbar.gameObject.activeSelf)
            {
                if(ProgressManager.instance.PlayerTeam[index].XPCollectedFromThisBattle > 0)
                {
                    // The first argument is levels gained: the character's level minus the bar's
                    // level. A bar at 3 for a character now at 5 gets 2.
                    xpbar.IncreaseXP(ProgressManager.instance.PlayerTeam[index].CharacterLevel - xpbar.CurrentLevel, ProgressManager.instance.PlayerTeam[index].GetCurrentXPPercentage());
                }
            }
            index++;
        }
    }

    /// <summary>
    /// Internal and static, so other classes can start it too. It moves the current music to the
    /// background, then plays the victory ambiance.
    /// </summary>
    internal static System.Collections.IEnumerator WwaitForMusic()
    {
        yield return new WaitForSeconds(1.8f);
        AudioManager.instance.ToggleMusicToBackground(true, true);
        AudioManager.instance.PlayMusic("VictoryAmbiance");
    }
}
