/*
 * Shows short floating error texts from a pool of four prefab instances, created in Start and
 * parked at (-999, -999) while idle. ShowErrorMessage takes the next pooled text, places it and
 * starts a rise-and-fade coroutine that puts it back in the pool. A one-second cooldown drops any
 * other errors in the meantime. All pooled texts take their colours from the first instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class ErrorMessaging : MonoBehaviour
{
    public static ErrorMessaging instance;

    public GameObject ErrorMessagePrefab;
    public GameObject ErrorMessageParent;
    Queue<TextMeshProUGUI> ErrorMessageQueue = new Queue<TextMeshProUGUI>();

    Vector2 ErrorMessageDefaultLocation;

    Color DefaultColor;
    Color TransparentColor;

    bool ErrorCooldown;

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
        ErrorMessageDefaultLocation = new Vector2(-999f, -999f);

        for (int i = 0; i < 4; ++i)
        {
            GameObject NewErrorMessage = Instantiate(ErrorMessagePrefab, ErrorMessageParent.transform);
            NewErrorMessage.transform.position = ErrorMessageDefaultLocation;
            TextMeshProUGUI n = NewErrorMessage.GetComponent<TextMeshProUGUI>();
            ErrorMessageQueue.Enqueue(n);

            if (i == 0)
            {
                // Colours are read from the first instance only. Alpha is forced to 1 for the
                // start colour and 0 for the faded end colour.
                DefaultColor = n.color;
                DefaultColor = new Color(DefaultColor.r, DefaultColor.g, DefaultColor.b, 1f);
                TransparentColor = new Color(DefaultColor.r, DefaultColor.g, DefaultColor.b, 0f);
            }
        }
    }
    public void ShowErrorMessage(Vector2 position, string text)
    {
        // Errors that arrive during the cooldown are discarded, not queued.
        if (ErrorCooldown) { return; }

        AudioManager.instance.PlayEffect("UI_Error", 1f);

        // Start must have filled the pool before this runs. With the 1 s cooldown and the roughly
        // 1.43 s animation, no more than two texts are out at once.
        TextMeshProUGUI ThisErrorMessage = ErrorMessageQueue.Dequeue();
        ThisErrorMessage.color = DefaultColor;
        ThisErrorMessage.transform.position = position;
        ThisErrorMessage.SetText(text);

        StartCoroutine(ErrorMessageAnimation(ThisErrorMessage));
        StartCoroutine(RunErrorCooldown());
    }

    /// <summary>
    /// Only idle texts in the queue are blanked. A message that is still animating is out of the
    /// queue and keeps its text.
    /// </summary>
    public void ClearErrorMessageTexts()
    {
        foreach(TextMeshProUGUI Message in ErrorMessageQueue)
        {
            Message.SetText("");
        }
    }

    IEnumerator ErrorMessageAnimation(TextMeshProUGUI ThisErrorMessage)
    {
        // t rises by 0.7 per second, so the animation lasts about 1.43 s. The text moves up 0.12
        // units every frame, so the distance depends on frame rate. It fades over the second half,
        // with the lerp factor (t − 0.5) × 2 running from 0 to 1.
        for(float t = 0; t < 1f; t += Time.deltaTime * 0.7f)
        {
            ThisErrorMessage.transform.position += Vector3.up * 0.12f;

            if(t>=0.5f)
            ThisErrorMessage.color = Color.Lerp(DefaultColor, TransparentColor, (t - 0.5f) * 2f);



            yield return null;
        }

        ThisErrorMessage.transform.position = ErrorMessageDefaultLocation;

        ErrorMessageQueue.Enqueue(ThisErrorMessage);
    }

    IEnumerator RunErrorCooldown()
    {
        ErrorCooldown = true;

        yield return new WaitForSeconds(1f);

        ErrorCooldown = false;
    }
}
