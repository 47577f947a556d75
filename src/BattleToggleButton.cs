/*
 * Shows the battle scene's helper text for this button's ButtonType while the pointer is over it,
 * and hides it when the pointer leaves.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;

public class BattleToggleButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public int ButtonType;
    public void OnPointerEnter(PointerEventData eventData)
    {        
        UIBattleSceneManager.instance.ShowToggleButtonHelperText(ButtonType);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        UIBattleSceneManager.instance.HideToggleButtonHelperText();
    }
}
