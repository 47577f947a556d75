/*
 * Runs one battle from setup to result. Start hides the inventory button, caches the end screen
 * and starts a coroutine. The coroutine builds the map, audience and teams, applies
 * start-of-battle effects in a fixed order, then builds the turn order and enters the game-start
 * state. During the fight, XP collects in a shared pool. EndGame drops characters lost to fatal
 * rules, shows the end screen, splits the pool over team 0, grants XP and records, and scores
 * victories. The remaining public methods are debug hooks and a delayed reload of the Battle
 * scene.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using Febucci.UI;
using System.Linq;

public class BattleSceneManager : MonoBehaviour
{
    /// <summary>
    /// Single live instance, assigned in Awake and read as a global handle to this manager.
    /// </summary>
    public static BattleSceneManager instance = null;
    public AnimationClip DebugTest;
    public Item DebugEquipment;
    public bool DebugModeOn = false;

    /// <summary>
    /// Cached in Start from the component on the battle UI manager's object; EndGame calls it
    /// directly, so Start has to run before any EndGame.
    /// </summary>
    UIBattleEndScreen EndScreen;

    /// <summary>
    /// Pool of XP gathered during the battle through AddToGeneralXPFromBattle; ShareGeneralXP
    /// divides it evenly over the units of team 0.
    /// </summary>
    public float GeneralXPToSplitBetweenTeam;
    /// <summary>
    /// Set to true during setup when any team 0 character has the EnemiesStartWith1AP speciality.
    /// </summary>
    public bool EnemiesGet1APOnFirstTurn = false;
    /// <summary>
    /// Panel whose active state ToggleDebugButtons flips.
    /// </summary>
    public GameObject DebugContainer;
    private void Awake()
    {
        // A second copy destroys its own GameObject and returns before touching instance, so the
        // first manager stays the live one.
        if (instance != null)
        {
            Debug.LogWarning("More than one instance of BattleSceneManager");
            Destroy(gameObject);
            return;
        }
        instance = this;
    }

    void Start()
    {
        PlayerProgressUI.instance.FadeOutInventoryOpenButton(true);
        EndScreen = UIBattleSceneManager.instance.gameObject.GetComponent<UIBattleEndScreen>();
        // Setup runs in a coroutine so it can wait whole frames between steps; Start itself
        // returns at once.
        StartCoroutine(SecondFrameTasks());
    }

    IEnumerator SecondFrameTasks()
    {
        // Waiting one frame lets the other scene objects finish their own startup before the
        // managers below are used.
        yield return null;

        BattleMapManager.instance.InitializeMap();

        // Audience density follows total run progression clamped to 0.01–1, so a progression of 0
        // still gives 0.01 and 1.7 gives 1.
        float targetAudienceDensity = Mathf.Clamp(ProgressManager.instance.CurrentTotalProgressionValue, 0.01f, 1);
        if (BattleMapManager.instance.NoAudience)
        {
            // -1 lies outside the clamped range and is what gets passed when the map has no
            // audience.
            targetAudienceDensity = -1;
        }
        AudienceManager.instance.InitializeAudience(targetAudienceDensity, BattleMapManager.instance.SpawnRoyaltyAudienceLocation);

        // Teams must exist before anything below walks ListOfTeams or a character's ThisUnit; the
        // extra frame after spawning lets the new units start up.
        UnitBattleManager.instance.SpawnTeams();
        yield return null;

        // Cautious start stuff
        if (ProgressManager.instance.CautiousStart)
        {
            // The same buff object from the database goes to every non-null member of both teams;
            // null team slots are skipped here and in every team loop below.
            Buff cautiousBuff = GlobalBuffDatabase.instance.GetBuff(900);
            foreach (var character in ProgressManager.instance.PlayerTeam)
            {
                if (character == null)
                    continue;
                character.ThisUnit.ApplyCautiousStartBuff(cautiousBuff);
            }
            foreach (var character in ProgressManager.instance.EnemyTeam)
            {
                if (character == null)
                    continue;
                character.ThisUnit.ApplyCautiousStartBuff(cautiousBuff);
            }
        }

        // Summon character stuff
        List<(Character unitToSummon, int speciesToSpawn, int countToSpawn)> unitsToSummon = new List<(Character unitToSummon, int speciesToSpawn, int countToSpawn)>();
        // Summons are gathered first and spawned after the loop, so the team lists are not changed
        // while foreach walks them.
        foreach (List<Unit> listOfUnit in UnitBattleManager.instance.ListOfTeams)
        {
            foreach (Unit unit in listOfUnit)
            {
                // Done before the null check, so every unit's animator is switched off, including
                // units without character details.
                unit.UnitAnimator.enabled = false;
                Character characterDetails = unit.CharacterDetails;
                if (characterDetails == null)
                    continue;
                unit.CharacterDetails.ActivitiesOnEnteringBattle();

                if (characterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.BattleStart1Skeleton))
                {
                    // Each entry is (master, species id, count); a character with both
                    // specialities queues two entries.
                    unitsToSummon.Add((characterDetails, 2000, 1));
                }

                if (characterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.BattleStart2Flies))
                {
                    unitsToSummon.Add((characterDetails, 1103, 2));
                }
            }
        }
        // Spawn summons
        foreach ((Character unitToSummon, int speciesToSpawn, int countToSpawn) in unitsToSummon)
        {
            // Summons join their master's team and are marked as summoned; passing the master lets
            // SpawnUnit fall back to the master's position once the team holds 8 units.
            SpawnUnit(unitToSummon.Team, unitToSummon, speciesToSpawn, countToSpawn, null, true);
        }

        // Start of battle challenge stuff
        if (ProgressManager.instance.ActiveBattleChallenge == BattleChallengeType.EnemyStartsWithUnremovableBuff)
        {
            // Only one challenge type can match this else-if chain. Challenge and glory effects
            // pass 10 as the third argument and set the fourth, the flag named MakeUnremovable
            // further down.
            foreach (var character in ProgressManager.instance.EnemyTeam)
            {
                if (character == null)
                    continue;
                // A fresh random buff is drawn for each enemy, so enemies can end up with
                // different buffs.
                Buff buffToApply = GlobalBuffDatabase.instance.GetRandomNonDramaticBuff();
                character.ThisUnit.ApplyBuff(buffToApply, null, 10, true);
            }
        }
        else if (ProgressManager.instance.ActiveBattleChallenge == BattleChallengeType.PlayerStartsWithUnremovableDebuff)
        {
            foreach (var character in ProgressManager.instance.PlayerTeam)
            {
                if (character == null)
                    continue;
                Buff debuffToApply = GlobalBuffDatabase.instance.GetRandomNonDramaticDebuff();
                character.ThisUnit.ApplyBuff(debuffToApply, null, 10, true);
            }
        }
        else if (ProgressManager.instance.ActiveBattleChallenge == BattleChallengeType.StunOneFriendly)
        {
            Buff stun = GlobalBuffDatabase.instance.GetDebuff(999);
            // One random team member is stunned; the null-conditional skips the stun when none is
            // returned.
            Character unitForced = ProgressManager.instance.GetRandomTeamMember();
            unitForced?.ThisUnit.ApplyBuff(stun, null, 5, true);
        }
        else if (ProgressManager.instance.ActiveBattleChallenge == BattleChallengeType.PlayerStartsWithLessHP)
        {
            // ExtraChallengeValue is a percentage: 25 becomes 0.25, so a unit with 80 max HP loses
            // round(20) = 20 HP.
            float hpReduction = ProgressManager.instance.ExtraChallengeValue / 100f;
            foreach (var character in ProgressManager.instance.PlayerTeam)
            {
                if (character == null)
                    continue;
                character.ThisUnit.AdjustHP(-Mathf.RoundToInt(character.MaxHP.GetValue() * hpReduction));
            }
        }

        // New game plus glory level stuff
        if (ProgressManager.instance.ActiveGloryLevelEffects.Contains(AdditionalGloryEffect.EnemiesBuffed))
        {
            foreach (var character in ProgressManager.instance.EnemyTeam)
            {
                if (character == null)
                    continue;
                Buff buffToApply = GlobalBuffDatabase.instance.GetRandomNonDramaticBuff();
                character.ThisUnit.ApplyBuff(buffToApply, null, 10, true);
            }
        }
        if (ProgressManager.instance.ActiveGloryLevelEffects.Contains(AdditionalGloryEffect.TeamDebuffed))
        {
            foreach (var character in ProgressManager.instance.PlayerTeam)
            {
                if (character == null)
                    continue;
                Buff debuffToApply = GlobalBuffDatabase.instance.GetRandomNonDramaticDebuff();
                character.ThisUnit.ApplyBuff(debuffToApply, null, 10, true);
            }
        }

        // A random team member is drawn for every queued effect, even effects that never use it;
        // if none is found, the effect is skipped entirely, spawn and enemy effects included.
        foreach (var effect in ProgressManager.instance.NextFightEffects)
        {
            Character randomMember = ProgressManager.instance.GetRandomTeamMember();
            if (!randomMember)
            {
                Debug.LogError("UNABLE TO FIND RANDOM TEAM MEMBER AT START OF FIGHT!");
                continue;
            }
            switch (effect.type)
            {
                case FightStartEffecType.RandomUnit_LessHP:
                    // Multiplies before dividing by 100, so value acts as a percentage of max HP:
                    // 30 on 80 max HP removes 24.
                    randomMember.ThisUnit.AdjustHP(-Mathf.RoundToInt(randomMember.MaxHP.GetValue() * effect.value / 100));
                    break;
                case FightStartEffecType.RandomEnemy_LessHP:
                    // Integer Random.Range excludes its upper bound, so the index always falls
                    // inside EnemyTeam.
                    Character randomEnemy = ProgressManager.instance.EnemyTeam[UnityEngine.Random.Range(0, ProgressManager.instance.EnemyTeam.Count)];
                    randomEnemy.ThisUnit.AdjustHP(-Mathf.RoundToInt(randomEnemy.MaxHP.GetValue() * effect.value / 100));
                    break;
                case FightStartEffecType.RandomUnit_Debuff:
                    Buff debuffToApply = GlobalBuffDatabase.instance.GetRandomNonDramaticDebuff();
                    // This and the other queued buffs use ApplyBuff's defaults, so unlike the
                    // challenge and glory effects they do not pass the unremovable flag.
                    randomMember.ThisUnit.ApplyBuff(debuffToApply);
                    break;
                case FightStartEffecType.Team_LessHP:
                    foreach (var character in ProgressManager.instance.PlayerTeam)
                    {
                        if (character == null)
                            continue;
                        character.ThisUnit.AdjustHP(-Mathf.RoundToInt(character.MaxHP.GetValue() * effect.value / 100));
                    }
                    break;
                case FightStartEffecType.Team_Debuff:
                    foreach (var character in ProgressManager.instance.PlayerTeam)
                    {
                        if (character == null)
                            continue;
                        Buff debuffToApply2 = GlobalBuffDatabase.instance.GetRandomNonDramaticDebuff();
                        character.ThisUnit.ApplyBuff(debuffToApply2);
                    }
                    break;
                case FightStartEffecType.RandomUnit_Buff:
                    Buff buffToApply = GlobalBuffDatabase.instance.GetRandomNonDramaticBuff();
                    randomMember.ThisUnit.ApplyBuff(buffToApply);
                    break;
                case FightStartEffecType.Team_Buff:
                    foreach (var character in ProgressManager.instance.PlayerTeam)
                    {
                        if (character == null)
                            continue;
                        Buff buffToApply3 = GlobalBuffDatabase.instance.GetRandomNonDramaticBuff();
                        character.ThisUnit.ApplyBuff(buffToApply3);
                    }
                    break;
                case FightStartEffecType.EnemyTeam_Buff:
                    foreach (var character in ProgressManager.instance.EnemyTeam)
                    {
                        if (character == null)
                            continue;
                        Buff buffToApply4 = GlobalBuffDatabase.instance.GetRandomNonDramaticBuff();
                        character.ThisUnit.ApplyBuff(buffToApply4);
                    }
                    break;
                case FightStartEffecType.EnemyTeam_Debuff:
                    foreach (var character in ProgressManager.instance.EnemyTeam)
                    {
                        if (character == null)
                            continue;
                        Buff debuffToApply5 = GlobalBuffDatabase.instance.GetRandomNonDramaticDebuff();
                        character.ThisUnit.ApplyBuff(debuffToApply5);
                    }
                    break;
                case FightStartEffecType.FriendlyGoblins:
                    // For spawn effects, value is the count. Team 0 gets the friendly goblins and
                    // team 1 the hostile units, with no master and not marked as summoned.
                    SpawnUnit(0, null, 1200, effect.value, null, false);
                    break;
                case FightStartEffecType.HostileGoblins:
                    SpawnUnit(1, null, 1200, effect.value, null, false);
                    break;
                case FightStartEffecType.HostileSkeletons:
                    SpawnUnit(1, null, 2000, effect.value, null, false);
                    break;
                case FightStartEffecType.HostileCultists:
                    SpawnUnit(1, null, 1300, effect.value, null, false);
                    break;
                case FightStartEffecType.HostileOrcs:
                    SpawnUnit(1, null, 1500, effect.value, null, false);
                    break;
                case FightStartEffecType.HostileCloneFromPlayerTeam:
                    Character randomCharacter = ProgressManager.instance.GetRandomTeamMember();
                    // The species argument is 0, and CloneDetails carries the random player
                    // character to copy; value sets how many copies appear on team 1.
                    SpawnUnit(1, null, 0, effect.value, new CopyOfExistingUnitDetails(randomCharacter, false, true), false);
                    break;
                default:
                    break;
            }
        }

        // Install Bug set
        if (ProgressManager.instance.CurrentFightSpecialRules.Contains(SpecialRule.SpawnNeutralUnits))
        {
            // Integer Random.Range(-1, 1) yields -1 or 0, so the count is team 0's size or one
            // less, clamped to 1–4: a team of 3 gives 2 or 3, a team of 6 gives 4.
            int bugsToSpawn = Mathf.Clamp(UnitBattleManager.instance.ListOfTeams[0].Count + UnityEngine.Random.Range(-1, 1), 1, 4);

            List<Vector2Int> firstLayerOfBugSpawns = new List<Vector2Int>();
            List<Vector2Int> secondLayerOfBugSpawns = new List<Vector2Int>();
            // Candidates form a horizontal band on the interior columns (the +1 start and strict <
            // end leave out the wall columns) around the map's middle row. An even wall-row sum,
            // e.g. 0 and 10, gives one centre row 5 as the first layer, with rows 4 and 6 as the
            // second.
            if ((BattleMapManager.instance.TopRightWallCorner.y + BattleMapManager.instance.BottomLeftWallCorner.y) % 2 == 0)
            {
                int yLevelOfBugs = (BattleMapManager.instance.TopRightWallCorner.y + BattleMapManager.instance.BottomLeftWallCorner.y) / 2;
                for (int x = BattleMapManager.instance.BottomLeftWallCorner.x + 1; x < BattleMapManager.instance.TopRightWallCorner.x; x++)
                {
                    firstLayerOfBugSpawns.Add(new Vector2Int(x, yLevelOfBugs));
                    secondLayerOfBugSpawns.Add(new Vector2Int(x, yLevelOfBugs + 1));
                    secondLayerOfBugSpawns.Add(new Vector2Int(x, yLevelOfBugs - 1));
                }
            }
            else
            {
                // An odd sum puts the middle between two rows: walls at 0 and 9 give rows 4 and 5
                // as the first layer, with rows 3 and 6 as the second.
                int bottomYLevelOfBugs = (BattleMapManager.instance.TopRightWallCorner.y + BattleMapManager.instance.BottomLeftWallCorner.y) / 2;
                //Bugs are two squares tall at an even level, so no bug should be dead center.
                for (int y = bottomYLevelOfBugs; y <= bottomYLevelOfBugs + 1; y++)
                {
                    for (int x = BattleMapManager.instance.BottomLeftWallCorner.x + 1; x < BattleMapManager.instance.TopRightWallCorner.x; x++)
                    {
                        firstLayerOfBugSpawns.Add(new Vector2Int(x, y));
                        if (y == bottomYLevelOfBugs)
                        {
                            secondLayerOfBugSpawns.Add(new Vector2Int(x, y - 1));
                        }
                        else
                        {
                            secondLayerOfBugSpawns.Add(new Vector2Int(x, y + 1));
                        }
                    }
                }
            }

            // Each layer is shuffled on its own and the second is appended after the first, so
            // every central tile is tried before any outer one.
            firstLayerOfBugSpawns.Shuffle();
            secondLayerOfBugSpawns.Shuffle();
            firstLayerOfBugSpawns.AddRange(secondLayerOfBugSpawns);

            // One neutral category, chosen from progression, is used for every bug.
            int raceToSpawn = GlobalCharacterData.instance.GetNeutralUnitCategoryBasedOnProgression();

            bool doneSpawning = false;
            int index = 0;
            // index carries over between bugs, so each candidate is checked at most once and
            // occupied tiles are passed over. Once the list runs out, doneSpawning ends the loop
            // even if fewer than bugsToSpawn were placed.
            for (int i = 0; i < bugsToSpawn; i++)
            {
                Vector2Int spawnTargetPos = Vector2Int.zero;
                do
                {
                    if (index >= firstLayerOfBugSpawns.Count)
                    {
                        doneSpawning = true;
                        break;
                    }
                    spawnTargetPos = firstLayerOfBugSpawns[index];
                    index++;
                }
                while (!BattleMapManager.instance.IsThisLocationEmpty(spawnTargetPos));

                if (doneSpawning)
                {
                    break;
                }
                UnitBattleManager.instance.SpawnNeutralUnit(raceToSpawn, spawnTargetPos);
            }
        }

        if (ProgressManager.instance.CurrentFightSpecialRules.Contains(SpecialRule.SpawnFiresAtStart))
        {
            // Each hazard rule is its own if, so several can be active, and they run in this
            // order: fire, ice, acid mist, smoke, tornado, spikes.
            BattleMapManager.instance.TryToSpawnDynamicTileInEveryFreeTile(DynamicTileType.Fire);
        }
        if (ProgressManager.instance.CurrentFightSpecialRules.Contains(SpecialRule.SpawnIceAtStart))
        {
            BattleMapManager.instance.TryToSpawnDynamicTileInEveryFreeTile(DynamicTileType.Ice);
        }
        if (ProgressManager.instance.CurrentFightSpecialRules.Contains(SpecialRule.SpawnAcidGasAtStart))
        {
            BattleMapManager.instance.TryToSpawnDynamicTileInEveryFreeTile(DynamicTileType.AcidMist);
        }
        if (ProgressManager.instance.CurrentFightSpecialRules.Contains(SpecialRule.SpawnLOSGasAtStart))
        {
            BattleMapManager.instance.TryToSpawnDynamicTileInEveryFreeTile(DynamicTileType.ThickSmoke);
        }
        if (ProgressManager.instance.CurrentFightSpecialRules.Contains(SpecialRule.SpawnTornadoesAtStart))
        {
            BattleMapManager.instance.TryToSpawnDynamicTileInEveryFreeTile(DynamicTileType.Tornado);
        }
        if (ProgressManager.instance.CurrentFightSpecialRules.Contains(SpecialRule.SpawnSpikesAtStart))
        {
            BattleMapManager.instance.TryToSpawnDynamicTileInEveryFreeTile(DynamicTileType.SpikeTrap);
        }

        // Spawn random objects in valid locations
        if (ProgressManager.instance.CurrentFightObjectScenario != ObjectStartupScenario.None && !ProgressManager.instance.DontSpawnObjectsAtBattleStart)
        {
            // Skipped when no scenario is set or DontSpawnObjectsAtBattleStart is on; the same
            // flag also blocks the barrel speciality below.
            BattleMapManager.instance.TryToSpawnNeutralObjectInEveryFreeTile(ProgressManager.instance.CurrentFightObjectScenario, ProgressManager.instance.ObjectStartupSeverityMultiplier);
            TutorialManager.instance.ShowTutorialTip_IfViable(new Vector2(0.17f, 0.95f), TutorialCategory.Battle, 20, 2);
        }

        // Start of battle perk stuff
        foreach (List<Unit> listOfUnit in UnitBattleManager.instance.ListOfTeams)
        {
            // This second pass over the teams runs after all the spawning, hazards and objects
            // above.
            foreach (Unit unit in listOfUnit)
            {
                Character characterDetails = unit.CharacterDetails;
                if (characterDetails == null)
                    continue;

                if (characterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.Spawn10BarrelsAtBattleStart) && !ProgressManager.instance.DontSpawnObjectsAtBattleStart)
                {
                    // Every character with this speciality requests its own 10 barrels, so two
                    // such characters ask for 20.
                    BattleMapManager.instance.SpawnBarrelsRandomlyOnSafeTiles(10);
                }

                if (characterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.RandomizeSkillsAtBattleStart))
                {
                    int skillsCount = characterDetails.Skills.Count;
                    // The count is read once, and each skill slot is replaced in place by index.
                    for (int i = 0; i < skillsCount; i++)
                    {
                        characterDetails.ReplaceSkillWithNewRandomSkill(i);
                    }
                }

                if (characterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.StartBattleWithPermanentPhasing))
                {
                    Buff newBuff = GlobalBuffDatabase.instance.GetBuff(3);
                    // Phasing passes 99 and undying 7 as the third argument; both are made
                    // unremovable.
                    characterDetails.ThisUnit.ApplyBuff(newBuff, null, 99, MakeUnremovable: true);
                }

                if (characterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.StartBattleWithUndying))
                {
                    Buff newBuff = GlobalBuffDatabase.instance.GetBuff(499);
                    characterDetails.ThisUnit.ApplyBuff(newBuff, null, 7, MakeUnremovable: true);
                }

                // Only a team 0 character can turn this flag on; it stays on for the rest of the
                // battle.
                if (characterDetails.Team == 0 && characterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.EnemiesStartWith1AP))
                {
                    EnemiesGet1APOnFirstTurn = true;
                }
            }
        }

        // Complete refresh of hp bars
        foreach (var unit in UnitBattleManager.instance.AliveUnitsInGame)
        {
            // HP bars are refreshed once, after every HP change and buff above.
            unit.UpdateHPBarAboveUnit();
        }

        // The turn order is built only after every unit created during setup exists, and only then
        // does the turn handler switch to GameStart.
        TurnHandler.instance.CreateTurnOrder();

        TurnHandler.instance.ChangeStateImmediately(TurnState.GameStart);
    }

    public void AddToGeneralXPFromBattle(float amount)
    {
        GeneralXPToSplitBetweenTeam += amount;
    }

    public void ShareGeneralXP()
    {
        // With a pool of zero or less, no unit's collected XP changes.
        if (GeneralXPToSplitBetweenTeam <= 0)
        {
            return;
        }
        int TotalSurvivors = 0;
        int XPToShare = 0;
        // By default the divisor is every team 0 unit, dead or alive; with NoXPForDeadUnits it
        // counts only living ones. For 100 XP and 4 units with one dead, that gives 25 per unit by
        // default and round(33.3) = 33 otherwise.
        if (!GlobalVariables.NoXPForDeadUnits)
        {
            TotalSurvivors = UnitBattleManager.instance.ListOfTeams[0].Count;
            XPToShare = Mathf.RoundToInt(GeneralXPToSplitBetweenTeam / TotalSurvivors);
            foreach (var unit in UnitBattleManager.instance.ListOfTeams[0])
            {
                unit.CharacterDetails.XPCollectedFromThisBattle += XPToShare;
            }
        }
        else
        {
            foreach (var unit in UnitBattleManager.instance.ListOfTeams[0])
            {
                if (!unit.Dead)
                    TotalSurvivors++;
            }
            XPToShare = Mathf.RoundToInt(GeneralXPToSplitBetweenTeam / TotalSurvivors);
            foreach (var unit in UnitBattleManager.instance.ListOfTeams[0])
            {
                unit.CharacterDetails.XPCollectedFromThisBattle += XPToShare;
            }
        }
    }

    public void EndGame(GameEndResult result = GameEndResult.Victory)
    {
        // This debug flag skips every end-of-battle step and only reloads the scene after a delay.
        if (GlobalVariables.Debug_ReloadBattleAfterEnd)
        {
            ResetBattle();
            return;
        }
        AudioManager.instance.PlayEffect("BattleEnds", 1);
        AudioManager.instance.FadeMusic(0, 2);
        Debug.Log("Battle end called");
        // Under permanent death or fatal knockouts, a player character who has died before and
        // whose unit is dead now is removed (slot set to null), and the run's no-knockout flag is
        // cleared.
        if (ProgressManager.instance.ActiveRunModifiers.Contains(RunModifier.PermanentDeath) || ProgressManager.instance.ActiveGloryLevelEffects.Contains(AdditionalGloryEffect.FatalKnockouts))
        {
            for (int i = 0; i < ProgressManager.instance.PlayerTeam.Length; i++)
            {
                if (ProgressManager.instance.PlayerTeam[i] == null)
                    continue;

                if (ProgressManager.instance.PlayerTeam[i].TotalDeaths > 0 && ProgressManager.instance.PlayerTeam[i].ThisUnit && ProgressManager.instance.PlayerTeam[i].ThisUnit.Dead)
                {
                    ProgressManager.instance.PlayerTeam[i] = null;
                    ProgressManager.instance.PlayerUnitsHaveNotBeenKnockedOut = false;
                }
            }

        }

        // The end screen is shown before XP, records and score are processed below.
        EndScreen.ShowEndScreen(result);
        // Queued next-fight effects are used up by this battle.
        ProgressManager.instance.NextFightEffects.Clear();
        // The pool is shared unless NoXPFromDefeat is on and the result is a defeat.
        if (!GlobalVariables.NoXPFromDefeat || result != GameEndResult.Defeat)
            ShareGeneralXP(); //add here once upon victory. summons adding to group as well

        int TotalKnockouts_Main = 0;
        int TotalDamageDealt_Main = 0;
        int TotalKnockouts_Neutral = 0;

        // A local function that captures the three totals by reference, so it has to run after the
        // loop below fills them; it is called only on victory.
        void GiveScoreToPlayer()
        {
            if (GlobalVariables.DemoMode)
            {
                ProgressManager.instance.PlayerCurrentScore += 1;
                return;
            }
            int score = GlobalVariables.ScorePerBattle;

            // Boss fights multiply the base score by 4 and elite fights by 2, then knockout and
            // damage bonuses are added, and an active challenge adds 10% to the total. With a base
            // of 100, an elite fight and 3 knockouts worth 10 each, that is 200 + 30 = 230, times
            // 1.1 gives 253.
            if (ProgressManager.instance.CurrentMapNodeType == MapDotType.BossFight)
                score *= 4;
            if (ProgressManager.instance.CurrentMapNodeType == MapDotType.EliteFight)
                score *= 2;

            score += Mathf.RoundToInt(TotalKnockouts_Main * GlobalVariables.ScorePerKnockout);
            score += Mathf.RoundToInt(TotalKnockouts_Neutral * GlobalVariables.ScorePerKnockout_Neutral);
            score += Mathf.RoundToInt(TotalDamageDealt_Main * GlobalVariables.ScorePerDamage);

            float multiplier = 1;

            if (ProgressManager.instance.ActiveBattleChallenge != BattleChallengeType.None)
            {
                multiplier += 0.1f;
            }

            score = Mathf.RoundToInt(score * multiplier);

            ProgressManager.instance.PlayerCurrentScore += score;
        }

        int index = -1;
        // Null slots are skipped, including slots just cleared by fatal knockouts, so removed
        // characters get no XP or records.
        foreach (var unit in ProgressManager.instance.PlayerTeam)
        {
            index++;
            if (unit == null)
                continue;
            // The totals include summons' knockouts and damage; they feed only the score.
            TotalKnockouts_Main += unit.KnockoutsInThisBattle + unit.KnockoutsDealtBySummonsInThisBattle; // Includes summon knockouts because if one unit has 9 summons, and the other 0 summons, XP should be shared evenly, as they are both an asset to the team.
            TotalDamageDealt_Main += unit.DamageDealtToEnemiesInThisBattle + unit.DamageDealtToEnemiesBySummonsInThisBattle;
            TotalKnockouts_Neutral += unit.NeutralUnitKnockoutsInThisBattle + unit.NeutralUnitKnockoutsBySummonsInThisBattle;

            // Runs before GainXP below, which reads XPCollectedFromThisBattle, including the
            // shared pool added earlier.
            unit.ProcessBattleStatsAndXP(result);
            float GeneralXPRatio = 1.0f;
            // A short tournament adds the multiplier value and a long one subtracts it. Otherwise,
            // when the player may adjust duration, the ratio becomes 2 minus that duration's
            // entry, so an entry of 0.8 gives 1.2.
            if (ProgressManager.instance.ActiveRunModifiers.Contains(RunModifier.ShortTournament))
            {
                GeneralXPRatio += GlobalVariables.TournamentLengthMultiplierValue;
            }
            else if (ProgressManager.instance.ActiveRunModifiers.Contains(RunModifier.LongTournament))
            {
                GeneralXPRatio -= GlobalVariables.TournamentLengthMultiplierValue;
            }
            else if (GlobalVariables.PlayerCanAdjustGameDuration)
            {
                GeneralXPRatio += 1 - GlobalVariables.TournamentLengthMultipliers_unitXP[ProgressManager.instance.GameDuration];
            }
            // Only positive collected XP is granted, scaled and rounded: 50 XP at a ratio of 1.2
            // gives 60.
            if (unit.XPCollectedFromThisBattle > 0)
                unit.GainXP(Mathf.RoundToInt(GeneralXPRatio * unit.XPCollectedFromThisBattle));

            ProgressManager.instance.LastFightOutcome = (int)result;

            if (result == GameEndResult.Victory)
            {
                unit.TotalWins++;
            }
            else if (result == GameEndResult.Defeat)
            {
                unit.TotalLosses++;
            }
            else if (result == GameEndResult.Tie)
            {
                unit.TotalTies++;
            }

        }
        if (result == GameEndResult.Victory)
        {
            GiveScoreToPlayer();
            PlayerLifetimeStats.instance.LifetimeBattleVictories++;
            ProgressManager.instance.FightsWon++;
            // Requires exactly 8 entries in the enemy team list.
            if (ProgressManager.instance.EnemyTeam.Count == 8)
            {
                SteamIntegration.instance.UnlockAchievement("ACH_MANY_ENEMIES");
            }
            if (ProgressManager.instance.GameMode == GameMode.Endless && ProgressManager.instance.FightsWon >= 42)
            {
                SteamIntegration.instance.UnlockAchievement("ACH_MARATHON");
            }
        }
        else if (result == GameEndResult.Tie)
        {
            PlayerLifetimeStats.instance.LifetimeBattleTies++;
            ProgressManager.instance.FightsTied++;
            // With BossLossEndsRun on, a tied or lost boss fight sets the map's loss count one
            // past the allowance instead of adding one.
            if (ProgressManager.instance.CurrentMapNodeType == MapDotType.BossFight && GlobalVariables.BossLossEndsRun)
                ProgressManager.instance.FightsLostThisMap = GlobalVariables.LossesAllowedPerMap + 1;
        }
        else if (result == GameEndResult.Defeat)
        {
            PlayerLifetimeStats.instance.LifetimeBattleLosses++;
            ProgressManager.instance.FightsLost++;

            if (ProgressManager.instance.CurrentMapNodeType == MapDotType.BossFight && GlobalVariables.BossLossEndsRun)
                ProgressManager.instance.FightsLostThisMap = GlobalVariables.LossesAllowedPerMap + 1;
            else
                ProgressManager.instance.FightsLostThisMap++;
        }
    }

    public void DebugGiveXP(int amount = 100)
    {
        // Each player slot gets amount times its 1-based position, and index also advances for
        // empty slots: with 100, slots 1, 2 and 3 get 100, 200 and 300.
        int index = 1;
        foreach (var unit in ProgressManager.instance.PlayerTeam)
        {
            if (unit != null)
                unit.XPCollectedFromThisBattle += amount * index;
            index++;
        }

    }

    /// <summary>
    /// The three debug results run the full EndGame path, rewards and records included.
    /// </summary>
    public void DebugWin()
    {
        EndGame(GameEndResult.Victory);
    }

    public void DebugTie()
    {
        EndGame(GameEndResult.Tie);
    }

    public void DebugLose()
    {
        EndGame(GameEndResult.Defeat);
    }

    /// <summary>
    /// This and the following debug hooks toggle activation of the special skill fetched by a
    /// negative id through the skill controller.
    /// </summary>
    public void DebugKill()
    {
        SkillController.instance.ToggleActivationForSkill(GlobalSkillList.instance.GetSpecialSkill_NonInstantiated(-10000));
    }

    public void Debug1HP()
    {
        SkillController.instance.ToggleActivationForSkill(GlobalSkillList.instance.GetSpecialSkill_NonInstantiated(-10001));
    }

    public void DebugBlink()
    {
        SkillController.instance.ToggleActivationForSkill(GlobalSkillList.instance.GetSpecialSkill_NonInstantiated(-10002));
    }

    public void DebugRes()
    {
        SkillController.instance.ToggleActivationForSkill(GlobalSkillList.instance.GetSpecialSkill_NonInstantiated(-10003));
    }

    public void Debug50HP()
    {
        SkillController.instance.ToggleActivationForSkill(GlobalSkillList.instance.GetSpecialSkill_NonInstantiated(-10004));
    }

    public void DebugSpawnWater()
    {
        SkillController.instance.ToggleActivationForSkill(GlobalSkillList.instance.GetSpecialSkill_NonInstantiated(-10005));
    }

    public void DebugRandomBarrel()
    {
        SkillController.instance.ToggleActivationForSkill(GlobalSkillList.instance.GetSpecialSkill_NonInstantiated(-10006));
    }

    public void ToggleDebugButtons()
    {
        DebugContainer.SetActive(!DebugContainer.activeSelf);
    }

    /// <summary>
    /// Spawns Count units one at a time and rereads the team's size on each pass. Below 8 units,
    /// the spawn point for that size is used; from 8 on, the master's position is used, or a random
    /// team member's when there is no master. For a team of 7, the first spawn takes point 7 and
    /// the next falls back.
    /// </summary>
    static void SpawnUnit(int Team, Character Master, int RaceToSpawn, int Count, CopyOfExistingUnitDetails CloneDetails, bool MarkAsSummoned)
    {
        for (int i = 0; i < Count; i++)
        {
            int CurrentUnitCount = UnitBattleManager.instance.ListOfTeams[Team].Count;
            Vector2 spawnLoc;
            if (CurrentUnitCount < 8)
            {
                spawnLoc = BattleMapManager.instance.GetSpawnLocation(Team, CurrentUnitCount);
            }
            else if (Master)
            {
                spawnLoc = Master.ThisUnit.transform.position;
            }
            else
            {
                spawnLoc = UnitBattleManager.instance.ListOfTeams[Team][UnityEngine.Random.Range(0, UnitBattleManager.instance.ListOfTeams[Team].Count)].transform.position;
            }
            // The world position is rounded to the nearest grid cell before spawning.
            UnitBattleManager.instance.SpawnNeutralUnit(RaceToSpawn, Vector2Int.RoundToInt(spawnLoc), Team, Master, false, false, CloneDetails, MarkAsSummoned);
        }
    }

    public void ResetBattle()
    {
        StartCoroutine(LoadAfterDelay());
    }
    IEnumerator LoadAfterDelay()
    {
        // WaitForSeconds counts scaled game time, so the reload waits one scaled second before
        // loading the Battle scene fresh.
        yield return new WaitForSeconds(1);
        UnityEngine.SceneManagement.SceneManager.LoadScene("Battle");
    }
}
