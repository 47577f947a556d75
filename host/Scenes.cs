// The start: the four scenes as tables (which of the game's components go on which object, prefabs, parts, counts) and the few values the jobs need.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Scenes
{
    public static void Register()
    {
        SceneManager.RegisterSceneBuilder("PersistentObjects", PersistentObjects);
        SceneManager.RegisterSceneBuilder("MainMenu", MainMenuScene);
        SceneManager.RegisterSceneBuilder("Map", MapScene);
        SceneManager.RegisterSceneBuilder("Battle", BattleScene);
    }

    // ---- the scenes: one object per manager or panel ----

    static void PersistentObjects()
    {
        var b = new SceneBuilder(true);
        // First, so its Awake sees the ProgressManager of an earlier load before this scene's own wakes.
        b.AddEach(typeof(PersistentObjectCulling));
        b.AddEach(typeof(LogWriter), typeof(SteamIntegration));
        b.AddEach(ContentHolders);
        b.AddEach(typeof(GlobalMiscInfo), typeof(GlobalMiscSprites), typeof(CharacterColorCustomizer), typeof(ProgressManager), typeof(SaveManager),
            typeof(PlayerPreferences), typeof(PlayerLifetimeStats), typeof(PlayerProfile), typeof(AudioManager), typeof(EventSystem),
            typeof(SceneTransitionVisuals), typeof(SceneChangeCameraUpdate), typeof(TooltipManager), typeof(CharacterTooltip), typeof(ObjectTooltip),
            typeof(TextTaunts), typeof(Notifications), typeof(ErrorMessaging), typeof(DimmingCanvas), typeof(CursorManager), typeof(PlayerInputReceiver),
            typeof(OptionsMenu), typeof(KeyBindingMenu), typeof(PauseMenu), typeof(TutorialManager), typeof(PlayerProgressUI),
            typeof(CharacterLevelUpRewardScript), typeof(TreasureChest), typeof(GoblinNPC), typeof(PromoFeatures));
        // The testers' tools.
        b.AddEach(typeof(DEBUGTOOLS1), typeof(DebugTools), typeof(DebugContentPanelFiller), typeof(DebugTestingPathfinding));
        b.Add("ComparisonTooltip", typeof(BasicTooltip));
        b.Finish(s =>
        {
            s.Get<SaveManager>().SavingEnabled = true;
            // A later load of this scene (back in the main menu) drops its own copy while the first one lives.
            var culling = s.Get<PersistentObjectCulling>();
            culling.SingletonParents.Add(culling.transform.parent.gameObject);
            var steam = s.Get<SteamIntegration>();
            steam.SteamIntegrationEnabled = steam.AchievementsEnabled = steam.SaveSteamStatsEnabled = true;
            var pm = s.Get<ProgressManager>();
            pm.ProgressCheckOne = ScriptableObject.CreateInstance<ProgressCheckOneVisible>();
            pm.ProgressCheckThree = ScriptableObject.CreateInstance<ProgressCheckThreeVisible>();
            pm.EnemyQualityCurve = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
            var audio = s.Get<AudioManager>();
            audio.MusicPlayer.loop = true;
            foreach (var clip in audio.MapMusic) clip.length = 180f;
            // Slot IDs as PlayerProgressUI numbers them: team member i's gear 100*(i+1)+j (weapon, armor, two accessories), portraits 1000+i.
            var team = s.Get<PlayerProgressUI>().TeamVisualization;
            for (int i = 0; i < team.Length; i++)
            {
                for (int j = 0; j < team[i].Items.Length; j++) { team[i].Items[j].SlotID = 100 * (i + 1) + j; team[i].Items[j].SlotType = Math.Min(j, 2); }
                team[i].PortraitSlot.SlotID = 1000 + i;
                team[i].PortraitSlot.SlotType = (int)SlotType.Roster;
                team[i].PortraitSlot.Contains.CurrentObjectType = -1;   // no character yet: nothing to drag, as in an empty slot
                team[i].PortraitSlot.Contains.gameObject.SetActive(false);
                // A team panel takes drops on its character (DroppableNONSlot, slot ID as its portrait's).
                team[i].gameObject.AddComponent<DroppableNONSlot>().SlotID = 1000 + i;
            }
            // The team screen: the always shown main tab (team panels, inventory, roster) and the stats tab inside its main object.
            var ui = s.Get<PlayerProgressUI>();
            ui.MainTabContents.SetActive(true);
            foreach (var part in new[] { ui.MainTabContents, ui.StatsTabContents, ui.SellModeHighlight, ui.ForgetSkillHighlight })
                part.transform.SetParent(ui.PlayerProgressMainObject.transform, false);
            foreach (var part in team) part.transform.SetParent(ui.MainTabContents.transform, false);
            ui.InventoryParent.SetParent(ui.MainTabContents.transform, false);
            ui.RosterParent.SetParent(ui.MainTabContents.transform, false);
            ui.Stats_MainDetails.transform.SetParent(ui.StatsTabContents.transform, false);
            ui.Stats_DifficultyDetails.transform.SetParent(ui.StatsTabContents.transform, false);
            // The accountant sits in the stats tab, telling a fact when it opens.
            var goblin = s.Get<GoblinNPC>();
            goblin.AccountantGoblin.transform.SetParent(ui.StatsTabContents.transform, false);
            goblin.AccountantText.transform.SetParent(goblin.AccountantGoblin.transform, false);
            // The character and object popups are saved closed; the tooltip manager opens them on a hover.
            var tooltips = s.Get<TooltipManager>();
            tooltips.CharacterTooltip.gameObject.SetActive(false);
            tooltips.ObjectTooltip.gameObject.SetActive(false);
            // Each level-up option button picks its own option.
            var options = s.Get<CharacterLevelUpRewardScript>().RewardOptions;
            for (int i = 0; i < options.Count; i++) options[i].ChoiseID = i;
            Content.Load(s.Table);
        });
    }

    static void MainMenuScene()
    {
        var b = new SceneBuilder(false);
        b.AddEach(typeof(LoadPersistentObjects));
        b.Add("Main Camera", typeof(Camera)).tag = "MainCamera";
        b.AddEach(typeof(MainMenu), typeof(NewGameMenu), typeof(CharacterSelection), typeof(LanguageChanger), typeof(WebsiteLinks),
            typeof(UnlockableVisual), typeof(AnimatedMinotaur));
        foreach (var code in Languages) b.Add("LanguageButton " + code, typeof(LanguageButton)).GetComponent<LanguageButton>().LanguageCode = code;
        b.Finish(s =>
        {
            // The new-run toggles call their handlers when clicked (the code adds no listener for them).
            var menu = s.Get<NewGameMenu>();
            menu.CautiousStartToggle.onValueChanged.AddListener(menu.ToggleCautiousStart);
            menu.TutorialToggle.onValueChanged.AddListener(menu.ToggleTutorialVisibility);
            // The option scrollers show descriptions; mode, difficulty and duration options are I2 terms (glory levels are numbers).
            foreach (var scroller in new[] { menu.Gamemode, menu.Difficulty, menu.AdditionalGlory, menu.GameDuration }) scroller.ShowDescription = true;
            menu.Gamemode.LocalizationModeEnabled = menu.Difficulty.LocalizationModeEnabled = menu.GameDuration.LocalizationModeEnabled = true;
            Content.Load(s.Table);
        });
    }

    static void MapScene()
    {
        var b = new SceneBuilder(false);
        b.Add("Main Camera", typeof(Camera), typeof(CameraController)).tag = "MainCamera";
        b.AddEach(typeof(MapSceneManager), typeof(MapGenerator), typeof(MapLegend), typeof(MapBackground), typeof(MapCelebrations),
            typeof(MapTreasureSection), typeof(MapEventManager), typeof(ShopManager), typeof(BattlePreviewManager), typeof(RunEndCelebrations));
        b.Finish(s =>
        {
            // Each shop ware group holds its own slots (ResetCurrentShop hides a group with its slots).
            var shop = s.Get<ShopManager>();
            foreach (var (group, slots) in new[] { (shop.Shop_Weapons, shop.ShopSlots_Weapons), (shop.Shop_Armor, shop.ShopSlots_Armor),
                (shop.Shop_Spells, shop.ShopSlots_Spells), (shop.Shop_Relics, shop.ShopSlots_Relics), (shop.Shop_Accessories, shop.ShopSlots_Accessories),
                (shop.Shop_Recruitment, shop.ShopSlots_Recruitment), (shop.Shop_StatBoosts, shop.ShopSlots_StatBoosts) })
                foreach (var slot in slots) slot.transform.SetParent(group.transform, false);
            // The event window (EventContainerAlpha, closed until ShowEvent) holds the page; each choice sits in its section,
            // numbered as InteractionDetails.ChoiceNumber counts them: text choices from 1, object choices from 11.
            var ev = s.Get<MapEventManager>();
            var window = ev.EventContainerAlpha.gameObject;
            foreach (var part in new Component[] { ev.EventPageMainText, ev.EventPagePicture, ev.LeaveButton, ev.EventDetailsAlpha, ev.DetailsParentRectangle,
                ev.TextChoiceSection.transform, ev.ObjectChoiceSection.transform })
                part.transform.SetParent(window.transform, false);
            for (int i = 0; i < ev.TextChoicePrefabs.Count; i++)
            {
                ev.TextChoicePrefabs[i].transform.SetParent(ev.TextChoiceSection.transform, false);
                ev.TextChoicePrefabs[i].GetComponent<MapEventTextChoice>().ChoiceID = i + 1;
            }
            for (int i = 0; i < ev.ObjectChoicePrefabs.Count; i++)
            {
                ev.ObjectChoicePrefabs[i].transform.SetParent(ev.ObjectChoiceSection.transform, false);
                ev.ObjectChoicePrefabs[i].ChoiceID = 11 + i;
            }
            window.SetActive(false);
            SceneBuilder.Watched[window] = "closed";
            // The preview's extra challenge section (ToggleExtraChallengeSectionVisibility shows the parent of its details).
            var preview = s.Get<BattlePreviewManager>();
            var challenge = SceneBuilder.NewObject("ExtraChallengeSection", preview.MainBattlePreview.transform, false);
            var details = preview.ExtraChallengeDetailsAlpha.transform;
            details.SetParent(challenge.transform, false);
            preview.ExtraChallengeToggle.transform.SetParent(challenge.transform, false);
            var inDetails = new List<Component> { preview.ExtraChallengeDescription, preview.ExtraChallengeGoldRewardText };
            inDetails.AddRange(preview.ExtraChallengeRewardSlots);
            foreach (var part in inDetails) part.transform.SetParent(details, false);
            SceneBuilder.Watched[challenge] = "closed";
            // The new-map celebration (shown by CelebrateNewTournamentLevel) holds its badge and text, saved hidden.
            var celebration = s.Get<MapCelebrations>();
            foreach (var part in new Component[] { celebration.TournamentLevelText, celebration.LevelBadge, celebration.BackgroundShield, celebration.BackgroundShieldBorders })
                part.transform.SetParent(celebration.CelebrationAlpha.transform, false);
            celebration.CelebrationAlpha.gameObject.SetActive(false);
            SceneBuilder.Watched[celebration.CelebrationAlpha.gameObject] = "closed";
            // The testers' panel (PauseMenu.DebugLogEntry shows it) and its dropdowns (their buttons show them) are saved hidden.
            var map = s.Get<MapSceneManager>();
            foreach (var hidden in new Component[] { map.DebugContainer.transform, map.DebugSkillSelection, map.DebugPerkSelection, map.DebugEventSelection })
                hidden.gameObject.SetActive(false);
            Content.Load(s.Table);
        });
    }

    // Unity's frames never pause: the turn loop moves on by itself in TurnHandler.Update from every state but these, so
    // frames go on while it is in another (a player's input, an animation or the AI's coroutine drives the rest).
    static bool TurnLoopMoving()
    {
        var t = TurnHandler.instance;
        return t && t.CurrentTurnState != TurnState.HumanPlayerCanAct && t.CurrentTurnState != TurnState.Wait
            && t.CurrentTurnState != TurnState.GameEndAftermath && t.CurrentTurnState != TurnState.GameStartPreparations;
    }

    static void BattleScene()
    {
        if (!EngineLoop.WaitChecks.Contains(TurnLoopMoving)) EngineLoop.WaitChecks.Add(TurnLoopMoving);
        var b = new SceneBuilder(false);
        b.Add("Main Camera", typeof(Camera), typeof(CameraController)).tag = "MainCamera";
        b.AddEach(typeof(BattleSceneManager), typeof(UnitBattleManager), typeof(TurnHandler), typeof(AI), typeof(AttackManager), typeof(SkillController),
            typeof(UnitTargetingVisualizer), typeof(FreeformTargeting), typeof(AnimationController), typeof(ArrowHub), typeof(AudienceManager),
            typeof(CombatLog), typeof(FloatingCombatText));
        b.Add("BattleMapManager", typeof(BattleMapManager), typeof(BattleMapSaving));
        b.Add("UIBattleSceneManager", typeof(UIBattleSceneManager), typeof(UIBattleEndScreen));
        b.Finish(s =>
        {
            // The battle reads its map from the same tilemap the map data is loaded into.
            s.Get<BattleMapManager>().PresetDynamicTiles = s.Get<BattleMapSaving>().DynamicTilesToSpawn;
            // Line of sight steps along the line in these fractions of a tile (0 would never advance).
            s.Get<UnitBattleManager>().LineOfSightStepDistance = 0.1f;
            s.Get<UnitBattleManager>().LineOfSightEasingOnEdges = 0.2f;
            // The turn loop waits until BattleSceneManager has set the battle up and sets GameStart itself.
            s.Get<TurnHandler>().CurrentTurnState = TurnState.GameStartPreparations;
            // The testers' panel (PauseMenu.DebugLogEntry shows it) is saved hidden.
            s.Get<BattleSceneManager>().DebugContainer.SetActive(false);
            Content.Load(s.Table);
        });
    }

    static readonly string[] Languages = { "en", "fi", "zh-CN", "ru", "ja", "fr", "de", "ko", "es-ES", "it", "pt-BR", "pl", "tr" };

    // ---- the tables the generic filler reads (keys: Class.Field) ----

    // Components a game class finds with GetComponent on its own object.
    public static readonly Dictionary<Type, Type[]> Needs = new Dictionary<Type, Type[]>
    {
        [typeof(AlphaCycling)] = new[] { typeof(SpriteRenderer) },
        [typeof(AnimatedMinotaur)] = new[] { typeof(Image) },
        [typeof(ArrowButton)] = new[] { typeof(Image), typeof(Button), typeof(ButtonAnimation) },
        [typeof(AudienceCharacter)] = new[] { typeof(SpriteRenderer), typeof(Animator) },
        [typeof(BasicTooltip)] = new[] { typeof(CanvasGroup), typeof(HorizontalLayoutGroup) },
        [typeof(ButtonAnimation)] = new[] { typeof(Image), typeof(Button) },
        [typeof(ButtonAnimation_SoundOnly)] = new[] { typeof(Button) },
        [typeof(CharacterTooltip)] = new[] { typeof(CharDetailsUI) },
        [typeof(CombatLog)] = new[] { typeof(ScrollRect) },
        [typeof(ComparisonTooltip)] = new[] { typeof(CanvasGroup) },
        [typeof(ClearSelectableOnButtonClick)] = new[] { typeof(Button) },
        [typeof(DynamicTile)] = new[] { typeof(SpriteRenderer), typeof(BoxCollider2D) },
        [typeof(ItemRarityGlow)] = new[] { typeof(Image) },
        [typeof(MapDot)] = new[] { typeof(SpriteRenderer) },
        [typeof(MapEventManager)] = new[] { typeof(AudioSource) },
        [typeof(MapGenerator)] = new[] { typeof(MapCurvedLine) },
        [typeof(RewardSlot)] = new[] { typeof(Image) },
        [typeof(SceneChangeCameraUpdate)] = new[] { typeof(Canvas) },
        [typeof(SineExpansion)] = new[] { typeof(SpriteRenderer) },
        [typeof(TMPTextLink)] = new[] { typeof(TextMeshProUGUI) },
        [typeof(TooltipTextLink)] = new[] { typeof(TextMeshProUGUI) },
        [typeof(TutorialBox)] = new[] { typeof(TextMeshProUGUI), typeof(Button) },
        [typeof(Unit)] = new[] { typeof(SpriteRenderer), typeof(UnityEngine.Rendering.SortingGroup), typeof(BoxCollider2D) },
        [typeof(XPBar)] = new[] { typeof(AudioSource) },
    };

    // Prefab fields: the template carries these components (their own fields filled inside the prefab).
    public static readonly Dictionary<string, Type[]> Prefabs = new Dictionary<string, Type[]>
    {
        ["TooltipManager.TextTooltipPrefab"] = new[] { typeof(BasicTooltip) },
        ["Notifications.NotificationPrefab"] = new[] { typeof(TextMeshProUGUI), typeof(CanvasGroup) },
        ["ErrorMessaging.ErrorMessagePrefab"] = new[] { typeof(TextMeshProUGUI), typeof(CanvasGroup) },
        ["TextTaunts.TauntPrefab"] = new[] { typeof(TextMeshProUGUI), typeof(CanvasGroup) },
        ["TutorialManager.TutorialBoxPrefab"] = new[] { typeof(TutorialBox) },
        ["TutorialManager.Archive_TutorialBoxPrefab"] = new[] { typeof(TutorialSimpleBox) },
        ["TutorialManager.Archive_CategoryTitlePrefab"] = new[] { typeof(TextMeshProUGUI) },
        ["PlayerProgressUI.InventorySlotPrefab"] = new[] { typeof(DragDropSlot) },
        ["NewGameMenu.ModifierPrefab"] = new[] { typeof(ModifierToggle) },
        ["RunEndCelebrations.UnlockedfeaturePrefab"] = new[] { typeof(UnlockedFeature) },
        ["MapGenerator.DotPrefab"] = new[] { typeof(MapDot), typeof(SineExpansion) },
        ["MapGenerator.LinePrefab"] = new[] { typeof(LineRenderer) },
        ["MapGenerator.SceneryPrefab"] = new[] { typeof(SpriteRenderer) },
        ["TurnHandler.TurnOrderPortraitPrefab"] = new[] { typeof(TurnOrderPortrait) },
        ["UnitBattleManager.UnitPrefab"] = new[] { typeof(Unit) },
        ["BattleMapManager.DynamicTilePrefab"] = new[] { typeof(DynamicTile), typeof(Animator) },
        ["AttackManager.MissilePrefab"] = new[] { typeof(SpriteRenderer), typeof(TrailRenderer) },
        ["AttackManager.BeamPrefab"] = new[] { typeof(SpriteRenderer), typeof(Animator) },
        ["AttackManager.FreeformVFXPrefab"] = new[] { typeof(SpriteRenderer), typeof(Animator) },
        ["AudienceManager.AudienceCharacterPrefab"] = new[] { typeof(AudienceCharacter) },
        ["UIBattleSceneManager.BuffSlotPrefab"] = new[] { typeof(UIBuff) },
        ["CombatLog.TextEntryPrefab"] = new[] { typeof(TextMeshProUGUI) },
        ["FloatingCombatText.TextPrefab"] = new[] { typeof(FloatingTextEntry) },
        ["DebugContentPanelFiller.ContentPrefab"] = new[] { typeof(DebugContentItem) },
        ["DebugTestingPathfinding.GridCellPrefab"] = new[] { typeof(SpriteRenderer) },
    };

    // Fields of the game's own (non-manager) types that the scene wires to a child object of their own.
    public static readonly HashSet<string> Parts = new HashSet<string>
    {
        "DragDropSlot.Contains", "CharDetailsUI.PortraitSlot", "CharDetailsUI.RacialSkill", "CharDetailsUI.AI_INT_Tooltip",
        "CharacterLevelUpRewardScript.CharacterDetails", "CharacterSelection.CurrentCharacterDetails_UI",
        "ChestReward.BobbingAnimation", "ChestReward.Slot", "LevelupReward.ButtonAnimation",
        "BasicTooltip.TextLink", "BasicTooltip.TextLink2", "BasicTooltip.ComparisonTooltip", "ComparisonTooltip.TextLink",
        "TooltipManager.Extras", "NewGameMenu.Gamemode", "NewGameMenu.Difficulty", "NewGameMenu.AdditionalGlory",
        "NewGameMenu.GameDuration", "NewGameMenu.CautiousStartTooltip", "BattlePreviewManager.RewardChestVisual",
        "RunEndCelebrations.PlayerProgress", "RunEndCelebrations.Unlockables", "UIBattleSceneManager.UnitPortrait_tooltipopener",
        "UIBattleSceneManager.RacialSkillButton", "UnlockedFeature.TextTooltip",
    };

    // Lists and arrays the code indexes: this many entries, each a new child object (or placeholder).
    public static readonly Dictionary<string, int> Counts = new Dictionary<string, int>
    {
        ["PlayerProgressUI.TeamVisualization"] = 4, ["CharDetailsUI.Items"] = 4, ["CharDetailsUI.Skills"] = 4, ["CharDetailsUI.Perks"] = 3,
        ["TreasureChest.RewardSlots"] = 8, ["TreasureChest.DiscoverSlots"] = 4, ["CharacterLevelUpRewardScript.RewardOptions"] = 3,
        ["BasicTooltip.TextFields"] = 3, ["ComparisonTooltip.TextFields"] = 3, ["NewGameMenu.HighscoreTrophies"] = 4,
        ["CharacterSelection.StartingGearSlots"] = 6, ["TutorialManager.ArchiveParents"] = 3,
        ["MapSceneManager.MapTravelingTeam"] = 4, ["MapGenerator.LowestSizesInSceneryCategories_Portrait"] = 4, ["MapGenerator.LowestSizesInSceneryCategories_Landscape"] = 4, ["MapDot.ShopTypeIcons"] = 3, ["ShopManager.ShopTypeIcons"] = 3,
        ["ShopManager.ShopSlots_Weapons"] = 6, ["ShopManager.ShopSlots_Armor"] = 6, ["ShopManager.ShopSlots_Spells"] = 6,
        ["ShopManager.ShopSlots_StatBoosts"] = 5, ["ShopManager.ShopSlots_Accessories"] = 3, ["ShopManager.ShopSlots_Recruitment"] = 3,
        ["ShopManager.ShopSlots_Relics"] = 3, ["MapEventManager.TextChoicePrefabs"] = 6, ["MapEventManager.ObjectChoicePrefabs"] = 6,
        ["BattlePreviewManager.PreviewOwnTeamUnitSlots"] = 4, ["BattlePreviewManager.PreviewEnemyUnitSlots"] = 12,
        ["BattlePreviewManager.RewardSlots"] = 6, ["BattlePreviewManager.ExtraChallengeRewardSlots"] = 4, ["BattlePreviewManager.SpecialRuleVisuals"] = 4,
        ["UIBattleSceneManager.SkillButtons"] = 4, ["UIBattleSceneManager.ItemSlots"] = 4, ["UIBattleSceneManager.RelicSlots"] = 3,
        ["UIBattleSceneManager.SpecialRuleVisuals"] = 4, ["UIBattleSceneManager.PerkVisuals"] = 3,
        ["UIBattleEndScreen.TeamXPBars"] = 4, ["UIBattleEndScreen.TeamPortraits"] = 4, ["ArrowHub.ArrowButtons"] = 9,
        ["TurnOrderPortrait.BuffSlots"] = 6, ["UnlockedFeature.VisualSlots"] = 6,
    };

    // Components the code finds on the object a field points at (field.GetComponent<T>()).
    public static readonly Dictionary<string, Type[]> With = new Dictionary<string, Type[]>
    {
        ["BasicTooltip.TextFields"] = new[] { typeof(TooltipTextLink) }, ["CharDetailsUI.NameRace"] = new[] { typeof(XPTooltip) },
        ["MapEventManager.TextChoicePrefabs"] = new[] { typeof(MapEventTextChoice) },
        ["GoblinNPC.SponsorGoblin"] = new[] { typeof(CanvasGroup) }, ["GoblinNPC.SponsorText"] = new[] { typeof(CanvasGroup) }, ["GoblinNPC.AccountantText"] = new[] { typeof(CanvasGroup) }, ["Unit.HitEffectAnimator"] = new[] { typeof(SpriteRenderer) },
        ["Unit.UnitTeamIndicator"] = new[] { typeof(SineExpansion) }, ["ChestReward.BackgroundGlow"] = new[] { typeof(ParticleSystemRenderer) },
        ["UIBattleSceneManager.PlayerTeamText"] = new[] { typeof(CanvasGroup) }, ["UIBattleSceneManager.VSText"] = new[] { typeof(CanvasGroup) },
        ["UIBattleSceneManager.EnemyTeamText"] = new[] { typeof(CanvasGroup) }, ["UIBattleSceneManager.StartingTeamText"] = new[] { typeof(CanvasGroup) },
        ["UIBattleSceneManager.FightText"] = new[] { typeof(CanvasGroup) },
    };

    // Extra structure or values on a placeholder (children the code walks, animator states it waits for).
    public static readonly Dictionary<string, Action<GameObject>> Shapes = new Dictionary<string, Action<GameObject>>
    {
        // The goblins stand in the scene (saved active); their lines fade in and out by alpha.
        ["GoblinNPC.SponsorGoblin"] = go => go.SetActive(true), ["GoblinNPC.AccountantGoblin"] = go => go.SetActive(true),
        // A text tooltip's child tooltips (a skill's buffs, a tile's effects): slots in its container, each with its text.
        ["BasicTooltip.ChildTooltipContainer"] = go => { var t = go.transform.parent.GetComponent<BasicTooltip>(); Children(go, 4, slot => { t.ChildTooltips.Add((RectTransform)slot.transform); Children(slot, 1, text => t.ChildTooltipTexts.Add(text.AddComponent<TextMeshProUGUI>())); }); },
        // Its mini icons (a skill's targeting, area ...), each opening a tooltip of its own.
        ["BasicTooltip.IconLinkParent"] = go => { var t = go.transform.parent.GetComponent<BasicTooltip>(); Children(go, 6, slot => { var link = slot.AddComponent<TooltipIconLink>(); link.Icon = slot.AddComponent<Image>(); t.IconLinksInThisTooltip.Add(link); }); },
        ["TooltipManager.CharacterChildTooltipContainer"] = go => Children(go, 8, slot => Children(slot, 1, text => text.AddComponent<TextMeshProUGUI>())),
        ["TooltipManager.ObjectChildTooltipContainer"] = go => Children(go, 8, slot => Children(slot, 1, text => text.AddComponent<TextMeshProUGUI>())),
        ["ShopManager.RepliesParent"] = go => Children(go, 4, r => { r.AddComponent<TextMeshProUGUI>(); r.AddComponent<CanvasGroup>(); }),
        ["NewGameMenu.HighscoreTrophies"] = go => Children(go, 1, t => t.AddComponent<TextMeshProUGUI>()),
        ["Unit.HitEffectAnimator"] = go => go.GetComponent<Animator>().DefaultState = "HitEffectsIdle",
        ["Unit.HitEffectAnimator_Simple"] = go => go.GetComponent<Animator>().DefaultState = "HitEffectsIdle",
        ["Unit.BuffEffectAnimator"] = go => go.GetComponent<Animator>().DefaultState = "HitEffectsIdle",
        // An unlock card's icon slots are saved hidden; the card shows as many as it has unlocks.
        ["UnlockedFeature.VisualSlots"] = go => go.SetActive(false),
        // Each end-screen portrait sits in its own frame (an empty team slot hides the frame).
        ["UIBattleEndScreen.TeamPortraits"] = go => go.transform.SetParent(SceneBuilder.NewObject(go.name + " Frame", go.transform.parent, true).transform, false),
        // The map's fitting square: 1 unit wide before CreateMap scales it by the line count, 3.5 units per dot row.
        // The chest's reward cards are saved hidden; the chest shows as many as it holds.
        ["TreasureChest.RewardSlots"] = go => go.SetActive(false), ["TreasureChest.DiscoverSlots"] = go => go.SetActive(false),
        ["DragDropSlot.GoldCostText"] = go => go.transform.SetParent(Sibling(go, "GoldCostSection"), false),
        ["CharDetailsUI.ConfirmDialog"] = go => go.transform.SetParent(Sibling(go, "GearMenu"), false),
        ["CharDetailsUI.RenamingField"] = go => go.transform.SetParent(Sibling(go, "GearMenu"), false),
        ["CharDetailsUI.RetireText"] = go => go.transform.SetParent(Sibling(go, "GearMenu"), false),
        // A details panel's HP and MP texts and bars sit in its bar section, the other stat texts in its stat section.
        ["CharDetailsUI.HP"] = go => go.transform.SetParent(Sibling(go, "HPMPBarSection"), false),
        ["CharDetailsUI.MP"] = go => go.transform.SetParent(Sibling(go, "HPMPBarSection"), false),
        ["CharDetailsUI.HPBar"] = go => go.transform.SetParent(Sibling(go, "HPMPBarSection"), false),
        ["CharDetailsUI.MPBar"] = go => go.transform.SetParent(Sibling(go, "HPMPBarSection"), false),
        ["CharDetailsUI.STR"] = StatText(StatTypes.STR), ["CharDetailsUI.AGI"] = StatText(StatTypes.AGI), ["CharDetailsUI.WIS"] = StatText(StatTypes.WIS),
        ["CharDetailsUI.VIT"] = StatText(StatTypes.VIT), ["CharDetailsUI.PDMG"] = StatText(StatTypes.PhysicalDamage), ["CharDetailsUI.KB"] = StatText(StatTypes.KnockbackChance),
        ["CharDetailsUI.AP"] = StatText(StatTypes.AP), ["CharDetailsUI.CRIT"] = StatText(StatTypes.CriticalChance), ["CharDetailsUI.MP_2nd"] = StatText(StatTypes.MP),
        ["CharDetailsUI.MDMG"] = StatText(StatTypes.MagicDamage), ["CharDetailsUI.HP_2nd"] = StatText(StatTypes.HP), ["CharDetailsUI.PROT"] = StatText(StatTypes.Protection),
        ["MapGenerator.MapLimits"] = go => ((RectTransform)go.transform).sizeDelta = new Vector2(1f, 56f),
    };

    // A manager's main window: its other placeholders are made inside it (closed with it), except those in Outside.
    public static readonly Dictionary<Type, string> Windows = new Dictionary<Type, string>
    {
        [typeof(NewGameMenu)] = "NewGamePanel", [typeof(TreasureChest)] = "TreasureSection", [typeof(OptionsMenu)] = "OptionsWindow",
        [typeof(PauseMenu)] = "PauseWindow", [typeof(CharacterLevelUpRewardScript)] = "LevelUpRewardWindow", [typeof(ShopManager)] = "ShopMainObject",
        [typeof(BattlePreviewManager)] = "MainBattlePreview", [typeof(RunEndCelebrations)] = "EndPanel", [typeof(MapLegend)] = "LegendWindow",
        [typeof(LanguageChanger)] = "SelectMenu", [typeof(PromoFeatures)] = "PromoPanel", [typeof(TutorialManager)] = "ArchiveMainObject",
    };
    public static readonly HashSet<string> Outside = new HashSet<string> { "TutorialManager.TutorialParent", "LanguageChanger.CurrentLanguageText", "LanguageChanger.MainMenuLogo", "PromoFeatures.Logo",
        // The high scores stand on the main menu (NewGameMenu fills them on start, while its panel is closed).
        "NewGameMenu.HighScoreTitle", "NewGameMenu.HighscoreTrophies" };

    // Reference fields the code sets itself at run time: left unassigned, as the saved scene has them.
    public static readonly HashSet<string> Unset = new HashSet<string>
    {
        "MapDot.LineGoingLeft", "MapDot.LineGoingUp", "MapDot.LineGoingRight", "SteamIntegration.UserProfileIcon", "DebugTestingPathfinding.grid",
    };

    // The content databases: their lists come from data/ (Content.Load), not from placeholders.
    public static readonly Type[] ContentHolders =
    {
        typeof(GlobalCharacterData), typeof(GlobalSkillList), typeof(GlobalItemDatabase), typeof(GlobalBuffDatabase), typeof(GlobalPerkDatabase),
        typeof(GlobalMapDatabase), typeof(GlobalDynamicTileDatabase), typeof(GlobalNameDatabase), typeof(GlobalSpecialRulesDatabase),
    };

    // Art lists (sprites, clips, colours) get this many blank entries: enough for any enum the code indexes them by.
    public const int ArtListSize = 64;

    // A GameObject placeholder starts closed (inactive, as panels are saved) unless it is a container the code fills.
    public static bool StartsClosed(string field) => !(field.EndsWith("Parent") || field.EndsWith("Container"));

    static Transform Sibling(GameObject go, string name)
    {
        var parent = go.transform.parent;
        for (int i = 0; i < parent.childCount; i++) if (parent.GetChild(i).name == name) return parent.GetChild(i);
        return parent;
    }

    // A stat text sits in the stat section in a holder that describes its stat on a hover (TooltippableStat, as CharacterTooltip finds it).
    static Action<GameObject> StatText(StatTypes stat) => go =>
    {
        var holder = SceneBuilder.NewObject(go.name + " Stat", Sibling(go, "StatSection"), true).AddComponent<TooltippableStat>();
        holder.stat = stat;
        holder.ParentCharDetailsUI = go.transform.parent.GetComponent<CharDetailsUI>();
        holder.ThisBelongsToCharacterTooltip = go.transform.parent.GetComponent<CharacterTooltip>() != null;
        go.transform.SetParent(holder.transform, false);
    };

    static void Children(GameObject parent, int count, Action<GameObject> shape)
    {
        for (int i = 0; i < count; i++) shape(SceneBuilder.NewObject(parent.name + " " + i, parent.transform, true));
    }

    // The project's one input asset: the actions the code finds, binding 0 keyboard, 1 controller.
    static InputActionAsset keybindings;
    public static InputActionAsset Keybindings()
    {
        if (keybindings) return keybindings;
        keybindings = ScriptableObject.CreateInstance<InputActionAsset>();
        keybindings.name = "Keybindings";
        var map = keybindings.AddActionMap("Player");
        foreach (var (action, key, pad) in new[] { ("Confirm", "<Keyboard>/space", "<Gamepad>/buttonSouth"), ("RightMouse", "<Mouse>/rightButton", "<Gamepad>/buttonEast"),
            ("ScrollMouse", "<Mouse>/scroll", "<Gamepad>/rightStick"), ("ToggleGrid", "<Keyboard>/g", "<Gamepad>/select"),
            ("ToggleTooltips", "<Keyboard>/t", "<Gamepad>/buttonNorth"), ("ToggleTooltips_Hold", "<Keyboard>/leftAlt", "<Gamepad>/leftShoulder") })
        {
            var a = map.AddAction(action, key);
            a.AddBinding(pad);
        }
        return keybindings;
    }
}
