/*
 * Gathers debug actions that either print game state to the console or change it directly through
 * the game's shared singletons, such as the teams, the map, the shop and the treasure chest. Most
 * methods are independent one-shot calls. They assume the singletons they touch already exist and
 * hold data, such as non-empty teams, and apart from a few null tests they do no checks of their
 * own. The largest, DebugTeleportToDot, moves the player onto a map dot and then opens whatever
 * that dot holds, using local helpers to pick a battle map. Only one instance is kept, reached
 * through the static instance field.
 */
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DEBUGTOOLS1 : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; any later copy destroys itself in Awake.
    /// </summary>
    public static DEBUGTOOLS1 instance;


    private void Awake()
    {
        // A second copy removes its whole GameObject and returns early, so the existing instance
        // stays in place.
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
    }

    public void Test()
    {
        // Flips whether the game keeps running while its window is unfocused.
        Application.runInBackground = !Application.runInBackground;

    }

    public void CurrentXPPlayerTarget()
    {
        Debug.Log(PlayerProfile.instance.GetCurrentXPLimit());
    }

    public void ResetTeamNames()
    {
        // Each team draws its name separately, and the stored names are set before the preview
        // labels so both labels show the new values.
        ProgressManager.instance.PlayerTeamName = GlobalNameDatabase.instance.GetTeamName();
        ProgressManager.instance.EnemyTeamName = GlobalNameDatabase.instance.GetTeamName();
        BattlePreviewManager.instance.PlayerName.SetText(ProgressManager.instance.PlayerTeamName);
        BattlePreviewManager.instance.EnemyName.SetText(ProgressManager.instance.EnemyTeamName);
    }

    /// <summary>
    /// Prints a fixed list sorted by a, with ties broken by b ascending or, when descend is true,
    /// descending. LINQ ordering is stable, so equal keys keep insertion order. Ascending gives
    /// (0,0),(0,1),(0,3),(0,2),(0,4),(0,5), and descending puts (0,2),(0,4) before (0,3).
    /// </summary>
    public void TestSort(bool descend)
    {
        List<(Vector2Int index, float a, float b)> list = new List<(Vector2Int, float, float)>();

        list.Add((new Vector2Int(0, 0), 2.2f, 4));
        list.Add((new Vector2Int(0, 1), 2.2f, 4));
        list.Add((new Vector2Int(0, 2), 3.1f, 5.3f));
        list.Add((new Vector2Int(0, 3), 3.1f, 4));
        list.Add((new Vector2Int(0, 4), 3.1f, 5.3f));
        list.Add((new Vector2Int(0, 5), 6, 10));

        if (descend)
        {
            list = list.OrderBy(a => a.a).ThenByDescending(a => a.b).ToList();
        }
        else
        {
            list = list.OrderBy(a => a.a).ThenBy(a => a.b).ToList();
        }

        foreach ((Vector2Int index, float a, float b) pair in list)
        {
            Debug.Log(pair.index + " " + pair.a + " " + pair.b);
        }

    }

    public void GiveKnockouts()
    {
        // Adds to the first player unit only, so the team must not be empty.
        ProgressManager.instance.PlayerTeam[0].TotalKnockouts += 49;
    }

    public void HasPlayerCompletedAllChallenges()
    {
        Debug.Log(PlayerProfile.instance.HasPlayerCompletedAllChallenges());
    }

    public void TryToUpdateImageWithPlayerIcon(Image img)
    {
        img.sprite = SteamIntegration.instance.TryToGetPlayerProfileIcon();
    }

    /// <summary>
    /// Logs every perk and every relic whose special effect equals the given speciality; nothing is
    /// logged when none use it.
    /// </summary>
    public void IsThisSpecialityInUse(CharacterSpeciality s)
    {
        foreach (Perk item in GlobalPerkDatabase.instance.AllPerks)
        {
            if (item.PerkEffect == s)
            {
                Debug.Log(item);
            }
        }

        foreach (Item item in GlobalItemDatabase.instance.ListOfAllRelics)
        {
            if (item.GivesSpecialEffect == s)
            {
                Debug.Log(item);
            }
        }

    }

    public void QuickTest()
    {

        Debug.Log(GlobalMiscInfo.instance.GetStatEffectString(StatTypes.STR, 1, StatEffectType.adjust, false));
    }


    public void PrintTeamName()
    {

    }

    public void SpriteTesting(SpriteRenderer sprite)
    {
        Debug.Log(sprite.sprite.rect.size);
        Debug.Log(sprite.sprite.pixelsPerUnit);
    }

    public void TextNullTest(TextMeshProUGUI test)
    {
        // The cast selects the string overload of SetText, since a bare null would be ambiguous
        // among its overloads.
        test.SetText((string)null);
    }

    public void AngleTesting(Vector2 A, Vector2 B)
    {
        Debug.Log(Vector2.Angle(A, B));
    }

    public void TestKEybindname(string name)
    {
        Debug.Log(PlayerInputReceiver.instance.GetKeyBindingNameForAction(name));
    }

    /// <summary>
    /// Compares two midpoints between two dots. One is the plain midpoint of their positions. The
    /// other is the mean of both positions together with every point on A's rightward line and B's
    /// leftward line.
    /// </summary>
    public void distanceBetweenMapDots(MapDot A, MapDot B)
    {

        Vector2 middleStep1 = (A.transform.position + B.transform.position) / 2;

        float distStep1 = Vector2.Distance(A.transform.position, B.transform.position);

        Debug.Log($"A:{A.transform.position} | B: {B.transform.position} | Middle: {middleStep1} | Distance: {distStep1}");

        // Starts at 2 to count the two dot positions already in sumOfPoints, and each line adds
        // its point count. With no lines the mean equals middleStep1; with a 3-point line on A the
        // divisor is 5.
        int length = 2;
        Vector2 sumOfPoints = A.transform.position + B.transform.position;



        // A missing line renderer tests false, so its points are neither added nor counted.
        if (A.LineGoingRight)
        {
            Vector3[] linearPos = new Vector3[A.LineGoingRight.positionCount];
            length += linearPos.Length;
            A.LineGoingRight.GetPositions(linearPos);
            foreach (Vector3 pos in linearPos)
            {
                // The cast drops z, so only x and y enter the average.
                sumOfPoints += (Vector2)pos;
            }
        }

        if (B.LineGoingLeft)
        {
            Vector3[] linearPos = new Vector3[B.LineGoingLeft.positionCount];
            length += linearPos.Length;
            B.LineGoingLeft.GetPositions(linearPos);
            foreach (Vector3 pos in linearPos)
            {
                sumOfPoints += (Vector2)pos;
            }

        }

        Debug.Log("New middle: " + (sumOfPoints / length).ToString());

    }

    /// <summary>
    /// Makes the first TrueShadow on the object an outer shadow and every other one an inset
    /// shadow; with no shadows nothing changes.
    /// </summary>
    public void TestShadowRefresh(GameObject obj)
    {


        List<LeTai.TrueShadow.TrueShadow> shadows = new List<LeTai.TrueShadow.TrueShadow>();

        // Fills the list with all TrueShadow components on the object, in component order.
        obj.GetComponents(shadows);

        for (int i = 0; i < shadows.Count; i++)
        {
            if (i == 0)
            {
                shadows[i].Inset = false;
            }
            else
            {
                shadows[i].Inset = true;
            }
        }
    }

    public void SimulateEnteringNextTournamentLevel()
    {
        // The end dot is recorded before the scene change, so it is already among the visited dots
        // when the Map scene loads again.
        ProgressManager.instance.VisitedMapDots.Add(MapSceneManager.instance.MapGenerator.EndDot.DotID);

        SceneTransitionVisuals.instance.ChangeScene("Map");
    }

    /// <summary>
    /// Moves the player straight onto a dot. It marks the dot visited, places the travellers and
    /// camera on it and applies the movement bookkeeping. Then it opens the dot's content (battle
    /// preview, event, treasure or shop) and refreshes which dots can be reached.
    /// </summary>
    public void DebugTeleportToDot(MapDot dot)
    {

        // Map IDs encode their list: 0 and up index NormalMaps_NoRoyalty, 100 and up
        // NormalMaps_Royalty, 1000 and up SpecialMaps, and 10000 and up SpecifiedMaps. This helper
        // draws evenly across both normal lists. With 5 non-royalty and 3 royalty maps, rnd is 0
        // to 7, and rnd 6 becomes 100 + 1 = 101.
        int GetRandomNormalMap()
        {
            int max_normalID = GlobalMapDatabase.instance.NormalMaps_NoRoyalty.Count + GlobalMapDatabase.instance.NormalMaps_Royalty.Count;
            int rnd = UnityEngine.Random.Range(0, max_normalID);
            if (rnd >= GlobalMapDatabase.instance.NormalMaps_NoRoyalty.Count)
            {
                return 100 + (rnd - GlobalMapDatabase.instance.NormalMaps_NoRoyalty.Count);
            }
            else
            {
                return rnd;
            }
        }

        // Boss fights draw only royalty maps. When GlobalVariables.PreventPitsInBossFights is set,
        // the loop redraws until a pit-free map comes up, so at least one royalty map must be
        // pit-free or it never ends.
        int GetRandomMapForBossFight()
        {
            int rnd = 100;

            do
            {
                rnd = 100 + UnityEngine.Random.Range(0, GlobalMapDatabase.instance.NormalMaps_Royalty.Count);

            } while (GlobalVariables.PreventPitsInBossFights && DoesMapHavePit(rnd));

            return rnd;
        }

        // Decodes an ID by checking the highest offset first, so each ID falls in exactly one
        // range; negative IDs report no pit.
        bool DoesMapHavePit(int ID)
        {
            if (ID >= 10000)
            {
                return GlobalMapDatabase.instance.SpecifiedMaps[ID - 10000].ContainsPit;
            }
            else if (ID >= 1000)
            {
                return GlobalMapDatabase.instance.SpecialMaps[ID - 1000].ContainsPit;
            }
            else if (ID >= 100)
            {
                return GlobalMapDatabase.instance.NormalMaps_Royalty[ID - 100].ContainsPit;
            }
            else if (ID >= 0)
            {
                return GlobalMapDatabase.instance.NormalMaps_NoRoyalty[ID].ContainsPit;
            }
            return false;
        }

        dot.Visited = true;

        ProgressManager.instance.VisitedMapDots.Add(dot.DotID);

        MapSceneManager.instance.CurrentDot = dot;

        MapSceneManager.instance.TeleportMapTravelersToCurrentDot();

        float yPos = dot.transform.position.y;
        // Centres the camera on the dot's height with x fixed at 0, keeping its z so the view
        // distance is unchanged.
        Camera.main.transform.position = new Vector3(0, yPos, Camera.main.transform.position.z);

        ProgressManager.instance.OnMapMovementActions();

        ProgressManager.instance.CurrentMapNodeType = dot.DotType;

        // Fight dots spend a movement step. Other dots leave the count alone and, while steps
        // remain, recheck the reachable dots after a 0.3 second delay.
        if (dot.DotType == MapDotType.Fight || dot.DotType == MapDotType.EliteFight || dot.DotType == MapDotType.BossFight)
        {
            ProgressManager.instance.MapMovementStepsLeft--;
        }

        else if (ProgressManager.instance.MapMovementStepsLeft > 0)
        {
            // The delay comes from an empty DOTween sequence that only waits before running its
            // callback.
            DG.Tweening.DOTween.Sequence().AppendInterval(0.3f).OnComplete(() => MapSceneManager.instance.CheckWhichDotsPlayerCanTravelTo());
        }



        // Each fight type clears extra challenge enemies and picks a battle map before building
        // the enemy team and the preview. Event passes -1 to ShowEvent, and other types do nothing
        // here.
        switch (dot.DotType)
        {
            case MapDotType.Fight:
                ProgressManager.instance.ExtraEnemyUnitsFromChallenge.Clear();
                ProgressManager.instance.CurrentBattleMap = GetRandomNormalMap();
                ProgressManager.instance.CreateEnemyTeam(FightType.Normal);
                BattlePreviewManager.instance.InitializeNewFightDetails(FightType.Normal);
                BattlePreviewManager.instance.ToggleMainBattlePreview();
                break;
            case MapDotType.EliteFight:
                ProgressManager.instance.ExtraEnemyUnitsFromChallenge.Clear();
                ProgressManager.instance.CurrentBattleMap = GetRandomNormalMap();
                ProgressManager.instance.CreateEnemyTeam(FightType.Elite);
                BattlePreviewManager.instance.InitializeNewFightDetails(FightType.Elite);
                BattlePreviewManager.instance.ToggleMainBattlePreview();
                break;
            case MapDotType.BossFight:
                ProgressManager.instance.ExtraEnemyUnitsFromChallenge.Clear();
                ProgressManager.instance.CurrentBattleMap = GetRandomMapForBossFight();
                ProgressManager.instance.CreateEnemyTeam(FightType.Boss);
                BattlePreviewManager.instance.InitializeNewFightDetails(FightType.Boss);
                BattlePreviewManager.instance.ToggleMainBattlePreview();
                break;
            case MapDotType.Event:
                MapEventManager.instance.ShowEvent(-1);
                break;
            case MapDotType.Treasure:
                MapTreasureSection.instance.InitializeTreasureNode();
                MapTreasureSection.instance.OpenMapSceneTreasureWindow();
                break;
            case MapDotType.Shop:
                ShopManager.instance.ResetCurrentShop();
                ShopManager.instance.CurrentShopWares = dot.ShopWareTypes;
                ShopManager.instance.InitializeShop(dot.DotType);

                // The recruit discount applies only on the first tournament level, and only for a
                // dot on the row named by GlobalVariables.ForceShopWithRecruitmentOnFirstMapOnRow.
                if (ProgressManager.instance.CurrentTournamentLevel == 1 && dot.RowIndex == GlobalVariables.ForceShopWithRecruitmentOnFirstMapOnRow)
                {
                    ShopManager.instance.DiscountRecruits(GlobalVariables.FirstShopRecruitmentDiscount);
                }

                ShopManager.instance.OpenShop();
                break;
            default:
                break;
        }


        // Runs right away for every dot type, in addition to the delayed check scheduled for
        // non-fight dots.
        MapSceneManager.instance.CheckWhichDotsPlayerCanTravelTo();
    }

    /// <summary>
    /// Prints the IDs of the incoming dots, then each outgoing dot ID with the line renderer stored
    /// for that link.
    /// </summary>
    public void PrintDotConnections(MapDot dot)
    {
        Debug.Log("Dots leading to this:");
        foreach (MapDot item in dot.DotsLeadingToThis)
        {
            Debug.Log(item.DotID);
        }

        Debug.Log("Dots this leads to:");
        foreach ((MapDot dot, LineRenderer line) pair in dot.ThisDotLeadsTo)
        {
            Debug.Log(pair.dot.DotID + " " + pair.line);
        }
    }

    public void ClearEnemySkills()
    {

        foreach (Character item in ProgressManager.instance.EnemyTeam)
        {
            // Clears both the regular skills and the racial skill of every enemy.
            item.Skills.Clear();
            item.RacialSkill = null;
        }
    }

    public void GiveEnemiesSkill(Skill skill)
    {
        foreach (Character item in ProgressManager.instance.EnemyTeam)
        {
            item.TryToLearnThisSkill(skill);
        }
    }

    public void GiveFriendliesSkill(Skill skill)
    {
        foreach (Character item in ProgressManager.instance.PlayerTeam)
        {
            // Drops each player unit's first skill before teaching the new one; a unit with no
            // skills makes RemoveAt throw.
            item.Skills.RemoveAt(0);
            item.TryToLearnThisSkill(skill);
        }
    }

    public void GiveEnemiesRacial(Skill skill)
    {
        foreach (Character item in ProgressManager.instance.EnemyTeam)
        {
            // Each enemy gets its own clone of the skill asset rather than a shared reference.
            item.RacialSkill = Instantiate(skill);
        }
    }

    public void GiveFirstEnemyItemSkill(Skill skill)
    {
        // Needs at least one enemy, and that enemy must have at least one equipped item.
        ProgressManager.instance.EnemyTeam[0].EquippedItems[0].GivesSkill = Instantiate(skill);
    }

    public void GiveUnitsTopAP()
    {
        foreach (Character item in ProgressManager.instance.PlayerTeam)
        {
            if (item != null)
            {
                // The same modifier of 12 goes to both teams, and null slots are skipped.
                item.MaxAP.AddChallengeModifier(12);
            }
        }

        foreach (Character item in ProgressManager.instance.EnemyTeam)
        {
            if (item != null)
            {
                item.MaxAP.AddChallengeModifier(12);
            }
        }
    }


    public void test(int i, Vector2 loc)
    {
        TreasureChest.instance.ClearRewardLists();
        // Both the chest type and the reward details use i + 1, so i counts from zero. Reward
        // lists are cleared first, so only these rewards remain.
        TreasureChest.instance.CreateExtraRewards(TreasureChest.instance.DecideSpecialCaseRewardDetails(SpecialCaseReward.MapNodeTreasure, i + 1));
        TreasureChest.instance.SpawnChestAtLocation(loc: loc, ChestType: i + 1);
    }

    public void test2()
    {
        foreach (RewardDetails item in ProgressManager.instance.CurrentSpecialRewards)
        {
            Debug.Log(item.type + " " + item.rarity);
        }
    }

    /// <summary>
    /// Maps a progression value to an enemy team quality score. Up to 1 it uses the curve; past 1
    /// the excess is added linearly. The unclamped lerp lets the score go beyond the
    /// full-progression value: with endpoints 10 and 30 and x = 1.25, the score is 10 + 20 × 1.25 =
    /// 35.
    /// </summary>
    public void TestEvaluate(float e)
    {
        float x = ProgressManager.instance.EnemyQualityCurve.Evaluate(e);

        if (e > 1)
        {
            x += e - 1;
        }
        int enemyTeamQuality = Mathf.RoundToInt(Mathf.LerpUnclamped(GlobalVariables.EnemyTeamQualityPoints_NoProgression, GlobalVariables.EnemyTeamQualityPoints_FullProgression, x));

        Debug.Log(e + " " + enemyTeamQuality);
    }

    public void GiveXPToTeamUnit(int index, int number = 90)
    {
        ProgressManager.instance.PlayerTeam[index].GainXP(number);
    }

    public void TestRarityDistribution(int amount, float progression)
    {
        List<Rarity> rarities = ShopManager.instance.CreateRarityDistribution(progression, amount, true);

        // One counter per rarity. The index (int)rare - 1 assumes rarity values run from 1 to 5,
        // and any other value goes out of range.
        List<int> rares = new List<int> { 0, 0, 0, 0, 0 };

        foreach (Rarity rare in rarities)
        {
            rares[(int)rare - 1]++;
        }

        foreach (int item in rares)
        {
            Debug.Log(item);
        }

        Debug.Log("-----");
    }

    public void GiveUnitRandomPerk(int unitindex)
    {
        ProgressManager.instance.PlayerTeam[unitindex].GainPerk(GlobalPerkDatabase.instance.GetCompletelyRandomPerk());
    }

    public void GiveUnitSpecialPerk(int index, CharacterSpeciality perk)
    {
        ProgressManager.instance.PlayerTeam[index].GainPerk(GlobalPerkDatabase.instance.GetSpecificPerk(perk));
    }

    public void GiveUnitSpecialPerk(int index, Perk perk)
    {
        ProgressManager.instance.PlayerTeam[index].GainPerk(perk);
    }

    public void GivePlayerThisItem(Item item)
    {
        // Works on a clone, so initialising it leaves the item asset passed in unchanged.
        Item newItem = Instantiate(item);
        newItem.InitializeItem(0);

        ProgressManager.instance.AddToInventory(newItem);
    }

    public void Beastify()
    {
        foreach (Character item in ProgressManager.instance.EnemyTeam)
        {
            // Every enemy receives the Beast speciality perk.
            item.GainPerk(GlobalPerkDatabase.instance.GetSpecificPerk(CharacterSpeciality.Beast));
        }
    }

    public void DoesThisObjectHaveRect(GameObject obj)
    {
        // GetComponent returns null when the object has no RectTransform, so the size is printed
        // only when one exists.
        RectTransform trans = obj.GetComponent<RectTransform>();
        Debug.Log(trans);
        if (trans)
        {
            Debug.Log(trans.rect.size);
        }
    }

    public void GiveUnitSkill(int index, Skill skill)
    {
        // Adds a clone directly to the skill list, bypassing the TryToLearnThisSkill path that the
        // other skill helpers use.
        ProgressManager.instance.PlayerTeam[index].Skills.Add(Instantiate(skill));
    }


    /// <summary>
    /// Prints the completed event IDs, then every event choice that raises the next fight's reward,
    /// with its two values. An event with several such choices is printed once per choice.
    /// </summary>
    public void FindEvent()
    {


        Debug.Log("SEEN EVENTS: ");
        foreach (int ID in ProgressManager.instance.CompletedEvents)
        {
            Debug.Log(ID);
        }

        Debug.Log("MATCHING EVENTS: ");

        foreach (MapEventEntry item in MapEventManager.instance.AllEvents)
        {
            foreach (MapEventInteractionsForChoice choice in item.InteractionDetails)
            {
                if (choice.InteractionType == EventInteractions.NextFight_Reward_Increase)
                {
                    Debug.Log(item.ID + " " + choice.InteractionValue + " " + choice.InteractionValue_secondary);
                }
            }
        }
    }
}
