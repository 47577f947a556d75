/*
 * Runs a fade-to-black scene change that blocks input and fades the music while the overlay fades
 * in, then loads the scene. A short sequence after the load tidies up, can restore a save, runs a
 * one-shot callback and fades back out before input is unblocked. Awake keeps the first instance
 * as the shared one and destroys later copies.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SceneTransitionVisuals : MonoBehaviour
{
    public static SceneTransitionVisuals instance;
    public CanvasGroup TransitionAlpha;
    public Image TransitionImage;
    public bool SceneChangeOngoing;
    private UnityAction AfterSwitchAction;

    private void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
    }

    /// <summary>
    /// The action is held until the next scene change finishes, then run once and cleared; calling
    /// this again before then replaces it.
    /// </summary>
    public void SetAfterSceneSwitchAction(UnityAction action)
    {
        AfterSwitchAction = action;
    }

    public void ChangeScene(string newscene, bool LoadGame = false)
    {
        SceneChangeOngoing = true;
        TransitionImage.raycastTarget = true;
        TransitionAlpha.blocksRaycasts = true;
        TransitionAlpha.alpha = 0;

        AudioManager.instance.FadeMusic(0, 0.5f);
        TransitionAlpha.DOFade(1, 0.5f).SetEase(Ease.InQuad).OnComplete(delegate ()
        {
            TooltipManager.instance.ForceCloseAllTooltips();

            TransitionAlpha.alpha = 1;
            // Completing before killing lets pending OnComplete callbacks, such as a taunt
            // returning its text to the pool, still run.
            DOTween.CompleteAll();
            DOTween.KillAll();
            SceneManager.LoadScene(newscene);

            // This sequence is created after KillAll so it survives, and the 0.01 s wait runs the
            // callback after the load has taken effect.
            DOTween.Sequence().AppendInterval(0.01f).AppendCallback(() =>
            {
                TextTaunts.instance.ClearActiveTaunt();
                // The scene is already loaded here; a reload would replace the node the load restores.
                if (LoadGame) { SaveManager.instance.LoadGame(false); }
                SceneChangeOngoing = false;
                if (AfterSwitchAction != null) { AfterSwitchAction(); AfterSwitchAction = null; }
            }).AppendInterval(0.7f).Append(TransitionAlpha.DOFade(0, 0.5f)).OnComplete(() => 
            {
                TransitionAlpha.alpha = 0;
                TransitionImage.raycastTarget = false;
                TransitionAlpha.blocksRaycasts = false;
                AudioManager.instance.MusicIsLowered = false;
            });
        });
        AudioManager.instance.PlayEffect("TransitionIn");
    }
}
