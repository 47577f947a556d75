using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class AI : MonoBehaviour
{
    public static AI instance;

    public bool AIDebugLogging;

    void Awake()
    {
        // Create an instance of the AI, which can be accesssed via the static instance
        if (instance != null)
        {
            // Don't log this as error, because it occurs when restarting battles
            Debug.LogWarning("More than one instance of AI");
            Destroy(gameObject);
        }
        else
        {
            instance = this;
        }
    }

    public bool AIProcessRunning;
    private Unit Current_ControlledAIUnit;
    
    // These are used to cache frequentley used information to lessen the amount of getter methods
    private int Current_Team;
    private float Current_Intelligence;
    private int Current_MovesRemaining;
    private bool Current_UnitIsRooted;
    private int Current_Mana;
    private int Current_MeleeKBDistance;
    private int Current_BonusToKB;
    private int Current_BarrelBonusKB;
    private bool Current_AIHasPercentualCollisionBonus;
    private float Current_HPPercentage;
    private int BonusRangeToSkills;
    private Vector2Int Current_LastPosition;
    private RoughUnitRoleClassification Current_AIRole;
    private int TotalEnemiesRemaining;
    private int TotalAlliesRemaining;
    private Vector2 MiddleOfAlliedCoords;
    private Vector2 MiddleOfEnemyCoords;
    private bool Current_HasSneaking;
    private int Current_DamagePerStep;
    private bool DamageDoubled;
    private bool KBChanceTripled;
    private int CollisionDamageMultiplier;
    private float CollisionStaticBonusValue;
    private Vector2Int ArenaBottomLeft;
    private Vector2Int ArenaTopRight;
    public AStar_Pathfinding Pathfinding;
    private bool AboutToPassCurrentTurn;
    private int CurrentAITurnID;
    private bool CurrentAIIsLowDMG;

    public Skill MeleeForBarrelPushing;
    public Skill LOSCheckForBarrelPushing;
    public Buff RandomDebuff;

    private DynamicTileDetails FireTile;
    private float WaitMultiplier;

    public float KO_Bonus_Value;
    public float NeutralUnitValue_Modifier;
    public int DefaultHazardAvoidance_Value;
    public bool ExtraFeature_PlanBarrelPushing;
    public bool ExtraFeature_AvoidDeathFromTiles;
    public float ChanceToSkipSituationalOpportunities;

    private void Start()
    {

        AIDebugLogging = false;

        StartCoroutine(StartSecondFrameTasks());

        if (GlobalVariables.DebugAIAlwaysSmartest)
        {
            Debug.LogWarning("! NOTE: AI is set to hardest version");
        }
    }

    IEnumerator StartSecondFrameTasks()
    {
        // Waits three frames so the battle map has set its wall corners and permanent walls before
        // the grid is built from them.
        yield return null;
        yield return null;
        yield return null;
        SecondFrameTasks();
    }

    void SecondFrameTasks()
    {
        // We need the wall corner locations to crop the actual arena for pathfinding and targeting
        Vector2Int ArenaBottomLeftMax = BattleMapManager.instance.BottomLeftWallCorner;
        Vector2Int ArenaTopRightMax = BattleMapManager.instance.TopRightWallCorner;

        ArenaBottomLeft = ArenaBottomLeftMax + Vector2Int.one;
        ArenaTopRight = ArenaTopRightMax - Vector2Int.one;

        if (AIDebugLogging)
        {
            Debug.Log(BattleMapManager.instance.BottomLeftWallCorner.ToString() + " / " + BattleMapManager.instance.TopRightWallCorner.ToString());
        }

        // Pathfinding grid is therefore consisting of the arena without walls
        Pathfinding = new AStar_Pathfinding();
        // The grid excludes the outer wall ring: width = TopRight.x - BottomLeftMax.x - 1, e.g.
        // corners at x 0 and 11 give 10 columns covering x 1..10.
        Pathfinding.InitializeGrid(BattleMapManager.instance.TopRightWallCorner.x - ArenaBottomLeftMax.x - 1, BattleMapManager.instance.TopRightWallCorner.y - ArenaBottomLeftMax.y - 1);

        if (AIDebugLogging)
        {
            Debug.Log("AI pathfinding gridsize is: " + Pathfinding.grid.GetLength(0).ToString() + "," + Pathfinding.grid.GetLength(1).ToString());
        }

        List<Vector2Int> CroppedCoordinates = new List<Vector2Int>();

        foreach (Vector2Int perma_wall in BattleMapManager.instance.PermanentWallCoordinates)
        {
            // Add walls only if they are not part of the outer wall
            if (perma_wall.x != ArenaBottomLeftMax.x && perma_wall.y != ArenaBottomLeftMax.y && perma_wall.x != ArenaTopRightMax.x && perma_wall.y != ArenaTopRightMax.y)
            {
                if (AIDebugLogging)
                {
                    Debug.Log("Filling permanent wall coordinate: " + perma_wall.ToString());
                }
                
                // Wall coordinates are shifted into grid space by subtracting the inner
                // bottom-left corner, so arena cell (1,1) becomes grid node (0,0).
                CroppedCoordinates.Add(new Vector2Int(perma_wall.x - ArenaBottomLeft.x, perma_wall.y - ArenaBottomLeft.y));
            }
            // This runs once per permanent wall with the list built so far, so earlier coordinates
            // are passed again on every iteration.
            Pathfinding.AddPermanentWallsToGrid(CroppedCoordinates);
        }

        FireTile = GlobalDynamicTileDatabase.instance.GetDetailsForDynamicTileType(DynamicTileType.Fire);
    }

    public void DebugPrintCurrentPathfindingGrid()
    {
        string outputstring = "";
        for (int y = 0; y < Pathfinding.grid.GetLength(1); y++)
        {
            for (int x = 0; x < Pathfinding.grid.GetLength(0); x++)
            {
                int WallExists = 0;
                if (Pathfinding.grid[x, y].isWalkable == false)
                {
                    WallExists = 1;
                }
                outputstring += " " + WallExists.ToString();
            }
            outputstring += "\n";
        }

        Debug.Log(outputstring);
    }

    public void StartAITurn(Unit AIUnit, int TurnID)
    {
        if (PlayerPreferences.instance.FastAI)
        {
            WaitMultiplier= 0.25f;
        }
        else
        {
            WaitMultiplier = 1f;
        }

        CurrentAITurnID = TurnID;
        if (AIDebugLogging)
        {
            Debug.Log("Starting turn for AI: " + AIUnit.CharacterDetails.CharName + " / TurnID: " + TurnID.ToString());
        }

        StartCoroutine(HandleAI(AIUnit));
    }

    public void HandleAIAction(Unit AIUnit)
    {
        if (AIDebugLogging)
        {
            Debug.Log("Handle turn for AI: " + AIUnit.CharacterDetails.CharName);
        }

        // Re-entry guard: a call while a turn is already being processed is ignored instead of
        // starting a second coroutine.
        if (AIProcessRunning)
        {
            return;
        }

        Current_ControlledAIUnit = AIUnit;

        StartCoroutine(HandleAIActionProcessingCoroutine());
    }

    public void AIBattleStartTasks()
    {
        // Get fight special rules
        if (ProgressManager.instance.CurrentFightSpecialRules.Contains(SpecialRule.DoubleDamage))
        {
            DamageDoubled = true;
        }
        else
        {
            DamageDoubled = false;
        }

        if (ProgressManager.instance.CurrentFightSpecialRules.Contains(SpecialRule.MoreKnockbacks))
        {
            KBChanceTripled = true;
        }
        else
        {
            KBChanceTripled = false;
        }
    }

    private void AITurnStartActions(Unit AIUnit)
    {
        // Cache frequently needed values and things to prevent getter spam
        Current_LastPosition = new Vector2Int(-999, -999);
        Current_Team = AIUnit.Team;
        Current_Intelligence = AIUnit.AIDifficulty;
        if (GlobalVariables.DebugAIAlwaysSmartest)
        {
            Current_Intelligence = 1f;
        }

        Current_MovesRemaining = AIUnit.MovesLeft;
        Current_HPPercentage = AIUnit.GetCurrentHPPercentage();
        Current_Mana = AIUnit.CharacterDetails.CurrentMP;
        Current_MeleeKBDistance = Current_ControlledAIUnit.CharacterDetails.GetKnockbackDistance();
        AIUnit.CharacterDetails.SetUnitRoleForFight(true);
        Current_AIRole = AIUnit.CharacterDetails.UnitRole;
        Current_HasSneaking = AIUnit.DoesUnitHaveThisBuff(BuffEffect.Sneaking);

        // Net HP change per step walked: bleed adds, heal-on-move subtracts, so a value of 0 or
        // below means walking costs nothing.
        Current_DamagePerStep = 0;
        Buff BleedBuff = AIUnit.DoesUnitHaveThisBuff(BuffEffect.Bleed);
        if (BleedBuff)
        {
            Current_DamagePerStep += Mathf.RoundToInt(BleedBuff.EffectStrength);
        }
        Buff HealOnMoveBuff = AIUnit.DoesUnitHaveThisBuff(BuffEffect.HealOnMove);
        if (HealOnMoveBuff)
        {
            Current_DamagePerStep -= Mathf.RoundToInt(HealOnMoveBuff.EffectStrength);
        }

        if (AIUnit.DoesUnitHaveThisBuff(BuffEffect.Rooted))
        {
            Current_UnitIsRooted = true;
        }
        else
        {
            Current_UnitIsRooted = false;
        }

        if (AIUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.PlusRangeTwo))
        {
            BonusRangeToSkills = 2;
        }
        else
        {
            BonusRangeToSkills = 0;
        }

        if (AIUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.KnockbackDistancePlus3))
        {
            Current_BonusToKB = 3;
        }
        else
        {
            Current_BonusToKB = 0;
        }

        if (AIUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.Pushing0Turn))
        {
            BarrelPushingValueMultiplier = 1f + AIValues.InstantSkill_Bonus_Multiplier;
        }
        else
        {
            BarrelPushingValueMultiplier = 1f;
        }

        TotalAlliesRemaining = 0;
        TotalEnemiesRemaining = 0;

        Vector2 CombinedAllyCoordinates = Vector2.zero;
        Vector2 CombinedEnemyCoordinates = Vector2.zero;
        foreach (List<Unit> UnitTeam in UnitBattleManager.instance.ListOfTeams)
        {
            foreach(Unit NewUnit in UnitTeam)
            {
                // Make sure current location is valid
                NewUnit.CurrentLocation = Vector2Int.RoundToInt(NewUnit.transform.position);

                if (NewUnit.Dead == false && NewUnit.Object == false)
                {
                    if (NewUnit.Team == Current_Team)
                    {
                        CombinedAllyCoordinates += (Vector2)NewUnit.transform.position;
                        TotalAlliesRemaining++;
                    }
                    else
                    {
                        CombinedEnemyCoordinates += (Vector2)NewUnit.transform.position;
                        TotalEnemiesRemaining++;
                    }
                }
            }
        }

        // Both averages divide by the count of living non-object units; a side with no such units
        // gives a NaN centre.
        MiddleOfAlliedCoords = CombinedAllyCoordinates / TotalAlliesRemaining;
        MiddleOfEnemyCoords = CombinedEnemyCoordinates / TotalEnemiesRemaining;

        if (AIDebugLogging)
        {
            Debug.Log("AI unit starting location: " + AIUnit.CurrentLocation.ToString());
        }

        UpdatePathfindingGridForCurrentState();

        // Prepare additional variables regarding AI difficulty
        if (Current_Intelligence >= 0.3f)
        {
            NeutralUnitValue_Modifier = AIValues.NeutralUnitTargeting_Penalty_Modifier;
        }
        else
        {
            // Weaker AI gets 1.5 times the neutral-unit modifier, clamped between the base value
            // and 1.
            NeutralUnitValue_Modifier = Mathf.Clamp(AIValues.NeutralUnitTargeting_Penalty_Modifier * 1.5f, AIValues.NeutralUnitTargeting_Penalty_Modifier, 1f);
        }

        DefaultHazardAvoidance_Value = 1;
        // Below 0.3 intelligence the chance of skipping hazard avoidance is 1 - 2·intelligence,
        // e.g. 0.1 gives 80%; at 0.3 or above it never happens.
        if (Current_Intelligence < 0.3f && Random.value > Current_Intelligence * 2)
        {
            // The AI doesn't avoid fire at all
            DefaultHazardAvoidance_Value = 0;
        }

        ExtraFeature_AvoidDeathFromTiles = true;
        if (Current_Intelligence < 0.3f && Random.value > Current_Intelligence * 2)
        {
            ExtraFeature_AvoidDeathFromTiles = false;
        }

        ExtraFeature_PlanBarrelPushing = true;
        // Barrel planning uses a 0.5 threshold instead, so with intelligence 0.4 there is still a
        // 20% chance to drop it.
        if (Current_Intelligence < 0.5f && Random.value > Current_Intelligence * 2)
        {
            ExtraFeature_PlanBarrelPushing = false;
        }

        // Intelligence is clamped to at least 0.1, so even the weakest AI keeps a tenth of the
        // knockout bonus.
        KO_Bonus_Value = Mathf.Clamp(Current_Intelligence, 0.1f, 1f) * AIValues.Knockout_Bonus_Value;

        if (Current_Intelligence < 0.5f)
        {
            // Linear skip chance: intelligence 0.2 gives 0.3, and 0.5 or higher gives none.
            ChanceToSkipSituationalOpportunities = 0.5f - Current_Intelligence;
        }
        else
        {
            ChanceToSkipSituationalOpportunities = 0f;
        }

        // The two doublings stack: both the fight rule and the speciality give a multiplier of 4.
        CollisionDamageMultiplier = 1;
        if (ProgressManager.instance.CurrentFightSpecialRules.Contains(SpecialRule.DoubleCollisionDamage))
        {
            CollisionDamageMultiplier *= 2;
        }
        if (Current_ControlledAIUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.KnockbackDamageDoubled))
        {
            CollisionDamageMultiplier *= 2;
        }

        CollisionStaticBonusValue = 0f;
        if (Current_ControlledAIUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.CollisionsApplyRooted))
        {
            CollisionStaticBonusValue += 6f;
        }
        if (Current_ControlledAIUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.KBIncreasesTargetCDs))
        {
            CollisionStaticBonusValue += 8f;
        }

        if (Current_ControlledAIUnit.CharacterDetails.PhysicalDamage.GetValue() <= 1)
        {
            CurrentAIIsLowDMG = true;
        }
        else
        {
            CurrentAIIsLowDMG = false;
        }

        Current_BarrelBonusKB = 0;
        if (AIUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.BonusToPushingKB))
        {
            Current_BarrelBonusKB = 5;
        }
        Current_AIHasPercentualCollisionBonus = false;
        if (AIUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.PercentualBonusToCollisionDamage))
        {
            Current_AIHasPercentualCollisionBonus = true;
        }
    }

    /// <summary>
    /// Picks a value between intelligence·High and High, then clamps to [Low, High]; intelligence 1
    /// always returns High.
    /// </summary>
    private float GetOptimalValueForDifficultyLevel(float LowestValueOption, float HighestValueOption)
    {
        // Example: intelligence 0.4, High 10, Low 2 gives a result in [4, 10].
        return Mathf.Clamp(Random.Range(Current_Intelligence, 1f) * HighestValueOption, LowestValueOption, HighestValueOption);
    }

    /// <summary>
    /// This orders final targeting locations based on criteria important for the specific type of skill.
    /// </summary>
    List<(Vector2Int Location, float PerceivedFinalValue)> OrderSkillUseLocationsBasedOnSkillType(Skill skilltocheck, List<Vector2Int> PotentialLocations, Unit Target = null)
    {
        // This is the final list of locations
        List<(Vector2Int, float)> ListOfLocations = new List<(Vector2Int, float)> ();

        // These are the criteria to order the list by
        LocationOrderCriteria MainCriterium = LocationOrderCriteria.None;
        List<LocationOrderCriteria> SecondaryCriteria = new List<LocationOrderCriteria> ();

        #region LOCATION COMES FIRST

        // Instant skills and walking that costs HP both prefer the locations with the fewest
        // moves.
        if (skilltocheck.ConsumesTurns == 0 || Current_DamagePerStep > 0)
        {
            // The AI wants to get this move off quick, so always get the move with the least movement consumption first, regardless of anything else
            MainCriterium = LocationOrderCriteria.MinimizeMoves;
        }
        else if (Current_AIRole == RoughUnitRoleClassification.Ranged)
        {
            // Offensive Range should prefer spots that are far from the enemy center
            MainCriterium = LocationOrderCriteria.FarFromEnemyCenterFarFromOwn;
        }
        else
        {
            // (Offensive) Melee and Support units should prefer spots that are close the enemy center and far from the allied center
            MainCriterium = LocationOrderCriteria.CloseToEnemyCenterFarFromOwn;
        }

        #endregion

        #region SKILLS TRIGGERING ON-MOVE ACTIONS COME FIRST

        if (Current_ControlledAIUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.BonusDamageOnBlood))
        {
            SecondaryCriteria.Add(LocationOrderCriteria.MaximizeBloodUnderUser);
        }

        Skill skillcopy = skilltocheck;
            List<SkillSpecialInteraction> Interactions_ToCheck = new List<SkillSpecialInteraction>();
            Interactions_ToCheck.Add(SkillSpecialInteraction.IncreaseDamagePercentuallyByDistanceMinusOne);
            Interactions_ToCheck.Add(SkillSpecialInteraction.IncreaseDamagePercentuallyByDistance);

        // Ranged units will prefer to optimize their skill damage with distance if the skill has distance increase
        if (DoesSkillHaveTheseInteractions(skillcopy, Interactions_ToCheck))
        {
            MainCriterium = LocationOrderCriteria.FarFromTarget;
        }

        skillcopy = skilltocheck;
        Interactions_ToCheck = new List<SkillSpecialInteraction>();
        Interactions_ToCheck.Add(SkillSpecialInteraction.AdjustBuffDurationBasedOnSurroundingBloodPiles);
        Interactions_ToCheck.Add(SkillSpecialInteraction.IncreaseDamageByNearbyBlood);
        Interactions_ToCheck.Add(SkillSpecialInteraction.IncreaseHealingByNearbyBlood);

        if (DoesSkillHaveTheseInteractions(skillcopy, Interactions_ToCheck))
        {
            SecondaryCriteria.Add(LocationOrderCriteria.MaximizeBloodWithinRange1);
        }

        #endregion

        #region DYNAMIC TILE USAGE

        // Check if the skill can use tiles and will increase in damage by destroying them. They are prioritized to try to use them up first
        skillcopy = skilltocheck;
        Interactions_ToCheck = new List<SkillSpecialInteraction>();
        Interactions_ToCheck.Add(SkillSpecialInteraction.IncreaseDamageForEachDTileUnder11);

        if (DoesSkillHaveTheseInteractions(skillcopy, Interactions_ToCheck))
        {
            SecondaryCriteria.Add(LocationOrderCriteria.MaximizeLowDurationDynamicTiles);
        }

        #endregion

        #region KNOCKBACKS - SKILLCHECKER

        // If there is a target and the current skill has knockback effects, check if it's efficient regarding CD usage and add to criteria if it is

        int KBStrength = 0;

        // Targets immune to knockback never add the knockback criterion, and KBStrength stays 0.
        if (Target != null && Target.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.KBImmunity) == false)
        {
            // Prioritize actually knocking back the target
            if (skilltocheck.GuaranteedMeleeKnockback > 0)
            {
                KBStrength = skilltocheck.GuaranteedMeleeKnockback;
            }
            // Prioritize using skills with knockback where the main use is knockback
            else if (DoesSkillHaveThisInteraction(skilltocheck, SkillSpecialInteraction.KnockbackTarget) || DoesSkillHaveThisInteraction(skilltocheck, SkillSpecialInteraction.KnockbackPlusRandomKBIfCollission) || DoesSkillHaveThisInteraction(skilltocheck, SkillSpecialInteraction.KnockbackAllEnemiesInSameDirection))
            {
                KBStrength = skilltocheck.SpecialEffectStrength;
            }
            // Knockbacks that are only a secondary effects do not count
            // Knockbacks based on resources and situation are mostly for moving to the correct position
            else if (DoesSkillHaveThisInteraction(skilltocheck, SkillSpecialInteraction.KnockbackBasedOnCharges))
            {
                // Example: 3 charges left and strength 2 give a knockback of 6.
                KBStrength = skilltocheck.ChargesPerBattleLeft * skilltocheck.SpecialEffectStrength;
            }
            else if (DoesSkillHaveThisInteraction(skilltocheck, SkillSpecialInteraction.KnockbackBasedOnCurrentAP))
            {
                KBStrength = Current_ControlledAIUnit.MovesLeft * skilltocheck.SpecialEffectStrength;
            }
            else if (DoesSkillHaveThisInteraction(skilltocheck, SkillSpecialInteraction.KnockbackBasedOnTargetHP))
            {
                // Integer division: 25 HP with strength 10 gives 2; a strength of 0 throws.
                KBStrength = Target.CharacterDetails.CurrentHP / skilltocheck.SpecialEffectStrength;
            }
            // If there is no other justification for using skills with KB, do it when using the Melee skill of the unit
            else if (skilltocheck.MeleeSkill)
            {
                KBStrength = Current_MeleeKBDistance;
            }

            // Add KB
            if (KBStrength > 0)
            {
                // The speciality bonus applies only when some base knockback was found.
                KBStrength += Current_BonusToKB;
                SecondaryCriteria.Add(LocationOrderCriteria.MaximizeKnockbackPotential);
            }
        }

        #endregion

        return OrderLocationsBasedOnCriteria(PotentialLocations, SecondaryCriteria, MainCriterium, Target, KBStrength);
    }

    private Vector2Int GetAdjustedCoordinate(Node node)
    {
        // Inverse of the cropping done at grid setup: node (0,0) maps back to the inner
        // bottom-left arena cell.
        return new Vector2Int(node.x + ArenaBottomLeft.x, node.y + ArenaBottomLeft.y);
    }

    IEnumerator PassWithDelay()
    {
        // Set before the delay so other code can see that a pass is pending.
        AboutToPassCurrentTurn = true;
        yield return new WaitForSeconds(1f);
        TurnHandler.instance.PassTurn();
    }
    IEnumerator EndTurnIfNeeded()
    {
        // Waits, then polls every 0.1 s until important animations finish, so a death from bleed
        // has been applied before the check.
        yield return new WaitForSeconds(1.5f);

        while (true)
        {
            if (AnimationController.instance.AreThereImportantAnimationsRunning())
            {
                yield return new WaitForSeconds(0.1f);
            }
            else
            {
                break;
            }
        }

        // Forces the turn to end only for this AI's turn, when its unit died while the handler
        // still waits.
        if (Current_ControlledAIUnit != null && Current_ControlledAIUnit.Dead && TurnHandler.instance.RollingUnitTurnID == CurrentAITurnID && TurnHandler.instance.CurrentTurnState == TurnState.Wait)
        {
            // Due to Bleed, units might die during their turn and miss the "end of turn" signal. Handle this case here by forcefully ending their turn.
            Debug.Log("! Ending AI turn due to AI being dead while still having turn");
            TurnHandler.instance.ChangeStateImmediately(TurnState.EndPlayerTurnStep1);
        }
    }

    bool DoesSkillHaveThisInteraction(Skill skill, SkillSpecialInteraction Interaction)
    {
        if (skill.SpecialInteractions.Contains(Interaction) || skill.ImmediateSpecialInteractions.Contains(Interaction))
        {
            return true;
        }

        return false;
    }

    bool DoesSkillHaveTheseInteractions(Skill skill, List<SkillSpecialInteraction> Interactions)
    {
        // True if any interaction in the list appears in either the immediate or the
        // turn-consuming interactions.
        foreach (SkillSpecialInteraction InstantInteraction in skill.ImmediateSpecialInteractions)
        {
            if (Interactions.Contains(InstantInteraction))
            {
                return true;
            }
        }
        foreach (SkillSpecialInteraction ConsumesTurnInteraction in skill.SpecialInteractions)
        {
            if (Interactions.Contains(ConsumesTurnInteraction))
            {
                return true;
            }
        }

        return false;
    }

    bool CheckIfTurnShouldBeContinue()
    {
        // Both turns and moves must remain; either reaching 0 ends the turn.
        if (Current_ControlledAIUnit.TurnsLeft > 0 && Current_ControlledAIUnit.MovesLeft > 0)
        {
            return true;
        }
        return false;
    }

    bool IsPathFatalToAI(List<Node> Path, int penaltycounters)
    {
        if (ExtraFeature_AvoidDeathFromTiles == false)
        {
            return false;
        }
        int CurrentHP = Current_ControlledAIUnit.CharacterDetails.CurrentHP;

        // If AI cannot stand the time to walk over all the tiles, it will call this path fatal
        if (CurrentHP <= Path.Count * Current_DamagePerStep)
        {
            return true;
        }

        // Each penalty counter is valued at 7 damage, 14 under double damage, e.g. 2 counters give
        // 14 or 28.
        int estimatedexpensivecheckDmg = penaltycounters * 7;
        if (DamageDoubled)
        {
            estimatedexpensivecheckDmg *= 2;
        }

        // If the AI does not have enough HP to kill itself during expensive path analysis, scan for tiles and determine if they are a risk
        if (CurrentHP < estimatedexpensivecheckDmg)
        {
            int EstimatedValueOfTiles = 0;
            foreach (Node pathvector in Path)
            {
                // Check Dynamic Tiles
                List<DynamicTile> ListOfBoardTiles = BattleMapManager.instance.GetDynamicTilesOnTile(new Vector2Int(pathvector.x,pathvector.y));
                foreach (DynamicTile tile in ListOfBoardTiles)
                {
                    EstimatedValueOfTiles += EstimateValueFromCausingDynamicTileEnterActivation(tile, Current_ControlledAIUnit);
                }

                // Can't check for Spikes here, because the spikes should not be permanently removed from the grid. The AI checks the actual spike coordinate in another spot
            }

            // If there are dangerous tiles that would trigger with the moves we got, opt out of moving...
            if (EstimatedValueOfTiles >= CurrentHP - penaltycounters)
            {
                return true;
            }
        }

        return false;
    }
}
