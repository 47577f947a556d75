/*
 * Holds the text and image references of one archive tip entry.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class TutorialSimpleBox : MonoBehaviour
{
    public TextMeshProUGUI text;
    public Image image;
}
