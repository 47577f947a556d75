/*
 * Runs the map's event popup. ShowEvent picks an event, either random by criteria or by ID, and
 * records it for saving. It fills the text-choice and object-choice slots and fades the page in.
 * ChooseThisObjectOption and ChooseThisTextOption then charge gold, apply the outcome, and show
 * the outcome text. ShowLeaveButton saves the game, and CloseEvent hides the popup. The chosen
 * character, item and perk are kept in fields for the whole event. Slot setup, outcome effects,
 * tooltips and placeholder text all read them, and a chained event started from an outcome
 * inherits them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scene singleton for the event popup. Most state here lives only from ShowEvent until
/// ShowLeaveButton clears it, and the UI references are wired in the inspector.
/// </summary>
public class MapEventManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake. Other systems reach the manager through this field, and any later
    /// copy destroys itself.
    /// </summary>
    public static MapEventManager instance;

    /// <summary>
    /// Every event definition. Start sorts them into NormalEvents and FollowupEvents, and ID
    /// lookups search this list directly.
    /// </summary>
    public List<MapEventEntry> AllEvents = new List<MapEventEntry>();
    /// <summary>
    /// Events whose ID is a multiple of 10. GetRandomEvent draws only from this list.
    /// </summary>
    private List<MapEventEntry> NormalEvents = new List<MapEventEntry>();
    /// <summary>
    /// Events whose ID is not a multiple of 10, for example 121 or 125. No random draw picks them,
    /// so they appear only when asked for by ID.
    /// </summary>
    private List<MapEventEntry> FollowupEvents = new List<MapEventEntry>();

    /// <summary>
    /// Team snapshot taken when an event opens. GetRandomCharacterFromTeam picks targets from it,
    /// so a unit that joins during the event cannot become a target.
    /// </summary>
    private List<Character> CharactersInTeamWhenStartingEvent = new List<Character>();
    /// <summary>
    /// Roster snapshot taken with the team snapshot. It is the second source
    /// GetRandomCharacterFromTeam tries when no snapshot team member is still owned.
    /// </summary>
    private List<Character> CharactersInRosterWhenStartingEvent = new List<Character>();
    
    /// <summary>
    /// Fixed pool of text-choice labels. The Nth label shows choice N, labels past the event's
    /// NumberOfTextChoices are hidden, and the pool size caps how many text choices can show.
    /// </summary>
    public List<TextMeshProUGUI> TextChoicePrefabs;
    /// <summary>
    /// Fixed pool of object slots with two jobs. Before a choice they show the event's objects,
    /// numbered 11 upward. After a text choice, ChooseThisTextOption reuses them from index 0 to
    /// show rewards and effects.
    /// </summary>
    public List<MapEventObjectChoice> ObjectChoicePrefabs;
    public TextMeshProUGUI EventPageMainText;
    public Image EventPagePicture;

    /// <summary>
    /// The event now on screen, or null once ShowLeaveButton has run. Outcome term keys, prices and
    /// tooltips all read it, so it must not be cleared before those calls.
    /// </summary>
    public MapEventEntry CurrentActiveEvent;

    public Button LeaveButton;

    public CanvasGroup EventContainerAlpha;
    public CanvasGroup EventDetailsAlpha;
    /// <summary>
    /// Handle of the delayed details fade. ClearVisualsAfterChoice stops it when the player picks
    /// before the fade ends, and FadeInObject sets it back to null when any fade completes.
    /// </summary>
    private Coroutine ActiveEventDetailsFade;

    public GameObject ObjectChoiceSection;
    public GameObject TextChoiceSection;
    public RectTransform DetailsParentRectangle;

    public AudioSource EventAmbience;

    /// <summary>
    /// Target state shared across one event. Slot setup, text placeholders and outcome effects read
    /// and fill these three fields. ShowEvent never resets them, so a chained event keeps them
    /// until ShowLeaveButton nulls them.
    /// </summary>
    private Character CurrentlyChosenCharacter;
    private Item CurrentlyChosenItem;
    private Perk CurrentlyChosenPerk;

    /// <summary>
    /// Icons for general outcome slots. GetSpriteForPolarity in ChooseThisTextOption picks one from
    /// the interaction's polarity, and any polarity other than positive or negative gets the
    /// neutral one.
    /// </summary>
    public Sprite PositiveOutcomeSprite;
    public Sprite NegativeOutcomeSprite;
    public Sprite NeutralOutcomeSprite;

    /// <summary>
    /// Keeps one manager per scene. A duplicate logs a warning and destroys its whole GameObject,
    /// and it returns before touching instance so the first one stays registered.
    /// </summary>
    private void Awake()
    {
        if (instance != null)
        {
            Debug.LogWarning("More than one instance of MapEventManager");
            Destroy(gameObject);
            return;
        }

        instance = this;
    }

    /// <summary>
    /// Splits the events by ID and grabs the ambience source from this GameObject. The split must
    /// finish before GetRandomEvent runs, since that method indexes NormalEvents.
    /// </summary>
    void Start()
    {
        foreach (var item in AllEvents)
        {
            // A remainder of zero marks a normal event. For example, 120 goes to NormalEvents,
            // while 123 goes to FollowupEvents and is only reachable by ID.
            if (item.ID % 10 == 0)
            {
                NormalEvents.Add(item);
            }
            else
            {
                FollowupEvents.Add(item);
            }
        }

        EventAmbience = GetComponent<AudioSource>();
    }

    /// <summary>
    /// Puts the popup in its hidden start state: no leave button, no choice sections, both canvas
    /// groups at zero alpha and not interactable. FadeInObject later restores alpha and
    /// interactivity.
    /// </summary>
    private void ResetVisuals()
    {
        LeaveButton.gameObject.SetActive(false);
        ActiveEventDetailsFade = null;
        ObjectChoiceSection.SetActive(false);
        TextChoiceSection.SetActive(false);
        EventContainerAlpha.alpha = 0;
        EventDetailsAlpha.alpha = 0;
        EventContainerAlpha.interactable = false;
        EventDetailsAlpha.interactable = false;
    }

    /// <summary>
    /// Opens an event, or replaces the current page when FirstPage is false. A negative id draws a
    /// random event, and any other id is looked up directly. The event is recorded for saving and,
    /// outside endless mode, marked completed. The snapshots are taken, and the slots are filled
    /// from the event's interactions in list order. With FirstPage false, nothing is reset, dimmed
    /// or faded, so the container simply shows the new content. ChooseThisTextOption uses this form
    /// for StartNewEvent.
    /// </summary>
    public void ShowEvent(int id, bool FirstPage = true)
    {
        // Cleared before the lookup, so a failed lookup returns with no event recorded as active
        // for the save.
        ProgressManager.instance.CurrentEventNode_ActiveEvent = 0;

        // get random event, if Id is NOT a specified EventID
        MapEventEntry chosenEvent = null;

        // Any negative id, not only -1, selects the random path through GetRandomEvent.
        if (id < 0)
        {
            chosenEvent = GetRandomEvent();
        }
        else
        {
            chosenEvent = GetEventBasedOnID(id);
        }
        
        if (chosenEvent == null)
        {
            Debug.LogError("UNABLE TO FIND VIABLE EVENT");
            return;
        }
        
        Debug.Log("Event: " + chosenEvent.ID);
        
        // save which team members and which roster members player had BEFORE the event started, so that roster members couldn't join player team (through an added to team event) and alter the results of when he is being targeted
        CharactersInTeamWhenStartingEvent.Clear();
        CharactersInRosterWhenStartingEvent.Clear();
        
        // Empty entries in the team or roster are skipped, so the snapshots hold only real
        // characters.
        foreach (var item in ProgressManager.instance.PlayerTeam)
        {
            if (item)
            {
                CharactersInTeamWhenStartingEvent.Add(item);
            }
        }

        foreach (var item in ProgressManager.instance.PlayerRoster)
        {
            if (item)
            {
                CharactersInRosterWhenStartingEvent.Add(item);
            }
        }
        
        // save a global variable, so that if player closes the game and loads his save, it will load this event
        ProgressManager.instance.CurrentEventNode_ActiveEvent = chosenEvent.ID;
        // In endless mode events are not added to CompletedEvents, so GetRandomEvent can offer
        // them again without falling back to its late attempts.
        if (ProgressManager.instance.GameMode != GameMode.Endless)
        {
            ProgressManager.instance.CompletedEvents.Add(chosenEvent.ID); // mark this event as finished, so that it cannot be reached again
        }
        
        AudioManager.instance.PlayEffect("MapEvent_Open");
        EventAmbience.clip = AudioManager.instance.EventMusic[0];
        EventAmbience.volume = 0f;
        // For id 901 the ambience clip is set and muted but never played, and the main music is
        // not pushed to the background.
        if (id != 901)
        {
            EventAmbience.Play();
            EventAmbience.DOFade(AudioManager.instance.GetCurrentMusicVolume(), 1f);
            AudioManager.instance.ToggleMusicToBackground(true, true);
        }
        
        // Only the first page resets the visuals, dims the background and offers the tutorial tip.
        // A chained page keeps the container as it is, already visible and interactable.
        if (FirstPage)
        {
            ResetVisuals();
            
            DimmingCanvas.instance.AdjustBackgroundDimness(0.5f);
            
            TutorialManager.instance.ShowTutorialTip_IfViable(new Vector2(0.18f, 0.98f), TutorialCategory.Map, 5, 1f); // handle the "Events" section of the Map tutorial
        }

        // Activated on every page, so a chained page is visible even though no fade is started for
        // it.
        EventContainerAlpha.gameObject.SetActive(true);

        CurrentActiveEvent = chosenEvent;

        EventPagePicture.sprite = chosenEvent.EventPicture;

        // set text choices section, obj choice section
        int it = 1;
        // Text choices are numbered from 1, following the prefab order. An event with zero text
        // choices hides the whole section, and the labels keep whatever state they had.
        if (chosenEvent.NumberOfTextChoices > 0)
        {
            foreach (var item in TextChoicePrefabs)
            {
                // Labels past the event's count are hidden. For example, with 2 choices and 4
                // labels, labels 1 and 2 are filled and labels 3 and 4 are hidden.
                if (it > chosenEvent.NumberOfTextChoices)
                {
                    item.gameObject.SetActive(false);
                }
                else
                {
                    string text = "";
                    // The price comes from the event's gold criteria for this choice number. A
                    // positive price gets a coloured "[-price]" prefix with a sprite before the
                    // translated label.
                    int price = DoesThisTextOptionHavePrice(it);
                    if (price > 0)
                    {
                        // A price of 50 becomes "[-<color=#FFF47E>50<sprite index=0></color>] "
                        // ahead of the choice text.
                        text += "[-<NUMBER>]".Replace("<NUMBER>", "<color=#FFF47E>" + price + "<sprite index=0></color>") + " ";
                    }
                    // The label term is built from the event ID and the choice number. For
                    // example, event 120 choice 2 reads "EVENT/EVENT_120_choice_2".
                    text += LocalizationManager.GetTranslation("EVENT/EVENT_" + CurrentActiveEvent.ID + "_choice_" + it);
                    
                    item.SetText(text);
                    item.gameObject.SetActive(true);
                }
                it++;
            }

            TextChoiceSection.SetActive(true);
        }
        else
        {
            TextChoiceSection.SetActive(false);
        }

        // Object slots use choice numbers from 11, so the interactions and criteria of object
        // slots are keyed 11, 12 and so on, apart from the 1-based text choices.
        if (chosenEvent.NumberOfObjects > 0)
        {
            // The counter is reused from the text loop, so it must be reset here. Slot k in
            // ObjectChoicePrefabs gets choice number 10 + k + 1.
            it = 11;
            
            // Holds both item IDs and perk IDs already placed in this event's slots. Category item
            // lookups get it as an exclusion list, and the perk rerolls check it, so two slots
            // don't show the same thing.
            List<int> AlreadyShownThings = new List<int>();
            
            foreach (var item in ObjectChoicePrefabs)
            {
                // A slot shows only if its position is within NumberOfObjects. With
                // NumberOfObjects 2, counters 11 and 12 are shown, and 13 is hidden because 13 -
                // 10 = 3 > 2.
                if (it - 10 > chosenEvent.NumberOfObjects)
                {
                    item.gameObject.SetActive(false);
                }
                else
                {
                    // Whether the slot can be clicked and shows a tooltip starts from the event
                    // flag. Only Visual_ChooseRandomTeammate turns it off for a single slot.
                    bool tooltippable = chosenEvent.ObjectsAreChoices;

                    // Every interaction whose ChoiceNumber matches this slot's counter is applied
                    // in list order. Later ones can overwrite CurrentType and rely on state that
                    // earlier ones set, such as the chosen character.
                    foreach (var eventInteraction in chosenEvent.InteractionDetails)
                    {
                        if (it == eventInteraction.ChoiceNumber)
                        {
                            item.CurrentType = eventInteraction.InteractionType;
                            
                            switch (eventInteraction.InteractionType)
                            {
                                case EventInteractions.CompletelyRandomItem:
                                    // InteractionValue_secondary is a percentage turned into a 0-1
                                    // value for the rarity lookup. For example, 50 becomes 0.5.
                                    // The price is checked after InitializeThisChoice, because a
                                    // dynamic price reads the item the slot now holds.
                                    Item randomItemItem = GlobalItemDatabase.instance.GetRandomInstantiatedItem(ProgressManager.instance.GetRarityBasedOnProgressionValue(eventInteraction.InteractionValue_secondary / 100f));

                                    item.InitializeThisChoice(randomItemItem, null, null);
                                    int itemPrice = DoesThisObjectOptionHavePrice(item);
                                    if (itemPrice > 0)
                                    {
                                        item.SetPriceForOption(itemPrice);
                                    }

                                    break;
                                case EventInteractions.ItemBasedOnCategory:
                                    // Category items pass AlreadyShownThings so two category slots
                                    // in one event get different items. The new item's ID is then
                                    // added so later slots skip it too.
                                    Item itemBasedOnCategoryItem = GlobalItemDatabase.instance.GetInstantiatedItemBasedOnCategory(ProgressManager.instance.GetRarityBasedOnProgressionValue(eventInteraction.InteractionValue_secondary / 100f), eventInteraction.InteractionValue, AlreadyShownThings);
                                    item.InitializeThisChoice(itemBasedOnCategoryItem, null, null);
                                    AlreadyShownThings.Add(itemBasedOnCategoryItem.ItemID);
                                    int itemBasedOnCategoryPrice = DoesThisObjectOptionHavePrice(item);
                                    if (itemBasedOnCategoryPrice > 0)
                                    {
                                        item.SetPriceForOption(itemBasedOnCategoryPrice);
                                    }
                                    
                                    break;
                                
                                case EventInteractions.ItemBasedOnCategory_SpecificRarity:
                                    // Same as the category case, but the rarity comes from
                                    // GetRarityBasedOnFloat on the secondary value rather than
                                    // from the progression-based lookup.
                                    Item itemBasedOnCategorySpecificRarityItem = GlobalItemDatabase.instance.GetInstantiatedItemBasedOnCategory(ProgressManager.instance.GetRarityBasedOnFloat(eventInteraction.InteractionValue_secondary / 100f), eventInteraction.InteractionValue, AlreadyShownThings);
                                    item.InitializeThisChoice(itemBasedOnCategorySpecificRarityItem, null, null);
                                    AlreadyShownThings.Add(itemBasedOnCategorySpecificRarityItem.ItemID);
                                    int itemBasedOnCategorySpecificRarityPrice = DoesThisObjectOptionHavePrice(item);
                                    if (itemBasedOnCategorySpecificRarityPrice > 0)
                                    {
                                        item.SetPriceForOption(itemBasedOnCategorySpecificRarityPrice);
                                    }
                                    
                                    break;

                                case EventInteractions.ItemBasedOnID:
                                    Item itemBasedOnIDItem = GlobalItemDatabase.instance.GetSpecificItemBasedOnID(ProgressManager.instance.GetRarityBasedOnProgressionValue(eventInteraction.InteractionValue_secondary / 100f), eventInteraction.InteractionValue);
                                    item.InitializeThisChoice(itemBasedOnIDItem, null, null);
                                    int itemBasedOnIDPrice = DoesThisObjectOptionHavePrice(item);
                                    if (itemBasedOnIDPrice > 0)
                                    {
                                        item.SetPriceForOption(itemBasedOnIDPrice);
                                    }
                                    break;

                                case EventInteractions.RandomCharacter:
                                    // The offered character is generated and initialized now and
                                    // set to team 0. ChooseThisObjectOption adds this same object
                                    // to the team or roster when bought, and a dynamic price reads
                                    // its CharacterPrice.
                                    Character randomCharacterCharacter = GlobalCharacterData.instance.GetRandomInstantiatedCharacter(ProgressManager.instance.CurrentTotalProgressionValue, null);
                                    randomCharacterCharacter.InitializeCharacter(false ,true, true);
                                    randomCharacterCharacter.Team = 0;
                                    item.InitializeThisChoice(null, randomCharacterCharacter, null);
                                    int random1CharacterPrice = DoesThisObjectOptionHavePrice(item);
                                    if (random1CharacterPrice > 0)
                                    {
                                        item.SetPriceForOption(random1CharacterPrice);
                                    }
                                    break;

                                // Rerolls until the perk is neither already shown in this event
                                // nor already owned by CurrentlyChosenCharacter. That character
                                // must be set by an earlier interaction, such as
                                // Visual_ChooseRandomTeammate or SetCharacterInObjectSlotAsChosen.
                                // The perk is also stored as CurrentlyChosenPerk for text
                                // placeholders and ChosenCharacter_GainChosenPerk.
                                case EventInteractions.Visual_GenerateRandomPerk:
                                    Perk perk1 = null;
                                    do
                                    {
                                        perk1 = GlobalPerkDatabase.instance.GetPerk(ProgressManager.instance.GetRarityBasedOnProgressionValue(eventInteraction.InteractionValue_secondary / 100f));
                                    } while (AlreadyShownThings.Contains(perk1.ID) || CurrentlyChosenCharacter.Perks.Contains(perk1));
                                    AlreadyShownThings.Add(perk1.ID);
                                    CurrentlyChosenPerk = perk1;
                                    item.InitializeThisChoice(null, null, perk1);
                                    int perkPrice = DoesThisObjectOptionHavePrice(item);
                                    if (perkPrice > 0)
                                    {
                                        item.SetPriceForOption(perkPrice);
                                    }
                                    break;
                                
                                case EventInteractions.Visual_GenerateRandomPerk_SpecificRarity:
                                    Perk perkSpecific = null;
                                    do
                                    {
                                        perkSpecific = GlobalPerkDatabase.instance.GetPerk(ProgressManager.instance.GetRarityBasedOnFloat(eventInteraction.InteractionValue_secondary / 100f));
                                    } while (AlreadyShownThings.Contains(perkSpecific.ID) || CurrentlyChosenCharacter.Perks.Contains(perkSpecific));
                                    AlreadyShownThings.Add(perkSpecific.ID);
                                    CurrentlyChosenPerk = perkSpecific;
                                    item.InitializeThisChoice(null, null, perkSpecific);
                                    int perkSpecificPrice = DoesThisObjectOptionHavePrice(item);
                                    if (perkSpecificPrice > 0)
                                    {
                                        item.SetPriceForOption(perkSpecificPrice);
                                    }
                                    break;
                                
                                // Cursed perks use the same reroll rules as the other perk cases.
                                // Unlike them, no price is looked up for this slot.
                                case EventInteractions.Visual_GenerateRandomPerk_Cursed:
                                    Perk perk1_cursed = null;
                                    do
                                    {
                                        perk1_cursed = GlobalPerkDatabase.instance.GetRandomCursedPerk();
                                    } while (AlreadyShownThings.Contains(perk1_cursed.ID) || CurrentlyChosenCharacter.Perks.Contains(perk1_cursed));
                                    AlreadyShownThings.Add(perk1_cursed.ID);
                                    CurrentlyChosenPerk = perk1_cursed;
                                    
                                    item.InitializeThisChoice(null, null, perk1_cursed);
                                    break;

                                // Takes whatever character this slot already holds. It only works
                                // if an earlier interaction for the same slot placed a character
                                // in it, for example RandomCharacter.
                                case EventInteractions.SetCharacterInObjectSlotAsChosen:
                                    CurrentlyChosenCharacter = item.ContainsCharacter;
                                    break;
                                
                                // Picks the event's target character and shows its portrait. The
                                // slot is made non-choosable because it only displays who is
                                // affected.
                                case EventInteractions.Visual_ChooseRandomTeammate:
                                    Character CharacterToCheck = GetRandomCharacterFromTeam();
                                    CurrentlyChosenCharacter = CharacterToCheck;
                                    item.InitializeThisChoice(null, CharacterToCheck);
                                    
                                    tooltippable = false;
                                    break;
                                
                                // Sets the target character without showing it in the slot. The
                                // slot is still activated below with whatever it last held.
                                case EventInteractions.Silent_ChooseRandomTeammate:
                                    CharacterToCheck = GetRandomCharacterFromTeam();
                                    CurrentlyChosenCharacter = CharacterToCheck;
                                    break;
                                
                                case EventInteractions.Visual_ChooseRandomEquippedItem_Any:
                                    CurrentlyChosenItem = ProgressManager.instance.GetRandomEquippedItem();
                                    item.InitializeThisChoice(CurrentlyChosenItem, null, null);
                                    break;
                                
                                case EventInteractions.Silent_ChooseRandomEquippedItem_Any:
                                    CurrentlyChosenItem = ProgressManager.instance.GetRandomEquippedItem();
                                    break;

                                // The gold amount is stored in SpecialNumber.
                                // ChooseThisObjectOption pays it out when a slot whose type is
                                // GoldGain is picked.
                                case EventInteractions.GoldGain:
                                    item.InitializeThisChoice();
                                    item.ChoiceImage.sprite = GlobalMiscSprites.instance.GoldCoins;
                                    item.SpecialNumber = eventInteraction.InteractionValue;
                                    break;
                                
                                // The slot is turned into a plain GoldGain slot with the scaled
                                // amount, so the picking code needs no special case. The
                                // tournament level is clamped to 1-3. For example, 30 gold at
                                // level 5 becomes 30 × 3 = 90.
                                case EventInteractions.GoldGainMultipliedByTournamentLevel:
                                    item.InitializeThisChoice();
                                    item.CurrentType = EventInteractions.GoldGain;
                                    item.ChoiceImage.sprite = GlobalMiscSprites.instance.GoldCoins;
                                    item.SpecialNumber = eventInteraction.InteractionValue * Mathf.Clamp(ProgressManager.instance.CurrentTournamentLevel, 1 ,3);
                                    break;
                            }
                        }
                    }
                    
                    // Applied after all interactions for the slot, so the
                    // Visual_ChooseRandomTeammate override wins over the event-wide flag.
                    item.ToggleChoosability(tooltippable);
                    item.gameObject.SetActive(true);
                }
                it++;
            }

            ObjectChoiceSection.SetActive(true);
        }
        else
        {
            ObjectChoiceSection.SetActive(false);
        }

        // set main event description
        string mainDescription = GetFullLocalizedEventDescriptionForThisSection("EVENT/EVENT_" + CurrentActiveEvent.ID + "_main");
        // The main text may include <CHARACTER>. If no slot chose a character, the lookup picks a
        // random team member here, and that pick becomes the event's target for the rest of the
        // page.
        EventPageMainText.SetText(mainDescription);
        
        // make sure everything is visible
        LayoutRebuilder.ForceRebuildLayoutImmediate(DetailsParentRectangle);

        // Only the first page fades in. The container starts now, and the details begin after one
        // second through DelayedFadeInDetails, which keeps a handle so an early choice can cut the
        // fade short.
        if (FirstPage)
        {
            StartCoroutine(FadeInObject(EventContainerAlpha));
            
            StartCoroutine(DelayedFadeInDetails(1f));
        }
    }

    /// <summary>
    /// Builds a passage from a base term plus up to three extra terms with "2", "3" and "4"
    /// appended, joined by blank lines. It then fills &lt;CHARACTER&gt; and &lt;QUOTE&gt;. A
    /// missing base term returns an empty string. For example, "EVENT/EVENT_120_main" and
    /// "EVENT/EVENT_120_main2" make two paragraphs, and the lookup stops at the first missing
    /// suffix.
    /// </summary>
    private string GetFullLocalizedEventDescriptionForThisSection(string identifier)
    {
        if (LocalizationManager.GetTermData(identifier) == null)
        {
            return "";
        }

        string text = LocalizationManager.GetTranslation(identifier);
        // The suffixes run from 2 to 4. A gap ends the text, so if suffix 3 is missing, suffix 4
        // is never read.
        for (int i = 2; i < 5; i++)
        {
            if (LocalizationManager.GetTermData(identifier + i) == null)
            {
                break;
            }
            
            text += "\n\n";
            text += LocalizationManager.GetTranslation(identifier + i);
        }

        // The name is wrapped in the unit's colour tag. A character picked here is kept in
        // CurrentlyChosenCharacter, so later outcomes and tooltips refer to the same unit.
        if (text.Contains("<CHARACTER>"))
        {
            if (CurrentlyChosenCharacter == null)
            {
                // required to still be set,even if this is Silent_ChooseRandomTeammate (silent just means that the icon isnt displayed on the MapEventChoice)

                CurrentlyChosenCharacter = GetRandomCharacterFromTeam();
            }
            text = text.Replace("<CHARACTER>", GlobalCharacterData.instance.GetUnitHTMLColor(CurrentlyChosenCharacter) + CurrentlyChosenCharacter.GetName() + "</color>");
        }

        // <QUOTE> becomes an opening colour tag using the event's QuoteColor hex, and </QUOTE>
        // closes it. Only the opening tag is tested before both replacements.
        if (text.Contains("<QUOTE>"))
        {
            text = text.Replace("<QUOTE>", "<color=#" + CurrentActiveEvent.QuoteColor + ">").Replace("</QUOTE>", "</color>");
        }

        return text;
    }

    /// <summary>
    /// Returns a target in priority order. First a shuffled snapshot team member the player still
    /// owns, then a shuffled snapshot roster member still owned. Then any current team or roster
    /// member. Then the first snapshot team entry, then the first snapshot roster entry, even if no
    /// longer owned. Null comes back with a warning only when every source is empty.
    /// </summary>
    private Character GetRandomCharacterFromTeam()
    {
        // Shuffling reorders the snapshot list itself. Repeated calls within one event each
        // shuffle again, so they can return different characters.
        if (CharactersInTeamWhenStartingEvent.Count > 0)
        {
            HelperMethods.Shuffle(CharactersInTeamWhenStartingEvent);
            foreach (var item in CharactersInTeamWhenStartingEvent)
            {
                if (ProgressManager.instance.DoesPlayerStillHaveThisCharacter(item)) // =should be in player team
                {
                    return item;
                }
            }
        }

        // Roster members are tried only when no snapshot team member is still owned.
        if (CharactersInRosterWhenStartingEvent.Count > 0)
        {
            HelperMethods.Shuffle(CharactersInRosterWhenStartingEvent);
            foreach (var item in CharactersInRosterWhenStartingEvent)
            {
                if (ProgressManager.instance.DoesPlayerStillHaveThisCharacter(item)) // =should be in player roster
                {
                    return item;
                }
            }
        }
        
        // Reached when nothing from either snapshot is still owned. This asks for any current
        // member, which can include units that joined during the event.
        Character randomTeamMember = ProgressManager.instance.GetRandomTeamMemberOrRosterMember();
        if (randomTeamMember)
        {
            return randomTeamMember;
        }

        // These loops just return the first element, if any, from the snapshot, whether or not the
        // player still has that character.
        foreach (var item in CharactersInTeamWhenStartingEvent)
        {
            return item;
        }
        
        foreach (var item in CharactersInRosterWhenStartingEvent)
        {
            return item;
        }
        
        Debug.LogWarning("UNABLE TO GET A CHARACTER FROM TEAM - IS CRITERIA OK FOR EVENT? " + CurrentActiveEvent.ID);
        return null;
    }
    
    /// <summary>
    /// Finds the gold price of text choice ID from the event's criteria. The first gold-type
    /// criterion whose ChoiceIndex matches decides it, other criteria for that index are skipped,
    /// and the result is 0 when none match. The same value drives the label prefix and the charge
    /// in ChooseThisTextOption.
    /// </summary>
    private int DoesThisTextOptionHavePrice(int ID)
    {
        // Criteria are shared between qualification and pricing. Each criterion carries the choice
        // number it prices, so text choices use 1, 2 and so on, and object slots use 11 and up.
        foreach (var item in CurrentActiveEvent.CriteriaForEvent)
        {
            if (item.ChoiceIndex == ID)
            {
                if (item.CriteriaType == EventCriteria.GoldCost)
                {
                    return item.CriteriaValue;
                }
                else if (item.CriteriaType == EventCriteria.GoldCostDynamic)
                {
                    Debug.LogWarning("Text option should not have a dynamic cost");
                    return item.CriteriaValue;
                }
                else if (item.CriteriaType == EventCriteria.GoldCostMultipliedByTournamentLevel)
                {
                    return item.CriteriaValue * Mathf.Clamp(ProgressManager.instance.CurrentTournamentLevel, 1, 3);
                }
                else if (item.CriteriaType == EventCriteria.GoldCostMultipliedByProgression)
                {
                    // Progression is clamped to 0.1-0.9 and the result rounded. For example, 200
                    // at progression 0.5 costs 100, and at 0.05 it costs 200 × 0.1 = 20.
                    return Mathf.RoundToInt(item.CriteriaValue * Mathf.Clamp(ProgressManager.instance.CurrentTotalProgressionValue, 0.1f, 0.9f));
                }
            }
        }

        return 0;
    }
    
    /// <summary>
    /// Object-slot version of the price lookup, matched on the slot's ChoiceID. GoldCostDynamic
    /// charges a percentage of what the slot holds. ShowEvent calls it after the slot is filled,
    /// and ChooseThisObjectOption calls it again when the slot is picked.
    /// </summary>
    private int DoesThisObjectOptionHavePrice(MapEventObjectChoice choice)
    {
        foreach (var item in CurrentActiveEvent.CriteriaForEvent)
        {
            if (item.ChoiceIndex == choice.ChoiceID)
            {
                if (item.CriteriaType == EventCriteria.GoldCost)
                {
                    return item.CriteriaValue;
                }
                else if (item.CriteriaType == EventCriteria.GoldCostDynamic)
                {
                    // CriteriaValue is a percentage of the item's or character's price. For
                    // example, 150 with an ItemPrice of 80 costs 120. A slot holding neither falls
                    // through and the loop keeps looking at later criteria.
                    if (choice.ContainsItem)
                    {
                        return Mathf.RoundToInt((item.CriteriaValue / 100f) * choice.ContainsItem.ItemPrice);
                    }
                    else if (choice.ContainsCharacter)
                    {
                        return Mathf.RoundToInt((item.CriteriaValue / 100f) * choice.ContainsCharacter.CharacterPrice);
                    }
                }
                else if (item.CriteriaType == EventCriteria.GoldCostMultipliedByTournamentLevel)
                {
                    return item.CriteriaValue * Mathf.Clamp(ProgressManager.instance.CurrentTournamentLevel, 1, 3);
                }
                else if (item.CriteriaType == EventCriteria.GoldCostMultipliedByProgression)
                {
                    return Mathf.RoundToInt(item.CriteriaValue * Mathf.Clamp(ProgressManager.instance.CurrentTotalProgressionValue, 0.1f, 0.9f));
                }
            }
        }
        
        return 0;
    }
    
    /// <summary>
    /// Picks an event for a random node. Unlocked events come first: the first one in list order
    /// that is not completed and qualifies is returned and removed from UnlockedEvents. Otherwise
    /// it makes up to 100 random draws from NormalEvents. Completed events are skipped on draws
    /// 1-49 and allowed from draw 50 on, so a pool where all events are completed still returns
    /// something. It returns null after 100 failed draws.
    /// </summary>
    private MapEventEntry GetRandomEvent()
    {
        if (ProgressManager.instance.UnlockedEvents.Count > 0)
        {
            // The unlocked-event pass runs only when UnlockedEventActivationChance is above zero.
            // Otherwise unlocked events stay queued and only normal events are drawn.
            if (0 < GlobalVariables.UnlockedEventActivationChance)
            {
                // Events are checked in unlock order, so an earlier unlocked event that qualifies
                // is always shown before later ones. Ones that fail their criteria stay in the
                // list for a later node.
                for (int i = 0; i < ProgressManager.instance.UnlockedEvents.Count; i++)
                {
                    if (!ProgressManager.instance.CompletedEvents.Contains(ProgressManager.instance.UnlockedEvents[i]))
                    {
                        MapEventEntry unlockedEvent = GetEventBasedOnID(ProgressManager.instance.UnlockedEvents[i]);

                        if (DoWeQualifyForThisEvent(unlockedEvent))
                        {
                            ProgressManager.instance.UnlockedEvents.Remove(unlockedEvent.ID); // remove once it has been shown
                            return unlockedEvent;
                        }
                    }
                }
            }
        }
        
        // Counts draws so the loop can switch from skipping completed events to allowing them, and
        // finally give up.
        int attemptsToGetEvent = 0;
        
        do
        {
            attemptsToGetEvent++;

            // The counter reaches 101 only after 100 draws. Leaving the loop here falls through to
            // the final return null, which ShowEvent treats as an error.
            if (attemptsToGetEvent > 100)
            {
                Debug.LogError("COULD NOT FIND A RANDOM EVENT");
                break;
            }
            
            // Random.Range with int bounds excludes the upper bound, so every index from 0 to
            // Count-1 can be drawn.
            MapEventEntry normalEventToCheck = NormalEvents[Random.Range(0, NormalEvents.Count)];
            
            // A completed event is rejected on draws 1-49. From draw 50 on it goes to the
            // qualification check like any other.
            if (ProgressManager.instance.CompletedEvents.Contains(normalEventToCheck.ID))
            {
                if (attemptsToGetEvent < 50)
                {
                    continue; // allow for already finished events at the end, to avoid an infinite loop
                }
            }
            
            if (DoWeQualifyForThisEvent(normalEventToCheck))
            {
                return normalEventToCheck;
            }
        } while (true);

        return null;
    }

    /// <summary>
    /// Linear search of all events, normal and follow-up, for the first entry with this ID. It
    /// returns null when none match, and ShowEvent then logs an error and opens nothing.
    /// </summary>
    private MapEventEntry GetEventBasedOnID(int ID)
    {
        foreach (var eventToCheck in AllEvents)
        {
            if (eventToCheck.ID == ID)
            {
                return eventToCheck;
            }
        }

        return null;
    }
    
    /// <summary>
    /// True when every criterion in the event passes. Each criterion is checked against current
    /// state regardless of its ChoiceIndex, so a gold cost attached to any choice requires that
    /// much gold just to be offered the event. Criterion types not listed here, such as
    /// GoldCostDynamic, never block an event.
    /// </summary>
    private bool DoWeQualifyForThisEvent(MapEventEntry Event)
    {
        // An event with no criteria list always qualifies.
        if (Event.CriteriaForEvent == null)
        {
            return true;
        }

        int PlayerMoney = ProgressManager.instance.PlayerTotalGold;
        
        // The first failing criterion returns false, and the order of criteria does not change the
        // result.
        foreach (var item in Event.CriteriaForEvent)
        {
            if (item.CriteriaType == EventCriteria.TournamentLevel)
            {
                if (ProgressManager.instance.CurrentTournamentLevel < item.CriteriaValue)
                {
                    return false;
                }
            }
            else if (item.CriteriaType == EventCriteria.ProgressionValue)
            {
                // Progression is stored as a fraction while the criterion is a percentage. For
                // example, 0.35 becomes 35, which fails a requirement of 40.
                if (ProgressManager.instance.CurrentTotalProgressionValue * 100f < item.CriteriaValue)
                {
                    return false;
                }
            }
            else if (item.CriteriaType == EventCriteria.GoldCostMultipliedByProgression)
            {
                // Uses the same 0.1-0.9 clamp as the price lookup, but compares without rounding.
                if (PlayerMoney < item.CriteriaValue * Mathf.Clamp(ProgressManager.instance.CurrentTotalProgressionValue, 0.1f, 0.9f))
                {
                    return false;
                }
            }
            else if (item.CriteriaType == EventCriteria.GoldCostMultipliedByTournamentLevel)
            {
                // The required gold here is CriteriaValue times the full tournament level. The
                // price lookups clamp that level to 1-3.
                if (PlayerMoney < item.CriteriaValue * ProgressManager.instance.CurrentTournamentLevel)
                {
                    return false;
                }
            }
            else if (item.CriteriaType == EventCriteria.GoldCost)
            {
                if (PlayerMoney < item.CriteriaValue)
                {
                    return false;
                }
            }
            else if (item.CriteriaType == EventCriteria.RosterSize)
            {
                if (ProgressManager.instance.HowManyCharactersAreInPlayerTeamOrRoster() < item.CriteriaValue)
                {
                    return false;
                }
            }
            else if (item.CriteriaType == EventCriteria.EquippedItem_Any)
            {
                if (ProgressManager.instance.HowManyEquippedItemsTeamHas() < item.CriteriaValue)
                {
                    return false;
                }
            }
        }
        
        return true;
    }

    /// <summary>
    /// Sets the ambience volume from the stored preferences. Mute forces zero, and otherwise the
    /// volume is music volume times master volume.
    /// </summary>
    public void UpdateEventAmbianceVolume()
    {
        if (PlayerPreferences.instance.LatestMuteSetting)
        {
            EventAmbience.volume = 0f;
            return;
        }
        
        EventAmbience.volume = (PlayerPreferences.instance.LatestMusicVolume * PlayerPreferences.instance.LatestMasterVolume);
    }

    #region Coroutines
    /// <summary>
    /// Waits, then starts the details fade and keeps its handle. ClearVisualsAfterChoice only stops
    /// a fade it holds a handle for.
    /// </summary>
    private IEnumerator DelayedFadeInDetails(float delay)
    {
        yield return new WaitForSeconds(delay);
        ActiveEventDetailsFade = StartCoroutine(FadeInObject(EventDetailsAlpha));
    }
    #endregion
    
    #region OptionChoosing
    /// <summary>
    /// Clears the page before an outcome is drawn. A running details fade is stopped and both
    /// groups are forced fully visible, so the outcome never appears half faded. Every text label
    /// and object slot is hidden, so the outcome code can re-show only what it uses.
    /// </summary>
    private void ClearVisualsAfterChoice()
    {
        // The handle is null once a fade finishes or before the delayed start, so the alpha is
        // forced only while a tracked fade is mid-way.
        if (ActiveEventDetailsFade != null)
        {
            StopCoroutine(ActiveEventDetailsFade);
            EventContainerAlpha.alpha = 1;
            EventDetailsAlpha.alpha = 1;
        }
    
        foreach (var item in TextChoicePrefabs)
        {
            item.gameObject.SetActive(false);
        }
        
        foreach (var item in ObjectChoicePrefabs)
        {
            item.gameObject.SetActive(false);
            item.ResetMaterialColor();
        }

        ObjectChoiceSection.gameObject.SetActive(false);
        TextChoiceSection.gameObject.SetActive(false);
    }
    
    /// <summary>
    /// Ends the event. The saved active-event marker, the current event and the chosen character,
    /// item and perk are all cleared before saving, so a reload does not reopen a finished event.
    /// This must run after any code that still reads CurrentActiveEvent or the chosen targets.
    /// </summary>
    private void ShowLeaveButton()
    {
        ProgressManager.instance.CurrentEventNode_ActiveEvent = 0; // reset in case player leaves event
        CurrentActiveEvent = null;
        CurrentlyChosenCharacter = null;
        CurrentlyChosenItem = null;
        CurrentlyChosenPerk = null;
        
        // save it
        SaveManager.instance.SaveGame();
        
        LeaveButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// Hides the popup and restores the map. The ambience fades out over one second and stops when
    /// the fade completes, main music returns to the foreground, the container is hidden and not
    /// interactable, and the dimming is removed.
    /// </summary>
    public void CloseEvent()
    {
        AudioManager.instance.PlayEffect("MapEvent_Close");

        // The Stop call waits for the tween, so the clip does not cut off mid-fade.
        EventAmbience.DOFade(0f, 1f).OnComplete(() => { EventAmbience.Stop(); });
        AudioManager.instance.ToggleMusicToBackground(false, true);
        
        EventContainerAlpha.alpha = 0;
        EventContainerAlpha.interactable = false;
        EventContainerAlpha.gameObject.SetActive(false);
        MapSceneManager.instance.UpdateTravelingTeamVisualization();

        DimmingCanvas.instance.AdjustBackgroundDimness(0f);
    }

    /// <summary>
    /// Handles a click on an object slot. A price is charged first, and the click is refused if the
    /// player can't pay. Then the slot's content is granted: an item to the inventory, a character
    /// to team or roster, or a perk to the chosen character. GoldGain slots pay SpecialNumber.
    /// Unlike text choices, the event's interactions are not run here. The outcome text is then
    /// shown under "EVENT/EVENT_&lt;ID&gt;_choice_&lt;slot&gt;_outcome".
    /// </summary>
    public void ChooseThisObjectOption(MapEventObjectChoice choice)
    {
        // The price is recomputed from the slot's current content, so a dynamic price matches what
        // ShowEvent displayed for the same item or character.
        int choicePrice = DoesThisObjectOptionHavePrice(choice);
        if (choicePrice > 0)
        {
            if (!ProgressManager.instance.CanPlayerAfford(choicePrice))
            {
                ErrorMessaging.instance.ShowErrorMessage(Camera.main.WorldToScreenPoint(this.transform.position), LocalizationManager.GetTranslation("UI.ERROR/NotEnoughGold"));
                return;
            }
            
            choice.SetPriceForOption(0); // set the number back to zero, so that player does not find out how much price was removed
            ProgressManager.instance.AdjustPlayerGold( -choicePrice);
            AudioManager.instance.PlayEffect("Buy");
        }
        

        // Item, character and perk are checked in that order, and only the first one the slot
        // holds is granted.
        if (choice.ContainsItem != null)
        {
            if (ProgressManager.instance.DoesPlayerHaveRoomForItem())
            {
                ProgressManager.instance.AddToInventory(choice.ContainsItem);
            }
            else
            {
                // With no room, the slot becomes a GoldGain slot worth the item's InternalValue
                // times SellPriceMultiplier. The GoldGain check below then pays it out.
                choice.CurrentType = EventInteractions.GoldGain;
                choice.InitializeWithGold(Mathf.RoundToInt(choice.ContainsItem.InternalValue * GlobalVariables.SellPriceMultiplier));
            }
        } 
        else if (choice.ContainsCharacter != null)
        {
            if (ProgressManager.instance.DoesPlayerHaveRoomForUnit())
            {
                ProgressManager.instance.AddToTeamOrRoster(choice.ContainsCharacter);
            }
            else
            {
                // if absolutely no room, the player gets half of the value of this unit as gold instead
                choice.CurrentType = EventInteractions.GoldGain;
                choice.InitializeWithGold(Mathf.RoundToInt(choice.ContainsCharacter.CharacterValue * 0.5f));
            }
        } 
        else if (choice.ContainsPerk != null)
        {
            // assign the perk to the chosen character 
            CurrentlyChosenPerk = choice.ContainsPerk;
            // A perk the character already owns is not added again. When the character is at the
            // cap, a random existing perk is removed first to make room.
            if (!CurrentlyChosenCharacter.Perks.Contains(choice.ContainsPerk))
            {
                if (CurrentlyChosenCharacter.Perks.Count >= GlobalVariables.MaxPerks)
                {
                    CurrentlyChosenCharacter.RemoveRandomPerk();
                }

                CurrentlyChosenCharacter.GainPerk(choice.ContainsPerk);
            }
        }
        
        // This covers slots set up as gold in ShowEvent and slots just converted from an item or a
        // character that didn't fit.
        if (choice.CurrentType == EventInteractions.GoldGain)
        {
            ProgressManager.instance.AdjustPlayerGold(choice.SpecialNumber);
        }
        
        AudioManager.instance.PlayEffect("MapEvent_PickChoise");
        TooltipManager.instance.ForceCloseAllTooltips();
        
        ClearVisualsAfterChoice();
        
        // The outcome term uses the slot's choice number. For example, event 120 slot 11 reads
        // "EVENT/EVENT_120_choice_11_outcome", plus the numbered follow-on terms.
        string description = GetFullLocalizedEventDescriptionForThisSection("EVENT/EVENT_" + CurrentActiveEvent.ID + "_choice_" + choice.ChoiceID + "_outcome");
        EventPageMainText.SetText(description);
        
        // The picked slot is shown again, after ClearVisualsAfterChoice hid it, as a record of
        // what was taken. It can no longer be clicked.
        choice.gameObject.SetActive(true);
        choice.ToggleChoosability(false);

        // if there is a character with the perk, highlight
        if (choice.ContainsPerk != null)
        {
            // After a perk pick, any slot showing the chosen character is also re-shown, so the
            // perk and its new owner appear together.
            foreach (var item in ObjectChoicePrefabs)
            {
                if (item.ContainsCharacter == CurrentlyChosenCharacter)
                {
                    item.gameObject.SetActive(true);
                }
            }
        }

        ObjectChoiceSection.gameObject.SetActive(true);
        
        ShowLeaveButton();
        
        LayoutRebuilder.ForceRebuildLayoutImmediate(DetailsParentRectangle);
    }

    /// <summary>
    /// Handles a click on text choice N. The price is charged, the outcome text is shown, and every
    /// interaction on the event whose ChoiceNumber equals N runs in list order. Each effect is
    /// drawn into the object slots from index 0. StartNewEvent replaces the page with another event
    /// instead of ending it, and any other outcome ends with the leave button.
    /// </summary>
    public void ChooseThisTextOption(MapEventTextChoice choice)
    {
        int choicePrice = DoesThisTextOptionHavePrice(choice.ChoiceID);
        if (choicePrice > 0)
        {
            if (!ProgressManager.instance.CanPlayerAfford(choicePrice))
            {
                ErrorMessaging.instance.ShowErrorMessage(Camera.main.WorldToScreenPoint(this.transform.position), LocalizationManager.GetTranslation("UI.ERROR/NotEnoughGold"));
                return;
            }
            
            AudioManager.instance.PlayEffect("Buy");
            ProgressManager.instance.AdjustPlayerGold( -choicePrice);
        }

        // just sound effect
        AudioManager.instance.PlayEffect("MapEvent_PickChoise");
        
        // Clearing comes before the outcome text and effects, since those re-show only the object
        // slots they fill.
        ClearVisualsAfterChoice();

        string description = GetFullLocalizedEventDescriptionForThisSection("EVENT/EVENT_" + CurrentActiveEvent.ID + "_choice_" + choice.ChoiceID + "_outcome");
        EventPageMainText.SetText(description);
        
        // execute those consequences
        // go through every interaction on the current active event, check which ones affect this choice ID, then execute them
        
        bool leaveSlotVisible = true;
        // Index of the next free object slot for displaying outcomes. It goes up only through
        // ShowOutcomeInObjectSlot.
        int rewardsVisualized = 0;

        // These lists stop the same character or item from getting a second picture slot within
        // one choice.
        List<Character> CharactersVisualized = new List<Character>();
        List<Item> ItemsVisualized = new List<Item>();
        
        // Finishes the slot at rewardsVisualized: it sets the type, shows it, makes it
        // non-choosable, clears any price and moves the index on. The caller fills the content
        // beforehand. When UseGeneralTooltip is given, the slot instead shows a polarity icon with
        // that interaction's tooltip. When all slots are used, it warns and returns without
        // advancing.
        void ShowOutcomeInObjectSlot(EventInteractions type, MapEventInteractionsForChoice UseGeneralTooltip)
        {
            // The ?. on ElementAtOrDefault at the call sites skips filling a slot past the end.
            // This check then keeps the index from moving past the pool.
            if (ObjectChoicePrefabs.Count == rewardsVisualized)
            {
                Debug.LogWarning("RAN OUT OF REWARD OBJECT SLOTS IN EVENT");
                return;
            }
            
            ObjectChoicePrefabs[rewardsVisualized].CurrentType = type;
            ObjectChoicePrefabs[rewardsVisualized].gameObject.SetActive(true); // amke sure the object is visible
            ObjectChoicePrefabs[rewardsVisualized].ToggleChoosability(false); // toggle off all buyable and tooltip features
            ObjectChoicePrefabs[rewardsVisualized].SetPriceForOption(0); // remove price if there is any

            // Interactions passed here draw a generic positive, negative or neutral icon rather
            // than an item or portrait. For example, a stat boost on the chosen character uses one
            // slot for the portrait and the next slot for this icon.
            if (UseGeneralTooltip != null)
            {
                ObjectChoicePrefabs[rewardsVisualized].InitializeThisSlotForGeneralOutcome(GetSpriteForPolarity(UseGeneralTooltip.Polarity), GetTooltipForThisInteraction(UseGeneralTooltip));
            }
            
            ObjectChoiceSection.gameObject.SetActive(true);
            rewardsVisualized++;
        }

        // Adds a portrait slot for a character the first time it is affected. A second effect on
        // the same character adds only its own outcome icon.
        void VisualizeEffectedCharacter(Character character)
        {
            if (CharactersVisualized.Contains(character))
            {
                return; // only one portrait per character; repeating the same portrait would be useless
            }
            
            CharactersVisualized.Add(character);
            ObjectChoicePrefabs.ElementAtOrDefault(rewardsVisualized)?.InitializeThisChoice(null, character);
            ShowOutcomeInObjectSlot(EventInteractions.None, null);
        } 
        
        // Item counterpart of VisualizeEffectedCharacter, used by the item stat cases so a repeat
        // effect on the same item adds no second item icon.
        void VisualizeEffectedItem(Item item)
        {
            if (ItemsVisualized.Contains(item))
            {
                return; // only one item icon per item is shown; showing it a second time would be useless
            }
            
            ItemsVisualized.Add(item);
            ObjectChoicePrefabs.ElementAtOrDefault(rewardsVisualized)?.InitializeThisChoice(item);
            ShowOutcomeInObjectSlot(EventInteractions.None, null);
        }

        // Maps an interaction's polarity to the matching outcome icon. Anything not positive or
        // negative falls back to the neutral sprite.
        Sprite GetSpriteForPolarity(InteractionPolarity polarity)
        {
            if (polarity == InteractionPolarity.Positive)
            {
                return PositiveOutcomeSprite;
            }
            if (polarity == InteractionPolarity.Negative)
            {
                return NegativeOutcomeSprite;
            }

            return NeutralOutcomeSprite;
        }
        
        // The foreach reads the InteractionDetails list once. If StartNewEvent swaps
        // CurrentActiveEvent partway, the rest of this choice's interactions still come from the
        // old event, and they share the chosen targets and slot index with the new page.
        foreach (var eventInteraction in CurrentActiveEvent.InteractionDetails)
        {
            if (eventInteraction.ChoiceNumber == choice.ChoiceID) // check the interactions for this particular choice the player just picked
            {
                switch (eventInteraction.InteractionType)
                {
                    // Each generated-item case follows the same path. The item is created at a
                    // rarity from the secondary percentage. If the inventory is full it turns into
                    // gold at InternalValue × SellPriceMultiplier and shows as a gold slot.
                    // Otherwise it is shown in the next slot and added to the inventory.
                    case EventInteractions.CompletelyRandomItem:
                        // generate item
                        Item item = GlobalItemDatabase.instance.GetRandomInstantiatedItem(ProgressManager.instance.GetRarityBasedOnProgressionValue(eventInteraction.InteractionValue_secondary/100f), false);
                        
                        // see if the player has space for this item
                        if (!ProgressManager.instance.DoesPlayerHaveRoomForItem())
                        {
                            // if absolutely no room, give gold
                            int goldValue = Mathf.RoundToInt(item.InternalValue * GlobalVariables.SellPriceMultiplier);
                            // The gold is credited right away, since text outcomes have no later
                            // click like ChooseThisObjectOption does.
                            ObjectChoicePrefabs.ElementAtOrDefault(rewardsVisualized)?.InitializeWithGold(goldValue);
                            ProgressManager.instance.AdjustPlayerGold(goldValue);
                            ShowOutcomeInObjectSlot(EventInteractions.GoldGain, null);
                            
                            break;
                        }

                        // add the item to relevant visuals
                        ObjectChoicePrefabs.ElementAtOrDefault(rewardsVisualized)?.InitializeThisChoice(item); 

                        // add the item to player inventory
                        ProgressManager.instance.AddToInventory(item);
                        
                        ShowOutcomeInObjectSlot(eventInteraction.InteractionType, null);
                        break;
                    
                    case EventInteractions.ItemBasedOnCategory:
                        // generate item
                        Item itemBasedOnCategory = GlobalItemDatabase.instance.GetInstantiatedItemBasedOnCategory(ProgressManager.instance.GetRarityBasedOnProgressionValue(eventInteraction.InteractionValue_secondary/100f), eventInteraction.InteractionValue);
                        // see if the player has space for this item
                        if (!ProgressManager.instance.DoesPlayerHaveRoomForItem())
                        {
                            // if absolutely no room, give gold
                            int goldValue = Mathf.RoundToInt(itemBasedOnCategory.InternalValue * GlobalVariables.SellPriceMultiplier);
                            ObjectChoicePrefabs.ElementAtOrDefault(rewardsVisualized)?.InitializeWithGold(goldValue);
                            ProgressManager.instance.AdjustPlayerGold(goldValue);
                            ShowOutcomeInObjectSlot(EventInteractions.GoldGain, null);
                            break;
                        }

                        // add item to relevant visuals
                        ObjectChoicePrefabs.ElementAtOrDefault(rewardsVisualized)?.InitializeThisChoice(itemBasedOnCategory); 
                        
                        // add the item to player inventory
                        ProgressManager.instance.AddToInventory(itemBasedOnCategory);
                        ShowOutcomeInObjectSlot(eventInteraction.InteractionType, null);
                        break;
                    
                    case EventInteractions.ItemBasedOnCategory_SpecificRarity:
                        // generate item
                        Item itemBasedOnCategorySpecificRarity = GlobalItemDatabase.instance.GetInstantiatedItemBasedOnCategory(ProgressManager.instance.GetRarityBasedOnFloat(eventInteraction.InteractionValue_secondary/100f), eventInteraction.InteractionValue);
                        // see if the player has space for this item
                        if (!ProgressManager.instance.DoesPlayerHaveRoomForItem())
                        {
                            // if absolutely no room, give gold
                            int goldValue = Mathf.RoundToInt(itemBasedOnCategorySpecificRarity.InternalValue * GlobalVariables.SellPriceMultiplier);
                            ObjectChoicePrefabs.ElementAtOrDefault(rewardsVisualized)?.InitializeWithGold(goldValue);
                            ProgressManager.instance.AdjustPlayerGold(goldValue);
                            ShowOutcomeInObjectSlot(EventInteractions.GoldGain, null);
                            break;
                        }

                        // add item to relevant visuals
                        ObjectChoicePrefabs.ElementAtOrDefault(rewardsVisualized)?.InitializeThisChoice(itemBasedOnCategorySpecificRarity); 
                        
                        // add the item to player inventory
                        ProgressManager.instance.AddToInventory(itemBasedOnCategorySpecificRarity);
                        ShowOutcomeInObjectSlot(eventInteraction.InteractionType, null);
                        break;

                    case EventInteractions.ItemBasedOnID:
                        // generate item:
                        Item itemBasedOnID = GlobalItemDatabase.instance.GetSpecificItemBasedOnID(ProgressManager.instance.GetRarityBasedOnProgressionValue(eventInteraction.InteractionValue_secondary/100f), eventInteraction.InteractionValue);
                        
                        // see if the player has space for this item
                        if (!ProgressManager.instance.DoesPlayerHaveRoomForItem())
                        {
                            // if absolutely no room, give gold
                            int goldValue = Mathf.RoundToInt(itemBasedOnID.InternalValue * GlobalVariables.SellPriceMultiplier);
                            ObjectChoicePrefabs.ElementAtOrDefault(rewardsVisualized)?.InitializeWithGold(goldValue);
                            ProgressManager.instance.AdjustPlayerGold(goldValue);
                            ShowOutcomeInObjectSlot(EventInteractions.GoldGain, null);
                            break;
                        }
                        
                        // add item to relevant visuals:
                        ObjectChoicePrefabs.ElementAtOrDefault(rewardsVisualized)?.InitializeThisChoice(itemBasedOnID);
                        
                        // add the item to player inventory:
                        ProgressManager.instance.AddToInventory(itemBasedOnID);
                        ShowOutcomeInObjectSlot(eventInteraction.InteractionType, null);
                        break;
                    
                    // Grants the item already shown in the object slot whose ChoiceID equals
                    // InteractionValue. For example, a value of 11 grants the item from the first
                    // object slot, and a full inventory turns it into gold.
                    case EventInteractions.GainItemInObjectSlot:
                        // get the item in the object slot:
                        Item itemInObjectChoice = null;
                        // Every slot is scanned with no early exit, so if several share the
                        // ChoiceID, the last one wins.
                        foreach (var item1 in ObjectChoicePrefabs)
                        {
                            if (item1.ChoiceID == eventInteraction.InteractionValue)
                            {
                                if (item1.ContainsItem == null)
                                {
                                    Debug.LogError("Chosen object slot does not contain an item!");
                                }
                                itemInObjectChoice = item1.ContainsItem;
                            }
                        }
                        
                        // see if the player has space for this item
                        if (!ProgressManager.instance.DoesPlayerHaveRoomForItem())
                        {
                            // if absolutely no room, give gold
                            int goldValue = Mathf.RoundToInt(itemInObjectChoice.InternalValue * GlobalVariables.SellPriceMultiplier);
                            ObjectChoicePrefabs.ElementAtOrDefault(rewardsVisualized)?.InitializeWithGold(goldValue); // we initialize a general object for instance
                            ProgressManager.instance.AdjustPlayerGold(goldValue);
                            ShowOutcomeInObjectSlot(EventInteractions.GoldGain, null);
                            break;
                        }

                        // add item to relevant visuals:
                        ObjectChoicePrefabs.ElementAtOrDefault(rewardsVisualized)?.InitializeThisChoice(itemInObjectChoice);
                        
                        // add the item to player inventory:
                        ProgressManager.instance.AddToInventory(itemInObjectChoice);
                        ShowOutcomeInObjectSlot(eventInteraction.InteractionType, null);
                        break;

                    // A new character built as in ShowEvent. It is set to team 0 only on the path
                    // where there is room, while the gold fallback uses CharacterValue ×
                    // SellPriceMultiplier.
                    case EventInteractions.RandomCharacter:
                        // generate random character
                        Character randomCharacter = GlobalCharacterData.instance.GetRandomInstantiatedCharacter(ProgressManager.instance.CurrentTotalProgressionValue, null);
                        randomCharacter.InitializeCharacter(false, true, true);
                        
                        // see if the player has space anywhere, for this character
                        if (!ProgressManager.instance.DoesPlayerHaveRoomForUnit())
                        {
                            // if absolutely no room, give gold
                            int goldValue = Mathf.RoundToInt(randomCharacter.CharacterValue * GlobalVariables.SellPriceMultiplier);
                            ObjectChoicePrefabs.ElementAtOrDefault(rewardsVisualized)?.InitializeWithGold(goldValue); // we initialize a general object for instance
                            ProgressManager.instance.AdjustPlayerGold(goldValue);
                            ShowOutcomeInObjectSlot(EventInteractions.GoldGain, null);
                            break;
                        }
                        
                        // give this character to player team;

                        randomCharacter.Team = 0;
                        
                        // add item to relevant visuals:
                        ObjectChoicePrefabs.ElementAtOrDefault(rewardsVisualized)?.InitializeThisChoice(null, randomCharacter);
                        
                        // add the character to player team or roster:
                        ProgressManager.instance.AddToTeamOrRoster(randomCharacter);
                        ShowOutcomeInObjectSlot(eventInteraction.InteractionType, null);
                        break;

                    // Adds CurrentlyChosenCharacter to the player, which suits a target that is
                    // not already in the player's team or roster. A full team and roster gives
                    // gold instead, at CharacterValue × SellPriceMultiplier.
                    case EventInteractions.GainChosenCharacter:
                        // see if the player has space for this character
                        if (!ProgressManager.instance.DoesPlayerHaveRoomForUnit())
                        {
                            // if absolutely no room, give gold
                            int goldValue = Mathf.RoundToInt(CurrentlyChosenCharacter.CharacterValue * GlobalVariables.SellPriceMultiplier);
                            ObjectChoicePrefabs.ElementAtOrDefault(rewardsVisualized)?.InitializeWithGold(goldValue); // we initialize a general object for instance
                            ProgressManager.instance.AdjustPlayerGold(goldValue);
                            ShowOutcomeInObjectSlot(EventInteractions.GoldGain, null);
                            break;
                        }

                        // give this character to player team;
                        CurrentlyChosenCharacter.Team = 0;
                        
                        // add item to relevant visuals:
                        ObjectChoicePrefabs.ElementAtOrDefault(rewardsVisualized)?.InitializeThisChoice(null, CurrentlyChosenCharacter);
                        
                        // add the character to player team or roster:
                        ProgressManager.instance.AddToTeamOrRoster(CurrentlyChosenCharacter);
                        ShowOutcomeInObjectSlot(eventInteraction.InteractionType, null);
                        break;
                    
                    case EventInteractions.Silent_ChooseRandomEquippedItem_Any:
                        CurrentlyChosenItem = ProgressManager.instance.GetRandomEquippedItem();
                        break;
                    
                    // A fixed gold reward, shown in a gold slot and credited at once.
                    case EventInteractions.GoldGain:
                        ObjectChoicePrefabs.ElementAtOrDefault(rewardsVisualized)?.InitializeWithGold(eventInteraction.InteractionValue);
                        
                        ProgressManager.instance.AdjustPlayerGold(eventInteraction.InteractionValue);
                        ShowOutcomeInObjectSlot(EventInteractions.GoldGain, null);
                        break;
                    
                    // The same tournament scaling as in ShowEvent: the level is clamped to 1-3.
                    // For example, 25 at level 2 pays 50.
                    case EventInteractions.GoldGainMultipliedByTournamentLevel:
                        ObjectChoicePrefabs.ElementAtOrDefault(rewardsVisualized)?.InitializeWithGold(eventInteraction.InteractionValue * Mathf.Clamp(ProgressManager.instance.CurrentTournamentLevel, 1 ,3));
                        
                        ProgressManager.instance.AdjustPlayerGold(eventInteraction.InteractionValue * Mathf.Clamp(ProgressManager.instance.CurrentTournamentLevel, 1 ,3));
                        ShowOutcomeInObjectSlot(EventInteractions.GoldGain, null);
                        break;
                    
                    // Hiding the leave button keeps the event open. ShowEvent with FirstPage false
                    // redraws the text and slots for the new event and records it as the active
                    // and completed event. The chosen character, item and perk carry over because
                    // nothing clears them.
                    case EventInteractions.StartNewEvent:
                        leaveSlotVisible = false;
                        
                        ShowEvent(eventInteraction.InteractionValue, false);
                        break;
                    
                    // Queues an event ID. The next random node prefers it in GetRandomEvent, if it
                    // is not completed and qualifies.
                    case EventInteractions.UnlockFutureEvent:
                        ProgressManager.instance.UnlockedEvents.Add(eventInteraction.InteractionValue);
                        break;

                    // The chosen-character cases share a pattern. The character is changed, its
                    // portrait slot is added once, then a polarity slot carries the interaction's
                    // tooltip. Each needs CurrentlyChosenCharacter, set by a slot, by a
                    // <CHARACTER> placeholder or by Silent_ChooseRandomTeammate listed earlier.
                    case EventInteractions.ChosenCharacter_IncreaseMainStats:
                        CurrentlyChosenCharacter.AdjustMainStatsByAmount_Special(eventInteraction.InteractionValue);
                        VisualizeEffectedCharacter(CurrentlyChosenCharacter);
                        ShowOutcomeInObjectSlot(eventInteraction.InteractionType, eventInteraction);
                        break;
                    
                    case EventInteractions.ChosenCharacter_DecreaseMainStats:
                        CurrentlyChosenCharacter.AdjustMainStatsByAmount_Special(- eventInteraction.InteractionValue);
                        VisualizeEffectedCharacter(CurrentlyChosenCharacter);
                        ShowOutcomeInObjectSlot(eventInteraction.InteractionType, eventInteraction);
                        break;

                    case EventInteractions.ChosenCharacter_RandomizeStats:
                        CurrentlyChosenCharacter.RandomizeMainStats();
                        VisualizeEffectedCharacter(CurrentlyChosenCharacter);
                        ShowOutcomeInObjectSlot(eventInteraction.InteractionType, eventInteraction);
                        break;
                    
                    case EventInteractions.ChosenCharacter_GainRandomPerk:
                        CurrentlyChosenCharacter.GainCompletelyRandomPerk(true);
                        VisualizeEffectedCharacter(CurrentlyChosenCharacter);
                        ShowOutcomeInObjectSlot(eventInteraction.InteractionType, eventInteraction);
                        break;
                    
                    // Grants the perk stored as CurrentlyChosenPerk, usually set by a
                    // Visual_GenerateRandomPerk slot in ShowEvent. At the cap, one random perk is
                    // dropped first.
                    case EventInteractions.ChosenCharacter_GainChosenPerk:
                        // make sure the character has room for a new perk
                        if (CurrentlyChosenCharacter.Perks.Count == GlobalVariables.MaxPerks)
                        {
                            CurrentlyChosenCharacter.RemoveRandomPerk();
                        }
                        // add perk and visualize it
                        CurrentlyChosenCharacter.GainPerk(CurrentlyChosenPerk);
                        VisualizeEffectedCharacter(CurrentlyChosenCharacter);
                        ShowOutcomeInObjectSlot(eventInteraction.InteractionType, eventInteraction);
                        break;
                    
                    // Draws cursed perks until one the character lacks comes up, then makes room
                    // and adds it like GainChosenPerk.
                    case EventInteractions.ChosenCharacter_GainRandomNegativePerk:
                        Perk perk = null;
                        do
                        {
                            perk = GlobalPerkDatabase.instance.GetRandomCursedPerk();
                        } while (CurrentlyChosenCharacter.Perks.Contains(perk));
                        
                        // make sure the character has room for a new perk
                        if (CurrentlyChosenCharacter.Perks.Count == GlobalVariables.MaxPerks)
                        {
                            CurrentlyChosenCharacter.RemoveRandomPerk();
                        }
                        // add perk and visualize it
                        CurrentlyChosenCharacter.GainPerk(perk);
                        VisualizeEffectedCharacter(CurrentlyChosenCharacter);
                        ShowOutcomeInObjectSlot(eventInteraction.InteractionType, eventInteraction);
                        break;

                    case EventInteractions.ChosenCharacter_GainRandomSkill:
                        CurrentlyChosenCharacter.GainCompletelyRandomSkill(true);
                        VisualizeEffectedCharacter(CurrentlyChosenCharacter);
                        ShowOutcomeInObjectSlot(eventInteraction.InteractionType, eventInteraction);
                        break;
                    
                    case EventInteractions.ChosenCharacter_RandomizeSkills:
                        CurrentlyChosenCharacter.RandomizeSkills();
                        VisualizeEffectedCharacter(CurrentlyChosenCharacter);
                        ShowOutcomeInObjectSlot(eventInteraction.InteractionType, eventInteraction);
                        break;

                    case EventInteractions.ChosenCharacter_ForgetRandomSkill:
                        CurrentlyChosenCharacter.RemoveRandomSkill();
                        VisualizeEffectedCharacter(CurrentlyChosenCharacter);
                        ShowOutcomeInObjectSlot(eventInteraction.InteractionType, eventInteraction);
                        break;
                    
                    case EventInteractions.ChosenCharacter_ForgetAllSkills:
                        CurrentlyChosenCharacter.Skills.Clear();
                        VisualizeEffectedCharacter(CurrentlyChosenCharacter);
                        ShowOutcomeInObjectSlot(eventInteraction.InteractionType, eventInteraction);
                        break;
                        
                    // Grants the perk shown in the slot whose ChoiceID equals InteractionValue,
                    // and the last matching slot wins. The portrait slot comes first and the perk
                    // icon goes into the following slot.
                    case EventInteractions.GainPerkInObjectSlot:
                        Perk perkInObjectChoice = null;
                        foreach (var item1 in ObjectChoicePrefabs)
                        {
                            if (item1.ChoiceID == eventInteraction.InteractionValue)
                            {
                                if (item1.ContainsPerk == null)
                                {
                                    Debug.LogError("Chosen object slot does not contain a perk!");
                                }
                                perkInObjectChoice = item1.ContainsPerk;
                            }
                        }
                        
                        // The portrait call moves rewardsVisualized on, so the ElementAtOrDefault
                        // below fills the next slot with the perk before ShowOutcomeInObjectSlot
                        // finishes it.
                        VisualizeEffectedCharacter(CurrentlyChosenCharacter);
                        ObjectChoicePrefabs.ElementAtOrDefault(rewardsVisualized)?.InitializeThisChoice(null, null, perkInObjectChoice); // we initialize a general object for instance
                        
                        // gain the thing 
                        // make sure the character has room for a new perk
                        if (CurrentlyChosenCharacter.Perks.Count == GlobalVariables.MaxPerks)
                        {
                            CurrentlyChosenCharacter.RemoveRandomPerk();
                        }
                        // add perk and visualize it
                        CurrentlyChosenCharacter.GainPerk(perkInObjectChoice);
                        ShowOutcomeInObjectSlot(eventInteraction.InteractionType, null);
                        break;
                    
                    case EventInteractions.ChosenCharacter_GainXP:
                        CurrentlyChosenCharacter.GainXP(eventInteraction.InteractionValue);

                        VisualizeEffectedCharacter(CurrentlyChosenCharacter);
                        ShowOutcomeInObjectSlot(eventInteraction.InteractionType, eventInteraction);
                        break;
                    
                    // Team-wide effects draw only the polarity slot and add no portraits.
                    case EventInteractions.XPToWholeTeam:
                        ProgressManager.instance.GiveXPToWholeTeam(eventInteraction.InteractionValue);
                        
                        ShowOutcomeInObjectSlot(eventInteraction.InteractionType, eventInteraction);
                        break;
                    
                    // InteractionValue_secondary picks the stat by index and InteractionValue is
                    // the amount. Secondary stats are recomputed for each member right after the
                    // change.
                    case EventInteractions.Team_IncreaseStat:
                        // increase this stat for all team members
                        foreach (var item1 in ProgressManager.instance.PlayerTeam)
                        {
                            if (item1)
                            {
                                item1.MapEventIncreaseStat(GlobalMiscInfo.instance.GetStatTypeByIndex(eventInteraction.InteractionValue_secondary), eventInteraction.InteractionValue);
                                item1.UpdateSecondaryStats();
                            }
                        }
                        
                        ShowOutcomeInObjectSlot(eventInteraction.InteractionType, eventInteraction);
                        break;
                    
                    // The portrait is added before the change here. The slot refers to the
                    // character, so it shows whatever state the slot reads when it is drawn.
                    case EventInteractions.ChosenCharacter_IncreaseStat:
                        VisualizeEffectedCharacter(CurrentlyChosenCharacter);

                        CurrentlyChosenCharacter.MapEventIncreaseStat(GlobalMiscInfo.instance.GetStatTypeByIndex(eventInteraction.InteractionValue_secondary), eventInteraction.InteractionValue);
                        CurrentlyChosenCharacter.UpdateSecondaryStats();

                        ShowOutcomeInObjectSlot(eventInteraction.InteractionType, eventInteraction);
                        break;
                    
                    // A decrease reuses the increase call with the amount negated. For example, 3
                    // becomes -3.
                    case EventInteractions.ChosenCharacter_DecreaseStat:
                        VisualizeEffectedCharacter(CurrentlyChosenCharacter);

                        CurrentlyChosenCharacter.MapEventIncreaseStat(GlobalMiscInfo.instance.GetStatTypeByIndex(eventInteraction.InteractionValue_secondary), -eventInteraction.InteractionValue);
                        CurrentlyChosenCharacter.UpdateSecondaryStats();

                        ShowOutcomeInObjectSlot(eventInteraction.InteractionType, eventInteraction);
                        break;
                    
                    // Without a prior item pick, a random equipped item is chosen and kept, so
                    // later item interactions in the same choice hit the same item. Team equipment
                    // effects are rechecked so the change reaches whoever wears it.
                    case EventInteractions.Item_IncreaseStat:
                        if (CurrentlyChosenItem == null)
                        {
                            CurrentlyChosenItem = ProgressManager.instance.GetRandomEquippedItem();
                        }
                        CurrentlyChosenItem.IncreaseStat(GlobalMiscInfo.instance.GetStatTypeByIndex(eventInteraction.InteractionValue_secondary), eventInteraction.InteractionValue);
                        ProgressManager.instance.RecheckPlayerTeamEquipmentEffects();
                        
                        VisualizeEffectedItem(CurrentlyChosenItem);
                        ShowOutcomeInObjectSlot(eventInteraction.InteractionType, eventInteraction);
                        break;

                    case EventInteractions.Item_IncreaseRandomMainStat:
                        if (CurrentlyChosenItem == null)
                        {
                            CurrentlyChosenItem = ProgressManager.instance.GetRandomEquippedItem();
                        }
                        // Random.Range with int bounds returns 0 to 3, so one of the first four
                        // stat indices is raised.
                        CurrentlyChosenItem.IncreaseStat(GlobalMiscInfo.instance.GetStatTypeByIndex(Random.Range(0,4)), eventInteraction.InteractionValue);
                        ProgressManager.instance.RecheckPlayerTeamEquipmentEffects();
                        
                        VisualizeEffectedItem(CurrentlyChosenItem);
                        ShowOutcomeInObjectSlot(eventInteraction.InteractionType, eventInteraction);
                        break;

                    // Takes the racial skill of a freshly generated character of the same race and
                    // gives the chosen character its own instance of it.
                    case EventInteractions.ChosenCharacter_ReplaceRacial:
                        CurrentlyChosenCharacter.RacialSkill = Instantiate(GlobalCharacterData.instance.GetRandomInstantiatedCharacter(new List<int> {CurrentlyChosenCharacter.Race}).RacialSkill);
                        VisualizeEffectedCharacter(CurrentlyChosenCharacter);
                        ShowOutcomeInObjectSlot(eventInteraction.InteractionType, eventInteraction);
                        break;

                    // Copies the chosen character's racial skill to every other team member. Each
                    // gets a separate Instantiate copy and a portrait, while the chosen character
                    // keeps theirs.
                    case EventInteractions.Team_ReplaceRacial_ChosenCharacter:
                        Skill someRacialSkill = CurrentlyChosenCharacter.RacialSkill;
                        foreach (var item1 in ProgressManager.instance.PlayerTeam)
                        {
                            if (item1 && item1 != CurrentlyChosenCharacter)
                            {
                                item1.RacialSkill = Instantiate(someRacialSkill);
                                VisualizeEffectedCharacter(item1);
                            }
                        }
                        ShowOutcomeInObjectSlot(eventInteraction.InteractionType, eventInteraction);
                        break;

                    // When the character has 4 skills, a random one is removed first, so the
                    // racial skill from a generated same-race character can be learned into the
                    // freed slot.
                    case EventInteractions.ChosenCharacter_GainRacialSkillAsNormalSkill:
                        // lose a random skill to prepare a slot
                        if (CurrentlyChosenCharacter.Skills.Count == 4)
                        {
                            CurrentlyChosenCharacter.RemoveRandomSkill();
                        }
                        CurrentlyChosenCharacter.TryToLearnThisSkill(Instantiate(GlobalCharacterData.instance.GetRandomInstantiatedCharacter(new List<int> {CurrentlyChosenCharacter.Race}).RacialSkill), true);
                        VisualizeEffectedCharacter(CurrentlyChosenCharacter);
                        ShowOutcomeInObjectSlot(eventInteraction.InteractionType, eventInteraction);

                        break;
                    
                    // Next-fight cases only queue a FightStartEffect with the value and polarity
                    // in ProgressManager, and each draws a polarity slot. Nothing changes until
                    // the next fight reads the queue.
                    case EventInteractions.NextFight_RandomUnit_LessHP:
                        ProgressManager.instance.NextFightEffects.Add(new FightStartEffect(FightStartEffecType.RandomUnit_LessHP, eventInteraction.InteractionValue, eventInteraction.Polarity));
                        ShowOutcomeInObjectSlot(eventInteraction.InteractionType, eventInteraction);
                        break;
                    
                    case EventInteractions.NextFight_RandomEnemy_LessHP:
                        ProgressManager.instance.NextFightEffects.Add(new FightStartEffect(FightStartEffecType.RandomEnemy_LessHP, eventInteraction.InteractionValue, eventInteraction.Polarity));
                        ShowOutcomeInObjectSlot(eventInteraction.InteractionType, eventInteraction);
                        break;
                    
                    case EventInteractions.NextFight_RandomUnit_Debuff:
                        ProgressManager.instance.NextFightEffects.Add(new FightStartEffect(FightStartEffecType.RandomUnit_Debuff, eventInteraction.InteractionValue, eventInteraction.Polarity));
                        ShowOutcomeInObjectSlot(eventInteraction.InteractionType, eventInteraction);
                        break;
                    
                    case EventInteractions.NextFight_Team_LessHP:
                        ProgressManager.instance.NextFightEffects.Add(new FightStartEffect(FightStartEffecType.Team_LessHP, eventInteraction.InteractionValue, eventInteraction.Polarity));
                        ShowOutcomeInObjectSlot(eventInteraction.InteractionType, eventInteraction);
                        break;
                    
                    case EventInteractions.NextFight_Team_Debuff:
                        ProgressManager.instance.NextFightEffects.Add(new FightStartEffect(FightStartEffecType.Team_Debuff, eventInteraction.InteractionValue, eventInteraction.Polarity));
                        ShowOutcomeInObjectSlot(eventInteraction.InteractionType, eventInteraction);
                        break;
                    
                    case EventInteractions.NextFight_RandomUnit_Buff:
                        ProgressManager.instance.NextFightEffects.Add(new FightStartEffect(FightStartEffecType.RandomUnit_Buff, eventInteraction.InteractionValue, eventInteraction.Polarity));
                        ShowOutcomeInObjectSlot(eventInteraction.InteractionType, eventInteraction);
                        break;
                    
                    case EventInteractions.NextFight_Team_Buff:
                        ProgressManager.instance.NextFightEffects.Add(new FightStartEffect(FightStartEffecType.Team_Buff, eventInteraction.InteractionValue, eventInteraction.Polarity));
                        ShowOutcomeInObjectSlot(eventInteraction.InteractionType, eventInteraction);
                        break;
                    
                    case EventInteractions.NextFight_EnemyTeam_Buff:
                        ProgressManager.instance.NextFightEffects.Add(new FightStartEffect(FightStartEffecType.EnemyTeam_Buff, eventInteraction.InteractionValue, eventInteraction.Polarity));
                        ShowOutcomeInObjectSlot(eventInteraction.InteractionType, eventInteraction);
                        break;
                    
                    case EventInteractions.NextFight_EnemyTeam_Debuff:
                        ProgressManager.instance.NextFightEffects.Add(new FightStartEffect(FightStartEffecType.EnemyTeam_Debuff, eventInteraction.InteractionValue, eventInteraction.Polarity));
                        ShowOutcomeInObjectSlot(eventInteraction.InteractionType, eventInteraction);
                        break;
                    
                    case EventInteractions.NextFight_Reward_Increase:
                        ProgressManager.instance.NextFightEffects.Add(new FightStartEffect(FightStartEffecType.Reward_Increase, eventInteraction.InteractionValue, eventInteraction.Polarity));
                        ShowOutcomeInObjectSlot(eventInteraction.InteractionType, eventInteraction);
                        break;
                    
                    // Besides the queued effect, the running enemy stat bonus goes up or down by
                    // the same value, so several events in a row add together until cleared.
                    case EventInteractions.NextFight_EnemyTeam_StatsIncreased:
                        ProgressManager.instance.NextFightEffects.Add(new FightStartEffect(FightStartEffecType.EnemyTeam_StatsIncreased, eventInteraction.InteractionValue, eventInteraction.Polarity));
                        ProgressManager.instance.CurrentFightEnemyBonusToMainStats += eventInteraction.InteractionValue;
                        ShowOutcomeInObjectSlot(eventInteraction.InteractionType, eventInteraction);
                        break;
                    
                    case EventInteractions.NextFight_EnemyTeam_StatsDecreased:
                        ProgressManager.instance.NextFightEffects.Add(new FightStartEffect(FightStartEffecType.EnemyTeam_StatsDecreased, eventInteraction.InteractionValue, eventInteraction.Polarity));
                        ProgressManager.instance.CurrentFightEnemyBonusToMainStats -= eventInteraction.InteractionValue;
                        ShowOutcomeInObjectSlot(eventInteraction.InteractionType, eventInteraction);
                        break;
                    
                    // The extra-unit count adds up the same way. The clone and specific cases add
                    // one unit each and record it as an effect of 1.
                    case EventInteractions.NextFight_EnemyTeam_ExtraUnits:
                        ProgressManager.instance.NextFightEffects.Add(new FightStartEffect(FightStartEffecType.EnemyTeam_ExtraUnits, eventInteraction.InteractionValue, eventInteraction.Polarity));
                        ProgressManager.instance.CurrentFightEnemyBonusUnits += eventInteraction.InteractionValue;
                        ShowOutcomeInObjectSlot(eventInteraction.InteractionType, eventInteraction);
                        break;

                    // A copy of the chosen character is made for the enemy side: team 1, marked as
                    // a clone, with the current AI difficulty. It is queued in
                    // CurrentFightSpecificExtraUnits and shown as a portrait.
                    case EventInteractions.NextFight_EnemyTeam_ExtraUnit_Clone:
                        ProgressManager.instance.NextFightEffects.Add(new FightStartEffect(FightStartEffecType.EnemyTeam_ExtraUnits, 1, eventInteraction.Polarity));
                        Character newClone = Instantiate(CurrentlyChosenCharacter);
                        newClone.ReInstantiateCharacterEquipmentAndSkills();
                        newClone.Clone = true;
                        newClone.Team = 1;
                        newClone.AIDifficulty = ProgressManager.instance.GetAIDifficultyValue();
                        ProgressManager.instance.CurrentFightSpecificExtraUnits.Add(newClone);
                        
                        VisualizeEffectedCharacter(newClone);
                        ShowOutcomeInObjectSlot(eventInteraction.InteractionType, eventInteraction);
                        break;

                    // A special character from the special ID in InteractionValue. Its rarity is
                    // updated, it is put on team 1 and initialized before being queued as a
                    // specific enemy.
                    case EventInteractions.NextFight_EnemyTeam_ExtraUnit_Specific:
                        ProgressManager.instance.NextFightEffects.Add(new FightStartEffect(FightStartEffecType.EnemyTeam_ExtraUnits, 1, eventInteraction.Polarity));
                        
                        Character newSpecific = Instantiate(GlobalCharacterData.instance.GetSpecialCharacterBySpecialID(eventInteraction.InteractionValue));
                        newSpecific.UpdateCharacterRarity();
                        newSpecific.Team = 1;
                        newSpecific.InitializeCharacter(true, false, true);
                        ProgressManager.instance.CurrentFightSpecificExtraUnits.Add(newSpecific);
                        
                        VisualizeEffectedCharacter(newSpecific);
                        ShowOutcomeInObjectSlot(eventInteraction.InteractionType, eventInteraction);
                        break;
                    
                    case EventInteractions.NextFight_FriendlyGoblins:
                        ProgressManager.instance.NextFightEffects.Add(new FightStartEffect(FightStartEffecType.FriendlyGoblins, eventInteraction.InteractionValue, eventInteraction.Polarity));
                        ShowOutcomeInObjectSlot(eventInteraction.InteractionType, eventInteraction);
                        break;
                    
                    case EventInteractions.NextFight_HostileGoblins:
                        ProgressManager.instance.NextFightEffects.Add(new FightStartEffect(FightStartEffecType.HostileGoblins, eventInteraction.InteractionValue, eventInteraction.Polarity));
                        ShowOutcomeInObjectSlot(eventInteraction.InteractionType, eventInteraction);
                        break;
                    
                    case EventInteractions.NextFight_HostileSkeletons:
                        ProgressManager.instance.NextFightEffects.Add(new FightStartEffect(FightStartEffecType.HostileSkeletons, eventInteraction.InteractionValue, eventInteraction.Polarity));
                        ShowOutcomeInObjectSlot(eventInteraction.InteractionType, eventInteraction);
                        break;
                    
                    case EventInteractions.NextFight_HostileCultists:
                        ProgressManager.instance.NextFightEffects.Add(new FightStartEffect(FightStartEffecType.HostileCultists, eventInteraction.InteractionValue, eventInteraction.Polarity));
                        ShowOutcomeInObjectSlot(eventInteraction.InteractionType, eventInteraction);
                        break;
                    
                    case EventInteractions.NextFight_HostileOrcs:
                        ProgressManager.instance.NextFightEffects.Add(new FightStartEffect(FightStartEffecType.HostileOrcs, eventInteraction.InteractionValue, eventInteraction.Polarity));
                        ShowOutcomeInObjectSlot(eventInteraction.InteractionType, eventInteraction);
                        break;
                    
                    // Picks the target without showing it. Interactions listed after this one in
                    // the same choice use the new character.
                    case EventInteractions.Silent_ChooseRandomTeammate:
                        CurrentlyChosenCharacter = GetRandomCharacterFromTeam();
                        break;
                    
                    case EventInteractions.TECHNICAL_MakeSureChosenCharacterHasRoomForTwoPerks:
                        // n is worked out once, and i runs from 0 to n inclusive, so Count + 2 -
                        // cap perks are removed, leaving two free slots. For example, with a cap
                        // of 4 and 4 perks, n = 1 and two perks go. With 2 perks, n = -1 and none
                        // go.
                        for (int i = 0, n = CurrentlyChosenCharacter.Perks.Count + 1 - GlobalVariables.MaxPerks; i <= n; i++)
                        {
                            CurrentlyChosenCharacter.RemoveRandomPerk();
                        }
                        break;
                    
                    // Resets all four next-fight stores together: queued effects, specific extra
                    // units, the bonus unit count and the enemy stat bonus.
                    case EventInteractions.ClearFightEffects:
                        ProgressManager.instance.NextFightEffects.Clear();
                        ProgressManager.instance.CurrentFightSpecificExtraUnits.Clear();
                        ProgressManager.instance.CurrentFightEnemyBonusUnits = 0;
                        ProgressManager.instance.CurrentFightEnemyBonusToMainStats = 0;
                        break;
                }
            }
        }
        
        // Tooltips opened on the old choices are closed, since the slots behind them now show
        // outcomes.
        TooltipManager.instance.ForceCloseAllTooltips();
        
        // False only when StartNewEvent ran, so the chained event's own choices take over. In that
        // case the game is not saved and the chosen targets are not cleared.
        if (leaveSlotVisible)
        {
            ShowLeaveButton();
        }
        LayoutRebuilder.ForceRebuildLayoutImmediate(DetailsParentRectangle);
    }
    
    #endregion

    #region Tooltips
    /// <summary>
    /// Builds the tooltip for a choice number from each of its interactions marked Tooltippable,
    /// one line each in list order. The result is wrapped at 90% size, and an empty string comes
    /// back when no line was added.
    /// </summary>
    public string GetTooltipForOption(int option)
    {
        string tooltip = "";
        int linesAdded = 0;

        foreach (var interaction in CurrentActiveEvent.InteractionDetails)
        {
            // The choice number is matched the same way as in the outcome loops, so text choices
            // use 1, 2 and so on, and object slots use 11 and up.
            if (interaction.ChoiceNumber == option && interaction.Tooltippable)
            {
                if (linesAdded > 0)
                {
                    tooltip += "\n";
                }

                tooltip += GetTooltipForThisInteraction(interaction);
                linesAdded++;
            }
        }

        // The size tag is added only around real content, so an option with no lines gives an
        // empty tooltip.
        if (tooltip == "")
        {
            return tooltip;
        }

        return "<size=90%>" + tooltip + "</size>";
    }

    /// <summary>
    /// Builds one coloured tooltip line for an interaction. It finds the localization term, adds a
    /// polarity sign and colour, and fills &lt;STAT&gt;, &lt;NUMBER&gt;, &lt;CHARACTER&gt;,
    /// &lt;ITEM&gt; and &lt;PERK&gt; from the interaction and the current targets. A missing term
    /// gives an empty string. The same line serves as a choice tooltip and as the tooltip of
    /// outcome slots.
    /// </summary>
    private string GetTooltipForThisInteraction(MapEventInteractionsForChoice interaction)
    {
        // Finds the item shown in the first object slot with this choice number that holds an
        // item, or null. GainItemInObjectSlot tooltips can then name the exact item.
        Item GetItemInObjectSlot(int index)
        {
            foreach (var slot in ObjectChoicePrefabs)
            {
                if (slot.ChoiceID == index && slot.ContainsItem != null)
                {
                    return slot.ContainsItem;
                }
            }

            return null;
        }

        // Perk version of the slot lookup, used by GainPerkInObjectSlot tooltips.
        Perk GetPerkInObjectSlot(int index)
        {
            foreach (var slot in ObjectChoicePrefabs)
            {
                if (slot.ChoiceID == index && slot.ContainsPerk != null)
                {
                    return slot.ContainsPerk;
                }
            }

            return null;
        }

        string text;
        string termKey;

        // next fight effects get their own prefix and use the fight start effect terms
        if (interaction.InteractionType.ToString().Contains("NextFight"))
        {
            // Next-fight effects get a translated "next fight" prefix and read the fight-start
            // term by enum name without its prefix. For example, NextFight_Team_Buff reads
            // "FIGHT.STARTEFFECT/Team_Buff". Other interactions read "EVENT.INTERACTION/" plus the
            // enum name.
            text = "[<size=100%><color=#FFCE90>" + LocalizationManager.GetTranslation("EVENT.INTERACTION/NextFightEffect") + "</color></size>]: <EFFECT>";
            termKey = "FIGHT.STARTEFFECT/" + interaction.InteractionType.ToString().Replace("NextFight_", "");
        }
        else
        {
            text = "<EFFECT>";
            termKey = "EVENT.INTERACTION/" + interaction.InteractionType;
        }

        // An interaction type without a term gives no line at all, rather than showing a raw key.
        if (LocalizationManager.GetTermData(termKey) == null)
        {
            return "";
        }

        // The prefix opens a colour tag with a +, - or * sign. The closing tag is added on return,
        // so every line is fully coloured.
        string polarityPrefix;
        if (interaction.Polarity == InteractionPolarity.Positive)
        {
            polarityPrefix = "<color=#A4FF75>+ ";
        }
        else if (interaction.Polarity == InteractionPolarity.Negative)
        {
            polarityPrefix = "<color=#FFA7A7>- ";
        }
        else
        {
            polarityPrefix = "<color=#FFF7A8>* ";
        }

        // Types that count units get plural forms from InteractionValue, for example one skeleton
        // against three skeletons, before the text goes into the template.
        string effect = LocalizationManager.GetTranslation(termKey);
        if (interaction.InteractionType == EventInteractions.NextFight_EnemyTeam_ExtraUnits || interaction.InteractionType == EventInteractions.NextFight_HostileSkeletons ||
            interaction.InteractionType == EventInteractions.NextFight_HostileOrcs || interaction.InteractionType == EventInteractions.NextFight_HostileCultists)
        {
            effect = LocalizationManager.GetCorrectPluralizationOfThisString(effect, interaction.InteractionValue);
        }
        text = text.Replace("<EFFECT>", effect);

        // For stat interactions, the stat name is looked up through the same index mapping the
        // outcome code uses on InteractionValue_secondary.
        if (interaction.InteractionType == EventInteractions.Team_IncreaseStat || interaction.InteractionType == EventInteractions.Item_IncreaseStat ||
            interaction.InteractionType == EventInteractions.ChosenCharacter_IncreaseStat || interaction.InteractionType == EventInteractions.ChosenCharacter_DecreaseStat)
        {
            text = text.Replace("<STAT>", LocalizationManager.GetTranslation("STAT/" + GlobalMiscInfo.instance.GetStatTypeByIndex(interaction.InteractionValue_secondary)));
        }

        // Tournament-scaled gold shows the clamped amount the player would really get. For
        // example, 30 at level 4 shows 90, and other types show the raw InteractionValue.
        if (text.Contains("<NUMBER>"))
        {
            if (interaction.InteractionType == EventInteractions.GoldGainMultipliedByTournamentLevel)
            {
                text = text.Replace("<NUMBER>", (interaction.InteractionValue * Mathf.Clamp(ProgressManager.instance.CurrentTournamentLevel, 1, 3)).ToString());
            }
            else
            {
                text = text.Replace("<NUMBER>", interaction.InteractionValue.ToString());
            }
        }

        // Before a target is picked, tooltips show a generic "random character" label instead of a
        // name.
        if (text.Contains("<CHARACTER>"))
        {
            if (CurrentlyChosenCharacter)
            {
                text = text.Replace("<CHARACTER>", "[<size=100%>" + GlobalCharacterData.instance.GetUnitHTMLColor(CurrentlyChosenCharacter) + CurrentlyChosenCharacter.GetName() + "</color></size>]");
            }
            else
            {
                text = text.Replace("<CHARACTER>", "[<size=100%>" + LocalizationManager.GetTranslation("EVENT.INTERACTION/RandomCharacterTarget") + "</size>]");
            }
        }

        // GainItemInObjectSlot names the item in its target slot. Other item interactions name the
        // chosen item if one is set, or else a generic label.
        if (text.Contains("<ITEM>"))
        {
            Item targetItem = null;
            if (interaction.InteractionType == EventInteractions.GainItemInObjectSlot)
            {
                targetItem = GetItemInObjectSlot(interaction.InteractionValue);
            }
            else if (CurrentlyChosenItem)
            {
                targetItem = CurrentlyChosenItem;
            }

            if (targetItem)
            {
                text = text.Replace("<ITEM>", "[<size=100%><color=" + GlobalMiscInfo.instance.GetTextRarityColor(targetItem.ItemRarity) + ">" + targetItem.GetTranslatedName() + "</color></size>]");
            }
            else
            {
                text = text.Replace("<ITEM>", "[<size=100%>" + LocalizationManager.GetTranslation("EVENT.INTERACTION/RandomItemTarget") + "</size>]");
            }
        }

        // With no perk to name, the placeholder is simply removed and no generic label is used.
        if (text.Contains("<PERK>"))
        {
            Perk targetPerk = null;
            if (interaction.InteractionType == EventInteractions.GainPerkInObjectSlot)
            {
                targetPerk = GetPerkInObjectSlot(interaction.InteractionValue);
            }
            else if (CurrentlyChosenPerk)
            {
                targetPerk = CurrentlyChosenPerk;
            }

            if (targetPerk)
            {
                text = text.Replace("<PERK>", "[<size=100%><color=#" + targetPerk.GetPerkColor() + ">" + targetPerk.GetTranslatedName() + "</color></size>]");
            }
            else
            {
                text = text.Replace("<PERK>", "");
            }
        }

        // Closes the colour tag opened by the polarity prefix.
        return polarityPrefix + text + "</color>";
    }
    #endregion

    #region Visuals
    /// <summary>
    /// Fades a canvas group in linearly, then makes it interactable. Clearing
    /// ActiveEventDetailsFade at the end means ClearVisualsAfterChoice will not force alphas once
    /// any fade has finished, whether the container fade or the details fade.
    /// </summary>
    private IEnumerator FadeInObject(CanvasGroup obj)
    {
        // Alpha rises by deltaTime × EventFadeInSpeed each frame. For example, a speed of 2 takes
        // about half a second, and the final alpha is set to exactly 1 after the loop.
        for (float t = 0f; t < 1f; t += Time.deltaTime * GlobalVariables.EventFadeInSpeed)
        {
            obj.alpha = t;
            yield return null;
        }
        obj.alpha = 1;

        // Cleared here so ClearVisualsAfterChoice sees no running fade. Interactivity is only
        // given once the group is fully visible.
        ActiveEventDetailsFade = null;
        obj.interactable = true;
    }

    #endregion

    #region MISC

    /// <summary>
    /// Linear search of all events by ID, returning the first match or null, the same lookup
    /// GetEventBasedOnID does.
    /// </summary>
    private MapEventEntry GetSpecificEvent(int id)
    {
        foreach (var currentEvent in AllEvents)
        {
            if (id == currentEvent.ID)
            {
                return currentEvent;
            }
        }

        return null;
    }

    #endregion
}
