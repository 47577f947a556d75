/*
 * Debug helpers that halve the game speed and place one rect directly below another.
 */
using UnityEngine;

public class DebugTools : MonoBehaviour
{
    bool SlowMo;

    public Skill DebugtestingSkill;

    public void ToggleSlowMo()
    {
        SlowMo = !SlowMo;
        if (SlowMo) Time.timeScale = .50f;
        else Time.timeScale = 1;
    }

    public void AlignRects(RectTransform A, RectTransform B)
    {
        B.anchoredPosition = new Vector3(0, -A.sizeDelta.y);
    }
}
