/*
 * Wraps one arrow control: Awake caches its Image, Button and ButtonAnimation from the same
 * GameObject, and enabling or disabling toggles interactability, with disabling also resetting the
 * animation.
 */
using UnityEngine;
using UnityEngine.UI;

public class ArrowButton : MonoBehaviour
{
    [HideInInspector] public Image Arrow;
    [HideInInspector] public Button Button;
    ButtonAnimation ButtonAnimation;

    private void Awake()
    {
        Arrow = this.GetComponent<Image>();
        Button = this.GetComponent<Button>();
        ButtonAnimation = this.GetComponent<ButtonAnimation>();
    }
    public void EnableThisButton()
    {
        Button.interactable = true;
    }
    public void DisableThisButton()
    {
        Button.interactable = false;
        ButtonAnimation.ResetValues();
    }

}
