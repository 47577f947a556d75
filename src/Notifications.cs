/*
 * Shows pooled pop-up notification texts that scale in, stay on screen, fade out and return to the
 * pool. Start creates four texts parked at (-999, -999). ShowNotification dequeues one, adding a
 * fresh instance when all are in use, so the pool only grows. Each text needs a CanvasGroup; it is
 * kept hidden for one frame, then a DOTween sequence drives it, and the sequence's completion or
 * kill puts the text back in the queue.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using DG.Tweening;

public class Notifications : MonoBehaviour
{
    public static Notifications instance;

    public GameObject NotificationPrefab;
    public GameObject NotificationsParent;
    Queue<TextMeshProUGUI> NotificationQueue = new Queue<TextMeshProUGUI>();

    Vector2 NotificationMessageDefaultLocation;

    private void Awake()
    {
        if (instance != null)
        {
            Destroy(this.gameObject);
            return;
        }

        instance = this;
    }
    // Start is called before the first frame update
    void Start()
    {
        NotificationMessageDefaultLocation = new Vector2(-999f, -999f);

        for (int i = 0; i < 4; ++i)
        {
            GameObject NewNotification = Instantiate(NotificationPrefab, NotificationsParent.transform);
            NewNotification.transform.position = NotificationMessageDefaultLocation;
            TextMeshProUGUI n = NewNotification.GetComponent<TextMeshProUGUI>();
            NotificationQueue.Enqueue(n);
        }
    }
    public void ShowNotification(Vector2 position, string text, int size = 0)
    {
        // Grow the pool when all pooled texts are still showing.
        if (NotificationQueue.Count == 0)
        {
            GameObject ExtraNotification = Instantiate(NotificationPrefab, NotificationsParent.transform);
            ExtraNotification.transform.position = NotificationMessageDefaultLocation;
            NotificationQueue.Enqueue(ExtraNotification.GetComponent<TextMeshProUGUI>());
        }
        TextMeshProUGUI NewNotification = NotificationQueue.Dequeue();
        CanvasGroup Alpha = NewNotification.GetComponent<CanvasGroup>();
        Alpha.alpha = 0;
        // A positive size puts a TextMeshPro size tag before the text, so size 40 gives
        // "<size=40>" followed by the text. A size of 0 or less leaves the text unchanged.
        NewNotification.SetText(size > 0 ? "<size="+size+">"+text : text);
        NewNotification.transform.position = position;

        // The text stays at alpha 0 for one frame, then shrinks to 0.01 and becomes visible, so it
        // is not seen at its old scale in the new place.
        StartCoroutine(DelayHacker());
        IEnumerator DelayHacker()
        {
            yield return null;
            NewNotification.transform.localScale = new Vector3(0.01f, 0.01f, 1f);
            Alpha.alpha = 1;
            // Durations add up to 6.7 s: 1.2 s to scale up to full size, a 4.5 s wait, then a 1 s
            // fade to 0.
            DOTween.Sequence()
                .Append(NewNotification.transform.DOScale(Vector3.one, 1.2f)).SetEase(Ease.OutBack)
                .AppendInterval(4.5f)
                .Append(Alpha.DOFade(0, 1f))
                .OnComplete(()=>
                {
                    NotificationQueue.Enqueue(NewNotification);
                    NewNotification.transform.position = NotificationMessageDefaultLocation;
                } )
                .OnKill(()=>
                {
                    // DOTween also runs OnKill after OnComplete when a sequence auto-kills, so
                    // this check keeps a normally finished text from being queued twice.
                    if (!NotificationQueue.Contains(NewNotification))
                        NotificationQueue.Enqueue(NewNotification);
                    NewNotification.transform.position = NotificationMessageDefaultLocation;
                } );
        }

        AudioManager.instance.PlayEffect("UI_Notification", 1f);
    }
    public void ClearNotificationTexts()
    {
        // Only idle texts in the queue are blanked. Texts still on screen keep theirs until they
        // are reused.
        foreach (TextMeshProUGUI Message in NotificationQueue)
        {
            Message.SetText("");
        }
    }
}
