/*
 * Switches a map unit's moving look by writing one value to two sprite shader fade properties,
 * whose IDs Start caches.
 */
using UnityEngine;

public class MapTravelingUnit : MonoBehaviour
{
    public SpriteRenderer UnitImage;
    public Animator UnitAnimator;

    private int SineMoveFade;
    private int SineRotateFade;

    void Start()
    {
        SineMoveFade = Shader.PropertyToID("_SineMoveFade");
        SineRotateFade = Shader.PropertyToID("_SineRotateFade");
    }

    public void ToggleMovingAnimation(float value)
    {
        UnitImage.material.SetFloat(SineMoveFade, value);
        UnitImage.material.SetFloat(SineRotateFade, value);
    }
}
