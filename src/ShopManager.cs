/*
 * Runs the in-run shop screen as a scene-wide singleton. It fills category panels of ShopSlot
 * objects with randomly rolled items or recruitable characters, restores a saved stock, handles
 * paid rerolls, and animates a shopkeeper with pooled speech labels. Stock is built either by
 * InitializeShop, which reads CurrentShopWares and calls GenerateItems, or by LoadShop, which
 * replays saved items in the same ware order; CurrentShopWares must be set before either runs.
 * Rarities come from CreateRarityDistribution, which blends GlobalVariables tables by run
 * progression and rounds them into exact per-slot counts. OpenShop fades the screen in and starts
 * the idle animation loop that CloseShop stops, and purchases and rerolls refresh price colors
 * against the player's gold.
 */
using DG.Tweening;
using I2.Loc;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
public class ShopManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; Awake destroys any later copy, so other scripts reach the
    /// shop through this field.
    /// </summary>
    public static ShopManager instance;
    public CanvasGroup ShopAlpha;
    public GameObject ShopMainObject;

    public Image Shopkeeper;
    public Animator Shopkeeper_animation;
    public Transform RepliesParent;

    Vector2 ShopkeeperReplyStartViewportPosition;
    /// <summary>
    /// Off-screen parking spot for reply labels that are back in the pool, set to (-999, -999) in
    /// Start.
    /// </summary>
    Vector2 ReplyRestingPosition;
    /// <summary>
    /// Pool of reusable speech labels, filled from RepliesParent's children in Start; a label
    /// leaves the queue while its float-and-fade tween runs and is enqueued again when it ends, so
    /// the pool size bounds how many replies can show at once.
    /// </summary>
    public Queue<TextMeshProUGUI> ShopkeeperReplies = new Queue<TextMeshProUGUI>();

    /// <summary>
    /// Seconds left until the next idle animation; ShopkeeperIdleAnimations counts it down each
    /// frame and ShowShopKeeperReply sets it back to the default, so the shopkeeper doesn't play an
    /// idle move right after speaking.
    /// </summary>
    float ShopkeeperDelayToNextAnimation; float ShopkeeperDefaultIdleDelay;
    /// <summary>
    /// Handle of the running idle loop, kept so OpenShop can stop an older loop before starting a
    /// new one and CloseShop can stop it.
    /// </summary>
    Coroutine ShopkeeperActiveCoroutine;
    /// <summary>
    /// Exclusive upper bounds for the random suffix of the localization keys, so 16 gives Reply_0
    /// to Reply_15 and 13 gives Welcome_0 to Welcome_12.
    /// </summary>
    int ShopkeeperRepliesCount; int ShopkeeperWelcomesCount;

    /// <summary>
    /// Slot lists per category; GenerateItems and LoadShop fill them by index, so each list needs
    /// at least as many slots as its category uses (six weapons, six armor, six spells, three
    /// accessories, five stat boosts, three recruits).
    /// </summary>
    public List<ShopSlot> ShopSlots_Weapons = new List<ShopSlot>();
    public List<ShopSlot> ShopSlots_Armor = new List<ShopSlot>();
    public List<ShopSlot> ShopSlots_Spells = new List<ShopSlot>();
    public List<ShopSlot> ShopSlots_Relics = new List<ShopSlot>();
    public List<ShopSlot> ShopSlots_Accessories = new List<ShopSlot>();
    public List<ShopSlot> ShopSlots_Recruitment = new List<ShopSlot>();
    public List<ShopSlot> ShopSlots_StatBoosts = new List<ShopSlot>();

    /// <summary>
    /// Category panels; ResetCurrentShop hides all of them and only the categories in use are
    /// switched back on, which also decides which slot lists UpdatePriceTextColorOnAllSlots visits.
    /// </summary>
    public GameObject Shop_Weapons; public GameObject Shop_Armor; public GameObject Shop_Spells; public GameObject Shop_Relics; public GameObject Shop_Accessories; public GameObject Shop_Recruitment; public GameObject Shop_StatBoosts;
    /// <summary>
    /// Ordered categories of the current shop; the order sets how LoadShop consumes saved items and
    /// which ShopTypeIcons entry shows each category.
    /// </summary>
    public List<ShopWareTypes> CurrentShopWares = new List<ShopWareTypes>();
    public List<Image> ShopTypeIcons = new List<Image>();

    public MapDotType CurrentShopType;

    /// <summary>
    /// Emission module cached in Start; writing rateOverTime on it changes the live particle
    /// system, as Unity's module structs forward to the system they came from.
    /// </summary>
    public ParticleSystem BuyingParticles; public ParticleSystem.EmissionModule BuyingParticles_Emission;
    public Button RerollButton; public Button LeaveButton;
    /// <summary>
    /// Gold charged for the next reroll; InitializeShop sets it to the base price times the
    /// tournament level and each reroll adds that same step again.
    /// </summary>
    public int CurrentRerollCost;
    public Image RerollGoldCoins; public TextMeshProUGUI RerollCostText; public TextMeshProUGUI RerollStaticText;

    public GameObject DuplicateRaceNote;

    /// <summary>
    /// Keeps the first ShopManager as the singleton; a later one logs a warning and destroys its
    /// whole game object, returning before it can overwrite instance.
    /// </summary>
    private void Awake()
    {
        if (instance != null)
        {
            Debug.LogWarning("More than one instance of ShopManager");
            Destroy(gameObject);
            return;
        }
        instance = this;
    }
    void Start()
    {
        ShopkeeperDefaultIdleDelay = 15;
        ShopkeeperReplyStartViewportPosition = Camera.main.ScreenToViewportPoint((Vector2)Shopkeeper.transform.position + Vector2.up * 5);
        ReplyRestingPosition = new Vector2(-999, -999);

        ShopkeeperRepliesCount = 16; ShopkeeperWelcomesCount = 13;

        // Each child of RepliesParent must carry a TextMeshProUGUI, and a CanvasGroup as well,
        // since ShowShopKeeperReply fetches that component from the label to fade it.
        foreach (Transform R in RepliesParent)
        {
            ShopkeeperReplies.Enqueue(R.GetComponent<TextMeshProUGUI>());
        }
        BuyingParticles_Emission = BuyingParticles.emission;
    }
    /// <summary>
    /// Builds a fresh general shop without saved data: clears panels, asks the map generator for a
    /// ware list, rolls stock for it and opens the screen; ResetCurrentShop runs first so panels
    /// from a previous shop don't stay visible.
    /// </summary>
    public void DebugOpenShop()
    {
        ResetCurrentShop();
        CurrentShopWares = MapSceneManager.instance.MapGenerator.CreateShopType(99);
        InitializeShop(MapDotType.Shop);
        OpenShop();
    }
    public void OpenShop()
    {
        TutorialManager.instance.ShowTutorialTip_IfViable(new Vector2(0.16f, 0.86f), TutorialCategory.Map, 4, 1);
        // Price colors are refreshed before the panel is shown so slots match current gold; alpha
        // starts at 0 and interaction stays off until FadeInShop completes.
        UpdatePriceTextColorOnAllSlots();
        ShopAlpha.alpha = 0; ShopAlpha.interactable = false;
        ShopMainObject.SetActive(true);
        StartCoroutine(FadeInShop());

        DimmingCanvas.instance.AdjustBackgroundDimness(0.5f);

        // Stopping the stored loop first keeps just one idle loop running when the shop is opened
        // again without being closed.
        if (ShopkeeperActiveCoroutine != null)
        {
            StopCoroutine(ShopkeeperActiveCoroutine);
        }
        ShopkeeperActiveCoroutine = StartCoroutine(ShopkeeperIdleAnimations());

        // The welcome line appears after a 0.2 second delay and lasts 2 seconds; Random.Range with
        // ints excludes the upper bound, so keys run Welcome_0 through Welcome_12.
        ShowShopKeeperReply("<size=150%><wave>" + LocalizationManager.GetTranslation("SHOPKEEPER/Welcome_" + Random.Range(0, ShopkeeperWelcomesCount)), 2, 0.2f);
        AudioManager.instance.PlayEffect("MapNode_OpenShop");
    }
    /// <summary>
    /// Hides the screen and undoes OpenShop's dimming and idle loop; it stops the coroutine stored
    /// by OpenShop, so it pairs with an earlier OpenShop call.
    /// </summary>
    public void CloseShop()
    {
        ShopMainObject.SetActive(false); ShopAlpha.alpha = 0; 

        DimmingCanvas.instance.AdjustBackgroundDimness(0);

        MapSceneManager.instance.UpdateTravelingTeamVisualization();

        StopCoroutine(ShopkeeperActiveCoroutine);
        AudioManager.instance.PlayEffect("MapNode_Close");
    }
    /// <summary>
    /// Moves the shared particle system to Location and uses amount as its emission rate per second
    /// before playing, so one system serves every purchase spot.
    /// </summary>
    public void ShowBuyingParticlesAtLocation(Vector2 Location, int amount)
    {
        BuyingParticles.transform.position = Location;
        BuyingParticles_Emission.rateOverTime = amount;
        BuyingParticles.Play();
    }

    /// <summary>
    /// Sets the Animator's "Animation" integer to id and clears it back to 0 five frames later, so
    /// the value acts as a short pulse a transition can read rather than a value that stays set.
    /// </summary>
    public void PlayShopKeeperAnimation(int id)
    {
        Shopkeeper_animation.SetInteger("Animation", id);
        StartCoroutine(ResetShopkeeperAnimation());
    }
    IEnumerator ResetShopkeeperAnimation()
    {
        yield return null; yield return null; yield return null; yield return null; yield return null;
        Shopkeeper_animation.SetInteger("Animation", 0);
    }
    /// <summary>
    /// Hides every category panel; callers then activate only the ones the new shop uses. Slot
    /// contents are left as they are.
    /// </summary>
    public void ResetCurrentShop()
    {
        Shop_Weapons.SetActive(false);
        Shop_Armor.SetActive(false);
        Shop_Spells.SetActive(false);
        Shop_Relics.SetActive(false);
        Shop_Accessories.SetActive(false);
        Shop_Recruitment.SetActive(false);
        Shop_StatBoosts.SetActive(false);
    }
    /// <summary>
    /// Turns run progression into an ordered list of exactly numberofitems rarities. Weights are
    /// blended from table columns by progression, normalized to sum to 1, scaled by numberofitems
    /// and rounded by largest remainder so the counts always add up. The returned list runs from
    /// lowest to highest rarity, which callers rely on when they assign entry i to slot i.
    /// </summary>
    public List<Rarity> CreateRarityDistribution(float Progression, int numberofitems, bool OnlyThreeOptions = false)
    {
        List<Rarity> returnable = new List<Rarity>();

        float[,] ProgressionTable = GlobalVariables.ShopRarityDistributionTable;
        float[,] ThreeRarityProgressionTable = GlobalVariables.ShopRarityDistributionTable_ThreeRarities;

        // Columns are 0.2 wide and the fraction inside one blends toward the next. Example:
        // Progression 0.3 gives column 1 and a remainder of about 0.5, so each weight lies halfway
        // between columns 1 and 2; Progression 1.4 clamps to column 5 and uses it alone.
        int progressioncolumn = Mathf.FloorToInt(Progression / 0.2f);
        float remainingProgression = (Progression * 5) % 1;
        if (progressioncolumn >= 5)
        {
            progressioncolumn = 5; remainingProgression = 0;
        }

        List<float> ProgressionList = new List<float>();

        List<int> raritydistribution;

        // Three-tier mode reads three rarity weights per step from its own table; the output
        // mapping further down places these two steps above the first rarity.
        if (OnlyThreeOptions)
        {
            raritydistribution = new List<int> { 0, 0, 0 };
            for (int RarityTier = 0; RarityTier < 3; RarityTier++)
            {
                // The next column index is clamped to 5 so the last column blends with itself.
                ProgressionList.Add(Mathf.Lerp(ThreeRarityProgressionTable[progressioncolumn, RarityTier], ThreeRarityProgressionTable[Mathf.Clamp(progressioncolumn + 1, 0, 5), RarityTier], remainingProgression));
            }
        }
        else
        {
            raritydistribution = new List<int> { 0, 0, 0, 0, 0 };
            bool HaveFloor4 = false;
            for (int RarityTier = 0; RarityTier < 5; RarityTier++)
            {
                if (HaveFloor4 && ProgressionTable[progressioncolumn, RarityTier] == 0)
                {
                    ProgressionList.Add(0f); continue;
                }
                ProgressionList.Add(Mathf.Lerp(ProgressionTable[progressioncolumn, RarityTier], ProgressionTable[Mathf.Clamp(progressioncolumn + 1, 0, 5), RarityTier], remainingProgression));
            }
        }

        //Rounding variables
        float totals = 0;
        ProgressionList.ForEach(x => totals += x);
        // Dividing by the total makes the weights sum to 1, so table rows need not be normalized,
        // but the blended weights must have a positive sum.
        float multiplier = 1 / totals;

        for (int i = 0; i < ProgressionList.Count; i++) ProgressionList[i] *= multiplier;

        List<float> RoundingList = new List<float>();

        //Amount calculations
        int currentiteration = 0;
        int currentcount = 0;
        // Each tier first gets the floor of its share of numberofitems, and its leftover fraction
        // is kept for the rounding pass.
        foreach (float P in ProgressionList)
        {
            int ProgressionCount = Mathf.FloorToInt(P * numberofitems);
            RoundingList.Add((P * numberofitems) % 1);
            raritydistribution[currentiteration] = ProgressionCount;
            currentcount += ProgressionCount;
            currentiteration++;
        }

        // Example: normalized weights 0.5, 0.3, 0.2, 0, 0 with six items give 3, 1 and 1
        // (remainders 0, 0.8 and 0.2), total 5; the one missing item goes to the largest
        // remainder, tier 1, giving 3, 2, 1.
        for (; currentcount < numberofitems; currentcount++)
        {
            currentiteration = 0;
            float biggest = 0;
            int biggestindex = -1;

            foreach (float P in RoundingList)
            {
                if (P > biggest)
                {
                    biggestindex = currentiteration;
                    biggest=P;
                }
                currentiteration++;
            }

            // The chosen tier gets one extra item and its remainder is zeroed so later passes pick
            // a different tier; on ties the strict comparison above keeps the lower tier.
            raritydistribution[biggestindex]++;
            RoundingList[biggestindex] = 0;
        }

        // Enum offset: tier index k becomes (Rarity)(k + 1) in five-tier mode and (Rarity)(k + 2)
        // in three-tier mode, so the example above yields three (Rarity)1, two (Rarity)2 and one
        // (Rarity)3, in that order.
        currentiteration = 1;

        //Counting Completed

        foreach (int count in raritydistribution)
        {
            if (OnlyThreeOptions)
            {
                for (int i = 0; i < count; i++)
                {
                    returnable.Add((Rarity)(currentiteration + 1));
                }
            }
            else
            {
                for (int i = 0; i < count; i++)
                {
                    returnable.Add((Rarity)currentiteration);
                }
            }
            currentiteration++;
        }
        return returnable;
    }
    /// <summary>
    /// Applies a discount to every recruitment slot and, unless the run lifts race limits, shows
    /// the duplicate race note; InitializeShop hides the note again for the next shop.
    /// </summary>
    public void DiscountRecruits(int discount)
    {
        foreach(ShopSlot S in ShopSlots_Recruitment)
        {
            S.DiscountThis(discount);
        }
        if (!ProgressManager.instance.ActiveRunModifiers.Contains(RunModifier.NoRaceRestrictions))
        {
            DuplicateRaceNote.SetActive(true);
        }
    }
    /// <summary>
    /// Checks gold before charging and, when short, shows a localized error a little above the cost
    /// text. A paid reroll regenerates every category in CurrentShopWares and then raises the price
    /// by the base step.
    /// </summary>
    public void RerollItems()
    {
        if (!ProgressManager.instance.CanPlayerAfford(CurrentRerollCost))
        {
            ErrorMessaging.instance.ShowErrorMessage(Camera.main.WorldToScreenPoint(RerollCostText.transform.position + Vector3.up * 12), LocalizationManager.GetTranslation("UI.ERROR/NotEnoughGold"));
            return;
        }
        AudioManager.instance.PlayEffect("RerollShop");

        ProgressManager.instance.AdjustPlayerGold(-CurrentRerollCost);

        GenerateItems(CurrentShopWares);
        // Growth is linear: with a base price of 10 at tournament level 2 the costs run 20, then
        // 40, then 60.
        CurrentRerollCost += GlobalVariables.DefaultShopRerollPrice * ProgressManager.instance.CurrentTournamentLevel;
        RerollCostText.SetText(CurrentRerollCost.ToString());
        // Runs after gold is deducted, so slot and reroll colors reflect the new balance.
        UpdatePriceTextColorOnAllSlots();
    }
    /// <summary>
    /// Alpha rises by three times the frame time each frame, so the fade takes about a third of a
    /// second; the group becomes interactable only at the end, so clicks during the fade are
    /// ignored.
    /// </summary>
    IEnumerator FadeInShop()
    {
        for (float timer = 0f; timer < 1f; timer += Time.deltaTime * 3f)
        {
            ShopAlpha.alpha = timer;
            yield return null;
        }
        ShopAlpha.alpha = 1;
        ShopAlpha.interactable = true;
    }

    /// <summary>
    /// Sets up a freshly rolled shop from CurrentShopWares, which the caller must fill first; the
    /// reroll price restarts at the base step and a duplicate race note left by an earlier discount
    /// is hidden.
    /// </summary>
    public void InitializeShop(MapDotType type)
    {
        CurrentShopType = type;
        GenerateItems(CurrentShopWares);
        CurrentRerollCost = GlobalVariables.DefaultShopRerollPrice * ProgressManager.instance.CurrentTournamentLevel;

        ShopTypeInitializationAdjustments();
        DuplicateRaceNote.SetActive(false);
    }
    /// <summary>
    /// Shared finishing step for new and loaded shops: shows the shopkeeper and reroll button,
    /// writes the current reroll cost, and gives icon i the sprite of ware i, so ShopTypeIcons
    /// needs an entry for each ware.
    /// </summary>
    public void ShopTypeInitializationAdjustments()
    {
        Shopkeeper.enabled = true;
        RerollCostText.SetText(CurrentRerollCost.ToString());
        RerollButton.gameObject.SetActive(true);

        for (int i = 0; i < CurrentShopWares.Count; i++)
        {
            ShopTypeIcons[i].sprite = MapSceneManager.instance.MapGenerator.GetSpriteForShopType(CurrentShopWares[i]);
        }
    }
    /// <summary>
    /// Rebuilds a saved shop. With no saved ware list it rolls a fresh general shop instead.
    /// Otherwise each category, in CurrentShopWares order, takes WareCounts[group] entries: items
    /// come from one running index shared by all item categories, while characters index their own
    /// list from 0. Slots with no content are shown as bought and stored discounts are drawn again.
    /// </summary>
    public void LoadShop(MapDotType type, List<Item> items, List<Character> characters, List<int> WareCounts)
    {
        if(CurrentShopWares == null || CurrentShopWares.Count == 0)
        {
            ResetCurrentShop(); InitializeShop(MapDotType.Shop); return;
        }

        CurrentShopType = type;

        int currentwarecount = 0; int currentcountgroup = 0;

        // Only the general shop type restores slots; other types go straight to the finishing
        // step.
        if (type == MapDotType.Shop)
        {
            foreach (ShopWareTypes t in CurrentShopWares)
            {
                switch (t)
                {
                    case ShopWareTypes.Weapons:
                        Shop_Weapons.SetActive(true);
                        // Example: wares Weapons then Armor with counts 6 and 6 read items 0 to 5
                        // for weapons and 6 to 11 for armor, so items must be stored in the same
                        // category order.
                        for (int i = 0; i < WareCounts[currentcountgroup]; i++)
                        {
                            ShopSlots_Weapons[i].InitializeThisSlot(items[currentwarecount],null);
                            currentwarecount++;
                        }
                        // Checks every slot in the category, including any beyond the saved count;
                        // a slot with no item is shown as bought.
                        foreach(ShopSlot s in ShopSlots_Weapons)
                        {
                            if (s.ContainsItem == null)
                            {
                                s.SetAsBought(); continue;
                            }
                            // A discount stored on the item is copied to the slot's ActiveDiscount
                            // and drawn again.
                            if (s.ContainsItem.Discount > 0)
                            {
                                s.ActiveDiscount = s.ContainsItem.Discount;
                                s.VisualizeDiscount(s.ContainsItem.Discount);
                            }
                        }
                        currentcountgroup++; break;

                    case ShopWareTypes.Armor:
                        Shop_Armor.SetActive(true);
                        for (int i = 0; i < WareCounts[currentcountgroup]; i++)
                        {
                            ShopSlots_Armor[i].InitializeThisSlot(items[currentwarecount],null);
                            currentwarecount++;
                        }
                        foreach (ShopSlot s in ShopSlots_Armor)
                        {
                            if (s.ContainsItem == null)
                            {
                                s.SetAsBought(); continue;
                            }
                            if (s.ContainsItem.Discount > 0)
                            {
                                s.ActiveDiscount = s.ContainsItem.Discount;
                                s.VisualizeDiscount(s.ContainsItem.Discount);
                            }
                        }
                        currentcountgroup++; break;

                    case ShopWareTypes.Accessories:
                        Shop_Accessories.SetActive(true);
                        for (int i = 0; i < WareCounts[currentcountgroup]; i++)
                        {
                            ShopSlots_Accessories[i].InitializeThisSlot(items[currentwarecount],null);
                            currentwarecount++;
                        }
                        foreach (ShopSlot s in ShopSlots_Accessories)
                        {
                            if (s.ContainsItem == null)
                            {
                                s.SetAsBought(); continue;
                            }
                            if (s.ContainsItem.Discount > 0)
                            {
                                s.ActiveDiscount = s.ContainsItem.Discount;
                                s.VisualizeDiscount(s.ContainsItem.Discount);
                            }
                        }
                        currentcountgroup++; break;

                    case ShopWareTypes.Spellbooks:
                        Shop_Spells.SetActive(true);
                        for (int i = 0; i < WareCounts[currentcountgroup]; i++)
                        {
                            ShopSlots_Spells[i].InitializeThisSlot(items[currentwarecount],null);
                            currentwarecount++;
                        }
                        foreach (ShopSlot s in ShopSlots_Spells)
                        {
                            if (s.ContainsItem == null)
                            {
                                s.SetAsBought(); continue;
                            }
                            if (s.ContainsItem.Discount > 0)
                            {
                                s.ActiveDiscount = s.ContainsItem.Discount;
                                s.VisualizeDiscount(s.ContainsItem.Discount);
                            }
                        }
                        currentcountgroup++; break;

                    case ShopWareTypes.Statboosts:
                        Shop_StatBoosts.SetActive(true);
                        for (int i = 0; i < WareCounts[currentcountgroup]; i++)
                        {
                            ShopSlots_StatBoosts[i].InitializeThisSlot(items[currentwarecount],null);
                            currentwarecount++;
                        }
                        foreach (ShopSlot s in ShopSlots_StatBoosts)
                        {
                            if (s.ContainsItem == null)
                            {
                                s.SetAsBought(); continue;
                            }
                            if (s.ContainsItem.Discount > 0)
                            {
                                s.ActiveDiscount = s.ContainsItem.Discount;
                                s.VisualizeDiscount(s.ContainsItem.Discount);
                            }
                        }
                        currentcountgroup++; break;

                    case ShopWareTypes.Characters:
                        Shop_Recruitment.SetActive(true);
                        for (int i = 0; i < WareCounts[currentcountgroup]; i++)
                        {
                            // Recruits are read with i directly, not with the shared item index,
                            // because characters come in a separate list.
                            ShopSlots_Recruitment[i].InitializeThisSlot(null, characters[i]);
                        }
                        foreach (ShopSlot s in ShopSlots_Recruitment)
                        {
                            if (s.ContainsCharacter == null)
                            {
                                s.SetAsBought(); continue;
                            }
                            // Character discounts live on CharacterPrice_Discount rather than on
                            // an item.
                            if (s.ContainsCharacter.CharacterPrice_Discount > 0)
                            {
                                s.ActiveDiscount = s.ContainsCharacter.CharacterPrice_Discount;
                                s.VisualizeDiscount(s.ContainsCharacter.CharacterPrice_Discount);
                            }
                        }
                        currentcountgroup++; break;
                }
            }
        }
        ShopTypeInitializationAdjustments(); 
    }
    /// <summary>
    /// Rolls new stock for each listed category, with slot counts fixed by the switch at the end.
    /// The local helpers share a pattern: one rarity per slot from an ordered list, then item draws
    /// retried up to 99 times to avoid repeats while
    /// GlobalVariables.PreventDuplicateItemTypesInShop is set.
    /// </summary>
    public void GenerateItems(List<ShopWareTypes> WareTypes)
    {
        void InitializeWeapons(int amount, int startfromindex)
        {
            Shop_Weapons.SetActive(true);
            // The list is ordered from low to high, so slot i takes the i-th rarity and lower
            // tiers fill the first slots.
            List<Rarity> WeaponRarityList = CreateRarityDistribution(ProgressManager.instance.CurrentTotalProgressionValue, amount);

            List<int> ExcludedIDList = new List<int>();

            // Special weapons become possible only once the player's profile level reaches the
            // unlock level.
            bool RareEquipmentEnabled = PlayerProfile.instance.PlayerProgressLevel >= GlobalVariables.RareEquipment_UnlockLevel;

            // Past progression 1 every weapon slot is Legendary, replacing the distribution.
            if (ProgressManager.instance.CurrentTotalProgressionValue > 1)
            {
                for (int i = 0; i < WeaponRarityList.Count; i++)
                {
                    WeaponRarityList[i] = Rarity.Legendary;
                }
            }

            for (int i = 0; i < amount; i++)
            {
                int failsafecounter = 0;
                Item item;
                // Each attempt first may roll a special weapon when the rarity meets the threshold
                // and Random.value falls under the chance, and otherwise takes a normal weapon of
                // that rarity; it repeats while duplicate prevention is on and the ID was already
                // used, up to 99 draws.
                do
                {
                    failsafecounter++;
                    item = null;
                    if (RareEquipmentEnabled)
                    {
                        if ((int)WeaponRarityList[i] >= (int)GlobalVariables.MinimumRarityForRareWeaponSpawns)
                        {
                            if (Random.value < GlobalVariables.ChanceToSpawnRareEquipment)
                            {
                                item = GlobalItemDatabase.instance.GetRandomSpecialWeapon(WeaponRarityList[i]);
                            }
                        }
                    }
                    if (item == null)
                    {
                        item = GlobalItemDatabase.instance.GetRandomInstantiatedWeapon(WeaponRarityList[i]);
                    }
                } while (failsafecounter < 99 && GlobalVariables.PreventDuplicateItemTypesInShop && ExcludedIDList.Contains(item.ItemID));

                // After 99 draws the last item is kept even if it repeats, and a warning is
                // logged.
                if(failsafecounter >= 99)
                {
                    Debug.LogWarning("Ran out of unique weapons: " + item.ItemID + " " + WeaponRarityList[i]);
                }

                // The ID is recorded so later slots of this category avoid it; the list is local,
                // so other categories and rerolls start fresh.
                ExcludedIDList.Add(item.ItemID);

                // startfromindex shifts which slots are filled; the switch below always passes 0.
                ShopSlots_Weapons[i + startfromindex].InitializeThisSlot(item, null);
            }
        }
        // Same procedure as weapons, using the armor threshold, special armor pool and armor
        // slots.
        void InitializeArmor(int amount, int startfromindex)
        {
            Shop_Armor.SetActive(true);
            List<Rarity> ArmorRarityList = CreateRarityDistribution(ProgressManager.instance.CurrentTotalProgressionValue, amount);

            List<int> ExcludedIDList = new List<int>();

            bool RareEquipmentEnabled = PlayerProfile.instance.PlayerProgressLevel >= GlobalVariables.RareEquipment_UnlockLevel;

            if (ProgressManager.instance.CurrentTotalProgressionValue > 1)
            {
                for (int i = 0; i < ArmorRarityList.Count; i++)
                {
                    ArmorRarityList[i] = Rarity.Legendary;
                }
            }

            for (int i = 0; i < amount; i++)
            {
                int failsafecounter = 0;
                Item item;
                do
                {
                    failsafecounter++;
                    item = null;
                    if (RareEquipmentEnabled)
                    {
                        if ((int)ArmorRarityList[i] >= (int)GlobalVariables.MinimumRarityForRareArmorSpawns)
                        {
                            if (Random.value < GlobalVariables.ChanceToSpawnRareEquipment)
                            {
                                item = GlobalItemDatabase.instance.GetRandomSpecialArmor(ArmorRarityList[i]);
                            }
                        }
                    }
                    if (item == null)
                    {
                        item = GlobalItemDatabase.instance.GetRandomInstantiatedArmor(ArmorRarityList[i]);
                    }
                } while (failsafecounter < 99 && GlobalVariables.PreventDuplicateItemTypesInShop && ExcludedIDList.Contains(item.ItemID));

                if (failsafecounter >= 99)
                {
                    Debug.LogWarning("Ran out of unique armor: " + item.ItemID + " " + ArmorRarityList[i]);
                }

                ExcludedIDList.Add(item.ItemID);

                ShopSlots_Armor[i + startfromindex].InitializeThisSlot(item, null);
            }
        }
        // Spellbooks use the fixed list from GetRarityListForSkills, which has six entries, so
        // amount must not exceed six; repeats are judged by the skill a book gives, so two books
        // teaching one skill count as duplicates.
        void InitializeSpells(int amount)
        {
            Shop_Spells.SetActive(true);
            List<Rarity> SpellsRarityList = GetRarityListForSkills();

            List<int> ExcludedIDList = new List<int>();

            for (int i = 0; i < amount; i++)
            {
                int failsafecounter = 0;
                Item item;
                do
                {
                    failsafecounter++;
                    item = GlobalItemDatabase.instance.GetRandomInstantiatedSpellbook(SpellsRarityList[i]);
                } while (failsafecounter < 99 && GlobalVariables.PreventDuplicateItemTypesInShop && ExcludedIDList.Contains(item.GivesSkill.ID));

                if (failsafecounter >= 99)
                {
                    Debug.LogWarning("Ran out of unique skills: " + item.ItemID + " " + SpellsRarityList[i]);
                }

                ExcludedIDList.Add(item.GivesSkill.ID);

                ShopSlots_Spells[i].InitializeThisSlot(item, null);
            }
        }
        // Accessories use the three-tier distribution, so their rarities start two steps above the
        // first; a special pick comes from a legendary accessory pool that isn't passed the slot's
        // rarity, and running out of unique picks is not logged.
        void InitializeAccessories(int amount)
        {
            Shop_Accessories.SetActive(true);
            List<int> ExcludedIDList = new List<int>();
            List<Rarity> AccessoryRarityList = CreateRarityDistribution(ProgressManager.instance.CurrentTotalProgressionValue, amount, true);

            bool RareEquipmentEnabled = PlayerProfile.instance.PlayerProgressLevel >= GlobalVariables.RareEquipment_UnlockLevel;

            for (int i = 0; i < amount; i++)
            {
                int failsafecounter = 0;
                Item item;
                do
                {
                    failsafecounter++;
                    item = null;
                    if (RareEquipmentEnabled && (int)AccessoryRarityList[i] >= (int)GlobalVariables.MinimumRarityForRareAccessorySpawns && Random.value < GlobalVariables.ChanceToSpawnRareEquipment)
                    {
                        item = GlobalItemDatabase.instance.GetRandomSpecialLegendaryAccessory();
                    }
                    else
                    {
                        item = GlobalItemDatabase.instance.GetRandomInstantiatedAccessorySlotItem(AccessoryRarityList[i]);
                    }
                } while (failsafecounter < 99 && GlobalVariables.PreventDuplicateItemTypesInShop && ExcludedIDList.Contains(item.ItemID));

                ExcludedIDList.Add(item.ItemID);

                ShopSlots_Accessories[i].InitializeThisSlot(item, null);
            }
        }
        // Recruits take rarity from the shared distribution with two overrides: below progression
        // 0.08 all are Common, and above 1 all are Legendary and also get a flat main stat bonus.
        void InitializeRecruitment(int amount)
        {
            Shop_Recruitment.SetActive(true);
            List<int> RaceExcludeList = new List<int>();
            List<Rarity> CharacterRarityList = CreateRarityDistribution(ProgressManager.instance.CurrentTotalProgressionValue, amount);

            int Floor5StatIncrease = 0;
            if (ProgressManager.instance.CurrentTotalProgressionValue < 0.08f)
            {
                CharacterRarityList.Clear();
                for (int i = 0; i < amount; i++)
                {
                    CharacterRarityList.Add(Rarity.Common); //Floor 1 Just shows common characters
                }
            }
            else if (ProgressManager.instance.CurrentTotalProgressionValue > 1)
            {
                for(int i = 0; i < CharacterRarityList.Count; i++)
                {
                    CharacterRarityList[i] = Rarity.Legendary;
                } //Floor 5 Just shows UR characters now 

                // Example: progression 1.5 gives round(0.5 * 18) = 9 added to the main stats,
                // after which value and price are recalculated.
                Floor5StatIncrease = Mathf.RoundToInt((ProgressManager.instance.CurrentTotalProgressionValue - 1) * 18);
            }

            for (int i = 0; i < amount; i++)
            {
                // The exclude list is passed in so that, when RecruitmentOnlyUniqueRaces is on,
                // later recruits in this roll avoid races already offered.
                Character C = GlobalCharacterData.instance.GetRandomInstantiatedCharacter(RaceExcludeList);
                // Rarity is set before InitializeCharacter, so initialization works with the
                // chosen rarity.
                C.SetRarity(CharacterRarityList[i]);
                C.InitializeCharacter();

                if (Floor5StatIncrease > 0)
                {
                    C.AdjustMainStatsByAmount_Main(Floor5StatIncrease);
                    C.UpdateCharacterValueAndPrice();
                }

                C.Team = 0;

                if (GlobalVariables.RecruitmentOnlyUniqueRaces)
                {
                    RaceExcludeList.Add(C.Race);
                }
                ShopSlots_Recruitment[i].InitializeThisSlot(null, C);

                // A recruit whose race the player already has gets a warning line on its slot
                // unless the run lifts race limits.
                if (ProgressManager.instance.DoesPlayerHaveThisRace(C.Race))
                {
                    if (!ProgressManager.instance.ActiveRunModifiers.Contains(RunModifier.NoRaceRestrictions))
                    {
                        ShopSlots_Recruitment[i].AdjustExtraDetailText(LocalizationManager.GetTranslation("UI.MAP/DuplicateRaceShopWarning"));
                    }
                }
            }
        }
        // Stat boost slots don't check for repeats; each slot tries a special consumable first,
        // then, with the healing potion glory effect, a potion at HealingPotionShopChance, and
        // falls back to a normal stat boost of that rarity.
        void InitializeStatboosts(int amount)
        {
            //Healing potion check
            Shop_StatBoosts.SetActive(true);

            List<Rarity> ItemRarityList = CreateRarityDistribution(ProgressManager.instance.CurrentTotalProgressionValue, amount);

            bool RareEquipmentEnabled = PlayerProfile.instance.PlayerProgressLevel >= GlobalVariables.RareEquipment_UnlockLevel;

            bool HealingPotionsUnlocked = ProgressManager.instance.ActiveGloryLevelEffects.Contains(AdditionalGloryEffect.HealingPotionsInShops);

            for (int i = 0; i < amount; i++)
            {
                Item item = null;
                if (RareEquipmentEnabled && (int)ItemRarityList[i] >= (int)GlobalVariables.MinimumRarityForRareConsumableSpawns && Random.value < GlobalVariables.ChanceToSpawnRareEquipment)
                {
                    item = GlobalItemDatabase.instance.GetRandomSpecialConsumable(ItemRarityList[i]);
                }
                else if (HealingPotionsUnlocked)
                {
                    if (Random.value < GlobalVariables.HealingPotionShopChance)
                    {
                        item = GlobalItemDatabase.instance.GetInstantiatedHealingPotion(ItemRarityList[i]);
                    }
                }

                if (item == null)
                {
                    item = GlobalItemDatabase.instance.GetRandomInstantiatedStatBoostItem(ItemRarityList[i]);
                }

                ShopSlots_StatBoosts[i].InitializeThisSlot(item, null);
            }
        }
        // Picks one of six fixed rarity lists by which sixth of progression the run is in.
        // Example: progression 0.7 is above 4/6, so it returns two Uncommon, two Rare and two
        // Epic; at or below 1/6 all six are Uncommon.
        List<Rarity> GetRarityListForSkills()
        {
            float Progression = ProgressManager.instance.CurrentTotalProgressionValue;
            if (Progression > 5f / 6f)
            {
                return new List<Rarity> { Rarity.Uncommon, Rarity.Rare, Rarity.Rare, Rarity.Epic, Rarity.Epic, Rarity.Epic };
            }
            else if (Progression > 4f / 6f)
            {
                return new List<Rarity> { Rarity.Uncommon, Rarity.Uncommon, Rarity.Rare, Rarity.Rare, Rarity.Epic, Rarity.Epic };
            }
            else if (Progression > 3f / 6f)
            {
                return new List<Rarity> { Rarity.Uncommon, Rarity.Uncommon, Rarity.Rare, Rarity.Rare, Rarity.Rare, Rarity.Epic };
            }
            else if (Progression > 2f / 6f)
            {
                return new List<Rarity> { Rarity.Uncommon, Rarity.Uncommon, Rarity.Uncommon, Rarity.Rare, Rarity.Rare, Rarity.Rare };
            }
            else if (Progression > 1f / 6f)
            {
                return new List<Rarity> { Rarity.Uncommon, Rarity.Uncommon, Rarity.Uncommon, Rarity.Uncommon, Rarity.Rare, Rarity.Rare };
            }
            return new List<Rarity> { Rarity.Uncommon, Rarity.Uncommon, Rarity.Uncommon, Rarity.Uncommon, Rarity.Uncommon, Rarity.Uncommon };
        }

        // Fixed slot counts per category; a ware type not listed here rolls nothing.
        foreach (ShopWareTypes t in WareTypes)
        {
            switch (t)
            {
                case ShopWareTypes.Weapons:
                    InitializeWeapons(6, 0);
                    break;
                case ShopWareTypes.Armor:
                    InitializeArmor(6, 0);
                    break;
                case ShopWareTypes.Accessories:
                    InitializeAccessories(3);
                    break;
                case ShopWareTypes.Spellbooks:
                    InitializeSpells(6);
                    break;
                case ShopWareTypes.Statboosts:
                    InitializeStatboosts(5);
                    break;
                case ShopWareTypes.Characters:
                    InitializeRecruitment(3);
                    break;
            }
        }
    }
    /// <summary>
    /// Recolors prices against current gold, visiting only active panels and slots whose image is
    /// enabled; then tints the reroll cost, coins and label one way when the cost exceeds the
    /// player's gold and another way, with plain white coins, when it can be paid.
    /// </summary>
    public void UpdatePriceTextColorOnAllSlots()
    {
        if (Shop_Weapons.activeSelf)
        {
            foreach (ShopSlot S in ShopSlots_Weapons)
            {
                if (S.SlotImage.enabled)
                {
                    S.UpdatePriceTextColor();
                }
            }
        }
        if (Shop_Armor.activeSelf)
        {
            foreach (ShopSlot S in ShopSlots_Armor)
            {
                if (S.SlotImage.enabled)
                {
                    S.UpdatePriceTextColor();
                }
            }
        }
        if (Shop_Spells.activeSelf)
        {
            foreach (ShopSlot S in ShopSlots_Spells)
            {
                if (S.SlotImage.enabled)
                {
                    S.UpdatePriceTextColor();
                }
            }
        }
        if (Shop_Relics.activeSelf)
        {
            foreach (ShopSlot S in ShopSlots_Relics)
            {
                if (S.SlotImage.enabled)
                {
                    S.UpdatePriceTextColor();
                }
            }
        }
        if (Shop_Accessories.activeSelf)
        {
            foreach (ShopSlot S in ShopSlots_Accessories)
            {
                if (S.SlotImage.enabled)
                {
                    S.UpdatePriceTextColor();
                }
            }
        }
        if (Shop_Recruitment.activeSelf)
        {
            foreach (ShopSlot S in ShopSlots_Recruitment)
            {
                if (S.SlotImage.enabled)
                {
                    S.UpdatePriceTextColor();
                }
            }
        }
        if (Shop_StatBoosts.activeSelf)
        {
            foreach (ShopSlot S in ShopSlots_StatBoosts)
            {
                if (S.SlotImage.enabled)
                {
                    S.UpdatePriceTextColor();
                }
            }
        }

        if (CurrentRerollCost > ProgressManager.instance.PlayerTotalGold)
        {
            RerollCostText.color = new Color(1, 0.56f, 0.56f, 1); RerollGoldCoins.color = new Color(0.95f, 0.54f, 1f, 0.85f); RerollStaticText.color = new Color(1, 0.56f, 0.56f, 1);
        }
        else
        {
            RerollCostText.color = new Color(1, 0.96f, 0.5f, 1); RerollGoldCoins.color = Color.white; RerollStaticText.color = new Color(1, 0.96f, 0.5f, 1);
        }
    }
    /// <summary>
    /// Called after a purchase: shows a 2.5 second reply and refreshes price colors against the
    /// player's gold.
    /// </summary>
    public void SomethingWasBought()
    {
        ShowShopKeeperReply(GetRandomShopKeeperLine(), 2.5f);
        UpdatePriceTextColorOnAllSlots();
    }
    /// <summary>
    /// Builds a random reply from keys Reply_0 to Reply_15, prefixed with a wave tag.
    /// </summary>
    string GetRandomShopKeeperLine()
    {
        return "<wave>" + LocalizationManager.GetTranslation("SHOPKEEPER/Reply_" + Random.Range(0, ShopkeeperRepliesCount));
    }
    /// <summary>
    /// With a delay, the call defers itself through DelayShowLine, which waits and then calls again
    /// with no delay; otherwise it takes a pooled label, plays shopkeeper animation 1 or 2 (the int
    /// upper bound is exclusive) and resets the idle countdown.
    /// </summary>
    void ShowShopKeeperReply(string text, float duration, float initialdelay = 0)
    {
        if(initialdelay > 0)
        {
            StartCoroutine(DelayShowLine()); return;
        }

        ShopkeeperDelayToNextAnimation = ShopkeeperDefaultIdleDelay;
        PlayShopKeeperAnimation(Random.Range(1, 3));
        TextMeshProUGUI NewReply = ShopkeeperReplies.Dequeue();
        CanvasGroup NewReplyAlpha = NewReply.GetComponent<CanvasGroup>();

        NewReply.SetText(text);
        // The label starts just above the shopkeeper at a random horizontal offset between -2.8
        // and 1.8 units, so overlapping replies spread out.
        NewReply.transform.position = Shopkeeper.transform.position + Vector3.up * 0.1f + Vector3.right * Random.Range(-2.8f, 1.8f);

        NewReplyAlpha.alpha = 1;
        // Over duration seconds the label rises 2 units and fades out together, then is parked
        // off-screen, emptied and returned to the pool.
        DOTween.Sequence().SetEase(Ease.InSine).
            Append(NewReply.transform.DOMove(NewReply.transform.position + Vector3.up*2, duration)).
            Join(NewReplyAlpha.DOFade(0, duration)).
            OnComplete(()=>{ ResetAndEnqueueShopkeeperReply(); });

        // Local callback capturing NewReply, so each tween returns its own label to the queue.
        void ResetAndEnqueueShopkeeperReply()
        {
            NewReply.transform.position = ReplyRestingPosition;
            NewReply.SetText("");
            ShopkeeperReplies.Enqueue(NewReply);
        }
        IEnumerator DelayShowLine()
        {
            yield return new WaitForSeconds(initialdelay);
            ShowShopKeeperReply(text, duration);
        }
    }
    /// <summary>
    /// Runs until OpenShop or CloseShop stops it: each frame it subtracts frame time, and when the
    /// countdown reaches zero it plays animation 3 and restarts from the 15 second default; replies
    /// push that moment back.
    /// </summary>
    IEnumerator ShopkeeperIdleAnimations()
    {
        ShopkeeperDelayToNextAnimation = ShopkeeperDefaultIdleDelay;
        while (true)
        {
            ShopkeeperDelayToNextAnimation -= Time.deltaTime;
            if (ShopkeeperDelayToNextAnimation <= 0)
            {
                PlayShopKeeperAnimation(3);
                ShopkeeperDelayToNextAnimation = ShopkeeperDefaultIdleDelay;
            }
            yield return null;
        }
    }
}
