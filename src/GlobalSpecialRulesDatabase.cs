using I2.Loc;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scene singleton that rolls special match rules and resolves their localized text.
/// </summary>
public class GlobalSpecialRulesDatabase : MonoBehaviour
{      
    // Singleton
    public static GlobalSpecialRulesDatabase instance;

    void Awake()
    {
        // Destroy duplicates
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }

        // Rest if initialization
        instance = this;

    }

    // Getting a list of random rules available in the game
    public List<SpecialRule> GetRandomSpecialRules(int amount)
    {
        // Methods stores the amount of random rules asked and sends it away
        List<SpecialRule> returnList = new List<SpecialRule>();
        bool hasChromatic = false;
        // Returns amount distinct rules. If amount is larger than the number of rules allowed, the
        // do-while below never ends.
        for(int i =0; i < amount; i++)
        {
            // Rolling for rule that isn't currently added
            SpecialRule newRule;
            do
            {
                // Getting random range

                int newValue = UnityEngine.Random.Range(1, Enum.GetValues(typeof(SpecialRule)).Length);

                // Picking by index rather than by casting an int works even when the enum values
                // are not contiguous.
                newRule = (SpecialRule)Enum.GetValues(typeof(SpecialRule)).GetValue(newValue);


            }while((GlobalVariables.DemoMode && newRule == SpecialRule.SpecialMap) || returnList.Contains(newRule));

            // MARCH 2023: ADDING CHROMATIC SPECIAL RULES - ONLY ONE IS SUPPOSED TO APPEAR PER RUN/TOURNAMENT
            if ((int)newRule > 1000)
            {
                // Values above 1000 are chromatic rules and at most one is kept. Undoing i with
                // i-- makes that slot reroll, so a second chromatic rule never takes up a slot.
                if (hasChromatic)
                {
                    i--;
                    continue;
                }
                else
                {
                    hasChromatic = true;
                }
            }

            returnList.Add(newRule);
        }

        // Send!
        return returnList;
    }

    /// <summary>
    /// Keys have the form SPECIALRULE/&lt;enum name&gt;_name and _desc, so renaming an enum member
    /// breaks its lookup.
    /// </summary>
    public (string, string) GetSpecialRuleNameAndDescription(SpecialRule type)
    {
        // Prepare return
        string name = "";
        string desc = "";

        // Getting name 
        name = LocalizationManager.GetTranslation("SPECIALRULE/" + type.ToString() + "_name");

        // Getting description
        desc = LocalizationManager.GetTranslation("SPECIALRULE/" + type.ToString() + "_desc");

        // Send
        return (name, desc);
    }

    // For separate data uses
    public string GetSpecialRuleName(SpecialRule type)
    {
        return LocalizationManager.GetTranslation("SPECIALRULE/" + type.ToString() + "_name");
    }

    public string GetSpecialRuleDescription(SpecialRule type)
    {
        return LocalizationManager.GetTranslation("SPECIALRULE/" + type.ToString() + "_desc");
    }

    // Alternate usage with index
    public string GetSpecialRuleDescription(int typeID)
    {
        // An int with no named member turns into its number as text through ToString, so the key
        // it builds will not match.
        SpecialRule type = (SpecialRule)typeID;
        return LocalizationManager.GetTranslation("SPECIALRULE/" + type.ToString() + "_desc");
    }


    
   
}
