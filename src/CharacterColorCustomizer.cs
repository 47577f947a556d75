/*
 * Writes color-replacement and rainbow shader properties onto materials. Awake keeps a single
 * static instance, and Start caches the shader property IDs that every Adjust method uses, so
 * those methods must not run before Start. Characters get either the rainbow effect or a recolor
 * built from their stored settings. Barrel units get fixed preset tints, and the remaining two
 * methods reset a material or apply values passed in directly.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterColorCustomizer : MonoBehaviour {

    public static CharacterColorCustomizer instance;
    /// <summary>
    /// Property IDs cached once in Start, so no string lookup happens on each call.
    /// </summary>
    int ColorReplaceFadeInt;
    int ColorReplaceOriginalColorInt;
    int ColorReplaceNewColorInt;
    int ColorReplaceBiasInt;
    int ColorReplaceHueInt;
    int ColorReplaceSaturationInt;
    int ColorReplaceBrightnessInt;
    int RainbowInt;

    private void Awake() {
        // A second instance destroys its whole GameObject, so the first one created stays the
        // singleton.
        if (instance != null) {
            Destroy(gameObject);
            return;
        }
        instance = this;
    }
    private void Start() {
        ColorReplaceFadeInt = Shader.PropertyToID("_ColorReplaceFade");
        ColorReplaceOriginalColorInt = Shader.PropertyToID("_ColorReplaceTargetColor");
        ColorReplaceNewColorInt = Shader.PropertyToID("_ColorReplaceColor");
        ColorReplaceBiasInt = Shader.PropertyToID("_ColorReplaceBias");
        ColorReplaceHueInt = Shader.PropertyToID("_ColorReplaceHueTolerance");
        ColorReplaceSaturationInt = Shader.PropertyToID("_ColorReplaceSaturationTolerance");
        ColorReplaceBrightnessInt = Shader.PropertyToID("_ColorReplaceBrightnessTolerance");
        RainbowInt = Shader.PropertyToID("_RainbowFade");
    }

    /// <summary>
    /// Only barrels are handled. Other object types, and the Knockback barrel, leave the material
    /// unchanged.
    /// </summary>
    public void AdjustColorForObjectUnit(Material ThisMaterial, Unit unit) {

        switch(unit.ObjectType) {
            case (ObjectUnit.Barrel):
                // Every barrel preset starts from this same source color and replaces it. Only the
                // new color and the fade amount differ between presets.
                Color color = new Color(0.56f, 0.39f, 0.22f, 1f);
                switch (unit.BarrelType) {
                    case (BarrelType.Explosive):
                        ThisMaterial.SetColor(ColorReplaceOriginalColorInt, color);
                        ThisMaterial.SetColor(ColorReplaceNewColorInt, new Color(1.43f, 0f, 0f, 1f));
                        ThisMaterial.SetFloat(ColorReplaceBiasInt, 4f);
                        ThisMaterial.SetFloat(ColorReplaceHueInt, 2f);
                        ThisMaterial.SetFloat(ColorReplaceSaturationInt, 1f);
                        ThisMaterial.SetFloat(ColorReplaceBrightnessInt, 1f);
                        ThisMaterial.SetFloat(ColorReplaceFadeInt, 1f);
                        break;
                    case (BarrelType.Fire):
                        ThisMaterial.SetColor(ColorReplaceOriginalColorInt, color);
                        ThisMaterial.SetColor(ColorReplaceNewColorInt, new Color(2.2f, 1f, 0f, 1f));
                        ThisMaterial.SetFloat(ColorReplaceBiasInt, 4f);
                        ThisMaterial.SetFloat(ColorReplaceHueInt, 2f);
                        ThisMaterial.SetFloat(ColorReplaceSaturationInt, 1f);
                        ThisMaterial.SetFloat(ColorReplaceBrightnessInt, 1f);
                        ThisMaterial.SetFloat(ColorReplaceFadeInt, 1f);
                        break;
                    case (BarrelType.RandomDynamicTile):
                        ThisMaterial.SetColor(ColorReplaceOriginalColorInt, color);
                        ThisMaterial.SetColor(ColorReplaceNewColorInt, new Color(1.25f, 0.5f, 2f, 1f));
                        ThisMaterial.SetFloat(ColorReplaceBiasInt, 4f);
                        ThisMaterial.SetFloat(ColorReplaceHueInt, 2f);
                        ThisMaterial.SetFloat(ColorReplaceSaturationInt, 1f);
                        ThisMaterial.SetFloat(ColorReplaceBrightnessInt, 1f);
                        // RandomDynamicTile and Disease use fade 0.7, where Explosive and Fire use
                        // 1.
                        ThisMaterial.SetFloat(ColorReplaceFadeInt, 0.7f);
                        break;
                    case (BarrelType.Disease):
                        ThisMaterial.SetColor(ColorReplaceOriginalColorInt, color);
                        ThisMaterial.SetColor(ColorReplaceNewColorInt, new Color(0f, 1f, 0f, 1f));
                        ThisMaterial.SetFloat(ColorReplaceBiasInt, 4f);
                        ThisMaterial.SetFloat(ColorReplaceHueInt, 2f);
                        ThisMaterial.SetFloat(ColorReplaceSaturationInt, 1f);
                        ThisMaterial.SetFloat(ColorReplaceBrightnessInt, 1f);
                        ThisMaterial.SetFloat(ColorReplaceFadeInt, 0.7f);
                        break;
                    case (BarrelType.Knockback):
                        break;
                }

                break;
        }
            
    }
    /// <summary>
    /// Chromatic turns the rainbow on and returns before any color-replace properties are written,
    /// so those keep whatever values they had. Empty settings turn replacement off with fade 0.
    /// Otherwise the settings are read as [0] bias, [1] hue, [2] saturation, [3] brightness and [4]
    /// a multiplier, so a non-empty list needs at least five entries.
    /// </summary>
    public void AdjustColor(Material ThisMaterial, Character character) {
        if (character.DoesCharacterHaveThisSpeciality(CharacterSpeciality.Chromatic)) {
            ThisMaterial.SetFloat(RainbowInt, 1f);
            return;
        } else {
            ThisMaterial.SetFloat(RainbowInt, 0f);
        }

        if (character.ThisCharacterColorSettings.Count == 0) {
            ThisMaterial.SetFloat(ColorReplaceFadeInt, 0f);
            return;
        }
        ThisMaterial.SetColor(ColorReplaceOriginalColorInt, character.ThisCharacterOriginalColor);
        // Color times float scales all four channels, alpha included. For example, (0.5, 0.2, 0.1,
        // 1) × 1.5 = (0.75, 0.3, 0.15, 1.5).
        ThisMaterial.SetColor(ColorReplaceNewColorInt, character.ThisCharacterNewColor * character.ThisCharacterColorSettings[4]);
        ThisMaterial.SetFloat(ColorReplaceBiasInt, character.ThisCharacterColorSettings[0]);
        ThisMaterial.SetFloat(ColorReplaceHueInt, character.ThisCharacterColorSettings[1]);
        ThisMaterial.SetFloat(ColorReplaceSaturationInt, character.ThisCharacterColorSettings[2]);
        ThisMaterial.SetFloat(ColorReplaceBrightnessInt, character.ThisCharacterColorSettings[3]);
        ThisMaterial.SetFloat(ColorReplaceFadeInt, 1f);
    }
    /// <summary>
    /// Turns off both effects. The other color-replace properties keep their values.
    /// </summary>
    public void AdjustColorMaterialToDefault(Material ThisMaterial) {
        ThisMaterial.SetFloat(RainbowInt, 0f);
        ThisMaterial.SetFloat(ColorReplaceFadeInt, 0f);
    }
    /// <summary>
    /// Uses the same layout as the character settings, but needs only four values and has no
    /// multiplier. It leaves the rainbow value untouched.
    /// </summary>
    public void DebugAdjustColor(Material ThisMaterial, List<float> values, Color OriginalColor, Color NewColor) {
        ThisMaterial.SetColor(ColorReplaceOriginalColorInt, OriginalColor);
        ThisMaterial.SetColor(ColorReplaceNewColorInt, NewColor);
        ThisMaterial.SetFloat(ColorReplaceBiasInt, values[0]);
        ThisMaterial.SetFloat(ColorReplaceHueInt, values[1]);
        ThisMaterial.SetFloat(ColorReplaceSaturationInt, values[2]);
        ThisMaterial.SetFloat(ColorReplaceBrightnessInt, values[3]);
        ThisMaterial.SetFloat(ColorReplaceFadeInt, 1f);
    }
}
