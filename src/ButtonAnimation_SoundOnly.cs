/*
 * Plays the hover sound when the pointer enters a UI element, only while the Selectable cached in
 * Awake is interactable; there is no scaling or material change.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ButtonAnimation_SoundOnly : MonoBehaviour, IPointerEnterHandler
{
    private Selectable ThisSelectable;


    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!ThisSelectable.interactable)
            return;

        AudioManager.instance.PlayEffect("UI_ButtonHover_On", 1f);
    }

    private void Awake()
    {
        ThisSelectable = GetComponent<Selectable>();
    }
}
