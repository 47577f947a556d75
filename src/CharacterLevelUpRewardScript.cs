/*
 * Runs the level-up reward screen, where the player picks one of several offered stat gains,
 * skills or perks for a character. Each character holds a queue of option lists in
 * RewardOptionsForNextLevelup: GenerateRewards adds one list per level-up, and the front list is
 * shown one set of NumberOfLevelUpRewardOptionsToShow entries at a time. StartLevelUpForCharacter
 * opens the window and calls ShowLevelUpRewardsForCurrentCharacter, which rerolls options the
 * character already owns, fills the option buttons and animates them in. A pick (PickThisReward)
 * applies the reward at once, and a skip (SkipRewards) applies nothing. In both cases the shrink
 * animation's completion calls RewardWasPicked, which removes the shown set and then either shows
 * the next set or ends with the rewards-picked text. The category on screen comes from completed
 * level-ups, while the category generated comes from character level.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using LeTai.TrueShadow;
using UnityEngine.InputSystem;
using I2.Loc;
using UnityEngine.Tilemaps;

/// <summary>
/// Expects RewardOptions to hold at least NumberOfLevelUpRewardOptionsToShow entries, because the
/// display loops index it up to that count.
/// </summary>
public class CharacterLevelUpRewardScript : MonoBehaviour
{
    /// <summary>
    /// Single live instance: Awake keeps the first one and destroys the game object of any later
    /// copy.
    /// </summary>
    public static CharacterLevelUpRewardScript instance;
    public GameObject LevelUpRewardWindow;

    public CharDetailsUI CharacterDetails;
    public SpriteRenderer CharacterBodySprite;
    public Animator CharacterUnitSprite;

    /// <summary>
    /// Character whose front option list is on screen; every reroll, pick and trim works on this
    /// character's RewardOptionsForNextLevelup[0].
    /// </summary>
    public Character CurrentCharacter;
    /// <summary>
    /// Category of the set on screen, from GetCurrentRewardCategory, but set to 2 when a perk set
    /// is swapped for skills.
    /// </summary>
    public int CurrentRewardCategory;
    //0 is stats
    //1 is more stats
    //2 is skills
    //3 is perks

    public GameObject SkipButton;
    public GameObject DiscoverySection;
    public GameObject LevelupText;
    public CanvasGroup RewardsPickedText;

    public TextMeshProUGUI StatusText;

    /// <summary>
    /// Option buttons, matched by index to entries of the front list; that index is also the id
    /// passed to PickThisReward.
    /// </summary>
    public List<LevelupReward> RewardOptions = new List<LevelupReward>();

    /// <summary>
    /// True while a perk set has been rerolled into skills because the character had no perk room.
    /// PickThisReward recomputes the category from scratch, so this flag keeps the pick treated as
    /// a skill; it is cleared at the start of every showing.
    /// </summary>
    bool OverrideCategoryToSkills;
    public ParticleSystem CelebrationParticles;

    /// <summary>
    /// Cached shader property ID of _Brightness, used to flash the border of the picked option.
    /// </summary>
    int BrightnessID;
    /// <summary>
    /// Brightness the flash starts from and returns to; the peak is four times this value.
    /// </summary>
    float DefaultBrightness;

    private void Awake()
    {
        // A second copy removes its whole game object, and returns so that instance keeps pointing
        // at the first.
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        BrightnessID = Shader.PropertyToID("_Brightness");

        foreach (LevelupReward r in RewardOptions)
        {
            // Each border gets its own material copy, so tweening brightness on the picked option
            // does not change every border sharing the source material.
            Material SourceMat = r.Border.material;
            r.Border.material = Instantiate(SourceMat);
            // Buttons stay disabled until their appear animation in ShowAppearAnimationForChoices
            // completes.
            r.ThisButton.interactable = false;
        }

        // Needs at least one option; the first border's value serves as the default for every
        // border.
        DefaultBrightness = RewardOptions[0].Border.material.GetFloat(BrightnessID);
    }

    public void HideLevelUpWindow()
    {
        LevelUpRewardWindow.SetActive(false);
        SkipButton.SetActive(false);
        TooltipManager.instance.ForceCloseAllTooltips();
        AudioManager.instance.PlayEffect("UI_Back", 1);
    }

    public void StartLevelUpForCharacter(Character c)
    {
        AudioManager.instance.PlayEffect("Levelup_OpenMenu", 1);
        // Hidden again here because RewardWasPicked fades it in when the queue runs out.
        RewardsPickedText.alpha = 0;

        CurrentCharacter = c;
        
        
        

        DiscoverySection.SetActive(true);
        LevelupText.SetActive(true);






        LevelUpRewardWindow.SetActive(true);

        // Relies on CurrentCharacter assigned above; it fills the options and starts their appear
        // animation.
        ShowLevelUpRewardsForCurrentCharacter();
        // Restarts the unit animation from normalized time 0 before the race and colors are
        // applied to the portrait.
        CharacterUnitSprite.Play("UnitAnimation", -1, 0);
        CharacterUnitSprite.SetInteger("RaceID", CurrentCharacter.Race);
        CharacterColorCustomizer.instance.AdjustColor(CharacterBodySprite.material, c);
    }

    /// <summary>
    /// Counts the picks left in the queue: each list adds its length divided by the set size, with
    /// integer division. With a set size of 3, lists of 9 and 3 entries give 3 + 1 = 4.
    /// </summary>
    public int CalculateRemainingPicksInThisLevelup()
    {
        int Returnvalue = 0;

        foreach (List<int> options in CurrentCharacter.RewardOptionsForNextLevelup)
        {
            Returnvalue += options.Count / GlobalVariables.NumberOfLevelUpRewardOptionsToShow;
        }

        return Returnvalue;
    }

    public void ShowLevelUpRewardsForCurrentCharacter()
    {
        // Reset on every showing, so the skill override only lasts for the set it was made for.
        OverrideCategoryToSkills = false;

        string ShortDescriptionString = LocalizationManager.GetTranslation("UI.LEVELUP/ChooseOne");
        string SizeDescriptor = "\n<size=40%>";
        string RemainingString = LocalizationManager.GetTranslation("UI.LEVELUP/RemainingAmount");
        string RemainingStringReplaceTerm = "<NUMBER>";
        // Translated prompt, then a smaller second line where <NUMBER> in the translated remaining
        // text is replaced by the count of picks left.
        string CompleteString = ShortDescriptionString + SizeDescriptor + RemainingString.Replace(RemainingStringReplaceTerm, CalculateRemainingPicksInThisLevelup().ToString()) + "</size>";



        StatusText.SetText(CompleteString);

        CurrentRewardCategory = GetCurrentRewardCategory(CurrentCharacter);

        CharacterDetails.UpdateDetails(CurrentCharacter, 2, true);


        // An empty queue gets one list generated here, so the [0] lookups below have data.
        if (CurrentCharacter.RewardOptionsForNextLevelup.Count == 0)
        {
            Debug.LogWarning("!!! SOMETHING WENT WRONG WITH LEVELUP REWARDS");
            GenerateRewards(CurrentCharacter);
        }

        // Skill sets: any offered skill the character already knows is replaced by one of the same
        // rarity and skill category. The replacement is redrawn until it is neither in the list
        // nor known.
        if (CurrentRewardCategory == 2)
        {
            for (int i = 0; i < CurrentCharacter.RewardOptionsForNextLevelup[0].Count; i++)
            {
                if (DoesCharacterHaveSkill(CurrentCharacter, CurrentCharacter.RewardOptionsForNextLevelup[0][i]))
                {
                    Skill s;
                    int index;
                    // Only index changes between tries; s is read from the unchanged original
                    // entry, so its rarity and category are kept.
                    do
                    {
                        s = GlobalSkillList.instance.GetSkillDetails(CurrentCharacter.RewardOptionsForNextLevelup[0][i]);
                        index = GlobalSkillList.instance.GetSkill(s.SkillRarity, false, false, s.SkillCategory).ID;
                    }
                    while (CurrentCharacter.RewardOptionsForNextLevelup[0].Contains(index) || DoesCharacterHaveSkill(CurrentCharacter, index));

                    CurrentCharacter.RewardOptionsForNextLevelup[0][i] = index;
                }
            }
        }
        else if (CurrentRewardCategory == 3)
        {
            // No perk room: the set becomes a skill set of matching rarity, and the override flag
            // sends the later pick to TryToLearnThisSkill.
            if (!CurrentCharacter.DoesCharacterHaveRoomForNewPerk())
            {
                OverrideCategoryToSkills = true;
                CurrentRewardCategory = 2;
                //re-roll all rewards options to match skills
                for (int i = 0; i < CurrentCharacter.RewardOptionsForNextLevelup[0].Count; i++)
                {
                    // Entries at or above 800000 are looked up in the perk database and replaced;
                    // entries below that are left as they are.
                    if (CurrentCharacter.RewardOptionsForNextLevelup[0][i] >= 800000)
                    {
                        Rarity r = GlobalPerkDatabase.instance.GetPerkDetails(CurrentCharacter.RewardOptionsForNextLevelup[0][i]).PerkRarity;

                        Skill newSkill;

                        do
                        {
                            // Unspecified category, so any skill of the perk's rarity may be
                            // drawn.
                            newSkill = GlobalSkillList.instance.GetSkill(r, false, false, SkillCategory.Unspecified);
                        }
                        while (CurrentCharacter.RewardOptionsForNextLevelup[0].Contains(newSkill.ID) || DoesCharacterHaveSkill(CurrentCharacter, newSkill.ID));

                        CurrentCharacter.RewardOptionsForNextLevelup[0][i] = newSkill.ID;
                    }
                }
            }
            else
            {
                // With room, each perk the character already has is swapped for another perk of
                // the same rarity that is neither in the list nor owned.
                for (int i = 0; i < CurrentCharacter.RewardOptionsForNextLevelup[0].Count; i++)
                {
                    if (CurrentCharacter.DoesCharacterHaveThisPerk(CurrentCharacter.RewardOptionsForNextLevelup[0][i]) )
                    {
                        Rarity r = GlobalPerkDatabase.instance.GetPerkDetails(CurrentCharacter.RewardOptionsForNextLevelup[0][i]).PerkRarity;

                        Perk newPerk;

                        do
                        {
                            newPerk = GlobalPerkDatabase.instance.GetPerk(r, null, false, false);
                        }
                        while (CurrentCharacter.RewardOptionsForNextLevelup[0].Contains(newPerk.ID) || CurrentCharacter.DoesCharacterHaveThisPerk(newPerk));

                        CurrentCharacter.RewardOptionsForNextLevelup[0][i] = newPerk.ID;
                    }
                }
            }
        }

        // Only the first NumberOfLevelUpRewardOptionsToShow entries of the front list are shown;
        // later entries belong to later sets of the same level-up.
        switch (CurrentRewardCategory)
        {
            // Stat sets show preview text from StatGainFunction with activation off, plus the
            // stat's icon and color, with the entry value cast to StatTypes.
            case 0:

                for (int i = 0; i < GlobalVariables.NumberOfLevelUpRewardOptionsToShow; i++)
                {
                    string s = StatGainFunction(false, CurrentCharacter.RewardOptionsForNextLevelup[0][i], CurrentCharacter);
                    RewardOptions[i].RewardText.SetText(s);
                    RewardOptions[i].ThisTooltip = null;
                    RewardOptions[i].SkillImage.gameObject.SetActive(false);
                    RewardOptions[i].Symbol.gameObject.SetActive(true);
                    RewardOptions[i].Symbol.sprite = GlobalMiscSprites.instance.GetStatIcon((StatTypes)CurrentCharacter.RewardOptionsForNextLevelup[0][i]);
                    RewardOptions[i].Symbol.color = GlobalMiscSprites.instance.GetStatColor((StatTypes)CurrentCharacter.RewardOptionsForNextLevelup[0][i]);
                }

                break;
            // Same display as case 0; the two categories differ only in which stat values
            // GenerateRewards draws.
            case 1:

                for (int i = 0; i < GlobalVariables.NumberOfLevelUpRewardOptionsToShow; i++)
                {
                    string s = StatGainFunction(false, CurrentCharacter.RewardOptionsForNextLevelup[0][i], CurrentCharacter);
                    RewardOptions[i].RewardText.SetText(s);
                    RewardOptions[i].ThisTooltip = null;
                    RewardOptions[i].SkillImage.gameObject.SetActive(false);
                    RewardOptions[i].Symbol.gameObject.SetActive(true);
                    RewardOptions[i].Symbol.sprite = GlobalMiscSprites.instance.GetStatIcon((StatTypes)CurrentCharacter.RewardOptionsForNextLevelup[0][i]);
                    RewardOptions[i].Symbol.color = GlobalMiscSprites.instance.GetStatColor((StatTypes)CurrentCharacter.RewardOptionsForNextLevelup[0][i]);
                }

                break;
            // Skills show only their image; the Skill itself becomes the tooltip source.
            case 2:

                for (int i = 0; i < GlobalVariables.NumberOfLevelUpRewardOptionsToShow; i++)
                {
                    Skill s = GlobalSkillList.instance.GetSkillDetails(CurrentCharacter.RewardOptionsForNextLevelup[0][i]);
                    RewardOptions[i].RewardText.SetText("");
                    RewardOptions[i].Symbol.gameObject.SetActive(false);
                    RewardOptions[i].ThisTooltip = s;
                    RewardOptions[i].SkillImage.sprite = s.GetImage();
                    RewardOptions[i].SkillImage.gameObject.SetActive(true);
                }

                // Skip is offered here only when the character has no room for another skill,
                // since PickThisReward would refuse every pick.
                if (!CurrentCharacter.DoesCharacterHaveRoomForNewSkill())
                {
                    SkipButton.SetActive(true);
                }

                break;
            case 3:

                // Perk names are shifted down half an em and share one fixed icon tint.
                for (int i = 0; i < GlobalVariables.NumberOfLevelUpRewardOptionsToShow; i++)
                {
                    Perk p = GlobalPerkDatabase.instance.GetPerkDetails(CurrentCharacter.RewardOptionsForNextLevelup[0][i]);
                    RewardOptions[i].RewardText.SetText("<voffset=-0.5em>" + p.GetTranslatedName());
                    RewardOptions[i].ThisTooltip = p;
                    RewardOptions[i].SkillImage.gameObject.SetActive(false);
                    
                    RewardOptions[i].Symbol.gameObject.SetActive(true);
                    RewardOptions[i].Symbol.sprite = p.Icon;
                    RewardOptions[i].Symbol.color = new Color(0.76f, 1f, 0f, 1);
                }

                // Perk sets can always be skipped.
                SkipButton.SetActive(true);

                break;
        }

        // Buttons become interactable again only when this animation finishes.
        ShowAppearAnimationForChoices();
    }

    /// <summary>
    /// Adds one option list for the character's next level-up to the end of the queue. The category
    /// comes from CharacterLevel, and stat categories store three sets in one list, so that
    /// level-up takes three picks.
    /// </summary>
    public void GenerateRewards(Character c)
    {
        c.SetUnitRoleForFight(false);//To get the most up-to-date class for the next generation

        int category = GetRewardCategoryForNewLevelUp(c);
        // Skill and perk level-ups get a single set, so a single pick.
        int amountOfItemSets = 1;
        if (category < 2)
        {
            amountOfItemSets = 3;//Fill a three deep list for the future if the category is the same.
        }

        // Rarity for drawn skills and perks: Rare up to level 4, Epic from level 5; stat
        // categories do not use it.
        Rarity r = Rarity.Rare;
        if(c.CharacterLevel > 4)
        {
            r = Rarity.Epic;
        }

        // Only perk level-ups can have their rarity randomized.
        if(category == 3 && GlobalVariables.LevelUpPerkRarityCategoryRandomized)
        {
            r = c.RandomizePerkRarityForLevelUp();
        }

        int istat = 0;
        List<int> AllOptionsList = new List<int>();

        // Each set draws until it holds NumberOfLevelUpRewardOptionsToShow distinct values.
        // Duplicates are kept out only within a set, so one value may appear in several sets of
        // the same list.
        for (int i = 0; i < amountOfItemSets; i++)
        {
            List<int> ThisOptionList = new List<int>();
            while (ThisOptionList.Count < GlobalVariables.NumberOfLevelUpRewardOptionsToShow)
            {
                switch (category)
                {
                    case 0:
                        // Integer Range excludes the upper bound, so this draws 1 to 4, and a set
                        // can hold at most four distinct values.
                        istat = UnityEngine.Random.Range(1, 5);
                        break;
                    case 1:
                        // Draws 5 to 12; below level 4, the value 7 is redrawn until another comes
                        // up, leaving seven possible values.
                        istat = UnityEngine.Random.Range(5, 13);

                        if (c.CharacterLevel < 4)
                        {
                            if (istat == 7)
                            {
                                do
                                {
                                    istat = UnityEngine.Random.Range(5, 13);
                                }
                                while (istat == 7);
                            }
                        }

                        break;
                    case 2:
                        do
                        {
                            SkillCategory sc = SkillCategory.Unspecified;
                            // About 75% of draws ask for the role's category (Magic for ranged,
                            // Physical otherwise), about 20% ask for Support, and about 5% leave
                            // it Unspecified.
                            float randomSkill = UnityEngine.Random.value;

                            if(randomSkill > 0.25f)
                            {
                                sc = c.UnitRole == RoughUnitRoleClassification.Ranged ? SkillCategory.Magic : SkillCategory.Physical;
                            }
                            else if (randomSkill > 0.05f)
                            {
                                sc = SkillCategory.Support;
                            }

                            // Redrawn with a new category roll until the character does not
                            // already know the skill.
                            istat = GlobalSkillList.instance.GetSkill(r, false, false, sc).ID;
                        }
                        while (c.DoesCharacterHaveThisSkill(istat));
                        break;
                    case 3:

                        Perk p;

                        do
                        {
                            // Redrawn until the character does not already have the perk.
                            p = GlobalPerkDatabase.instance.GetPerk(r, null, false, false);
                        }
                        while (c.DoesCharacterHaveThisPerk(p));

                        istat = p.ID;

                        break;                                 
                }

                // A value already in this set is dropped, and the loop draws again.
                if (!ThisOptionList.Contains(istat))
                {
                    ThisOptionList.Add(istat);
                }
            }

            AllOptionsList.AddRange(ThisOptionList);
        }

        // Added at the end, so it is shown only after every earlier list is used up.
        c.RewardOptionsForNextLevelup.Add(AllOptionsList);
    }

    /// <summary>
    /// With ActuallyActivateStatGain false, it returns the stat's translated name and gain as
    /// display text and leaves the character unchanged. With it true, it applies the gain through
    /// LevelUpIncreaseStat and returns an empty string.
    /// </summary>
    string StatGainFunction(bool ActuallyActivateStatGain, int StatIndex, Character c)
    {
        string StatGainText = "";
        StatTypes ThisStatType = (StatTypes)StatIndex;

        int StandardStatGainAmount = GlobalVariables.DefaultStatGainValueOnLevelup;



        // Base gain grows with completed level-ups: +1 after more than 2, +2 after more than 5.
        if(c.LevelUpBonusesPicked > 5)
        {
            StandardStatGainAmount += 2;
        }
        else if (c.LevelUpBonusesPicked > 2)
        {
            StandardStatGainAmount += 1;
        }



        int multiplier = 1;
        // The front list holds exactly one set during its last pick, so the last of a stat
        // level-up's three picks is doubled. AP is doubled only when the base gain is at least 3.
        // With a base of 2, the third STR pick gives 4 and an AP pick gives 1.
        if (c.RewardOptionsForNextLevelup[0].Count == GlobalVariables.NumberOfLevelUpRewardOptionsToShow)
        {
            if (ThisStatType != StatTypes.AP)
            {
                multiplier = 2;
            }
            else
            {
                if(StandardStatGainAmount >= 3)
                {
                    multiplier = 2;
                }
            }
        }

        // Switches on the captured ThisStatType and uses the captured base and multiplier; any
        // stat not listed, including None, gives 1.
        int GetGainAmount(StatTypes stattype)
        {
            int returnvalue = 1;

            switch (ThisStatType)
            {
                case StatTypes.STR:


                    returnvalue = (StandardStatGainAmount * multiplier);




                    break;
                case StatTypes.AGI:

                    returnvalue = (StandardStatGainAmount * multiplier);
                    break;
                case StatTypes.WIS:

                    returnvalue = (StandardStatGainAmount * multiplier);
                    break;
                case StatTypes.VIT:

                    returnvalue = (StandardStatGainAmount * multiplier);
                    break;
                case StatTypes.PhysicalDamage:

                    returnvalue = (StandardStatGainAmount * multiplier);
                    break;
                case StatTypes.KnockbackChance:

                    returnvalue = (StandardStatGainAmount * multiplier * 2);
                    break;
                case StatTypes.AP:
                    // AP gain is the multiplier alone, so 1 or 2.
                    returnvalue = (multiplier);
                    break;
                case StatTypes.CriticalChance:

                    // Base 2 gives RoundToInt(3.02) = 3 and base 3 gives RoundToInt(4.53) = 5,
                    // before the multiplier.
                    returnvalue = (Mathf.RoundToInt(1.51f * StandardStatGainAmount) * multiplier);
                    break;
                case StatTypes.MP:

                    returnvalue = (StandardStatGainAmount * multiplier * 5);
                    break;
                case StatTypes.MagicDamage:

                    returnvalue = (StandardStatGainAmount * multiplier);
                    break;
                case StatTypes.HP:

                    // Base 2 gives RoundToInt(5.02) = 5 and base 3 gives RoundToInt(7.53) = 8,
                    // before the multiplier.
                    returnvalue = (Mathf.RoundToInt(2.51f * StandardStatGainAmount) * multiplier);
                    break;
                case StatTypes.Protection:

                    returnvalue = ( Mathf.RoundToInt(1.51f * StandardStatGainAmount) * multiplier);
                    break;
                case StatTypes.None:
                    break;
            }

            return returnvalue;
        }

        // Puts the gain on its own line, at a larger size with a leading plus, under the stat
        // name.
        string StatGainDescriptor = "\n<space=-0.5em><size=135%>+";

        string Strings;

        if (ActuallyActivateStatGain)
        {
            c.LevelUpIncreaseStat(ThisStatType, GetGainAmount(ThisStatType));
        }
        else
        {
            // The stat name comes from the localization term STAT/ followed by the enum name.
            StatGainText += LocalizationManager.GetTranslation("STAT/" + ThisStatType.ToString());

            Strings = StatGainText + StatGainDescriptor + GetGainAmount(ThisStatType).ToString();

            StatGainText = Strings;
        }
     
        return StatGainText;
    }

    /// <summary>
    /// Maps completed level-ups (LevelUpBonusesPicked) to the category on screen: 5 gives perks,
    /// and otherwise (picks + 4) mod 3 of 0, 1 or 2 gives 2, 1 or 0. Picks 0 through 6 give 1, 0,
    /// 2, 1, 0, 3, 1.
    /// </summary>
    int GetCurrentRewardCategory(Character c)
    {
        int result = 0;

        if (c.LevelUpBonusesPicked == 5)
        {
            result = 3;
        }
        else if ((c.LevelUpBonusesPicked + 4) % 3 == 0)
        {
            result = 2;
        }
        else if ((c.LevelUpBonusesPicked + 4) % 3 == 1)
        {
            result = 1;
        }
        else if ((c.LevelUpBonusesPicked + 4) % 3 == 2)
        {
            result = 0;
        }

        return result;
    }


    /// <summary>
    /// Maps CharacterLevel to the category generated: level 7 gives perks, and otherwise level mod
    /// 3 of 0, 1 or 2 gives 0, 2 or 1. Levels 2 through 7 give 1, 0, 2, 1, 0, 3, which matches
    /// GetCurrentRewardCategory whenever LevelUpBonusesPicked is two less than CharacterLevel.
    /// </summary>
    int GetRewardCategoryForNewLevelUp(Character c)
    {
        int result = 0;

        if (c.CharacterLevel == 7)
        {
            result = 3;
        }
        else if ((c.CharacterLevel + 3) % 3 == 0)
        {
            result = 0;
        }
        else if ((c.CharacterLevel + 3) % 3 == 1)
        {
            result = 2;
        }
        else if ((c.CharacterLevel + 3) % 3 == 2)
        {
            result = 1;
        }


        return result;
    }

    /// <summary>
    /// Linear scan of c.Skills for a matching ID; the scan continues after a match.
    /// </summary>
    bool DoesCharacterHaveSkill(Character c, int skillindex)
    {
        bool Alreadyhave = false;

        foreach (Skill s in c.Skills)
        {
            if (s.ID == skillindex)
            {
                Alreadyhave = true;
            }
        }

        return Alreadyhave;
    }

    /// <summary>
    /// id is the index of both the option button and its entry in the front list. The reward is
    /// applied at once, and the shown set is removed only later, when the animation calls
    /// RewardWasPicked.
    /// </summary>
    public void PickThisReward(int id)
    {
        //category is being checked again for safety.
        int category = GetCurrentRewardCategory(CurrentCharacter);
        // Keeps a perk set that was turned into skills on the skill path.
        if (OverrideCategoryToSkills)
        {
            category = 2;
        }

        // A refused skill pick shows an error at the option's screen position and returns before
        // any sound, reward or animation, so the options stay usable.
        if (category == 2)
        {
            if (!CurrentCharacter.DoesCharacterHaveRoomForNewSkill())
            {
                ErrorMessaging.instance.ShowErrorMessage((Vector2)Camera.main.WorldToScreenPoint(RewardOptions[id].transform.position), LocalizationManager.GetTranslation("UI.ERROR/TooManySkills"));
                return;
            }
            else if (CurrentCharacter.DoesCharacterHaveThisSkill(CurrentCharacter.RewardOptionsForNextLevelup[0][id]))
            {
                ErrorMessaging.instance.ShowErrorMessage((Vector2)Camera.main.WorldToScreenPoint(RewardOptions[id].transform.position), LocalizationManager.GetTranslation("UI.ERROR/SkillAlreadyKnown"));
                return;
            }

            
        }

        AudioManager.instance.PlayEffect("Levelup_PickItem", 1);
        CelebrationParticles.Emit(50);

        //Index outputs:
        //[0] = Stat GAIN
        //[1] = More Stat GAIN
        //[2] = SKILL rewards
        //[3] = PERK rewards

        switch (category)
        {
            case 0:

                // Same call as the preview, but with activation on, so the gain shown is the gain
                // applied.
                StatGainFunction(true, CurrentCharacter.RewardOptionsForNextLevelup[0][id], CurrentCharacter);

                break;
            case 1:

                StatGainFunction(true, CurrentCharacter.RewardOptionsForNextLevelup[0][id], CurrentCharacter);

                break;
            case 2:

                CurrentCharacter.TryToLearnThisSkill(GlobalSkillList.instance.GetSkillDetails(CurrentCharacter.RewardOptionsForNextLevelup[0][id]), true);

                break;
            case 3:

                CurrentCharacter.GainPerk(GlobalPerkDatabase.instance.GetPerkDetails(CurrentCharacter.RewardOptionsForNextLevelup[0][id]), false);

                break;
        }
        PlayerProgressUI.instance.UpdateTeamVisuals();
        CharacterDetails.UpdateDetails(CurrentCharacter, 2, true);
        // Disables every option button, so the set cannot be picked again before RewardWasPicked
        // trims it.
        ShowPickingAnimation(id);
    }

    /// <summary>
    /// An id of -1 means a skip: no option counts as picked, and option 0's shrink calls
    /// RewardWasPicked instead, so it runs once in both cases.
    /// </summary>
    void ShowPickingAnimation(int id)
    {
        bool isskip = false;

        if(id == -1)
        {
            isskip = true;
        }

        for(int i = 0; i < RewardOptions.Count; i++)
        {
            RewardOptions[i].ThisButton.interactable = false;

            if(i == id)
            {
                // The picked option shrinks over 1 s, longer than the 0.5 s of the others, and its
                // completion moves the queue on.
                RewardOptions[i].transform.DOScale(Vector3.zero, 1f).SetEase(Ease.InBack).OnComplete(delegate { RewardWasPicked(); });

                // The border flashes to four times the default brightness over 0.25 s, holds for
                // 0.25 s and returns over 0.5 s, on this option's own material copy.
                DOTween.Sequence()
                    .Append(RewardOptions[i].Border.material.DOFloat(DefaultBrightness * 4, BrightnessID, 0.25f))
                    .AppendInterval(0.25f)
                    .Append(RewardOptions[i].Border.material.DOFloat(DefaultBrightness, BrightnessID, 0.5f));
            }
            else
            {
                if(isskip && i == 0)
                {
                    RewardOptions[i].transform.DOScale(Vector3.zero, 0.5f).OnComplete(RewardWasPicked);
                }
                else
                {
                    RewardOptions[i].transform.DOScale(Vector3.zero, 0.5f);
                }
                
            }
        }
    }

    void ShowAppearAnimationForChoices()
    {
        // Each option starts at zero scale with its color reset and grows back with an overshoot;
        // each button becomes interactable only when its own tween completes.
        foreach(LevelupReward option in RewardOptions)
        {
            option.transform.localScale = Vector3.zero;
            option.ButtonAnimation.ResetColor();
            option.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack).OnComplete(delegate { option.ToggleButtonInteractable(true); });
        }
    }

    /// <summary>
    /// Runs once per pick or skip, after the animation.
    /// </summary>
    void RewardWasPicked()
    {
        // Removes the shown set from the front of the front list, as many entries as one set
        // holds.
        for (int i = 0; i < GlobalVariables.NumberOfLevelUpRewardOptionsToShow; i++)
        {
            CurrentCharacter.RewardOptionsForNextLevelup[0].RemoveAt(0);
        }

        // When the list is used up, the level-up counts as done: LevelUpBonusesPicked goes up,
        // which moves GetCurrentRewardCategory on, and the list leaves the queue.
        if(CurrentCharacter.RewardOptionsForNextLevelup[0].Count == 0)
        {
            CurrentCharacter.LevelUpBonusesPicked++;
            CurrentCharacter.RewardOptionsForNextLevelup.RemoveAt(0);
        }
        PlayerProgressUI.instance.UpdateTeamVisuals();
        // Shows the next set while any list is left; otherwise it clears the prompt and fades in
        // the finished text.
        if (CurrentCharacter.RewardOptionsForNextLevelup.Count > 0)
        {
            ShowLevelUpRewardsForCurrentCharacter();
        }
        else
        {
            DiscoverySection.SetActive(false);
            StatusText.SetText("");
            RewardsPickedText.DOFade(1, 0.5f);
        }
    }

    /// <summary>
    /// Grants nothing, but the animation still ends in RewardWasPicked, which drops the shown set
    /// and counts the level-up if that was the list's last set.
    /// </summary>
    public void SkipRewards()
    {
        SkipButton.SetActive(false);
        ShowPickingAnimation(-1);
        AudioManager.instance.PlayEffect("Levelup_SkipItem", 1);
    }
}
