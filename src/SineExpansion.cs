/*
 * Pulses the object's scale around the scale it had at Awake. While enabled, it can also raise its
 * material's brightness to 1.5, and it restores 1 on disable. ThisMaterial is only assigned when
 * InstantiateMaterial is set, so brightness adjustment depends on that flag.
 */
using UnityEngine;

public class SineExpansion : MonoBehaviour
{
    Vector2 DefaultScale;

    Material ThisMaterial;
    int Brightness;

    public float SineFloor = 0.5f;
    public float SineScaling = 0.5f;
    public float SineSpeed;

    public bool InstantiateMaterial;
    public bool AdjustBrightnessAlso;

    public void Awake()
    {
        if (InstantiateMaterial)
        {
            var currentMat = GetComponent<SpriteRenderer>().material;
            GetComponent<SpriteRenderer>().material = Instantiate(currentMat);
            ThisMaterial = GetComponent<SpriteRenderer>().material;
        }

        Brightness = Shader.PropertyToID("_Brightness");

        DefaultScale = transform.localScale;
    }

    void Update()
    {
        // The defaults give a factor from 0 to 1, and using Time.time keeps instances with equal
        // speed in step.
        transform.localScale = DefaultScale * (SineFloor + Mathf.Sin(Time.time * SineSpeed) * SineScaling);
    }

    private void OnEnable()
    {
        if (AdjustBrightnessAlso)
        {
            ThisMaterial.SetFloat(Brightness, 1.5f);
        }
    }

    private void OnDisable()
    {
        if (AdjustBrightnessAlso)
        {
            ThisMaterial.SetFloat(Brightness, 1f);
        }
    }
}
