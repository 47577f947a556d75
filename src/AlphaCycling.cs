/*
 * Pulses the attached sprite's alpha on a sine wave, keeping the RGB read in Awake and restarting
 * the wave on each enable.
 */
using UnityEngine;

public class AlphaCycling : MonoBehaviour
{
    SpriteRenderer SpriteToAdjust;
    Color DefaultColor;
    private float RunningTime;
    public float Speed;
    public float FloorValue;
    public float SineMultiplier;

    private void Awake()
    {
        SpriteToAdjust = GetComponent<SpriteRenderer>();
        DefaultColor = SpriteToAdjust.color;
    }

    private void OnEnable()
    {
        RunningTime = 0;
    }

    private void Update()
    {
        // Alpha swings around FloorValue by ±SineMultiplier; for example, 0.5 and 0.5 give a range
        // of 0 to 1.
        SpriteToAdjust.color = new Color(DefaultColor.r, DefaultColor.g, DefaultColor.b, FloorValue + Mathf.Sin(RunningTime) * SineMultiplier);
        RunningTime += Time.deltaTime * Speed;
    }
}
