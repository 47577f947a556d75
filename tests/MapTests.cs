// The tournament map: travel along its lines and open its nodes (battle preview, shop, event, treasure), as a player does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using I2.Loc;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Play;
using Object = UnityEngine.Object;

public class MapTests
{
    static ProgressManager Run => ProgressManager.instance;
    static MapDot Here => MapSceneManager.instance.CurrentDot;
    static List<int> Offered => MapSceneManager.instance.DotsPlayerCanTravelTo.Select(d => d.DotID).ToList();

    // A new run from the main menu, everything in the starting chest taken.
    static Play NewRun()
    {
        var play = new Play();
        play.Do("MainMenu.NewGameButtonPressed", "NewGameMenu.StartGame", "TreasureChest.OpenChest");
        play.TakeAll();
        return play;
    }

    static MapDot Dot(int id) => Object.FindObjectsOfType<MapDot>().Single(d => d.DotID == id);

    // Drags what one slot of the team panel holds onto another (inventory 0-23, team member i's gear 100*(i+1) + 0-3).
    static void Move(Play play, int from, int to)
    {
        DragDropSlot Slot(int id) => Object.FindObjectsOfType<DragDropSlot>().Single(s => s.SlotID == id);
        var dragged = Slot(from).Contains;
        play.Do(At(dragged) + ".OnBeginDrag");
        play.Do(At(Slot(to)) + ".OnDrop " + At(dragged));
        play.Do(At(dragged) + ".OnEndDrag");
    }

    static void NoExceptions(Play play) => Assert.DoesNotContain("[Exception]", play.Output.ToString());

    // The game's error popup showed this message (its pooled text keeps the last one shown).
    static bool ErrorShown(string term) =>
        Object.FindObjectsOfType<TextMeshProUGUI>().Any(t => t.name.StartsWith("ErrorMessagePrefab") && t.text == LocalizationManager.GetTranslation(term));

    static JObject Saved(Play play) => JObject.Parse(File.ReadAllText(Path.Combine(play.SaveDir, "Data.es3")));

    // Walks to the nearest dot of this kind along dots passed without a choice: a fight (the battle is another job's; its
    // end brings the party back to the map through EnterMapScene) or a shop (left again). Returns the dot reached.
    static MapDot TravelTo(Play play, MapDotType kind)
    {
        var from = new Dictionary<MapDot, MapDot> { [Here] = null };
        var queue = new Queue<MapDot>(new[] { Here });
        MapDot goal = null;
        while (goal == null && queue.Count > 0)
            foreach (var (next, _) in queue.Dequeue().ThisDotLeadsTo)
            {
                if (from.ContainsKey(next)) continue;
                from[next] = from.Keys.First(k => k.ThisDotLeadsTo.Any(l => l.Item1 == next));
                if (next.DotType == kind) { goal = next; break; }
                if (next.DotType == MapDotType.Fight || next.DotType == MapDotType.Shop) queue.Enqueue(next);
            }
        Assert.NotNull(goal);
        var path = new List<int>();
        for (var d = goal; d != Here; d = from[d]) path.Insert(0, d.DotID);
        foreach (int id in path)
        {
            play.Do(At(Dot(id)) + ".OnPointerClick");
            Assert.Equal(id, Here.DotID);
            if (id == path.Last()) break;
            if (Here.DotType == MapDotType.Fight) Assert.True(BattlePreviewManager.instance.MainBattlePreview.activeSelf);
            play.Do(Here.DotType == MapDotType.Shop ? "ShopManager.CloseShop" : "ProgressManager.EnterMapScene");
        }
        return Here;
    }

