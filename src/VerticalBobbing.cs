/*
 * Bobs an object up and down around the position it had when enabled. Each enable picks a random
 * phase, so several bobbers move out of step.
 */
using UnityEngine;

public class VerticalBobbing : MonoBehaviour
{
    public float SineScaling;
    public float SineSpeed;

    /// <summary>
    /// Captured from transform.position as a Vector2, so the z component is dropped and written
    /// back as 0.
    /// </summary>
    public Vector2 DefaultPosition;

    float RunningTimer;

    void OnEnable()
    {
        DefaultPosition = transform.position;
        // Integer Random.Range excludes 200, so the starting phase is a whole number from 0 to 199
        // seconds.
        RunningTimer = Random.Range(0,200);
        transform.position = DefaultPosition + Vector2.up * Mathf.Sin(RunningTimer*SineSpeed) * SineScaling;
    }

    void Update()
    {
        RunningTimer += Time.deltaTime;
        // Offset is sin(time * SineSpeed) * SineScaling, so a SineScaling of 0.1 moves between 0.1
        // units below and 0.1 units above the rest point, with a period of 2π / SineSpeed seconds.
        transform.position = DefaultPosition + Vector2.up * Mathf.Sin(RunningTimer*SineSpeed) * SineScaling;
    }

}
