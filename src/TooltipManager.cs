using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using LeTai.TrueShadow;
using System.Linq;
using I2.Loc;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Singleton that owns every tooltip on screen: a pool of text tooltips that stack, one character
/// detail popup, one object detail popup and the gear comparison panel that sits on a text tooltip.
/// </summary>
public class TooltipManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake. Any later copy destroys its own game object, so scene
    /// copies of this prefab do not replace it.
    /// </summary>
    public static TooltipManager instance;
    public Canvas TooltipCanvas; // drag the Tooltip canvas into here in the inspector
    public float TooltipDefaultSize; // size of the default tooltip, set in the inspector
    public Transform TooltipsParent; // drag in tooltips-3
    public GameObject TextTooltipPrefab; //used to instantiate new textooltips if there's too many, which should never happen in normal play

    /// <summary>
    /// Pool of idle text tooltips. A tooltip is in this queue or in ActiveTooltips, never both.
    /// Dequeue throws when all ten are in use.
    /// </summary>
    public Queue<BasicTooltip> TooltipQueue = new Queue<BasicTooltip>(); // contains the 10 textooltips (instantiated in Start under tooltips-3) used in a queue. each tooltipopener keeps track of which one they're using, so you can't have a single opener use multiple tooltips.
    /// <summary>
    /// ActiveTooltips and ActiveTooltipOpeners are parallel lists. Index i of one belongs to index
    /// i of the other, and the last entry is the top of the stack. Every add or remove must touch
    /// both lists together.
    /// </summary>
    public List<BasicTooltip> ActiveTooltips = new List<BasicTooltip>(); // tooltips that are currently active on screen
    public List<ITooltipOpener> ActiveTooltipOpeners = new List<ITooltipOpener>(); // which opener instances are keeping their tooltips open

    public Vector2 TooltipRestingLocation; // where tooltips hide when dequeued
    public Vector2 PivotOfCurrentTooltip; // if the top of the stack has anchor on the left, that means it's to the left of where it was opened, so to close it all other tooltips should also close.

    public SpecialTooltips Extras;
    public bool DontShowTooltips; // used mainly to not show tooltip after closing a button that shows them
    public bool BattlefieldTooltipsDisabled; // used mainly to not show battlefield tooltips while attacking

    public CharDetailsUI CharacterTooltip; // character details tooltip, which is positioned at the character and not mouse
    public CharacterTooltip CharacterTooltipMouseCheck; // used to check if it should stay on screen or not, it's always open but instant in/transparent when not toggled
    public ITooltipOpener CharacterTooltipOpenedBy;
    public bool PreventCharacterTooltipGearIcon; // normally the Character Tooltip at the core of a multi-character tooltip has a small icon to the bottom right if it's one of your characters already in the lineup, to open their gear popup.
    private List<RectTransform> CharacterChildTooltips = new List<RectTransform>();
    private List<TextMeshProUGUI> CharacterChildTooltipTexts = new List<TextMeshProUGUI>();
    public RectTransform CharacterChildTooltipContainer; // drag in the container that holds childTooltip-0 for example

    public ObjectTooltip ObjectTooltip; // object details tooltip, which is positioned at the object and not mouse, doesn't have gear icon
    public ITooltipOpener ObjectTooltipOpenedBy;
    private List<RectTransform> ObjectChildTooltips = new List<RectTransform>();
    private List<TextMeshProUGUI> ObjectChildTooltipTexts = new List<TextMeshProUGUI>();
    public RectTransform ObjectChildTooltipContainer; // drag in the container that holds childTooltip-0 for example

    /// <summary>
    /// Only one delayed open can be pending at a time, whether it is a text, character or object
    /// tooltip. Starting any new delay cancels the pending one, whatever its kind.
    /// </summary>
    private Coroutine ActiveDelayCoroutine; // track this for battlefield tooltips. we can stop them from opening if the player got extra unhovered check
    /// <summary>
    /// Holds the arguments of the latest battlefield request, so OpenStoredTooltipIfViable can
    /// replay it later.
    /// </summary>
    private StoredTooltip StoredTooltip; // used to show the tooltip after the delay without weird data binding issues.... it's ok now

    public ComparisonTooltip CurrentActualComparisonTooltip; // the actual tooltip object we're using to show the comparison data
    public BasicTooltip ComparisonTooltip;
    private Coroutine ActiveComparisonTooltipCloseAnimation;
    public Item CurrentComparisonItem;
    public ITooltipOpener ComparisonTooltipOpenedBy;
    public int LatestUnitComparedTo;
    public int CurrentItemCategoryForComparison;
    public int CurrentAccessorySlotForComparison;

    private void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
        }
        else
        {
            instance = this;
        }
    }

    private void Start()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
        // Far off screen, so hidden pooled tooltips are parked where they cannot be seen or
        // hovered.
        TooltipRestingLocation = new Vector2(-999, -999);
        PivotOfCurrentTooltip = TooltipRestingLocation;

        int QueueSize = 10;
        // if need be, make more. However there shouldnt be a time where 1) more than 10 tooltips are showing at once, or, 2) a new tooltip opens, and there aren't any available in the queue. If that happens, raise the number!
        for (int i = 0; i < QueueSize; i++)
        {
            // Pre-build the pool under TooltipsParent. The names TextTooltip0 to TextTooltip9 only
            // help when reading the hierarchy.
            GameObject NewTooltip = Instantiate(TextTooltipPrefab, new Vector2(-999, -999), Quaternion.identity, TooltipsParent);
            NewTooltip.name = "TextTooltip" + i.ToString();
            NewTooltip.transform.localScale = new Vector3(2, 2, 1);
            BasicTooltip BT = NewTooltip.GetComponent<BasicTooltip>();
            TooltipQueue.Enqueue(BT);
        }

        // Each child of the container is one child tooltip slot. Its text is looked up under the
        // slot's first child. The list order follows the hierarchy order, and ChildDescriptions
        // are matched to slots by that index.
        foreach (Transform t in CharacterChildTooltipContainer)
        {
            CharacterChildTooltips.Add(t.GetComponent<RectTransform>());
            CharacterChildTooltipTexts.Add(t.GetChild(0).GetComponentInChildren<TextMeshProUGUI>());
        }
        foreach (Transform t in ObjectChildTooltipContainer)
        {
            ObjectChildTooltips.Add(t.GetComponent<RectTransform>());
            ObjectChildTooltipTexts.Add(t.GetChild(0).GetComponentInChildren<TextMeshProUGUI>());
        }

        TooltipDefaultSize = GlobalVariables.TooltipDefaultSize;
        // Runs after the pool is filled, because only tooltips that are in the queue at that
        // moment get the header.
        UpdateComparisonTooltipHeaders();
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // In the Battle scene the gear icon is never shown on the character tooltip. Every other
        // scene allows it again.
        if (scene.name == "Battle")
        {
            PreventCharacterTooltipGearIcon = true;
        }
        else
        {
            PreventCharacterTooltipGearIcon = false;
        }
    }

    public void DisableTooltips()
    {
        DontShowTooltips = true;
    }

    public void EnableTooltips()
    {
        DontShowTooltips = false;
    }

    #region BasicTooltips  --------------------------------------------------------------------------

    /// <summary>
    /// Opens a pooled text tooltip for Opener. Battlefield requests may be deferred. An opener that
    /// already has a tooltip open gets nothing new. Otherwise every tooltip stacked above the one
    /// that contains this opener is closed first.
    /// </summary>
    public void ShowTooltip(ITooltipOpener Opener, ITooltippable description, Vector2 position, bool ShowImage = false, float sizeMultiplier = 1, float pivotMultiplier = 1, bool UsingScreenPosition = false, bool BlockRaycast = true, bool Reverse_X_direction = false, bool OpenedFromBattlefield = false, bool ForceSkipDelays = false, List<TooltipSpecialInstructions> SpecialInstructions = null, Item ShowComparisonFor = null)
    {
        if (DontShowTooltips == true)
            return; // popups were set to not show tooltips - used to fix post-equip bug

        // The request is stored even when it is then dropped or delayed, so a later replay through
        // OpenStoredTooltipIfViable can still show it.
        if (OpenedFromBattlefield == true) // battlefield needs a delay, so if there's no hover, don't trigger tooltips
        {
            StoredTooltip = new StoredTooltip();
            StoredTooltip.FillDetailsForTextTooltip(Opener, description, position, ShowImage, sizeMultiplier, pivotMultiplier, UsingScreenPosition, BlockRaycast, Reverse_X_direction, OpenedFromBattlefield, SpecialInstructions);

            if (BattlefieldTooltipsDisabled == true) //may want a cleaner check for this later
                return;

            // A delay applies only when it is above zero, the caller did not force an immediate
            // open, and the player is not in click-to-open mode. In any other case the tooltip
            // opens right away, below.
            if(PlayerPreferences.instance.DelayForBattlefieldTooltips > 0f && ForceSkipDelays == false && PlayerPreferences.instance.BattlefieldTooltipsNeedClick == false) // only applies if preference is unset or delay is 0
            {
                if (ActiveDelayCoroutine != null)
                    StopCoroutine(ActiveDelayCoroutine);

                // The coroutine calls back into this method with ForceSkipDelays set, so it does
                // not wait a second time.
                ActiveDelayCoroutine = StartCoroutine(OpenTextTooltipWithDelay(Opener, description, position, ShowImage, sizeMultiplier, pivotMultiplier, UsingScreenPosition, BlockRaycast, Reverse_X_direction, OpenedFromBattlefield, SpecialInstructions));
                return;
            }
        }

        // One tooltip per opener. This check runs before any stack closing, so hovering the same
        // opener again leaves the stack as it is.
        foreach(ITooltipOpener CheckHideEvents in ActiveTooltipOpeners)
        {
            if (CheckHideEvents == Opener) // this opener already has a tooltip open
                return;
        }

        if (UsingScreenPosition == false) //normally we're using world position because we want the tooltip to track the position of the object or character
        {
            // World positions are converted at call time, so the tooltip follows where the object
            // is now.
            position = Camera.main.WorldToScreenPoint(position); // using some objects, like the pause buttons on the map, the poistion seems to need to be updated at the time to prevent blank tooltips, not sure.
        }

        // This must run before Dequeue. Tooltips closed here go back into the queue first, which
        // keeps the pool from running dry.
        CheckIfPreviousTooltipsNeedToBeClosed(Opener);

        BasicTooltip tooltip = TooltipQueue.Dequeue();
        // Drawn above the tooltips that are already open.
        tooltip.transform.SetAsLastSibling();

        Sprite Image = null;

        if(ShowImage == true || description.ShouldImageBeForced() == true)
        {
            Image = description.GetImage();
        }

        if(ShowComparisonFor)
        {
            // ShowComparisonTooltipIfViable fills CurrentActualComparisonTooltip, so it has to
            // point at this tooltip's panel before that call.
            CurrentActualComparisonTooltip = tooltip.ComparisonTooltip; // some demanding calculations involved, saves computation to set now
            if(ShowComparisonTooltipIfViable(Opener, ShowComparisonFor) == false)
            {
                // When no comparison is found, the field is cleared here, so the bool passed below
                // tells the tooltip to show no comparison panel.
                ShowComparisonFor = null; // turn off the feature for this opener (if it's a headgear, or there is no enhanced tooltip for some other reason)
            }
        }
        
        // Final size = default size × caller multiplier × player preference, with the preference
        // clamped to 1..2. For example, 1 × 1.5 × 3 gives 1 × 1.5 × 2 = 3.
        tooltip.ShowThisTooltip(description, position, transform.localScale, Image, TooltipDefaultSize * sizeMultiplier * Mathf.Clamp(PlayerPreferences.instance.TooltipSizeMultiplier, 1f, 2f), pivotMultiplier, Opener.ReturnOwnerObject(), Reverse_X_direction, SpecialInstructions, ShowComparisonFor ? true : false);
        ActiveTooltips.Add(tooltip);
        ActiveTooltipOpeners.Add(Opener);

        if (PlayerPreferences.instance.PlayTooltipOpenSounds)
            AudioManager.instance.PlayEffect("Tooltip_Open");
    }

    /// <summary>
    /// Replays the last stored request, but only while its opener is still hovered. ForceSkipDelays
    /// is passed as false, so a battlefield replay can start its delay again. Any exception, such
    /// as from a stored null opener, is logged and swallowed.
    /// </summary>
    public void OpenStoredTooltipIfViable()
    {
        try
        {
            if (StoredTooltip != null && StoredTooltip.Opener.IsMouseOverThis() == true) //if it's null, we didn't create a delay tooltip and were using the boolean check instead, this prevents an exception
            {
                // Character, then unit, then text. Only the first stored kind is replayed.
                if (StoredTooltip.character)
                {
                    ShowCharacterTooltip(StoredTooltip.Opener, StoredTooltip.character, StoredTooltip.position, StoredTooltip.size, StoredTooltip.ChildDescription, StoredTooltip.Reverse_X_direction, StoredTooltip.OpenedFromBattlefield, false);
                }
                else if (StoredTooltip.unit)
                {
                    ShowObjectTooltip(StoredTooltip.Opener, StoredTooltip.unit, StoredTooltip.position, StoredTooltip.size, StoredTooltip.ChildDescription, StoredTooltip.Reverse_X_direction, StoredTooltip.OpenedFromBattlefield, false);
                }
                else
                {
                    ShowTooltip(StoredTooltip.Opener, StoredTooltip.description, StoredTooltip.position, StoredTooltip.ShowImage, StoredTooltip.size, StoredTooltip.pivotMultiplier, StoredTooltip.UsingScreenPosition, StoredTooltip.BlockRaycast, StoredTooltip.Reverse_X_direction, StoredTooltip.OpenedFromBattlefield, false);
                }
            }
            else
            {
                // Nothing is hovered, so the stored request is dropped and a later replay does
                // nothing.
                StoredTooltip = null;
            }
        }
        catch { Debug.LogWarning("Issue with trying to open stored tooltip"); }
    }

    /// <summary>
    /// Waits for the player's delay, then opens the tooltip only if the opener is still hovered.
    /// The handle is cleared before opening, so a new request that arrives from inside the open
    /// does not stop a coroutine that has already finished.
    /// </summary>
    IEnumerator OpenTextTooltipWithDelay(ITooltipOpener Opener, ITooltippable description, Vector2 position, bool ShowImage = false, float sizeMultiplier = 1, float pivotMultiplier = 1, bool UsingScreenPosition = false, bool BlockRaycast = true, bool Reverse_X_direction = false, bool OpenedFromBattlefield = false, List<TooltipSpecialInstructions> SpecialInstructions = null)
    {
        yield return new WaitForSeconds(PlayerPreferences.instance.DelayForBattlefieldTooltips);
        ActiveDelayCoroutine = null;
        try
        {
            if(Opener.IsMouseOverThis() == true)
                ShowTooltip(Opener, description, position, ShowImage, sizeMultiplier, pivotMultiplier, UsingScreenPosition, BlockRaycast, Reverse_X_direction, OpenedFromBattlefield, true, SpecialInstructions); // will have already set stored tooltip
        }
        catch { Debug.LogWarning("TextTooltipDelayed aborted"); }
    }

    #endregion

    #region Character & Object Tooltips ___________________________

    IEnumerator OpenCharTooltipWithDelay(ITooltipOpener Opener, Character character, Vector2 position, float size = 1, List<ITooltippable> ChildDescriptions = null, bool Reverse_X_direction = false, bool OpenedFromBattlefield = false, List<TooltipSpecialInstructions> SpecialInstructions = null)
    {
        yield return new WaitForSeconds(PlayerPreferences.instance.DelayForBattlefieldTooltips);
        ActiveDelayCoroutine = null;
        try
        {
            if (Opener.IsMouseOverThis() == true)
                ShowCharacterTooltip(Opener, character, position, size, ChildDescriptions, Reverse_X_direction, OpenedFromBattlefield, true, SpecialInstructions); // will have already set stored tooltip
        }
        catch { Debug.LogWarning("CharTooltipDelayed aborted"); }
    }

    IEnumerator OpenObjectTooltipWithDelay(ITooltipOpener Opener, Unit unit, Vector2 position, float size = 1, List<ITooltippable> ChildDescriptions = null, bool Reverse_X_direction = false, bool OpenedFromBattlefield = false)
    {
        yield return new WaitForSeconds(PlayerPreferences.instance.DelayForBattlefieldTooltips);
        ActiveDelayCoroutine = null;
        try
        {
            if (Opener.IsMouseOverThis() == true)
                ShowObjectTooltip(Opener, unit, position, size, ChildDescriptions, Reverse_X_direction, OpenedFromBattlefield, true); // will have already set stored tooltip
        }
        catch { Debug.LogWarning("ObjectTooltipDelayed aborted"); }
    }

    /// <summary>
    /// Shows the single character detail popup beside the opener rather than at the mouse. A new
    /// call moves and refills the same popup. Battlefield delays work as they do for text tooltips.
    /// </summary>
    public void ShowCharacterTooltip(ITooltipOpener Opener, Character character, Vector2 position, float size = 1, List<ITooltippable> ChildDescriptions = null, bool Reverse_X_direction = false, bool OpenedFromBattlefield = false, bool ForceSkipDelays = false, List<TooltipSpecialInstructions> SpecialInstructions = null)
    {
        if (DontShowTooltips == true)
            return; // popups were set to not show tooltips - used to fix post-equip bug

        if (character == null)
            return;

        if(OpenedFromBattlefield == true) // battlefield needs a delay, so if there's no hover, don't trigger tooltips
        {
            StoredTooltip = new StoredTooltip();
            StoredTooltip.FillDetailsForCharacterTooltip(Opener, character, position, size, ChildDescriptions, Reverse_X_direction, OpenedFromBattlefield, SpecialInstructions);

            if (BattlefieldTooltipsDisabled == true) //may want a cleaner check for this later
                return;

            if (PlayerPreferences.instance.DelayForBattlefieldTooltips > 0f && ForceSkipDelays == false && PlayerPreferences.instance.BattlefieldTooltipsNeedClick == false)
            {
                if (ActiveDelayCoroutine != null)
                    StopCoroutine(ActiveDelayCoroutine);

                ActiveDelayCoroutine = StartCoroutine(OpenCharTooltipWithDelay(Opener, character, position, size, ChildDescriptions, Reverse_X_direction, OpenedFromBattlefield, null));
                return;
            }
        }

        // Reading SpecialInstructions is guarded by this flag throughout, because the list may be
        // null.
        bool SpecialInstructionsUsed = false; // SpecialInstructions will be null sometimes but SpecialInstructionsUsed is the bool that we search for if there are any before
        if (SpecialInstructions != null)
        {
            SpecialInstructionsUsed = true;
        }

        bool ShowGearIcon = false;
        if (PreventCharacterTooltipGearIcon == false)
        {
            // The gear icon appears only for the player's own characters, and never in the Battle
            // scene.
            if (ProgressManager.instance.DoesCharacterBelongToPlayer(character) == true)
            {
                ShowGearIcon = true;
            }
        }

        CharacterTooltipOpenedBy = Opener;
        CharacterTooltip.UpdateDetails(character, 1, ShowGearIcon);

        // Capped at 1.165 here, while text and object tooltips allow up to 2.
        size *= Mathf.Clamp(PlayerPreferences.instance.TooltipSizeMultiplier, 1f, 1.165f); // text tooltips go up to 2 but this gets too big
        CharacterTooltip.transform.localScale = new Vector3(size * GlobalVariables.CharacterTooltipDefaultSize, size * GlobalVariables.CharacterTooltipDefaultSize, 1);
        position = Camera.main.WorldToScreenPoint(position);

        // A small push past the pivot edge: 0.02 horizontally and 0.05 vertically. It opens a gap
        // between the popup and a world-space opener. Openers with a RectTransform get zero and
        // are offset by their own size further below.
        Vector2 pivotEndMod = new Vector2(0.02f, 0.05f);
        GameObject Owner = Opener != null ? Opener.ReturnOwnerObject() : null;
        RectTransform tipRect = null;
        if (Opener != null) // null when we purposely update stored tooltip for 2d characters
            tipRect = Owner.GetComponent<RectTransform>();
        if (tipRect != null) // not all openers (hints for example are on the canvas so sometimes null
            pivotEndMod = Vector2.zero;
        // The popup opens away from the nearest screen edge. For an opener right of center the
        // pivot x is 1.02, so the popup extends to the left. For an opener in the lower half the
        // pivot y is -0.05, so it extends upward.
        Vector2 newPivot = new Vector2(position.x > Screen.width / 2f ? 1 + pivotEndMod.x : 0 - pivotEndMod.x, position.y > Screen.height / 2f ? 1 + pivotEndMod.y : 0 - pivotEndMod.y);

        // Reverse_X_direction swaps only the horizontal choice. The vertical rule stays the same.
        if (Reverse_X_direction == true)
            newPivot = new Vector2(position.x < Screen.width / 2f ? 1 + pivotEndMod.x : 0 - pivotEndMod.x, position.y > Screen.height / 2f ? 1 + pivotEndMod.y : 0 - pivotEndMod.y);

        // Dock instructions override the pivot after the reverse step. This is an else-if chain,
        // so only the first match in the order Left, Right, Top, Bottom is applied.
        if (SpecialInstructionsUsed == true) // overrides, but do it separately to handle bools like ReverseXDirection?
        {
            if (SpecialInstructions.Contains(TooltipSpecialInstructions.DockLeft))
            {
                newPivot.x = 1 + pivotEndMod.x;
            }
            else if (SpecialInstructions.Contains(TooltipSpecialInstructions.DockRight))
            {
                newPivot.x = 0 - pivotEndMod.x;
            }
            else if (SpecialInstructions.Contains(TooltipSpecialInstructions.DockTop))
            {
                newPivot.y = 0 - pivotEndMod.y;
            }
            else if (SpecialInstructions.Contains(TooltipSpecialInstructions.DockBottom))
            {
                newPivot.y = 1 + pivotEndMod.y;
            }
        }

        (CharacterTooltip.transform as RectTransform).pivot = newPivot;
        // 0.9 separates the pivot values 1.02 and 1 (popup to the left) from -0.02 and 0 (popup to
        // the right). True means the popup extends to the right.
        bool Mirror_X = newPivot.x < 0.9f ? true : false; // used to help select the right message

        if (ChildDescriptions != null && ChildDescriptions.Count > 0)
        {
            if (ChildDescriptions.Count > CharacterChildTooltips.Count)
            {
                Debug.LogWarning("!!! Not enough character child tooltips for: " + character); // to fix, copy the childtemplate paste in a set of 4
            }
            // The child column is attached to the outer side of the popup. When the popup extends
            // right, the column is anchored to its top-right corner and grows right. Otherwise it
            // hangs off the top-left corner and grows left.
            Vector2 newChildTooltipPivot = new Vector2(Mirror_X ? 0 : 1, 1);
            Vector2 newChildTooltipAnchorsMin = new Vector2(Mirror_X ? 1 : 0, 1);
            Vector2 newChildTooltipAnchorsMax = new Vector2(Mirror_X ? 1 : 0, 1);
            CharacterChildTooltipContainer.pivot = newChildTooltipPivot;
            CharacterChildTooltipContainer.anchorMin = newChildTooltipAnchorsMin;
            CharacterChildTooltipContainer.anchorMax = newChildTooltipAnchorsMax;
            CharacterChildTooltipContainer.anchoredPosition = Vector2.zero; // issues with it going off-screen were traced back to this not being actively updated
            for(int i = 0; i < ChildDescriptions.Count; i++)
            {
                // A null description hides that slot. Only the first string of a description is
                // shown.
                List<string> Strings = ChildDescriptions[i].GetDescription();
                if (Strings != null)
                {
                    CharacterChildTooltips[i].gameObject.SetActive(true);
                    CharacterChildTooltipTexts[i].SetText(Strings[0]);
                }
                else
                    CharacterChildTooltips[i].gameObject.SetActive(false);
            }
            // Slots beyond the descriptions are hidden, so text left over from a previous
            // character does not stay visible.
            for (int i = ChildDescriptions.Count; i < CharacterChildTooltips.Count; i++)
            {
                CharacterChildTooltips[i].gameObject.SetActive(false);
            }
            // The layout is rebuilt one frame later, after the texts set above have measured
            // themselves.
            StartCoroutine(UpdateCharacterChildLayout());
        }
        else
        {
            for (int i = 0; i < CharacterChildTooltips.Count; i++)
            {
                CharacterChildTooltips[i].gameObject.SetActive(false);
            }
        }

        float Adjust = 0;
        float Adjust2 = 0;
        // Moves the popup out by half of the opener's scaled size, so it sits beside the opener
        // instead of over its center. Example: width 100, opener scale 1 and parent scale 0.5 give
        // a horizontal offset of 25.
        if (tipRect != null) // null if we're positioning based on a position and not transform
        {
            Vector3 Scale = Owner.transform.parent.localScale; // so even determining pivot is never using scale and we dynamically correct it here
            bool YFlip = false;
            bool XFlip = false;
            if (SpecialInstructionsUsed == true && SpecialInstructions.Contains(TooltipSpecialInstructions.DockLeft))
            {
                // DockLeft and DockRight set the horizontal offset sign themselves and toggle
                // YFlip instead of XFlip.
                Adjust = -tipRect.rect.width * tipRect.localScale.x * Scale.x * 0.5f;
                YFlip = !YFlip;
            }
            else if (SpecialInstructionsUsed == true && SpecialInstructions.Contains(TooltipSpecialInstructions.DockRight))
            {
                Adjust = tipRect.rect.width * tipRect.localScale.x * Scale.x * 0.5f;
                YFlip = !YFlip;
            }
            else
            {
                Adjust = -tipRect.rect.width * tipRect.localScale.x * Scale.x * 0.5f; // set preferred xadjust first
                // Only a pivot on the left-extending side (1 or 1.02) flips the horizontal offset
                // to positive.
                if (newPivot.x >= 0.9f)
                {
                    XFlip = !XFlip;
                }
            }

            if (SpecialInstructionsUsed == true && SpecialInstructions.Contains(TooltipSpecialInstructions.DockTop))
            {
                // The Top and Bottom dock offsets are scaled by the parent's x scale. The default
                // branch below uses its y scale.
                Adjust2 = tipRect.rect.height * tipRect.localScale.y * Scale.x * 0.5f;
            }
            else if (SpecialInstructionsUsed == true && SpecialInstructions.Contains(TooltipSpecialInstructions.DockBottom))
            {
                Adjust2 = -tipRect.rect.height * tipRect.localScale.y * Scale.x * 0.5f;
            }
            else
            {
                Adjust2 = tipRect.rect.height * tipRect.localScale.y * Scale.y * 0.5f; // the height one is not flipped
                // Flips the vertical offset when the popup extends down from its top edge (pivot 1
                // or 1.05).
                if (newPivot.y >= 0.9f) // it should only be flipping for 0 and 1, not for my custom-further from the middle left/rights
                {
                    YFlip = !YFlip;
                }
            }

            if (XFlip == true)
            {
                Adjust = -Adjust;
            }
            if (YFlip == true)
            {
                Adjust2 = -Adjust2;
            }
        }

        // The offsets are worked out in the opener's units and then scaled by this manager's own
        // scale before they are added to the screen position.
        Adjust *= transform.localScale.x;
        Adjust2 *= transform.localScale.y;
        position.x += Adjust;
        position.y += Adjust2;

        CharacterTooltip.transform.position = position;
        CharacterTooltip.gameObject.SetActive(true);

        if (PlayerPreferences.instance.PlayTooltipOpenSounds)
            AudioManager.instance.PlayEffect("Tooltip_Open");
    }

    /// <summary>
    /// Object version of the character popup. It has no gear icon, no dock instructions and no
    /// opener-size offset, and it is placed at the pivot-adjusted screen point.
    /// </summary>
    public void ShowObjectTooltip(ITooltipOpener Opener, Unit unit, Vector2 position, float size = 1, List<ITooltippable> ChildDescriptions = null, bool Reverse_X_direction = false, bool OpenedFromBattlefield = false, bool ForceSkipDelays = false)
    {
        if (DontShowTooltips == true)
            return; // popups were set to not show tooltips - used to fix post-equip bug

        // A unit without CharacterDetails is ignored, because the child warning below reads its
        // name.
        if (unit == null || unit.CharacterDetails == null)
            return;

        if (OpenedFromBattlefield == true) // battlefield needs a delay, so if there's no hover, don't trigger tooltips
        {
            StoredTooltip = new StoredTooltip();
            StoredTooltip.FillDetailsForObjectTooltip(Opener, unit, position, size, ChildDescriptions, Reverse_X_direction, OpenedFromBattlefield);

            if (BattlefieldTooltipsDisabled == true) //may want a cleaner check for this later
                return;

            if (PlayerPreferences.instance.DelayForBattlefieldTooltips > 0f && ForceSkipDelays == false && PlayerPreferences.instance.BattlefieldTooltipsNeedClick == false)
            {
                if (ActiveDelayCoroutine != null)
                    StopCoroutine(ActiveDelayCoroutine);

                ActiveDelayCoroutine = StartCoroutine(OpenObjectTooltipWithDelay(Opener, unit, position, size, ChildDescriptions, Reverse_X_direction, OpenedFromBattlefield));
                return;
            }
        }

        ObjectTooltipOpenedBy = Opener;
        ObjectTooltip.UpdateObjectTooltip(unit);

        // Object popups allow the full 1..2 preference range.
        size *= Mathf.Clamp(PlayerPreferences.instance.TooltipSizeMultiplier, 1f, 2f);
        ObjectTooltip.transform.localScale = new Vector3(size * GlobalVariables.CharacterTooltipDefaultSize, size * GlobalVariables.CharacterTooltipDefaultSize, 1);
        position = Camera.main.WorldToScreenPoint(position);

        Vector2 pivotEndMod = new Vector2(0.02f, 0.05f);
        Vector2 newPivot = new Vector2(position.x > Screen.width / 2f ? 1 + pivotEndMod.x : 0 - pivotEndMod.x, position.y > Screen.height / 2f ? 1 + pivotEndMod.y : 0 - pivotEndMod.y);

        if (Reverse_X_direction == true)
            newPivot = new Vector2(position.x < Screen.width / 2f ? 1 + pivotEndMod.x : 0 - pivotEndMod.x, position.y > Screen.height / 2f ? 1 + pivotEndMod.y : 0 - pivotEndMod.y);


        (ObjectTooltip.transform as RectTransform).pivot = newPivot;
        bool Mirror_X = newPivot.x < 0.9f ? true : false; // used to help select the right message

        if (ChildDescriptions != null && ChildDescriptions.Count > 0)
        {
            if (ChildDescriptions.Count > ObjectChildTooltips.Count)
            {
                Debug.LogWarning("!!! Not enough object child tooltips for: " + unit.CharacterDetails.CharName); // to fix, copy the childtemplate paste in a set of 4
            }
            Vector2 newChildTooltipPivot = new Vector2(Mirror_X ? 0 : 1, 1);
            Vector2 newChildTooltipAnchorsMin = new Vector2(Mirror_X ? 1 : 0, 1);
            Vector2 newChildTooltipAnchorsMax = new Vector2(Mirror_X ? 1 : 0, 1);
            ObjectChildTooltipContainer.pivot = newChildTooltipPivot;
            ObjectChildTooltipContainer.anchorMin = newChildTooltipAnchorsMin;
            ObjectChildTooltipContainer.anchorMax = newChildTooltipAnchorsMax;
            ObjectChildTooltipContainer.anchoredPosition = Vector2.zero; // issues with it going off-screen were traced back to this not being actively updated
            for (int i = 0; i < ChildDescriptions.Count; i++)
            {
                List<string> Strings = ChildDescriptions[i].GetDescription();
                if (Strings != null)
                {
                    ObjectChildTooltips[i].gameObject.SetActive(true);
                    ObjectChildTooltipTexts[i].SetText(Strings[0]);
                }
                else
                    ObjectChildTooltips[i].gameObject.SetActive(false);
            }
            for (int i = ChildDescriptions.Count; i < ObjectChildTooltips.Count; i++)
            {
                ObjectChildTooltips[i].gameObject.SetActive(false);
            }
            StartCoroutine(UpdateObjectChildLayout());
        }
        else
        {
            for (int i = 0; i < ObjectChildTooltips.Count; i++)
            {
                ObjectChildTooltips[i].gameObject.SetActive(false);
            }
        }

        ObjectTooltip.transform.position = position;
        ObjectTooltip.gameObject.SetActive(true);
        // The popup may have just become active, so its layout is rebuilt now. Otherwise its first
        // frame would use a stale size.
        LayoutRebuilder.ForceRebuildLayoutImmediate(ObjectTooltip.GetComponent<RectTransform>()); // need this or else if new and not previously active the first frame the size will be off

        if (PlayerPreferences.instance.PlayTooltipOpenSounds)
            AudioManager.instance.PlayEffect("Tooltip_Open");
    }

    IEnumerator UpdateCharacterChildLayout()
    {
        yield return null; // wait a frame, otherwise header won't have an updated rect size yet
        LayoutRebuilder.ForceRebuildLayoutImmediate(CharacterChildTooltipContainer); // call after delay or else it doesn't work sometimes
    }

    IEnumerator UpdateObjectChildLayout()
    {
        yield return null; // wait a frame, otherwise header won't have an updated rect size yet
        LayoutRebuilder.ForceRebuildLayoutImmediate(ObjectChildTooltipContainer); // call after delay or else it doesn't work sometimes
    }

    #endregion

    /// <summary>
    /// Affects only the tooltips idle in the queue when this is called. Open ones keep their width
    /// until they are used again after this call.
    /// </summary>
    public void AdjustTextTooltipsWidth(float width = 170)
    {
        // because I like moving the tooltip x offset when it swaps, but want a wider tooltip area for crafting hints
        foreach (BasicTooltip qBasicTooltip in TooltipQueue)
        {
            qBasicTooltip.TextFields[0].rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
            qBasicTooltip.TextFields[2].rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
        }
    }

    #region BasicTooltip Stacking and Hiding Code _____________________

    /// <summary>
    /// Walks down from the top of the stack until it reaches a tooltip whose text contains
    /// NewOpener. That one is kept, along with everything under it, and everything above is closed.
    /// If no tooltip contains the opener, the whole stack closes. Example: with 3 open and the
    /// match at index 0, 2 are closed.
    /// </summary>
    private void CheckIfPreviousTooltipsNeedToBeClosed(ITooltipOpener NewOpener) // called when ShowTooltip runs
    {
        int NumberOfTooltipsToHide = 0; // if it's the 3rd active tooltip, and we don't find a match, this number is 2.
        for(int i = ActiveTooltips.Count - 1; i >= 0; i--)
        {
            if(ActiveTooltips[i].TooltipOpenersInThisTooltip.Contains(NewOpener) == true)
            {
                break;
            }
            NumberOfTooltipsToHide++;
        }

        // Always removes the current last entry, so the count shrinks as the loop runs and the two
        // parallel lists stay aligned.
        for (int i = 0; i < NumberOfTooltipsToHide; i++)
        {
            int ActiveListIndex = ActiveTooltips.Count - 1;
            ActiveTooltips[ActiveListIndex].HideThisTooltip();
            TooltipQueue.Enqueue(ActiveTooltips[ActiveListIndex]);
            // Moved to the resting point after being queued, so a leftover hidden tooltip cannot
            // sit under the mouse.
            ActiveTooltips[ActiveListIndex].transform.position = TooltipRestingLocation;
            ActiveTooltips.RemoveAt(ActiveListIndex);
            ActiveTooltipOpeners.RemoveAt(ActiveListIndex);
        }
    }

    public void CloseUnfocusedTooltips()
    {
        StartCoroutine(CloseUnfocusedTooltipsProcess());
    }
    #endregion

    #region Comparison tooltip ______________________________________________________

    /// <summary>
    /// Builds the "currently equipped" header with the switch-character key hints. Some languages
    /// need the line-break and vertical offset at the start, the middle or the end of the hint. The
    /// text is pushed only to tooltips idle in the queue.
    /// </summary>
    public void UpdateComparisonTooltipHeaders() // use translation data to get/set the header text
    {
        string layoutStart = "";
        string layoutMiddle = "";
        string layoutEnd = "";

        // If reading the language fails, all three layout pieces stay empty. The hint then appears
        // without the extra break.
        try //only done when instantiating or changing language, but still ideally uses less special checks every time a comparison tooltip is generated
        {
            if (LocalizationManager.CurrentLanguageCode == "de" || LocalizationManager.CurrentLanguageCode == "zh-CN" || LocalizationManager.CurrentLanguageCode == "ko")
            {
                layoutStart = "<voffset=7>";
            }
            else if (LocalizationManager.CurrentLanguageCode == "ja" || LocalizationManager.CurrentLanguageCode == "tr")
            {
                layoutEnd = "\n<voffset=7>";
            }
            else
            {
                layoutMiddle = "\n<voffset=7>";
            }
        }
        catch { }

        // The <BINDING> token in the translated text is replaced by the scroll and confirm key
        // names, each colored.
        string HeaderText = string.Concat("<color=#FFC475>", LocalizationManager.GetTranslation("UI.TOOLTIP/CurrentlyEquipped"),"</color>\n", layoutStart,"<size=70%><color=#FFE6AD>",
            LocalizationManager.GetTranslation("UI.TOOLTIP/SwitchCharacter").Replace("<BINDING>", layoutMiddle +"<color=#00D5FF>" + PlayerInputReceiver.instance.GetKeyBindingNameForAction("ScrollMouse", true, false) + "</color> / <color=#00D5FF>" + PlayerInputReceiver.instance.GetKeyBindingNameForAction("Confirm") + layoutEnd + "</color>"), " </size></color></voffset>");
        foreach (BasicTooltip qBasicTooltip in TooltipQueue)
        {
            qBasicTooltip.ComparisonTooltip.UpdateHeader(HeaderText);
        }
    }

    /// <summary>
    /// Finds the first party member who has gear in the item's slot. The search starts at the
    /// member compared last time, then continues forward with wrap-around. That gear is loaded into
    /// CurrentActualComparisonTooltip. Returns false when comparisons are off in preferences, the
    /// item is not gear, nothing is found, or no panel is set.
    /// </summary>
    public bool ShowComparisonTooltipIfViable(ITooltipOpener Opener, Item CompareItem) // returns a success or failure regarding finding a relevant item to be shown. Used to clear the compare bool on basictooltip
    {
        if (PlayerPreferences.instance.ShowComparisonTooltips == false)
            return false;

        // EquippedItems indexes 0 and 1 are weapon and armor. Accessories use both index 2 and
        // index 3.
        int ItemCategory = CompareItem.EquippableSlot; // 0 = weapon, 1 = armor, 2 = accessory
        if (ItemCategory < 0 || ItemCategory > 2) // not a gearable item
        {
            return false;
        }

        List<int> ValidActiveCharIndexes = new List<int>();
        ValidActiveCharIndexes.Add(LatestUnitComparedTo);
        // Builds the search order starting at LatestUnitComparedTo. For example, 2 gives 2,3,1...
        // then the second loop appends the rest to give 2,3,0,1. The party is treated as exactly
        // four slots.
        for (int i = 0; i < 4; i++) // we will loop forwards from the latest character looked at:eg.  0,1,2,3 if its 0 but 2,3,0,1 if 2.
        {
            if (i > LatestUnitComparedTo)
            {
                ValidActiveCharIndexes.Add(i);
            }
        }
        for (int i = 0; i < 4; i++)
        {
            if (ValidActiveCharIndexes.Contains(i) == false)
            {
                ValidActiveCharIndexes.Add(i);
            }
        }

        ITooltippable TooltipOfItemToCompareTo = null; //check all characters
        Character FoundCharacter = null;
        foreach (int i in ValidActiveCharIndexes)
        {
            Character CheckChar = ProgressManager.instance.PlayerTeam[i];
            if (CheckChar == null) // empty slot
            {
                continue;
            }

            // CurrentAccessorySlotForComparison picks which of the two accessory slots is tried
            // first. If that slot is empty the other is used, and the cursor moves to match.
            if (ItemCategory == 2) // accessories get special handling - Choose/Cycle: this feature cycles between char1ringslot1/2, char2ring, char3ring, char4ringslot1/2, but those are just one slot in the background, so it's an elif statement then. also , char1slot3, char2slot3, char3slot3, char4slot3 will also be checked
            {
                if (CurrentAccessorySlotForComparison == 0) // char is at first ring slot already so we check whether it has anything in the 1st slot or second slot next
                {
                    if (CheckChar.EquippedItems[ItemCategory] == null) // Character's first ring slot is empty
                    {
                        if (CheckChar.EquippedItems[ItemCategory+1] == null) // So we also see if Character's second ring slot is empty
                        {
                            continue; // so both slots are empty, try the next character in the list instead
                        }
                        else // Character's 2nd ring slot is not empty, show that
                        {
                            TooltipOfItemToCompareTo = CheckChar.EquippedItems[ItemCategory+1];
                            CurrentAccessorySlotForComparison = 1;
                        }
                    }
                    else // slot 1 occupied, show that.
                    {
                        TooltipOfItemToCompareTo = CheckChar.EquippedItems[ItemCategory];
                    }
                }
                else // char is at 2nd ring slot already so we check if it has anything in the 2nd slot
                {
                    if (CheckChar.EquippedItems[ItemCategory+1] == null) // Characters second ring slot is empty so we may fall back to the first slot
                    {
                        if (CheckChar.EquippedItems[ItemCategory] == null) // But so has the first slot, since we only hit this if were currently at second slot
                        {
                            continue; // so both slots are empty, try the next character in the list instead
                        }
                        else // Characters second ring slot is empty, but we will fall back to the first since we're handling the accessory slot shift logic separately
                        {
                            TooltipOfItemToCompareTo = CheckChar.EquippedItems[ItemCategory];
                            CurrentAccessorySlotForComparison = 0;
                        }
                    }
                    else // slot 2 occupied, show that.
                    {
                        TooltipOfItemToCompareTo = CheckChar.EquippedItems[ItemCategory + 1];
                    }
                }
            }
            else // other gear categories handled with simpler logic
            {
                if (CheckChar.EquippedItems[ItemCategory] == null)
                {
                    continue; // this category is empty, try the next char
                }
                TooltipOfItemToCompareTo = CheckChar.EquippedItems[ItemCategory];
            }

            if (TooltipOfItemToCompareTo != null)
            {
                // Remembered so the next comparison, and the cycling, starts from this member.
                LatestUnitComparedTo = i; // even if next ones don't have it, this is where we loop again to see
                FoundCharacter = CheckChar;
                break;
            }
        }

        if (TooltipOfItemToCompareTo == null)
            return false; // found nothing to compare to!

        // The comparison panel is reused, so any close animation still running is stopped before
        // it can hide the new content.
        if (ActiveComparisonTooltipCloseAnimation != null)
            StopCoroutine(ActiveComparisonTooltipCloseAnimation);

        CurrentComparisonItem = CompareItem;
        ComparisonTooltipOpenedBy = Opener;
        // Stored so that cycling stays within the same gear slot.
        CurrentItemCategoryForComparison = ItemCategory; // so we don't loop through all and bounce back when adjusting with mouse wheel

        Vector2 position = Camera.main.ViewportToScreenPoint(Vector3.zero); //bottom left for comparison tooltip

        if (CurrentActualComparisonTooltip) // if it found something to compare to
        {
            CurrentActualComparisonTooltip.UpdateDetails(TooltipOfItemToCompareTo, FoundCharacter.GetImage());
        }
        else
            return false; // never assigned?
        return true;
    }

    /// <summary>
    /// Moves the comparison to the next or previous party member who has gear in the stored slot,
    /// wrapping from 3 to 0 and back. For accessories each member counts as two steps, one per
    /// slot, so the cursor can move to the other slot of the same member.
    /// </summary>
    public void CycleComparisonTooltip(bool Upwards) // using scroll wheel or a keyboard/controller key
    {
        // the text I set uses specific key bindings not routed through potential future options to re-bind for controllers/keyboards
        // essentially, go up or down from current number unless out of bounds, in which case wrap around to the other end
        int LatestUnitPermutation = 0;
        // A working copy of the slot cursor. It is toggled once per member visited, and the real
        // cursor changes only when gear is found.
        int CheckAccessorySlotForComparison = CurrentAccessorySlotForComparison; //determines which ring slot first when going up
        if (CurrentItemCategoryForComparison == 2) // accessories get special handling bc they have two slots and a single cursor determines whether we move to a new character or just a different ring
        {
            if (CurrentAccessorySlotForComparison == 0)//  char1ringslot1 --------   char1ringslot2, char2ringslot1,  char2ringslot2, char3ringslot1,  char3ringslot2, char4ringslot1,  char4ringslot2  
            {
                if (Upwards == false) // char2ringslot1,2;   char3ringslot1,2;  char4ringslot1,2; char1ringslot1 (top to bottom is naming not direction of input)
                {
                    // Going down from slot 0 starts on the previous member, where slot 1 is tried
                    // first because of the toggle below.
                    LatestUnitPermutation = -1; // CheckAccessorySlotForComparison Needs to be shifted to 1, because we're already at slot 0
                }
                // if hitting this the new character will default to first slot, which is what we're going to, so we're good without going into else cases.
            }
            else if (CurrentAccessorySlotForComparison == 1)
            {
                if (Upwards == true) //  char3ringslot1,2;  char4ringslot1,2; char1ringslot1,2;  char2ringslot1,2; 
                {
                    // Going up from slot 1 moves to the next member, where slot 0 is tried first.
                    // In the two remaining cases the step is 0, so the same member is checked
                    // again in its other slot.
                    LatestUnitPermutation = 1;
                    // if hitting this the new character will default to first slot, which means since we're already at slot 1, we have to shift there.
                }
                // if hitting other case (else if) the new character will show 2nd ring slot naturally, which is what we're already going to, so absolutely don't set accessory state here then, it's already accurate
            }
        }
        else
        {
            LatestUnitPermutation = Upwards ? 1 : -1;
        }
        // Wraps the 0..3 range by hand. For example, 0 - 1 becomes 3 and 3 + 1 becomes 0.
        int NewLatestUnitCheck = LatestUnitComparedTo + LatestUnitPermutation;
        if (NewLatestUnitCheck < 0) // we just avoid modulus, it's easier here.
        {
            NewLatestUnitCheck = 3;
        }
        else if (NewLatestUnitCheck > 3)
        {
            NewLatestUnitCheck = 0;
        }
        // Going up from 1 gives 1,2,3,0. Going down from 2 gives 2,1,0,3. The starting member
        // always comes first.
        List<int> ValidActiveCharIndexes = new List<int>(); // eg 2,3,0,1 when going upwards from 1 or downwards from 2 (wrap around even if cycling one character is allowed)
        ValidActiveCharIndexes.Add(NewLatestUnitCheck);
        if (Upwards == true)
        {
            for (int i = 0; i < 4; i++) // generate 0,1,2,3 range for easy parsing
            {
                if (i > NewLatestUnitCheck)
                {
                    ValidActiveCharIndexes.Add(i);
                }
            }
            for (int i = 0; i < 4; i++) // generate 2,3
            {
                if (ValidActiveCharIndexes.Contains(i) == false)
                {
                    ValidActiveCharIndexes.Add(i);
                }
            }
        }
        else
        {
            for (int i = 3; i >= 0; i--) // generate 3,2,1,0 range for easy parsing
            {
                if (i < NewLatestUnitCheck)
                {
                    ValidActiveCharIndexes.Add(i);
                }
            }
            for (int i = 3; i >= 0; i--) // generate 1,0
            {
                if (ValidActiveCharIndexes.Contains(i) == false)
                {
                    ValidActiveCharIndexes.Add(i);
                }
            }
        }

        ITooltippable TooltipOfItemToCompareTo = null; //check all characters
        Character FoundCharacter = null;
        int ItemCategory = CurrentItemCategoryForComparison; // the item we are trying to replace; 0 = weapon, 1 = armor, 2 = accessory. We already have it with CurrentComparisonItem
        foreach (int i in ValidActiveCharIndexes)
        {
            Character CheckChar = ProgressManager.instance.PlayerTeam[i];
            if (CheckChar == null) // empty slot
            {
                continue;
            }

            if (ItemCategory == 2) // accessories get special handling - Choose/Cycle: this feature cycles between char1ringslot1/2, char2ring, char3ring, char4ringslot1/2, but those are just one slot in the background, so it's an elif statement then
            {
                // The cursor flips for each member visited. Starting at 0 means slot 1 is tried
                // first, and the reverse.
                if (CheckAccessorySlotForComparison == 0) // just flipping it back and forth since we're at a new char, but this solves the first line of this method getting already set
                {
                    CheckAccessorySlotForComparison = 1;
                }
                else
                {
                    CheckAccessorySlotForComparison = 0;
                }
                if (CheckAccessorySlotForComparison == 0) // char is at first ring slot already so we check whether it has anything in the 1st slot or second slot next
                {                    
                    if (CheckChar.EquippedItems[ItemCategory] == null) // Character's first ring slot is empty
                    {
                        // Going down, an empty first slot skips the member without using its
                        // second slot.
                        if (Upwards == false)
                        {
                            continue; // we wrap without shifting slots, so slot 2 here will always interest us if it's occupied no matter what
                        }
                        if (CheckChar.EquippedItems[ItemCategory + 1] == null) // So we also see if Character's second ring slot is empty
                        {
                            // Flipped back, so the toggle at the top of the next iteration starts
                            // from the same value.
                            if (CheckAccessorySlotForComparison == 0) // just moving it back and forth since we're at a new char, but this solves the first line of this if statement getting already set.
                            {
                                CheckAccessorySlotForComparison = 1;
                            }
                            else
                            {
                                CheckAccessorySlotForComparison = 0;
                            }
                            continue; // so both slots are empty, try the next character in the list instead
                        }
                        else // Character's 2nd ring slot is not empty, show that
                        {
                            TooltipOfItemToCompareTo = CheckChar.EquippedItems[ItemCategory + 1];
                            CurrentAccessorySlotForComparison = 1;
                        }
                    }
                    else // slot 1 occupied, show that.
                    {
                        TooltipOfItemToCompareTo = CheckChar.EquippedItems[ItemCategory];
                        CurrentAccessorySlotForComparison = 0;
                    }
                }
                else // char is at 2nd ring slot already so we check if it has anything in the 2nd slot
                {
                    if (CheckChar.EquippedItems[ItemCategory + 1] == null) // Characters second ring slot is empty so we may fall back to the first slot
                    {
                        // Going up, an empty second slot skips the member without falling back to
                        // its first slot.
                        if (Upwards == true)
                        {
                            continue; // we wrap without shifting slots, so slot 1 here will always interest us if it's occupied, no matter what.
                        }
                        if (CheckChar.EquippedItems[ItemCategory] == null) // But so has the first slot, since we only hit this if were currently at second slot
                        {
                            if (CheckAccessorySlotForComparison == 0) // just flipping it back and forth since we're at a new char, but this solves the first line of this if statement getting already set
                            {
                                CheckAccessorySlotForComparison = 1;
                            }
                            else
                            {
                                CheckAccessorySlotForComparison = 0;
                            }
                            continue; // so both slots are empty, try the next character in the list instead
                        }
                        else // Characters second ring slot is empty, but we will fall back to the first since we're handling the accessory slot shift logic separately
                        {
                            TooltipOfItemToCompareTo = CheckChar.EquippedItems[ItemCategory];
                            CurrentAccessorySlotForComparison = 0;
                        }
                    }
                    else // slot 2 occupied, show that.
                    {
                        TooltipOfItemToCompareTo = CheckChar.EquippedItems[ItemCategory + 1];
                        CurrentAccessorySlotForComparison = 1;
                    }
                }
            }
            else // other gear categories handled with simpler logic- if your intended slot is empty on a character, skip to the next character you have!
            {
                if (CheckChar.EquippedItems[ItemCategory] == null)
                {
                    continue; // this category is empty, try the next char
                }
                TooltipOfItemToCompareTo = CheckChar.EquippedItems[ItemCategory];
            }

            if (TooltipOfItemToCompareTo != null)
            {
                LatestUnitComparedTo = i; // even if next ones don't have it, this is where we loop again to see
                FoundCharacter = CheckChar;
                break;
            }
        }

        // If no member has matching gear, the current comparison stays on screen unchanged and no
        // sound plays.
        if (TooltipOfItemToCompareTo == null || FoundCharacter == null)
            return;

        if (CurrentActualComparisonTooltip) // if it found something to compare to
        {
            CurrentActualComparisonTooltip.UpdateDetails(TooltipOfItemToCompareTo, FoundCharacter.GetImage());
        }
        if (PlayerPreferences.instance.PlayTooltipOpenSounds)
            AudioManager.instance.PlayEffect("Tooltip_Open"); // only plays when adjusting
    }

    /// <summary>
    /// Every close path calls this. A forced close passes Instant as true.
    /// </summary>
    public void CloseComparisonTooltip(bool Instant = false)
    {
    }

    public bool IsComparisonTooltipActive() // needs to be able to block tooltip opening
    {
        if (CurrentActualComparisonTooltip && CurrentActualComparisonTooltip.ThisIsActive)
            return true;
        return false;
    }
    #endregion

    #region Close tooltips from one opener __________________________________

    /// <summary>
    /// Closes the tooltip that belongs to this opener and everything stacked above it. If the
    /// opener only owns the visible character or object popup, every tooltip is closed instead.
    /// </summary>
    public void CloseTooltipsFromThisOpener(ITooltipOpener opener)
    {
        if (ActiveTooltipOpeners.Contains(opener) == false)
        {
            if (CharacterTooltipOpenedBy == opener && CharacterTooltip.gameObject.activeSelf == true)
            {
                ForceCloseAllTooltips();
                return;
            }
            if (ObjectTooltipOpenedBy == opener && ObjectTooltip.gameObject.activeSelf == true)
            {
                ForceCloseAllTooltips();
                return;
            }
            return; // tooltip not in use by the item that's closing
        }

        // note, we currently need to do the lists backwards so it doesn't skip over things in the list

        if (ComparisonTooltipOpenedBy == opener) // any item can open the comparison tooltip, so close if opener equals!
        {
            CloseComparisonTooltip();
        }

        bool BreakAfterThisOne = false; // clear stack down to and including the item that is being closed
        // Walks from the top down. Tooltips above the opener are popped, the opener's own tooltip
        // is popped last, and the loop then stops. Those below it stay open.
        for(int i = ActiveTooltipOpeners.Count - 1; i >= 0; i--)
        {
            if(ActiveTooltipOpeners[i] == opener)
            {
                BreakAfterThisOne = true;
            }
            ActiveTooltips[i].HideThisTooltip();
            TooltipQueue.Enqueue(ActiveTooltips[i]);
            ActiveTooltips[i].transform.position = TooltipRestingLocation;
            ActiveTooltips.RemoveAt(i);
            ActiveTooltipOpeners.RemoveAt(i);
            if (BreakAfterThisOne == true)
                break;
        }
    }

    /// <summary>
    /// Returns every active text tooltip to the pool, hides both detail popups and closes the
    /// comparison panel at once. The lists are cleared after the loop, because they cannot be
    /// changed while they are being walked.
    /// </summary>
    public void ForceCloseAllTooltips()
    {
        foreach(BasicTooltip BT in ActiveTooltips)
        {
            BT.HideThisTooltip();
            TooltipQueue.Enqueue(BT);
            BT.transform.position = TooltipRestingLocation;
        }
        ActiveTooltips.Clear();
        ActiveTooltipOpeners.Clear();
        PivotOfCurrentTooltip = TooltipRestingLocation;

        CharacterTooltip.gameObject.SetActive(false);
        ObjectTooltip.gameObject.SetActive(false);
        CloseComparisonTooltip(true); // boolean - normally closes without new tooltip, but force a close instantly here
    }

    /// <summary>
    /// Five frames are waited first, so hover state has settled before the checks run. After that
    /// the tooltips are closed from the top down until a tooltip, or its opener, is still under the
    /// mouse.
    /// </summary>
    private IEnumerator CloseUnfocusedTooltipsProcess() // needs a delay to work properly
    {
        CloseComparisonTooltip();
        yield return null;
        yield return null;
        yield return null;
        yield return null;
        yield return null;

        // note, we currently need to do the lists backwards so it doesn't skip over things in the list
        for (int i = ActiveTooltips.Count -1 ; i >= 0; i--)
        {
            BasicTooltip BT = ActiveTooltips[i];
            if (BT.IsMouseOverThis() == true)
                break; // there shouldn't be a need to test the rest of the tooltips below if one is active - they may still have children though...

            ITooltipOpener Opener = ActiveTooltipOpeners[i];
            if (Opener.IsMouseOverThis() == true)
                break;
            // Remove by value is used here. With one tooltip per opener it removes the same index
            // from both lists.
            ActiveTooltips.Remove(BT);
            ActiveTooltipOpeners.Remove(Opener);
            BT.HideThisTooltip();
            TooltipQueue.Enqueue(BT);
            BT.transform.position = TooltipRestingLocation;
        }
        if (ActiveTooltips.Count == 0)
        {
            PivotOfCurrentTooltip = TooltipRestingLocation;
        }

        // The character popup stays open while its opener or the popup itself is hovered.
        if (CharacterTooltip.gameObject.activeSelf == true && CharacterTooltipOpenedBy.IsMouseOverThis() == false)
        {
            if (CharacterTooltipMouseCheck.IsMouseOverThis() == false)
            {
                foreach(ITooltipOpener io in CharacterTooltipMouseCheck.TooltipOpenersInThisTooltip)
                {
                    // It also stays open while a text tooltip opened from inside it is showing.
                    // This yield break skips the object popup check below as well.
                    if (ActiveTooltipOpeners.Contains(io)== true) // contains header hint from header tooltip, if one exists, preventing this
                        yield break;
                }
                CharacterTooltip.gameObject.SetActive(false);
            }
        }

        // Unlike the character popup, hovering the object popup itself does not keep it open.
        if (ObjectTooltip.gameObject.activeSelf == true && ObjectTooltipOpenedBy.IsMouseOverThis() == false)
        {
            ObjectTooltip.gameObject.SetActive(false);
        }
    }

    public bool IsThisBasicTooltipActive(ITooltipOpener opener)
    {
        foreach(ITooltipOpener o in ActiveTooltipOpeners)
        {
            if (o == opener)
                return true;
        }
        return false;
    }

    public bool IsThisCharacterTooltipActive(ITooltipOpener opener)
    {
        if (CharacterTooltipOpenedBy == opener && CharacterTooltip.gameObject.activeSelf == true)
            return true;

        if (ObjectTooltipOpenedBy == opener && ObjectTooltip.gameObject.activeSelf == true)
            return true;

        return false;
    }

    #endregion

    #region Close tooltips triggered by events

    /// <summary>
    /// Empties the text of pooled tooltips and of both detail popups' children. Text tooltips open
    /// at the time of this call are not touched.
    /// </summary>
    public void ClearTooltipTexts()
    {
        foreach(BasicTooltip qBasicTooltip in TooltipQueue)
        {
            foreach (TextMeshProUGUI textField in qBasicTooltip.TextFields)
            {
                textField.SetText("");
            }
            foreach (TextMeshProUGUI textField in qBasicTooltip.ChildTooltipTexts)
            {
                textField.SetText("");
            }
            qBasicTooltip.TextLink.text.SetText("");
            qBasicTooltip.TextLink2.text.SetText("");
            if (qBasicTooltip.ComparisonTooltip) // should be always?
            {
                qBasicTooltip.ComparisonTooltip.UpdateHeader("");
                qBasicTooltip.ComparisonTooltip.TextLink.text.SetText("");
                foreach (TextMeshProUGUI textField in qBasicTooltip.ComparisonTooltip.TextFields)
                {
                    textField.SetText("");
                }
            }
        }

        ObjectTooltip.Description.SetText("");
        foreach (TextMeshProUGUI textField in ObjectChildTooltipTexts)
        {
            textField.SetText("");
        }
        foreach (TextMeshProUGUI textField in CharacterChildTooltipTexts)
        {
            textField.SetText("");
        }
    }
    #endregion
}