    [Fact]
    public void TravelFollowsTheLinesAndTheSeedBringsBackTheSameMap()
    {
        using var play = NewRun();
        var layout = Object.FindObjectsOfType<MapDot>().OrderBy(d => d.DotID).Select(d => (d.DotID, d.DotType, (Vector2)d.transform.position)).ToList();
        Assert.Empty(Run.VisitedMapDots);
        Assert.Equal(0, Here.DotID);
        Assert.Equal(Here.ThisDotLeadsTo.Select(l => l.Item1.DotID), Offered);
        Assert.All(MapSceneManager.instance.DotsPlayerCanTravelTo, d => Assert.Equal(MapDotType.Fight, d.DotType));
        Assert.Contains("[Screen] LegendWindow closed", play.Do("MapSceneManager.ToggleMapLegend"));   // shown on a first run
        Assert.False(PlayerPreferences.instance.LatestMapLegendToggle);

        // A dot the lines do not lead to yet takes no click.
        var further = MapSceneManager.instance.DotsPlayerCanTravelTo[0].ThisDotLeadsTo[0].Item1;
        play.Do(At(further) + ".OnPointerClick");
        Assert.Empty(Run.VisitedMapDots);

        var first = MapSceneManager.instance.DotsPlayerCanTravelTo[0];
        string log = play.Do(At(first) + ".OnPointerClick");
        Assert.Contains("[Screen] MainBattlePreview opened", log);
        Assert.Equal(new List<int> { first.DotID }, Run.VisitedMapDots);
        Assert.Same(first, Here);
        Assert.Equal(MapDotType.Fight, Run.CurrentMapNodeType);
        Assert.Equal(0, Run.MapMovementStepsLeft);
        Assert.Empty(Offered);   // a fight holds the party until it is fought
        Assert.True(Vector2.Distance(MapSceneManager.instance.MapTravelingTeam[0].transform.position, first.transform.position) < 1.5f);
        Assert.Equal(Run.VisitedMapDots, Saved(play)["VisitedMapDots"].ToObject<List<int>>());

        // Back from the fight: the same map from the stored seed, the party on the fought dot, its lines offered.
        int seed = Run.MapSeed;
        Assert.Contains("[Scene] Map", play.Do("ProgressManager.EnterMapScene"));
        Assert.Equal(seed, Run.MapSeed);
        Assert.Equal(layout, Object.FindObjectsOfType<MapDot>().OrderBy(d => d.DotID).Select(d => (d.DotID, d.DotType, (Vector2)d.transform.position)).ToList());
        Assert.Equal(first.DotID, Here.DotID);
        Assert.Equal(1, Run.MapMovementStepsLeft);
        Assert.Equal(Here.ThisDotLeadsTo.Select(l => l.Item1.DotID), Offered);
        var next = MapSceneManager.instance.DotsPlayerCanTravelTo[0];
        play.Do(At(next) + ".OnPointerClick");
        Assert.Equal(new List<int> { first.DotID, next.DotID }, Run.VisitedMapDots);
        NoExceptions(play);
    }

