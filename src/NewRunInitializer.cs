/*
 * Declares two public methods, InitializeNewGame and AdditionalGloryAdjustments, whose bodies are
 * empty, so calling either has no effect.
 */
using UnityEngine;
using DG.Tweening;
using TMPro;

public class NewRunInitializer : MonoBehaviour
{

    #region Initializer
    public void InitializeNewGame()
    {
    }
    #endregion


    #region Additional Glory Signposting
    public void AdditionalGloryAdjustments()
    {
    }
    #endregion
}
