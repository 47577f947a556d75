using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Singleton that fades a full-screen CanvasGroup used to dim the background.
/// </summary>
public class DimmingCanvas : MonoBehaviour
{
    public static DimmingCanvas instance;
    void Awake() { if (instance != null) { Destroy(gameObject); } else { instance = this; } }

    public CanvasGroup Dimming;
    private Coroutine ActiveDimming;

    //Dims the background, to highlight something
    public void AdjustBackgroundDimness(float NewDimness, bool Instant = false)
    {
        // A request for the current alpha does nothing, even when a fade toward another value is
        // still running.
        if (Dimming.alpha == NewDimness) 
        { 
            return; 
        }

        //Stops the current Dimming effect if it was still going, just in case to avoid conflicts
        if (ActiveDimming != null)
        {
            StopCoroutine(ActiveDimming);
            ActiveDimming = null;
            // The stopped coroutine never reaches its own EnableTooltips call, so tooltips are
            // re-enabled here.
            TooltipManager.instance.EnableTooltips();
        }

        //Immediately Dims it
        if (Instant == true)
        {
            Dimming.alpha = NewDimness;
            if (NewDimness == 0) 
            { 
                Dimming.gameObject.SetActive(false);
            }
            else
            {
                Dimming.gameObject.SetActive(true);
            }
        }
        
        //If not immediate, dim it gradually over time
        if(Dimming.alpha != NewDimness)
        {
            //Restarts from zero when dimming to a non-zero value so it fades in smoothly
            if (NewDimness > 0)
            {
                // A fade-in always starts from zero rather than from the current alpha.
                Dimming.alpha = 0;
                Dimming.gameObject.SetActive(true);
            }
            ActiveDimming = StartCoroutine(AdjustDimness(NewDimness));
        }
    }

    private IEnumerator AdjustDimness(float NewDimness)
    {
        //Avoids Tooltips going off at the wrong time
        TooltipManager.instance.DisableTooltips();

        //Gradually Dims it
        float StartDimness = Dimming.alpha;
        // Fades over about half a second. The final assignment below then snaps to the exact
        // target.
        for (float i = 0; i < 1; i += Time.deltaTime * 2)
        {
            Dimming.alpha = Mathf.Lerp(StartDimness, NewDimness, i);
            yield return null;
        }
        Dimming.alpha = NewDimness;
        if (NewDimness == 0) { Dimming.gameObject.SetActive(false); }     //If NewDim is 0, deactivate the object so it's not bothering on the background
        ActiveDimming = null;
        TooltipManager.instance.EnableTooltips();  //Reactivates Tooltips
    }
}