    [Fact]
    public void AFightDotShowsItsPreviewAndTheFightStartsWithAValidTeam()
    {
        using var play = NewRun();
        string log = play.Do(At(MapSceneManager.instance.DotsPlayerCanTravelTo[0]) + ".OnPointerClick");
        Assert.Contains("[Screen] MainBattlePreview opened", log);
        var preview = BattlePreviewManager.instance;
        Assert.NotEmpty(Run.EnemyTeam);
        Assert.Equal(Run.EnemyTeam.Count, preview.PreviewEnemyUnitSlots.Count(s => s.gameObject.activeSelf));
        Assert.Equal(1, preview.PreviewOwnTeamUnitSlots.Count(s => s.gameObject.activeSelf));
        Assert.Equal(1, Run.CurrentFightChestLevel);   // a fresh run's first fight
        Assert.Contains("EnemyName: " + Run.EnemyTeamName, play.Do("texts"));

        play.Do("BattlePreviewManager.ToggleExtraChallenge");
        Assert.True(preview.ExtraChallengeActivated);
        play.Do("BattlePreviewManager.ToggleExtraChallenge");
        Assert.False(preview.ExtraChallengeActivated);

        // Closed, it opens again from the dot the party stands on.
        Assert.Contains("[Screen] MainBattlePreview closed", play.Do("BattlePreviewManager.ToggleMainBattlePreview"));
        Assert.Contains("[Screen] MainBattlePreview opened", play.Do(At(Here) + ".OnPointerClick"));

        // The reward chest's hint, closed mid-fade and opened again, fades out on the next click.
        var chest = preview.RewardChestVisual;
        chest.ThisWasClicked();
        play.Do("BattlePreviewManager.ToggleMainBattlePreview", At(Here) + ".OnPointerClick", At(chest) + ".ThisWasClicked");
        Assert.Equal(0f, chest.RewardChestVisualizationCounter);

        // The mistake StartFight checks: gear in a slot that cannot hold it. A harness (as a shop or event gives it) lets
        // the armor slot take the sword, which swaps the armor into the weapon slot.
        var harness = GlobalItemDatabase.instance.GetSpecificItemBasedOnID(Rarity.Legendary, 3202);
        Run.AddToInventory(harness);
        play.Do("PlayerProgressUI.OpenPlayerProgressUI");
        Move(play, Array.IndexOf(Run.PlayerInventory, harness), 102);
        var weapon = Run.TeamMember1Equipment[0];
        var armor = Run.TeamMember1Equipment[1];
        Move(play, 100, 101);
        Assert.Same(armor, Run.TeamMember1Equipment[0]);
        play.Do("PlayerProgressUI.ClosePlayerProgressUI", "BattlePreviewManager.StartFight");
        Assert.True(ErrorShown("UI.ERROR/InvalidItems"));
        Assert.Equal("Map", SceneManager.GetActiveScene().name);
        play.Do("PlayerProgressUI.OpenPlayerProgressUI");
        Move(play, 101, 100);
        Assert.Same(weapon, Run.TeamMember1Equipment[0]);
        play.Do("PlayerProgressUI.ClosePlayerProgressUI");
        NoExceptions(play);

        // Start: saved, then the Battle scene (the fight itself is another job's).
        preview.StartFight();
        for (int i = 0; i < 500 && SceneManager.GetActiveScene().name != "Battle"; i++) EngineLoop.RunFrame();
        Assert.Equal("Battle", SceneManager.GetActiveScene().name);
        Assert.Equal("Fight", (string)Saved(play)["CurrentMapNodeType"]);
    }

    [Fact]
    public void AShopSellsWhatThePlayerCanPayFor()
    {
        using var play = NewRun();
        var shopDot = TravelTo(play, MapDotType.Shop);
        var shop = ShopManager.instance;
        Assert.True(shop.ShopMainObject.activeSelf);
        Assert.Equal(shopDot.ShopWareTypes, shop.CurrentShopWares);
        var wares = Object.FindObjectsOfType<ShopSlot>().ToList();   // the slots of the dot's ware groups, each with a ware
        Assert.NotEmpty(wares);
        Assert.All(wares, w => Assert.True(w.ContainsItem != null || w.ContainsCharacter != null));

        int gold = Run.PlayerTotalGold;
        var cheapest = wares.Where(s => s.ContainsItem != null).OrderBy(s => s.Price).First();
        play.Do(At(cheapest) + ".TryToBuyThis");
        Assert.Equal(gold - cheapest.Price, Run.PlayerTotalGold);
        Assert.Contains(cheapest.ContainsItem, Run.PlayerInventory);
        Assert.Equal(1, Run.ItemsBought);
        Assert.True(cheapest.SlotBought);

        // A reroll takes its cost, raises it and fills the slots anew.
        gold = Run.PlayerTotalGold;
        int cost = shop.CurrentRerollCost;
        Assert.True(gold >= cost);
        play.Do("ShopManager.RerollItems");
        Assert.Equal(gold - cost, Run.PlayerTotalGold);
        Assert.True(shop.CurrentRerollCost > cost);
        Assert.All(wares, w => Assert.False(w.SlotBought));

        // Bought until the gold runs short; then too little gold: an error, nothing taken.
        ShopSlot Cheapest() => wares.Where(s => !s.SlotBought).OrderBy(s => s.Price).First();
        while (Cheapest().Price <= Run.PlayerTotalGold) play.Do(At(Cheapest()) + ".TryToBuyThis");
        gold = Run.PlayerTotalGold;
        int items = Run.PlayerInventory.Count(i => i != null), team = Run.HowManyCharactersAreInPlayerTeamOrRoster();
        var dear = Cheapest();
        play.Do(At(dear) + ".TryToBuyThis");
        Assert.True(ErrorShown("UI.ERROR/NotEnoughGold"));
        Assert.Equal(gold, Run.PlayerTotalGold);
        Assert.False(dear.SlotBought);
        Assert.Equal(items, Run.PlayerInventory.Count(i => i != null));
        Assert.Equal(team, Run.HowManyCharactersAreInPlayerTeamOrRoster());

        // Left, the shop offers the lines on.
        Assert.Contains("[Screen] ShopMainObject closed", play.Do("ShopManager.CloseShop"));
        Assert.Equal(Here.ThisDotLeadsTo.Select(l => l.Item1.DotID), Offered);
        NoExceptions(play);
    }

