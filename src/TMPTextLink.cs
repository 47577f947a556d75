/*
 * Logs which TextMeshPro link, if any, is under the mouse when Test is called, using the main
 * camera; -1 means none, otherwise the link's id is logged too.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

public class TMPTextLink : MonoBehaviour
{
    private TextMeshProUGUI text;
    private void Start()
    {
        text = GetComponent<TextMeshProUGUI>();
    }

    public void Test()
    {
        int link = TMP_TextUtilities.FindIntersectingLink(text, Mouse.current.position.ReadValue(), Camera.main);
        
        Debug.Log(link);
        if (link != -1)
        {
            TMP_LinkInfo linkinfo = text.textInfo.linkInfo[link];
            Debug.Log(linkinfo.GetLinkID());
        }
    }
}
