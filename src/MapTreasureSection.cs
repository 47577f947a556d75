/*
 * Shows the map's treasure window. A scene singleton fades the window in, dims the background and
 * spawns a shared chest whose tier comes from the tournament level. InitializeTreasureNode fills
 * the chest's rewards and marks the node as not yet looted. Opening the chest fades the window
 * out, and the after-chest action removes the dimming and clears that flag.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;

public class MapTreasureSection : MonoBehaviour
{
    #region Singleton
    public static MapTreasureSection instance;
    /// <summary>
    /// A second copy destroys its own object and leaves the first one as instance.
    /// </summary>
    void Awake()
    {
        if (instance != null)
        {
            Debug.LogWarning("More than one instance of MapTreasureSection");
            Destroy(gameObject);
            return;
        }
        else
        {
            instance = this;
        }
    }
    #endregion

    public CanvasGroup WindowCanvas;
    public GameObject TreasureWindowObject;

    public void OpenMapSceneTreasureWindow()
    {
        WindowCanvas.alpha = 0;
        TreasureWindowObject.SetActive(true);
        StartCoroutine(FadeInWindow());
        DimmingCanvas.instance.AdjustBackgroundDimness(0.5f, false);
        AudioManager.instance.PlayEffect("MapNode_OpenTreasure");

        // Viewport point (0.497, 0.54) lies near the screen's center, slightly above it.
        Vector2 WorldSpaceLocationOfChest = Camera.main.ViewportToWorldPoint(new Vector2(0.497f, 0.54f));
        // The tier is the level clamped to 1..3 plus one, so level 0 gives 2 and level 5 gives 4;
        // InitializeTreasureNode uses the same formula.
        TreasureChest.instance.SpawnChestAtLocation(WorldSpaceLocationOfChest, Mathf.Clamp(ProgressManager.instance.CurrentTournamentLevel, 1, 3) + 1);
        TreasureChest.instance.AdjustChestSize(1.2f);
        TreasureChest.instance.SetActionForChestOpening(CloseWindow);
        TreasureChest.instance.SetActionForAfterChest(() =>
        {
            DimmingCanvas.instance.AdjustBackgroundDimness(0, false);
            ProgressManager.instance.CurrentTreasureNode_NotYetLooted = false;
        });
    }

    public void InitializeTreasureNode()
    {
        TreasureChest.instance.ClearRewardLists();
        List<RewardDetails> ExtraRewardsList = TreasureChest.instance.DecideSpecialCaseRewardDetails(SpecialCaseReward.MapNodeTreasure, Mathf.Clamp(ProgressManager.instance.CurrentTournamentLevel, 1, 3) + 1);
        TreasureChest.instance.CreateExtraRewards(ExtraRewardsList);
        ProgressManager.instance.CurrentTreasureNode_NotYetLooted = true;
    }

    public void CloseWindow()
    {
        StartCoroutine(FadeOutWindow());
    }

    IEnumerator FadeInWindow()
    {
        // At rate 3 the window reaches full alpha in about a third of a second; the fade-out at
        // 1.5 takes about two thirds.
        for (float t = 0; t < 1; t += Time.deltaTime * 3)
        {
            WindowCanvas.alpha = t;
            yield return null;
        }
        WindowCanvas.alpha = 1;
    }
    IEnumerator FadeOutWindow()
    {
        for (float t = 1; t > 0; t -= Time.deltaTime * 1.5f)
        {
            WindowCanvas.alpha = t;
            yield return null;
        }
        WindowCanvas.alpha = 0;
        TreasureWindowObject.SetActive(false);
    }
}
