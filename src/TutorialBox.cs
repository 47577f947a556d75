/*
 * One pooled tutorial popup that TutorialManager moves on screen, scales in, and parks off screen
 * again when it closes. ShowTutorial sets the text and image, waits an optional delay, then pops
 * the box in, and the OK button stays disabled until the scale-in ends. Closing through the button
 * animates out and then notifies the manager, while InstantlyCloseThisBox skips both the animation
 * and that notification.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;

public class TutorialBox : MonoBehaviour
{
    public bool BoxIsActive;
    public Vector2 RestingLocation;
    public Image tutorialimage;

    Button OKButton;
    TextMeshProUGUI Text;
    
    Tween ActiveTween;

    void Start()
    {
        Text = GetComponentInChildren<TextMeshProUGUI>();
        OKButton = GetComponentInChildren<Button>();
    }
    
    
    public void ShowTutorial(Vector2 Location, string text, Sprite img = null, float delay = 0f)
    {
        OKButton.interactable = false;
        // Set before any delay, so the manager counts this box as on screen while it waits.
        BoxIsActive = true;
        Text.SetText(text);
        // Uses Unity's object test, so a null or destroyed sprite hides the image.
        if((bool)img)
        {
            tutorialimage.sprite = img;
            tutorialimage.gameObject.SetActive(true);
        }
        
        else tutorialimage.gameObject.SetActive(false);
        
        // Rebuilds the layout now so the box already has its final size for the new text and image
        // when it appears.
        LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
        StartCoroutine(delayedaction());
        
        
        IEnumerator delayedaction()
        {
            if(delay > 0f) yield return new WaitForSeconds(delay);
            transform.localScale = Vector3.zero;
            transform.position = Location;
            
            ShowThisBox();
        }
        
    }
    
    void ShowThisBox()
    {
        AudioManager.instance.PlayEffect("Tutorial_Appear");
        ActiveTween = transform.DOScale(1f, .4f).SetEase(Ease.OutBack).OnComplete(() =>
        {
            OKButton.interactable = true;
            ActiveTween = null;
        });
    }
    
    public void OKButtonClicked()
    {
        CloseThisBox();
        AudioManager.instance.PlayEffect("Tutorial_Disappear");
    }
    
    public void CloseThisBox()
    {
        OKButton.interactable = false;
        transform.DOScale(0f, .4f).SetEase(Ease.InBack).OnComplete(() =>
        {
            transform.position = RestingLocation;
            transform.localScale = Vector3.one;
            ActiveTween = null;
            BoxIsActive = false;
            TutorialManager.instance.ThisTutorialBoxWasClosed(this);
        });
    }
    
    public void InstantlyCloseThisBox()
    {
        // Stops a pending delayed show so the box cannot pop up after it has been closed.
        StopAllCoroutines();
        if(ActiveTween != null) ActiveTween.Kill();
        transform.position = RestingLocation;
        BoxIsActive = false;
    }
    
    public void ClearText()
    {
        Text.SetText("");
    }
    
}
