using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using I2.Loc; 

#if !UNITY_IOS || UNITY_EDITOR
#endif 

public class CharacterSelection : MonoBehaviour
{
    public static CharacterSelection instance;

    [Header("-")]
    public List<RewardSlot> StartingGearSlots = new List<RewardSlot>();
    public List<Item> StartItemsForCurrentCharacter = new List<Item>();
    public List<RewardDetails> StartDiscoverablesForCurrentCharacter = new List<RewardDetails>();

    [Header("-")]
    public int Currentcharacter_Index = 0;

    public TMP_InputField CharacterName; 
    public TMP_InputField TeamName; 
    public TextMeshProUGUI CharacterRaceAndLevel; 

    [Header("-")]
    public SpriteRenderer ChosenCharacerSprite;
    public Animator ChosenCharacterAnimator;

    [Header("-")]
    public bool PlayerHasSetCharacterName = false; 
    public string LatestCharacterName = "";
    public Character CurrentCharacterDetails;
    public CharDetailsUI CurrentCharacterDetails_UI;
    public int StartGoldForCurrentCharacter;
    public TextMeshProUGUI CharacterLockedText; 
    public Image CharacterTrophy;
    public Image CharacterBottomWhiteGlow;
    public GameObject CharacterBottomSmoke; 

    [Header("-")]
    public List<int> CharacterOrder; 

    private void Awake()
    {
        if (instance != null)
        {
            Debug.LogWarning("More than one instance of CharacterSelection");
            Destroy(this.gameObject);
            return;
        }

        instance = this;
    }

    void Start()
    {
        LanguageChanger.instance.OnLanguageChange.AddListener(RandomizeTeamName);
    }

    public void ClearTeamName()
    {
        TeamName.SetTextWithoutNotify("");
    }


    public void InitializeDetails()
    {
        if (PlayerPreferences.instance.LatestTeamName == "")
        {
            RandomizeTeamName();
        }
        else
        {
            TeamName.text = PlayerPreferences.instance.LatestTeamName; 
        }

        if (PlayerPreferences.instance.LatestPlayerSetCharacterName == "")
        {
            PlayerHasSetCharacterName = false; 
        }
        else
        {
            CharacterName.text = PlayerPreferences.instance.LatestPlayerSetCharacterName;
            PlayerHasSetCharacterName = true; 
        }

        Currentcharacter_Index = PlayerPreferences.instance.LatestStarterCharacter;

        // Instantiate the material 
        ChosenCharacerSprite.material = Instantiate(ChosenCharacerSprite.material);
    }

    public void ScrollCharacterDown()
    {
        Currentcharacter_Index--;

        if (Currentcharacter_Index < 0)
        {
            Currentcharacter_Index = CharacterOrder.Count - 1;
        }

        AudioManager.instance.PlayEffect("UI_Click", 1f);
        UpdateNewCharacterDetails();
    }

    public void ScrollCharacterUp()
    {
        Currentcharacter_Index++;

        if (Currentcharacter_Index >= CharacterOrder.Count)
        {
            Currentcharacter_Index = 0;
        }


        AudioManager.instance.PlayEffect("UI_Click", 1f);
        UpdateNewCharacterDetails();
    }

    public bool IsCurrentCharacterUnlocked()
    {
        if (GlobalVariables.DemoMode == true)
        {
            return CurrentCharacterDetails.PlayableInDemo; 
        }
        else
        {
            if (PlayerProfile.instance.PlayerProgressLevel >= CurrentCharacterDetails.UnlockedAtPlayerLevel) { return true; }
        }
        return false; 
    }

    public void UpdateCharacterCompletionTrophy()
    {
        void UpdateTrophyForDifficulty(int difficulty)
        {
            CharacterTrophy.color = GlobalMiscSprites.instance.GetColorForTrophy(difficulty);
            CharacterTrophy.gameObject.SetActive(true); 
        }

        if (PlayerProfile.instance.VictoryWithCharacters_Master.Contains(CurrentCharacterDetails.Race))
        {
            UpdateTrophyForDifficulty(3); 
            return;
        }

        if (PlayerProfile.instance.VictoryWithCharacters_Hard.Contains(CurrentCharacterDetails.Race))
        {
            UpdateTrophyForDifficulty(2);
            return;
        }

        if (PlayerProfile.instance.VictoryWithCharacters_Normal.Contains(CurrentCharacterDetails.Race))
        {
            UpdateTrophyForDifficulty(1);
            return;
        }

        if (PlayerProfile.instance.VictoryWithCharacters_Easy.Contains(CurrentCharacterDetails.Race))
        {
            UpdateTrophyForDifficulty(0);
            return;
        }

        CharacterTrophy.gameObject.SetActive(false);
    }