    [Fact]
    public void AnEventRunsTheChosenOptionAndIsNotShownAgain()
    {
        using var play = NewRun();
        TravelTo(play, MapDotType.Event);
        var ev = MapEventManager.instance.CurrentActiveEvent;
        Assert.NotNull(ev);
        Assert.Equal(0, ev.ID % 10);
        Assert.Equal(ev.ID, Run.CurrentEventNode_ActiveEvent);
        Assert.Contains(ev.ID, Run.CompletedEvents);
        Assert.Contains("EventPageMainText: " + LocalizationManager.GetTranslation("EVENT/EVENT_" + ev.ID + "_main"), play.Do("texts"));

        int gold = Run.PlayerTotalGold;
        int goldGain = ev.InteractionDetails.Where(i => i.ChoiceNumber == 1 && i.InteractionType == EventInteractions.GoldGain).Sum(i => i.InteractionValue);
        play.Do("MapEventTextChoice[0].ThisWasChosen");
        Assert.Equal(gold + goldGain, Run.PlayerTotalGold);
        Assert.Equal(0, Run.CurrentEventNode_ActiveEvent);
        Assert.True(MapEventManager.instance.LeaveButton.gameObject.activeSelf);
        Assert.Contains("EventPageMainText: " + LocalizationManager.GetTranslation("EVENT/EVENT_" + ev.ID + "_choice_1_outcome"), play.Do("texts"));
        Assert.Contains(ev.ID, Saved(play)["CompletedEvents"].ToObject<List<int>>());

        Assert.Contains("[Screen] EventContainerAlpha closed", play.Do("MapEventManager.CloseEvent"));
        Assert.Equal(Here.ThisDotLeadsTo.Select(l => l.Item1.DotID), Offered);
        NoExceptions(play);
    }

    [Fact]
    public void ATreasureDotGivesAChestWhoseRestIsSold()
    {
        using var play = NewRun();
        TravelTo(play, MapDotType.Treasure);
        var chest = TreasureChest.instance;
        Assert.True(chest.TreasureSection.activeSelf);
        Assert.True(Run.CurrentTreasureNode_NotYetLooted);

        play.Do("TreasureChest.OpenChest");
        var shown = chest.RewardSlots.Where(r => r.gameObject.activeSelf).ToList();
        Assert.Equal(chest.TreasuresRemaining, shown.Count);
        // The first reward taken: an item (or a discover choice of one), a recruit or gold.
        int items = Run.PlayerInventory.Count(i => i != null), team = Run.HowManyCharactersAreInPlayerTeamOrRoster(), gold = Run.PlayerTotalGold;
        var first = shown[0].Slot;
        play.Do(At(shown[0]) + ".ThisWasClicked");
        if (chest.DiscoverBackground.activeSelf) play.Do(At(chest.DiscoverSlots[0]) + ".ThisWasClicked");
        if (first.ContainsCharacter != null) Assert.Equal(team + 1, Run.HowManyCharactersAreInPlayerTeamOrRoster());
        else if (first.GoldRewardAmount > 0) Assert.Equal(gold + first.GoldRewardAmount, Run.PlayerTotalGold);
        else Assert.Equal(items + 1, Run.PlayerInventory.Count(i => i != null));
        int sale = shown.Skip(1).Sum(r => r.GetSellValueOfContent());

        gold = Run.PlayerTotalGold;
        play.Do("TreasureChest.SkipButtonPressed");
        Assert.Equal(gold + sale, Run.PlayerTotalGold);
        Assert.False(chest.TreasureSection.activeSelf);
        Assert.False(Run.CurrentTreasureNode_NotYetLooted);
        Assert.Equal(Here.ThisDotLeadsTo.Select(l => l.Item1.DotID), Offered);
        NoExceptions(play);
    }
}
