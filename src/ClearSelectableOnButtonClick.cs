/*
 * Clears the EventSystem's current selection whenever a Button on the same GameObject is clicked,
 * if such a Button exists.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ClearSelectableOnButtonClick: MonoBehaviour
{
    private void Start()
    {
        Button ThisButton = this.GetComponent<Button>();
        if (ThisButton)
        {
            ThisButton.onClick.AddListener(ClickAction);
        }
    }

    void ClickAction()
    {
        EventSystem.current.SetSelectedGameObject(null);
    }
}