    public void UpdateNewCharacterDetails()
    {
        CurrentCharacterDetails = GlobalCharacterData.instance.GetInstantiatedCharacterOfRace(CharacterOrder[Currentcharacter_Index]);
        CurrentCharacterDetails.CharacterLevel = 1;
        CurrentCharacterDetails.CharacterRarity = Rarity.Common;

        string NewString = LocalizationManager.GetTranslation("UI.CHAR/LVL").Replace("<NUMBER>", CurrentCharacterDetails.CharacterLevel.ToString()) + " " + GlobalCharacterData.instance.GetRaceName(CurrentCharacterDetails.Race);
        CharacterRaceAndLevel.SetText(NewString);

        if (PlayerHasSetCharacterName == false)
        {
            RandomizeCharacterName();
        } 


        if (IsCurrentCharacterUnlocked() == false)
        {
            LockCurrentCharacterSelection();

            CharacterBottomWhiteGlow.color = new Color(CharacterBottomWhiteGlow.color.r, CharacterBottomWhiteGlow.color.g, CharacterBottomWhiteGlow.color.b, 0.25f ); 

            CharacterBottomSmoke.SetActive(false);
            ChosenCharacterAnimator.SetInteger("RaceID", CurrentCharacterDetails.Race);
            ChosenCharacterAnimator.Play("UnitAnimation", -1, 0);
            return; 
        }
        else
        {
            UnlockCurrentCharacterSelection();

            CharacterBottomWhiteGlow.color = new Color(CharacterBottomWhiteGlow.color.r, CharacterBottomWhiteGlow.color.g, CharacterBottomWhiteGlow.color.b, 1);

            CharacterBottomSmoke.SetActive(true);
            ChosenCharacterAnimator.SetInteger("RaceID", CurrentCharacterDetails.Race);
            ChosenCharacterAnimator.Play("UnitAnimation", -1, 0);
        }
        


        CurrentCharacterDetails.InitializeCharacter(false, false, false);

        // Extra VIT for the starting character
        if (GlobalVariables.BonusVitForStartingCharacter > 0)
        {
            CurrentCharacterDetails.VIT.ChangeValue(GlobalVariables.BonusVitForStartingCharacter);
        }

        CurrentCharacterDetails.Team = 0; // Player team, always

        CharacterColorCustomizer.instance.AdjustColor(ChosenCharacerSprite.material, CurrentCharacterDetails);

        CurrentCharacterDetails_UI.UpdateDetails(CurrentCharacterDetails, 0, false);

        UpdateCharacterStartingGear();

        UpdateCharacterCompletionTrophy(); 
    }

    void LockCurrentCharacterSelection()
    {
        CurrentCharacterDetails_UI.gameObject.SetActive(false);

        if (GlobalVariables.DemoMode == true)
        {
            if (GlobalVariables.PrologueMode == true)
            {
                CharacterLockedText.SetText(LocalizationManager.GetTranslation("UI.DEMO/NotIncluded_Prologue").ToUpper());
            }
            else
            {
                CharacterLockedText.SetText(LocalizationManager.GetTranslation("UI.DEMO/NotIncluded").ToUpper());
            }
        }
        else
        {
            CharacterLockedText.SetText(LocalizationManager.GetTranslation("UI.UNLOCK/UnlockedOnLevel").ToUpper().Replace("<NUMBER>", CurrentCharacterDetails.UnlockedAtPlayerLevel.ToString()));
        }
        CharacterLockedText.gameObject.SetActive(true);

        ChosenCharacerSprite.color = new Color(0.05f, 0.05f, 0.05f, 1f);

        for (int i = 0; i < StartingGearSlots.Count; i++)
        {
            StartingGearSlots[i].gameObject.SetActive(false); 
        }

        NewGameMenu.instance.StartButton.interactable = false;
    }
    void UnlockCurrentCharacterSelection()
    {
        CurrentCharacterDetails_UI.gameObject.SetActive(true);
        CharacterLockedText.gameObject.SetActive(false);

        ChosenCharacerSprite.color = new Color(1f, 1f, 1f, 1f);

        NewGameMenu.instance.StartButton.interactable = true;
    }

