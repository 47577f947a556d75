/*
 * Holds the scene-wide character catalog and hands out fresh copies of character templates.
 * Callers reach it through the static instance set in Awake. They request a template by race, list
 * index, name, special ID, neutral tier code or at random, and each request clones a template with
 * Instantiate so the stored templates stay untouched. Copies drawn from CharacterTemplates then
 * pass through InitializeColorForCharacter, which may give the copy a random alternative palette
 * and a brightness multiplier; boss, special and neutral copies are returned without that step. It
 * also maps teams and AI values to colors, races to starting gear and progression to neutral tier
 * codes, and carries debug helpers that step through the palettes on preview sprites.
 */
using System.Collections.Generic;
using UnityEngine;

public class GlobalCharacterData : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake to run; any later copy of this component destroys its GameObject, so
    /// all lookups go through this one object.
    /// </summary>
    public static GlobalCharacterData instance;

    /// <summary>
    /// Templates for regular characters; race lookups, index lookups and random picks all clone
    /// entries from here, and a race lookup uses the first entry whose Race matches.
    /// </summary>
    public List<Character> CharacterTemplates = new List<Character>();
    /// <summary>
    /// Bosses drawn by GetRandomInstantiatedBoss, filtered by UnlockedAtPlayerLevel against the
    /// player's progress level.
    /// </summary>
    public List<Character> BossTemplates = new List<Character>();
    /// <summary>
    /// Searched by race, name or SpecialID; when several entries match, the last one in the list is
    /// used because those loops do not break.
    /// </summary>
    public List<Character> SpecialCharacters = new List<Character>();
    /// <summary>
    /// Indexed by race minus one in DebugTestColor when its Boss flag is set.
    /// </summary>
    public List<Sprite> BeastPortraits = new List<Sprite>();

    /// <summary>
    /// One palette entry per race: OriginalColor is the color to be replaced, AltColorOptions are
    /// the candidates, and AltColorSettings is copied onto each recolored character, whose element
    /// 4 is then overwritten with the chosen multiplier, so it needs at least five values.
    /// </summary>
    [System.Serializable]
    class CharacterAlternativeColors {
        public int RaceID;
        public Color OriginalColor;
        public List<Color> AltColorOptions;
        public List<float> AltColorSettings;
    }

    /// <summary>
    /// Position i holds race i + 1, because both the runtime and debug code index these lists with
    /// Race - 1; the second list is only consulted for races 3, 18 and 19 and in debug previews,
    /// and the beast list only by SetupBeastColors.
    /// </summary>
    [SerializeField] List<CharacterAlternativeColors> AlternativeColorsDetails = new List<CharacterAlternativeColors>();
    [SerializeField] List<CharacterAlternativeColors> SecondAlternativeColorsDetails = new List<CharacterAlternativeColors>();
    [SerializeField] List<CharacterAlternativeColors> BeastAlternativeColorsDetails = new List<CharacterAlternativeColors>();

    //==============================
    //======== Debug Counter =======
    //==============================
    public int DebugCounter;
    /// <summary>
    /// DebugCounter is the option index and DebugCounter2 the race previewed by DebugCycleColors;
    /// DebugCounter2 starts at 1 because races index the palette lists from 1.
    /// </summary>
    public int DebugCounter2 = 1;
    public bool DebugToggleSecondAltColor;
    public float DebugColorMultiplier = 1;
    public SpriteRenderer DebugSprite;
    public SpriteRenderer DebugSprite2;
    public SpriteRenderer DebugSpriteB;
    public SpriteRenderer DebugSpriteB2;
    public SpriteRenderer DebugSpriteOrig;
    public SpriteRenderer DebugSpriteOrig2;

    //== Neutral Unit Categories ==
    //=============================
    public List<Character> NeutralUnits_Tier1 = new List<Character>();
    /// <summary>
    /// The tier lists are picked from by the codes 1100 to 1500 and the skeleton list by 2000 in
    /// GetNeutralCharacter; the Misc list is only reached by an exact race search.
    /// </summary>
    public List<Character> NeutralUnits_Tier2 = new List<Character>();
    public List<Character> NeutralUnits_Tier3 = new List<Character>();
    public List<Character> NeutralUnits_Tier4 = new List<Character>();
    public List<Character> NeutralUnits_Tier5 = new List<Character>();
    public List<Character> NeutralUnits_Skeletons = new List<Character>();
    public List<Character> NeutralUnits_Misc = new List<Character>();
    //== == == == == == == == == == == == == == ==

    [Header("Neutral Speciality Characters")]

    [Header("Team Colors")]
    public Color PortraitTeamColor_Green;
    /// <summary>
    /// Returned by GetCharacterPortraitTeamColor for team 0, team 1 and any other team
    /// respectively.
    /// </summary>
    public Color PortraitTeamColor_Red;
    public Color PortraitTeamColor_Yellow;

    /// <summary>
    /// The three stops of the gradient built in GetHTMLColorForAIIntValue, at input values 0, 0.5
    /// and 1.
    /// </summary>
    [Header("AI Colors")]
    public Color AI_Int_0_Color;
    public Color AI_Int_50_Color;
    public Color AI_Int_100_Color;

    /// <summary>
    /// Per-race starting gear; races without an entry fall back to DefaultStartingGear.
    /// </summary>
    [Header("Starting Gear Cache")]
    public List<StartingGearDetails> CharacterStartingGearDetails = new List<StartingGearDetails>();
    public StartingGearDetails DefaultStartingGear;

    void Awake()
    {
        // The first instance keeps itself; a duplicate destroys its whole GameObject and returns
        // before touching instance, so the earlier singleton is never replaced.
        if (instance != null)
        {
            Destroy(this.gameObject);
            return;
        }
        else
            instance = this;
    }

    //===============================
    // NEW FUNCTIONS ================
    //===============================

    public string GetUnitHTMLColor(Unit unit)
    {
        //Called when getting name of unit in reg text boxes/dialogues and such

        string htmlstring = "<color=";

        // Builds only the opening rich text tag, so the caller must append the name and its
        // closing tag; every team other than 0 and 1 gets the third color.
        if (unit.Team == 0)
        {
            htmlstring += "#92FFA5";
        }
        else if (unit.Team == 1)
        {
            htmlstring += "#FF9D99";
        }
        else
        {
            htmlstring += "#FFF7A8";
        }

        htmlstring += ">";

        return htmlstring;
    }

    /// <summary>
    /// Same mapping as the Unit overload, read from a Character's Team instead.
    /// </summary>
    public string GetUnitHTMLColor(Character unit)
    {
        //Called when getting name of unit in reg text boxes/dialogues and such

        string htmlstring = "<color=";

        if (unit.Team == 0)
        {
            htmlstring += "#92FFA5";
        }
        else if (unit.Team == 1)
        {
            htmlstring += "#FF9D99";
        }
        else
        {
            htmlstring += "#FFF7A8";
        }

        htmlstring += ">";

        return htmlstring;
    }

    /// <summary>
    /// Splits value into two halves of a three-stop gradient: 0.25 lerps halfway from the 0 color
    /// to the 50 color, 0.75 halfway from the 50 color to the 100 color. Color.Lerp clamps its
    /// factor, so values below 0 or above 1 give the end colors. The result is six hex digits with
    /// no leading hash.
    /// </summary>
    public string GetHTMLColorForAIIntValue(float value)
    {
        Color NewColor;

        if (value <= 0.5f)
        {
            NewColor = Color.Lerp(AI_Int_0_Color, AI_Int_50_Color, value * 2);
        }
        else
        {
            NewColor = Color.Lerp(AI_Int_50_Color, AI_Int_100_Color, (value - 0.5f) * 2);
        }

        return ColorUtility.ToHtmlStringRGB(NewColor);

    }

    /// <summary>
    /// Tier and skeleton codes pick a random entry of that list; Random.Range excludes its upper
    /// bound, so the index stays in range, but an empty list throws. Any other id is treated as a
    /// race and searched in every list.
    /// </summary>
    public Character GetNeutralCharacter(int id)
    {
        Character PreInstantiatedChar = null;

        if (id == 1100) PreInstantiatedChar = NeutralUnits_Tier1[Random.Range(0, NeutralUnits_Tier1.Count)];
        else if (id == 1200) PreInstantiatedChar = NeutralUnits_Tier2[Random.Range(0, NeutralUnits_Tier2.Count)];
        else if (id == 1300) PreInstantiatedChar = NeutralUnits_Tier3[Random.Range(0, NeutralUnits_Tier3.Count)];
        else if (id == 1400) PreInstantiatedChar = NeutralUnits_Tier4[Random.Range(0, NeutralUnits_Tier4.Count)];
        else if (id == 1500) PreInstantiatedChar = NeutralUnits_Tier5[Random.Range(0, NeutralUnits_Tier5.Count)];

        else if (id == 2000) PreInstantiatedChar = NeutralUnits_Skeletons[Random.Range(0, NeutralUnits_Skeletons.Count)];

        //Here is a specific unit:
        if (PreInstantiatedChar == null)
        {
            // These loops do not break, so if several lists hold the same race, the match from the
            // latest searched list, with Misc last, is kept.
            foreach (Character c in NeutralUnits_Tier1)
            {
                if (c == null) continue;

                if (id == c.Race)
                {
                    PreInstantiatedChar = c;
                }
            }

            foreach (Character c in NeutralUnits_Tier2)
            {
                if (c == null) continue;

                if (id == c.Race)
                {
                    PreInstantiatedChar = c;
                }
            }

            foreach (Character c in NeutralUnits_Tier3)
            {
                if (c == null) continue;

                if (id == c.Race)
                {
                    PreInstantiatedChar = c;
                }
            }

            foreach (Character c in NeutralUnits_Tier4)
            {
                if (c == null) continue;

                if (id == c.Race)
                {
                    PreInstantiatedChar = c;
                }
            }

            foreach (Character c in NeutralUnits_Tier5)
            {
                if (c == null) continue;

                if (id == c.Race)
                {
                    PreInstantiatedChar = c;
                }
            }

            foreach (Character c in NeutralUnits_Skeletons)
            {
                if (c == null) continue;

                if (id == c.Race)
                {
                    PreInstantiatedChar = c;
                }
            }

            foreach (Character c in NeutralUnits_Misc)
            {
                if (c == null) continue;

                if (id == c.Race)
                {
                    PreInstantiatedChar = c;
                }
            }

            //We can't find it, assign a default

            if (PreInstantiatedChar == null)
            {
                // An unknown race logs a warning and falls back to a random Tier 1 unit rather
                // than returning null.
                Debug.LogWarning("Could not find neutral unit with id: " + id.ToString());
                PreInstantiatedChar = NeutralUnits_Tier1[Random.Range(0, NeutralUnits_Tier1.Count)];
            }
                
        }


        // Returns a clone, so changes to the result never reach the template; unlike the regular
        // character getters, no color variation is applied.
        return Instantiate(PreInstantiatedChar) as Character;
    }

    /// <summary>
    /// Takes the first template of that race, clones it and applies color variation; returns null
    /// when no template matches.
    /// </summary>
    public Character GetInstantiatedCharacterOfRace(int race)
    {
        foreach (Character c in CharacterTemplates)
        {
            if (c == null) continue;

            if (c.Race == race)
            {
                Character new_c = Instantiate(c) as Character;
                InitializeColorForCharacter(new_c);
                return new_c;
            }
        }

        return null;
    }

    /// <summary>
    /// Index is a position in CharacterTemplates, not a race, and must be within the list's bounds.
    /// </summary>
    public Character GetInstantiatedCharacterOfIndex(int index)
    {
        Character new_c = Instantiate(CharacterTemplates[index]) as Character;
        InitializeColorForCharacter(new_c);
        return new_c;
    }

    /// <summary>
    /// Keeps drawing until a template passes both filters: its race is not in AvoidRaces and, in
    /// demo mode, it is not flagged RemoveFromDemo. At least one template must pass, since the loop
    /// only leaves on a pass.
    /// </summary>
    public Character GetRandomInstantiatedCharacter(List<int> AvoidRaces = null)
    {
        Character c;
        while(true) {
            c = CharacterTemplates[Random.Range(0, CharacterTemplates.Count)];

            if (AvoidRaces != null) {
                if (AvoidRaces.Contains(c.Race))
                    continue;
            }

            if (GlobalVariables.DemoMode) {
                if (c.RemoveFromDemo == true)
                    continue;
            }

            break;
        }

        Character new_c = Instantiate(c) as Character;
        InitializeColorForCharacter(new_c);
        return new_c;
    }

    /// <summary>
    /// The first entry with a matching Race wins; otherwise the shared default object itself is
    /// returned.
    /// </summary>
    public StartingGearDetails GetStartingGearDetailsForRace(int RaceID)
    {
        foreach(StartingGearDetails details in CharacterStartingGearDetails)
        {
            if (details.Race == RaceID)
                return details;
        }

        return DefaultStartingGear;
    }

    /// <summary>
    /// Maps rarityfloat to a rarity with strict greater-than tests, so 0.5 gives Rare and exactly
    /// 0.2 gives Common. The template draw uses the same filters as the other random overload, and
    /// rarity is set on the clone before its colors are initialized.
    /// </summary>
    public Character GetRandomInstantiatedCharacter(float rarityfloat, List<int> AvoidRaces = null ) {
        Rarity rarity;
        if (rarityfloat > 0.8f)
            rarity = Rarity.Legendary;
        else if (rarityfloat > 0.6f)
            rarity = Rarity.Epic;
        else if (rarityfloat > 0.4f)
            rarity = Rarity.Rare;
        else if (rarityfloat > 0.2f)
            rarity = Rarity.Uncommon;
        else
            rarity = Rarity.Common;

        Character c;
        while(true) {
            c = CharacterTemplates[Random.Range(0, CharacterTemplates.Count)];

            if (AvoidRaces != null)
            {
                if (AvoidRaces.Contains(c.Race))
                    continue;
            }

            if (GlobalVariables.DemoMode) {
                if (c.RemoveFromDemo == true)
                    continue;
            }

            break;
        }

        Character new_c = Instantiate(c) as Character;
        new_c.SetRarity(rarity);
        InitializeColorForCharacter(new_c);
        return new_c;
    }

    /// <summary>
    /// Draws bosses until one is unlocked at the player's progress level and not in AvoidRaces;
    /// PlayerProfile.instance must exist, and the clone keeps its template colors.
    /// </summary>
    public Character GetRandomInstantiatedBoss(List<int> AvoidRaces = null) {
        Character c;
        while(true) {
            c = BossTemplates[Random.Range(0, BossTemplates.Count)];

            if (c.UnlockedAtPlayerLevel > PlayerProfile.instance.PlayerProgressLevel)
                continue;
                
            if (AvoidRaces != null) {
                if (AvoidRaces.Contains(c.Race))
                    continue;
            }
                
            break;
        }

        Character new_c = Instantiate(c) as Character;
        return new_c;
    }

    /// <summary>
    /// Returns a clone of the last matching special character, or null when none has this race.
    /// </summary>
    public Character GetSpecialCharacter(int Race)
    {
        Character c_template = null;
        foreach (Character c in SpecialCharacters)
        {
            if(c == null)
            {
                continue;
            }

            if(c.Race == Race)
            {
                c_template = c;
            }
        }

        Character new_c = null;

        if (c_template)
        {
            new_c = Instantiate(c_template) as Character;
        }

        return new_c;
    }

    /// <summary>
    /// Matches CharName exactly, with the same last-match and null rules as the race overload.
    /// </summary>
    public Character GetSpecialCharacter(string name)
    {
        Character c_template = null;
        foreach (Character c in SpecialCharacters)
        {
            if (c == null)
            {
                continue;
            }

            if (c.CharName == name)
            {
                c_template = c;
            }
        }

        Character new_c = null;

        if (c_template)
        {
            new_c = Instantiate(c_template) as Character;
        }

        return new_c;
    }

    /// <summary>
    /// Matches SpecialID, with the same last-match and null rules as the race overload.
    /// </summary>
    public Character GetSpecialCharacterBySpecialID(int Index)
    {
        Character c_template = null;
        foreach (Character c in SpecialCharacters)
        {
            if (c == null)
            {
                continue;
            }

            if (c.SpecialID == Index)
            {
                c_template = c;
            }
        }

        Character new_c = null;

        if (c_template)
        {
            new_c = Instantiate(c_template) as Character;
        }

        return new_c;
    }

    /// <summary>
    /// Returns the template's own sprite without cloning, or null when no template has this race.
    /// </summary>
    public Sprite GetCharacterPortrait(int Race)
    {
        foreach (Character c in CharacterTemplates)
        {
            if (c == null) continue;

            if (c.Race == Race)
            {
                return c.Portrait;
            }
        }

        return null;
    }

    /// <summary>
    /// Looks up the localization term CHARACTER/RACE_ followed by the race number.
    /// </summary>
    public string GetRaceName(int race) {
        return I2.Loc.LocalizationManager.GetTranslation("CHARACTER/RACE_" + race.ToString());
    }

    //==== Color Adjusting ====
    public void InitializeColorForCharacter(Character character)
    {
        // Beasts and bosses keep their template colors, and the player preference can turn
        // variation off entirely.
        if (character.DoesCharacterHaveThisSpeciality(CharacterSpeciality.Beast))
        {
            return;
        }

        if (character.Boss)
            return;

        if (PlayerPreferences.instance.EnableCharacterColorVariation == false)
        {
            return;
        }


        int Race = character.Race;

        // A race needs an entry at position Race - 1, so a list of Count entries covers races 1 to
        // Count; higher races log a warning and stay uncolored.
        if (AlternativeColorsDetails.Count < Race)
        {
            Debug.LogWarning("!!! No alt colors for race: " + Race);
            return;
        }

        CharacterAlternativeColors details;
        bool UseSecondColorColorDetails = false;

        // Races 3, 18 and 19 take the second palette list on a coin flip of Random.value; every
        // other race uses the first list.
        if (Race == 3) //Elf
        {
            if (Random.value > 0.5f)
            {
                details = SecondAlternativeColorsDetails[Race - 1];
                UseSecondColorColorDetails = true;
            }
            else
            {
                details = AlternativeColorsDetails[Race - 1];
            }
        }
        else if (Race == 18 && Random.value > 0.5f) //Draenei
        {
            details = SecondAlternativeColorsDetails[Race - 1];
            UseSecondColorColorDetails = true;
        }
        else if (Race == 19 && Random.value > 0.5f) //Lightborn
        {
            details = SecondAlternativeColorsDetails[Race - 1];
            UseSecondColorColorDetails = true;
        }
        else {
            details = AlternativeColorsDetails[Race - 1];
        }

        // r runs from 0 to the option count inclusive, and 0 keeps the template colors; with five
        // options there is a one in six chance of no change, otherwise option r - 1 is used.
        int r = Random.Range(0, details.AltColorOptions.Count + 1);

        if (r == 0)
            return; //basically never recolor this

        character.ThisCharacterOriginalColor = details.OriginalColor;
        // A lerp factor between 0.3 and 1 puts the new color at least 30 percent of the way from
        // the original toward the chosen option.
        if (GlobalVariables.EnableLerpingWithAltColors)
            character.ThisCharacterNewColor = Color.Lerp(details.OriginalColor, details.AltColorOptions[r - 1], Random.Range(0.3f, 1f));
        else
            character.ThisCharacterNewColor = details.AltColorOptions[r - 1];
        // The settings list is copied so that writing the multiplier below changes only this
        // character, not the shared palette entry.
        character.ThisCharacterColorSettings = new List<float>(details.AltColorSettings);

        //== COLOR MULTIPLIERS  == 
        //First get the defaults -> preset to make sure colors dont go over 1 when multiplied
        float multi = 1.0f;

        //check race and change the multiplier if needed
        if (character.Race == 1 && (r == 2 || r == 5))
            multi = 1.2f; //Dwarf -> Brown and white
        else if (UseSecondColorColorDetails && character.Race == 3 && r == 1) //UseSecondColorColorDetails = Sun Elf, otherwise selected is the normal elf
            multi = 1.65f; //Sun Elf -> Blue
        else if (UseSecondColorColorDetails && character.Race == 3 && (r == 2 || r == 4 || r == 5))
            multi = 1.2f; //Sun Elf -> Pale / Red / Bright Blue
        else if (UseSecondColorColorDetails && character.Race == 3 && r == 3)
            multi = 1.55f; //Sun Elf -> Pink
        else if (UseSecondColorColorDetails && character.Race == 3 && r == 6)
            multi = 1.4f; //Sun Elf -> Cerulean
        else if (character.Race == 4 && r == 4)
            multi = 1.55f; //Kobold -> Brown
        else if (character.Race == 4 && r == 5)
            multi = 1.15f; //Kobold -> White and brown
        else if (character.Race == 4 && r == 6)
            multi = 1.1f; //Kobold -> White
        else if (character.Race == 5 && r > 2 && r < 7)
            multi = 1.1f; //March Giant -> anything other than blue
        else if (character.Race == 7 && r > 0 && r < 5)
            multi = 1.4f; //Troll -> Pink red
        else if (character.Race == 7 && (r == 6 || r == 7))
            multi = 1.2f; //Troll -> Yellow
        else if (character.Race == 8 && r == 3)
            multi = 1.2f; //Gnome -> black, tann, white
        else if (character.Race == 8 && r == 4)
            multi = 1.4f; //Gnome -> green, tann, white
        else if (character.Race == 8 && r == 6)
            multi = 1.1f; //Gnome -> green, black
        else if (character.Race == 9 && (r > 1 && r < 6))
            multi = 1.2f; //Amazon -> purple, red, green, black
        else if (character.Race == 10 && r == 5)
            multi = 1.4f; //Mage -> Straw, pink, red, black, purple
        else if (character.Race == 11 && (r > 2 && r < 6))
            multi = 1.2f; //Dark Mage -> PURPLE (center 3), GREEN, BLACK
        else if (character.Race == 11 && r == 6)
            multi = 1.4f; //Dark Mage -> BLUE
        else if (character.Race == 12 && (r == 4 || r == 5))
            multi = 1.2f; //Elven Scholar -> Pink, Red, Yellow
        else if (character.Race == 15 && (r == 2 || r == 3))
            multi = 1.3f; //Wizard -> Wine, straw?, tealblue
        else if (character.Race == 15) // All other colors
            multi = 1.1f; //Wizard -> Wine, straw?, tealblue
        else if (character.Race == 16 && (r == 1 || r == 5))
            multi = 1.2f; //Wood Elf -> red/purple & green
        else if (character.Race == 17 && r == 3)
            multi = 1.2f; //Halfling -> green

        // The multiplier comes from race and r in the else-if chain above, where the first
        // matching branch wins: for race 15, options 2 and 3 get 1.3 and every other option 1.1,
        // and combinations not listed keep 1.0. The flag limits the race 3 branches to the second
        // palette list. It is stored in element 4 of the copied settings.
        character.ThisCharacterColorSettings[4] = multi;

    }

    /// <summary>
    /// Beasts skip random variation: entry Race - 1 of the beast list always supplies its first
    /// option, and an empty option list leaves the template colors.
    /// </summary>
    public void SetupBeastColors(Character character)
    {
        CharacterAlternativeColors details = BeastAlternativeColorsDetails[character.Race - 1];

        if (details.AltColorOptions.Count == 0)
            return; //IN CASE None are assigned

        character.ThisCharacterOriginalColor = details.OriginalColor;
        character.ThisCharacterNewColor = details.AltColorOptions[0];
        character.ThisCharacterColorSettings = new List<float>(details.AltColorSettings);
    }

    public Color GetCharacterPortraitTeamColor(int Team)
    {
        if (Team == 0)
            return PortraitTeamColor_Green;
        else if (Team == 1)
            return PortraitTeamColor_Red;
        else return PortraitTeamColor_Yellow;

    }

    /// <summary>
    /// Turns progression into a tier code for GetNeutralCharacter, with inclusive upper bounds: 0.2
    /// gives 1100, 0.5 gives 1300 and anything above 0.8 gives 1500. ProgressManager.instance must
    /// exist.
    /// </summary>
    public int GetNeutralUnitCategoryBasedOnProgression()
    {
        float CurrentProgressionValue = ProgressManager.instance.CurrentTotalProgressionValue;

        if (CurrentProgressionValue <= 0.2f)
        {
            //Tier 1.
            return 1100;
        }
        else if (CurrentProgressionValue <= 0.4f)
        {
            //Tier 2.
            return 1200;
        }
        else if (CurrentProgressionValue <= 0.6f)
        {
            //Tier 3.
            return 1300;
        }
        else if (CurrentProgressionValue <= 0.8f)
        {
            //Tier 4.
            return 1400;
        }
        else
        {
            //Tier 5.
            return 1500;
        }

        
    }



    //==========================
    //== DEBUG FUNCTIONS ===
    //==========================

    public void DebugLinkDebugSpriteMaterials()
    {
        // Assigns DebugSprite2's material to DebugSprite so both renderers use the same material.
        DebugSprite.material = DebugSprite2.material;
    }

    /// <summary>
    /// DebugCycleColors shows the current option and then steps forward, so subtracting 2 here
    /// shows the option before the last one shown, e.g. counter 4 after showing 3 becomes 2; at
    /// counter 1 or below the race steps back instead and the counter is left as it is.
    /// </summary>
    public void DebugCycleColorsBackwards()
    {
        if (DebugCounter <= 1)
        {
            DebugCounter2--;               
        }
        else
            DebugCounter -= 2;

        DebugCycleColors();
    }

    /// <summary>
    /// Previews palette DebugCounter of race DebugCounter2 on the debug sprites, reading the second
    /// list when the toggle is on. The first template of that race supplies portrait and full-body
    /// sprites; the B pair is optional, and the Orig pair only receives sprites.
    /// </summary>
    public void DebugCycleColors() {
        CharacterAlternativeColors details = AlternativeColorsDetails[DebugCounter2 - 1];

        if(DebugToggleSecondAltColor)
            details = SecondAlternativeColorsDetails[DebugCounter2 - 1];

        foreach (Character c in CharacterTemplates) {
            if(c.Race == DebugCounter2) {
                DebugSprite.sprite = c.Portrait;
                DebugSprite2.sprite = c.FullBodySprite;
                if(DebugSpriteB)//being used by options menu
                {
                    DebugSpriteB.sprite = c.Portrait;
                    DebugSpriteB2.sprite = c.FullBodySprite;
                }

                if(DebugSpriteOrig)
                {
                    DebugSpriteOrig.sprite = c.Portrait;
                    DebugSpriteOrig2.sprite = c.FullBodySprite;
                }
                
                break;
            }
        }
        
        int r = DebugCounter;

        float multi = 1.0f;
        // Same multiplier table as InitializeColorForCharacter, keyed here by DebugCounter; the
        // second race 3 group only applies with the second list toggled on.
        if (DebugCounter2 == 1 && (DebugCounter == 2 || DebugCounter == 5))
            multi = 1.2f;
        //Sun Elf
        else if(DebugToggleSecondAltColor && DebugCounter2 == 3) {
                 if (DebugCounter == 1) multi = 1.65f;//Blue
            else if (DebugCounter == 2 || DebugCounter == 4 || DebugCounter == 5) multi = 1.2f;//Pale / red / bright blue
            else if (DebugCounter == 3) multi = 1.55f;//Pink
            else if (DebugCounter == 6) multi = 1.4f;//Cerulean
        }
        //kobold
        else if (DebugCounter2 == 4 && DebugCounter == 4)
            multi = 1.55f; //brown
        else if (DebugCounter2 == 4 && DebugCounter == 5)
            multi = 1.15f; //white & brown
        else if (DebugCounter2 == 4 && DebugCounter == 6)
            multi = 1.1f; //white
        //March Giants
        else if (DebugCounter2 == 5 && DebugCounter > 2 && DebugCounter < 7)
            multi = 1.1f; //all others besides blue
        //Trolls
        else if (DebugCounter2 == 7 && DebugCounter > 0 && DebugCounter < 5)
            multi = 1.4f; //pinks and red
        else if (DebugCounter2 == 7 && (DebugCounter == 6 || DebugCounter == 7))
            multi = 1.2f; //yellows
        //Gnome
        else if (DebugCounter2 == 8 && DebugCounter == 3)
            multi = 1.2f; //black, tanned, white
        else if (DebugCounter2 == 8 && DebugCounter == 4)
            multi = 1.4f; //green and tanned and white
        else if (DebugCounter2 == 8 && DebugCounter == 6)
            multi = 1.1f; //green and black
        //Amazon
        else if (DebugCounter2 == 9 && (DebugCounter > 1 && DebugCounter < 6))
            multi = 1.2f; //purple, red, green, black
        //Mages
        else if (DebugCounter2 == 10 && DebugCounter == 5) // pink, red, black, purple
            multi = 1.4f;
        //Dark Mages
        else if (DebugCounter2 == 11 && (DebugCounter > 2 && DebugCounter < 6))
            multi = 1.2f;
        else if (DebugCounter2 == 11 && DebugCounter == 6)
            multi = 1.4f;
        //Elven scholar
        else if (DebugCounter2 == 12 && (DebugCounter == 4 || DebugCounter == 5))
            multi = 1.2f;
        //Wizard
        else if (DebugCounter2 == 15 && (DebugCounter == 2 || DebugCounter == 3))
            multi = 1.3f;
        else if (DebugCounter2 == 15)
            multi = 1.1f;
        //Wood Elf
        else if (DebugCounter2 == 16 && (DebugCounter == 1 || DebugCounter == 5))
            multi = 1.2f;
        //Halfling
        else if (DebugCounter2 == 17 && DebugCounter == 3)
            multi = 1.2f;

        // Here DebugCounter indexes AltColorOptions directly from 0, and the color is scaled by
        // both the table multiplier and element 4 of the palette settings; the B pair is further
        // scaled by DebugColorMultiplier.
        Color newcolor = details.AltColorOptions[r];
        newcolor *= multi;
        newcolor *= details.AltColorSettings[4];
        Color debugcolor = newcolor * DebugColorMultiplier;
        
        CharacterColorCustomizer.instance.DebugAdjustColor(DebugSprite.material, details.AltColorSettings, details.OriginalColor, newcolor);
        CharacterColorCustomizer.instance.DebugAdjustColor(DebugSprite2.material, details.AltColorSettings, details.OriginalColor, newcolor);
        
        if(DebugSpriteB)
        {
            CharacterColorCustomizer.instance.DebugAdjustColor(DebugSpriteB.material, details.AltColorSettings, details.OriginalColor, debugcolor);
            CharacterColorCustomizer.instance.DebugAdjustColor(DebugSpriteB2.material, details.AltColorSettings, details.OriginalColor, debugcolor);
        }
        

        // Advances after showing; reaching the option count wraps to option 0 of the next race,
        // e.g. with six options counter 5 becomes 6, then 0, and the race goes up by one.
        DebugCounter++;
        if (DebugCounter == details.AltColorOptions.Count) {
            DebugCounter = 0;
            DebugCounter2 += 1;
        }
    }

    /// <summary>
    /// Previews an arbitrary color on race CharIndex using that race's first-list palette settings;
    /// Boss swaps in the beast portrait at CharIndex - 1, and OverrideColor replaces the color to
    /// be swapped out.
    /// </summary>
    public void DebugTestColor(int CharIndex, Color color, bool Boss, Color Overriding, bool OverrideColor = false, float colormultiplier = 1f)
    {
        CharacterAlternativeColors details = AlternativeColorsDetails[CharIndex - 1];

        foreach (Character c in CharacterTemplates)
        {
            if (c.Race == CharIndex)
            {
                if(Boss)
                {
                    DebugSprite.sprite = BeastPortraits[CharIndex - 1];
                }
                else
                    DebugSprite.sprite = c.Portrait;

                DebugSprite2.sprite = c.FullBodySprite;
                break;
            }
        }

        Color DefaultColor = details.OriginalColor;
        if (OverrideColor)
            DefaultColor = Overriding;

        CharacterColorCustomizer.instance.DebugAdjustColor(DebugSprite.material, details.AltColorSettings, DefaultColor, color * colormultiplier);
        CharacterColorCustomizer.instance.DebugAdjustColor(DebugSprite2.material, details.AltColorSettings, DefaultColor, color * colormultiplier);
   
    }
}

/// <summary>
/// Starting gold, items and discoverables for one race, returned by GetStartingGearDetailsForRace.
/// </summary>
[System.Serializable]
public class StartingGearDetails
{
    public int Race;
    public int StartingGold;
    public List<StartingItem> StartingItems;
    public List<RewardDetails> StartingDiscoverables;

    /// <summary>
    /// Pairs an item with the rarity it starts at.
    /// </summary>
    [System.Serializable]
    public class StartingItem
    {
        public Item item;
        public Rarity rarity;
    }
}
