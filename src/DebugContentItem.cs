/*
 * Holds the image and text of one debug panel entry for DebugContentPanelFiller.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class DebugContentItem : MonoBehaviour
{
    public Image image;
    public TextMeshProUGUI text;
}