    public void UpdateCharacterStartingGear()
    {
        StartGoldForCurrentCharacter = 0;
        StartItemsForCurrentCharacter.Clear();
        StartDiscoverablesForCurrentCharacter.Clear(); 

        StartingGearDetails Details = GlobalCharacterData.instance.GetStartingGearDetailsForRace(CurrentCharacterDetails.Race);

        if (Details == null)
        {
            Debug.LogWarning("!!! NO STARTING GEAR FOUND FOR: " + CurrentCharacterDetails.Race.ToString());
        }
        else
        {
            // Starting Gold 
            StartGoldForCurrentCharacter = Mathf.Clamp(GlobalVariables.StartingGold + Details.StartingGold, 0, 999);

            // Starting Items
            foreach (StartingGearDetails.StartingItem ItemDetails in Details.StartingItems)
            {
                Item NewItem = Instantiate(ItemDetails.item);
                NewItem.SetRarity(ItemDetails.rarity);
                NewItem.InitializeItem(0, false);

                StartItemsForCurrentCharacter.Add(NewItem);
            }

            // Starting Discoverables
            foreach (RewardDetails DiscoverableReward in Details.StartingDiscoverables)
            {
                StartDiscoverablesForCurrentCharacter.Add(DiscoverableReward);
            }
        }

        // Slots
        int j = 0;
        foreach (Item item in StartItemsForCurrentCharacter)
        {
            StartingGearSlots[j].InitializeSlot(item, null, null, 0);
            StartingGearSlots[j].gameObject.SetActive(true);

            j++;
        }

        foreach (RewardDetails reward in StartDiscoverablesForCurrentCharacter)
        {
            StartingGearSlots[j].InitializeSlot(null, null, reward, 0);
            StartingGearSlots[j].gameObject.SetActive(true);

            j++;
        }

        if (StartGoldForCurrentCharacter > 0)
        {
            StartingGearSlots[j].InitializeSlot(null, null, null, StartGoldForCurrentCharacter);
            StartingGearSlots[j].gameObject.SetActive(true);

            j++;
        }
        

        for(int i = j; i < StartingGearSlots.Count; i++)
        {
            StartingGearSlots[i].gameObject.SetActive(false);
        }
    }

    public void RandomizeCharacterName()
    {
        PlayerHasSetCharacterName = false; 

        string generatedName = GlobalNameDatabase.instance.GetName(CurrentCharacterDetails.Race);
        CharacterName.text = generatedName;
        LatestCharacterName = generatedName;
    }
    bool IsCharacterNamePlayerSet()
    {
        if (CharacterName.text != LatestCharacterName)
        {
            return true;
        }
        return false;
    }

    public void StartGameButtonWasClicked()
    {
        if (TeamName.text == "")
        {
            RandomizeTeamName(); 
        }

        CurrentCharacterDetails.CharName = CharacterName.text;

        PlayerPreferences.instance.LatestPlayerSetCharacterName = IsCharacterNamePlayerSet() ? CharacterName.text : ""; 
        PlayerPreferences.instance.LatestStarterCharacter = Currentcharacter_Index;
        PlayerPreferences.instance.LatestTeamName = TeamName.text;      
    }

    public void RandomizeTeamName()
    {
        TeamName.text = GlobalNameDatabase.instance.GetTeamName(); 
    }

    public void DebugPrintTeamNames()
    {
        string output = ""; 
        for (int i = 0; i < 20; i++)
        {
            output += GlobalNameDatabase.instance.GetTeamName() + "\n";
        }
        Debug.Log(output);
    }


    public void RandomizeName_Char_WasClicked()
    {
        AudioManager.instance.PlayEffect("UI_Click", 1f);
        RandomizeCharacterName(); 
    }
    public void RandomizeName_Team_WasClicked()
    {
        AudioManager.instance.PlayEffect("UI_Click", 1f);
        RandomizeTeamName();
    }
    public void RandomizeCharacter_WasClicked()
    {
        AudioManager.instance.PlayEffect("UI_Click", 1f);
        UpdateNewCharacterDetails();
    }
}
