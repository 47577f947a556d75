/*
 * Loops a shader float on the Image's material forever, rising from 0 to 1 over 2.2 s and falling
 * back over 3.5 s, so each cycle lasts 5.7 s. Disabling pauses the sequence, re-enabling resumes
 * it, and destruction kills it.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class AnimatedMinotaur : MonoBehaviour
{
    private int ShaderSquishID;
    Material AnimatedMaterial;
    Sequence ActiveSequence;

    private void Start()
    {
        AnimatedMaterial = GetComponent<Image>().material;
        ShaderSquishID = Shader.PropertyToID("_SquishFade");

        if (ShaderSquishID == 0)
            return;

        if (AnimatedMaterial == null)
            return;

        AnimatedMaterial.SetFloat(ShaderSquishID, 0f);

        ActiveSequence = DOTween.Sequence().SetLoops(-1)
            .Append(AnimatedMaterial.DOFloat(1f, ShaderSquishID, 2.2f).SetEase(Ease.InOutQuad))
            .Append(AnimatedMaterial.DOFloat(0f, ShaderSquishID, 3.5f).SetEase(Ease.InOutSine));
    }

    private void OnEnable()
    {
        // ActiveSequence is null before Start builds it, or if Start returned early, so the
        // conditional call then does nothing.
        ActiveSequence?.Play();
    }

    private void OnDisable()
    {
        ActiveSequence?.Pause();
    }

    private void OnDestroy()
    {
        ActiveSequence?.Kill();
    }
}
