/*
 * One pooled floating text: SetText formats it, and ShowText animates it and then hands it back to
 * FloatingCombatText's pool.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class FloatingTextEntry : MonoBehaviour
{
    public TextMeshProUGUI message;
    public CanvasGroup canvas;

   
    public void SetText(string text, string color, int size = 16)
    {
        message.SetText("<color="+color+"><size=" + size.ToString() + ">" + text + "</color>");
    }
    public IEnumerator ShowText(float speed,bool increaseSize, bool RiseUp)
    {


        this.transform.localScale = new Vector3(0.25f, 0.25f, 0.25f);

        canvas.alpha = 1;

        if(increaseSize == true)
        {
           // Grows by 8 units of scale per second, so going from 0.25 to 1.8 takes about 0.19
           // seconds.
           while (this.transform.localScale.x < 1.8f)
            {
                this.transform.localScale += Vector3.one * Time.deltaTime * 8;
                yield return null;
            } 
        }

        this.transform.localScale = new Vector3(1.8f, 1.8f, 1.8f); //necessary in case time frame increment wasnt completely smooth


        // Alpha falls by speed per second, so speed 0.5 fades out in 2 seconds; the rise is speed
        // units per frame.
        while(canvas.alpha > 0)
        {
            if(increaseSize == true && this.transform.localScale.x > 0.2f) { this.transform.localScale -= new Vector3(0.01f, 0.01f, 0.01f); }
            canvas.alpha -= Time.deltaTime * speed;

            if (RiseUp == true)
            { canvas.transform.localPosition += Vector3.up * speed; }

            yield return null;
        }

        // Parked at (-99, -99) before returning to the pool for reuse.
        this.transform.localPosition = new Vector2(-99, -99);
        FloatingCombatText.instance.textPool.Enqueue(this);


    }

}
