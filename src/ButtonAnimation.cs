/*
 * Scales a selectable UI element up on pointer enter and back on exit, fades a shader float on a
 * per-instance copy of its Image material in step, and plays a hover sound on enter. Each handler
 * kills any running sequence before building a new one, so tweens never stack, and the sequence
 * clears its own field when it completes or is killed. Awake caches the selectable, the default
 * scale and the material. Disabling snaps the scale and color back.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ButtonAnimation : MonoBehaviour, IPointerExitHandler, IPointerEnterHandler
{
    private Selectable ThisSelectable;
    private Sequence ActiveSequence;

    Material mat;
    int AddColorFade;
    int ShineFade;

    Vector3 DefaultScale;

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!ThisSelectable.interactable)
            return;

        AudioManager.instance.PlayEffect("UI_ButtonHover_On", 1f);

        HandleExistingTweenIfNeeded();

        // Enter takes 0.1 s to reach 1.1 times the scale cached in Awake, so (1,1,1) becomes
        // (1.1,1.1,1.1); exit takes 0.2 s to return.
        ActiveSequence = DOTween.Sequence()
            .Append(transform.DOScale(DefaultScale * 1.1f, .1f))
            .OnComplete(() => ActiveSequence = null)
            .OnKill(() => ActiveSequence = null);

        if (mat != null)
        {
            ActiveSequence
                .Join(mat.DOFloat(1f, AddColorFade, .1f));
        }
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        if (!ThisSelectable.interactable)
            return;

        HandleExistingTweenIfNeeded();

        ActiveSequence = DOTween.Sequence()
            .Append(transform.DOScale(DefaultScale, .2f))
            .OnComplete(() => ActiveSequence = null)
            .OnKill(() => ActiveSequence = null);

        if (mat != null)
        {
            ActiveSequence
                .Join(mat.DOFloat(0f, AddColorFade, .2f));
        }
    }

    public void ResetValues()
    {
        ResetColor();

        transform.localScale = DefaultScale;
    }

    /// <summary>
    /// Resets the applied color to the button -> Helpful if the button instance is repeatedly reused. 
    /// </summary>
    public void ResetColor()
    {
        if (mat != null)
            mat.SetFloat(AddColorFade, 0f);
    }

    private void OnDisable()
    {
        ResetValues();
    }

    private void HandleExistingTweenIfNeeded()
    {
        if(ActiveSequence != null)
            ActiveSequence.Kill();
    }

    private void Awake()
    {
        ThisSelectable = GetComponent<Selectable>();

        DefaultScale = transform.localScale;

        // Looks for the Image on the selectable's target graphic first, then on this object, then
        // in its children.
        var image = ThisSelectable.targetGraphic.GetComponent<Image>()
            ?? GetComponent<Image>()
            ?? GetComponentInChildren<Image>();

        if (image && image.material != null)
        {
            // The cloned material keeps this button's color fade off other graphics that share the
            // original material.
            image.material = Instantiate(image.material);
            mat = image.material;

            AddColorFade = Shader.PropertyToID("_AddColorFade");
            ShineFade = Shader.PropertyToID("_ShineFade");
            
        }
    }
}
