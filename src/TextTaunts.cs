/*
 * Pools four text objects for floating taunt messages. ShowTaunt takes one from the queue, styles
 * and places it, and plays a pop-in, hold and fade sequence. When that sequence completes or is
 * killed through ClearActiveTaunt, the text is parked, emptied and returned to the queue. The
 * other methods pick a random localized lobby taunt and a colour for each taunt type.
 */
using System.Collections.Generic;
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;

public class TextTaunts : MonoBehaviour
{
    public static TextTaunts instance;
    public GameObject TauntPrefab;
    public GameObject TauntsParent;
    /// <summary>
    /// Holds idle taunt texts; a text is out of the queue only while its sequence runs.
    /// </summary>
    private Queue<TextMeshProUGUI> TauntQueue = new Queue<TextMeshProUGUI>();
    private Vector2 TauntMessageDefaultLocation;

    private int LobbyTauntsWeak;
    private int LobbyTauntsStrong;
    private int LobbyTauntsInsult;

    /// <summary>
    /// This is only the most recently started sequence, and ClearActiveTaunt kills just this one.
    /// </summary>
    Sequence ActiveTaunt;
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
        // Idle texts are parked at this position rather than deactivated.
        TauntMessageDefaultLocation = new Vector2(-999, -999);
        for (int x = 0; x < 4; x++)        
        {
            GameObject TauntObj = Instantiate(TauntPrefab, TauntsParent.transform);
            TauntObj.transform.position = TauntMessageDefaultLocation;
            TextMeshProUGUI TauntObjText = TauntObj.GetComponent<TextMeshProUGUI>();
            TauntQueue.Enqueue(TauntObjText);
        }

        LobbyTauntsWeak = 0;
        // These are key counts; Random.Range with ints excludes the upper bound, so 16 gives
        // suffixes 0 to 15.
        LobbyTauntsStrong = 16;
        LobbyTauntsInsult = 16;
    }

    /// <summary>
    /// At most four taunts can show at once, since Dequeue throws on an empty queue. effect 1 or 2
    /// prefixes a wave or shake tag, and any other value leaves the text plain. Pivot example: on a
    /// 1920-wide screen, x = 1500 gives pivot.x 1, so the text extends left of the anchor.
    /// </summary>
    public void ShowTaunt(Vector2 mainposition, Vector2 adjustment, string text, Color color, float scale, float duration, int effect = 0)
    {
        TextMeshProUGUI NewTaunt = TauntQueue.Dequeue();

        CanvasGroup TauntGroup = NewTaunt.GetComponent<CanvasGroup>();

        //Set pivot based on whether the anchor is higher in the screen, or lower. This just makes it look better overall
        Vector2 pivot = new Vector2(mainposition.x > Screen.width / 2f ? 1 : 0, mainposition.y > Screen.height / 2f ? 1 : 0);
        (NewTaunt.transform as RectTransform).pivot = pivot;

        //Set effects
        if (effect == 1) { text = "<wave>" + text; }
        else if (effect == 2) { text = "<shake>" + text; }

        NewTaunt.SetText(text);
        NewTaunt.color = color;
        // The text starts at zero scale and alpha so the sequence pops it in over 0.5 s; its whole
        // life is 0.5 + duration + 1 seconds.
        NewTaunt.transform.localScale = Vector3.zero;
        TauntGroup.alpha = 0;
        NewTaunt.transform.position = mainposition + adjustment;

        ActiveTaunt = DOTween.Sequence();
        ActiveTaunt.Append(NewTaunt.transform.DOScale(scale, 0.5f)).Join(TauntGroup.DOFade(1, 0.5f))
            .AppendInterval(duration).Append(TauntGroup.DOFade(0, 1)).OnComplete(() =>
        {
            NewTaunt.transform.position = TauntMessageDefaultLocation;
            NewTaunt.SetText("");
            TauntQueue.Enqueue(NewTaunt);
            ActiveTaunt = null;
        }).OnKill(() =>
        {
            NewTaunt.transform.position = TauntMessageDefaultLocation;
            NewTaunt.SetText("");
            // The check keeps the text from being queued twice if both callbacks run for one
            // sequence.
            if (!TauntQueue.Contains(NewTaunt))
                TauntQueue.Enqueue(NewTaunt);
            ActiveTaunt = null;
        });
    }

    public void ClearActiveTaunt()
    {
        if (ActiveTaunt != null)
        {
            ActiveTaunt.Kill();
        }
    }

    /// <summary>
    /// Only texts in the queue are emptied; a running taunt keeps its text.
    /// </summary>
    public void ClearTauntTexts()
    {
        foreach (TextMeshProUGUI TauntText in TauntQueue)
        {
            TauntText.SetText("");
        }
    }

    public string GetRandomLobbyTaunt(TauntType type)
    {
        if (type == TauntType.Lobby_Weak)
        {
            return LocalizationManager.GetTranslation("TAUNTS/Lobby_Weak_" + Random.Range(0, LobbyTauntsWeak).ToString(), true, 0, true, false, null, null, true);
        }
        else if (type == TauntType.Lobby_Strong)
        {
            return LocalizationManager.GetTranslation("TAUNTS/Lobby_Strong_" + Random.Range(0, LobbyTauntsStrong).ToString(), true, 0, true, false, null, null, true);
        }
        else if (type == TauntType.Lobby_Insult)
        {
            return LocalizationManager.GetTranslation("TAUNTS/Lobby_Insult_" + Random.Range(0, LobbyTauntsInsult).ToString(), true, 0, true, false, null, null, true);
        }

        // Types other than the three lobby types return an empty string.
        return "";
    }

    public Color GetDefaultColorForTauntType(TauntType type)
    {
        if (type == TauntType.Lobby_Strong)
        {
            return new Color(1f, 0.32f, 0.32f, 1);
        }
        else if (type == TauntType.Lobby_Insult)
        {
            return new Color(1f, 0.73f, 0.55f, 1);
        }
        else if (type == TauntType.Emperor)
        {
            return new Color(1f, 0.45f, 0.45f, 1);
        }
        // Any other type, Lobby_Weak included, is white.
        return Color.white;
    }
}
