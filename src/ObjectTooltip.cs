/*
 * Fills the tooltip for a battle object unit: its name, its HP as current / max with a colored
 * bar, and a localized description. Every description contains an on-death headline, which barrels
 * place after a pushing note. The layout is rebuilt at the end so the panel fits the new text at
 * once.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using TMPro;

public class ObjectTooltip : MonoBehaviour
{
    public RectTransform DescRect;

    public Image HPBar;
    public TextMeshProUGUI Name;
    public TextMeshProUGUI Description;
    public TextMeshProUGUI HPText;
    public void UpdateObjectTooltip(Unit unit)
    {
        Name.SetText(unit.CharacterDetails.CharName);
        HPText.SetText(unit.CharacterDetails.CurrentHP.ToString() + " / " + unit.CharacterDetails.MaxHP.GetValue().ToString());
        float CurrentHP = unit.CharacterDetails.GetCurrentHPPercentage();
        // Bar color by HP fraction: above 0.5 is green, above 0.25 is yellow, otherwise red, so
        // both 0.3 and exactly 0.5 are yellow.
        if (CurrentHP > 0.5f)
        { HPBar.color = Color.green; }
        else if (CurrentHP > 0.25f)
        { HPBar.color = Color.yellow; }
        else
        { HPBar.color = Color.red; }

        // The bar's x scale is the fraction itself, so half HP draws a half-width bar.
        HPBar.transform.localScale = new Vector3(CurrentHP, 1, 1);

        string desc = "";
        string headline = "<color=#FF7F7F>" + "<uppercase><size=120%>" + LocalizationManager.GetTranslation("GENERAL/OnDeath_alt_desc") + "</uppercase></color></size>" + "\n";
        switch (unit.ObjectType)
        {
            case ObjectUnit.Barrel:
                desc += "<size=90%><color=#FFC228>" + LocalizationManager.GetTranslation("BATTLEOBJECT/BarrelPushing").Replace("<DESC>", "</color>" + LocalizationManager.GetTranslation("BATTLEOBJECT/BarrelPushing_desc")) + "</size>";
                desc += "\n\n";
                BarrelType type = unit.BarrelType;
                // Each barrel type has its own description key; explosive and knockback fill
                // <NUMBER> with their global amount, and fire fills <TILE> with the fire tile's
                // name.
                string BarrelText = LocalizationManager.GetTranslation("BATTLEOBJECT/Barrel_" + type.ToString() + "_desc");
                if (type == BarrelType.Explosive) { BarrelText = BarrelText.Replace("<NUMBER>", "<size=120%><color=#FFD4AA>" + GlobalVariables.ExplosiveBarrelDamage.ToString() + "</size></color>"); }
                else if (type == BarrelType.Knockback) { BarrelText = BarrelText.Replace("<NUMBER>", "<size=120%><color=#FFD4AA>" + GlobalVariables.KnockbackBarrelKBAmount.ToString() + "</size></color>"); }
                else if (type == BarrelType.Fire) { BarrelText = BarrelText.Replace("<TILE>", "<color=#FFA500>" + LocalizationManager.GetTranslation("TILE/Fire_name") + "</color>"); }
                desc += headline;
                desc += BarrelText;
                break;
            case ObjectUnit.AnimalCage:
                desc += headline;
                desc += LocalizationManager.GetTranslation("BATTLEOBJECT/" + unit.ObjectType.ToString() + "_desc");               
                break;
            // Non-barrel objects, the cage included, get the headline and the description keyed by
            // their ObjectType.
            default:
                desc += headline;
                desc += LocalizationManager.GetTranslation("BATTLEOBJECT/" + unit.ObjectType.ToString() + "_desc");
                break;
        }
        Description.SetText(desc);

        LayoutRebuilder.ForceRebuildLayoutImmediate(DescRect);
    }
}
