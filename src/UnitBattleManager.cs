using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using System.Linq;
using I2.Loc;

// Controls Units on the battle field. Moving them etc.

public class UnitBattleManager : MonoBehaviour
{
    public static UnitBattleManager instance;

    public List<Unit> AliveUnitsInGame = new List<Unit>();
    public List<Unit> DeadUnitsInGame = new List<Unit>();

    public List<Unit> UnitsToRemoveFromGame = new List<Unit>();
    // For units that were deleted but might need post actions
    

    public Character ObjectCharacterTemplate;

    public Queue<Unit> UnitDeathEffectsToActivate = new Queue<Unit>();

    public bool DeathEffectAnimationsRunning;

    public GameObject UnitPrefab; // Normal Unit prefab
    public Transform UnitParent; // Parent object for unit prefabs

    public List<List<Unit>> ListOfTeams = new List<List<Unit>>(); // List of all teams, each team has a unique index

    private int unitID; // used as a unit's unique identifier


    public float LineOfSightEasingOnEdges;
    public float LineOfSightStepDistance;


    // FOR KNOCKBACK!
    // Reserved positions so only one knockback can reach it!
    Dictionary<Unit, Vector2Int> KnockbackReservedPositions = new Dictionary<Unit, Vector2Int>();






    void Awake()
    {
        // First we check if there are any other instances conflicting
        if (instance != null)
        {
            Debug.LogWarning("More than one instance of UnitBattleManager");
            Destroy(this.gameObject);
            return;
        }

        // Here we save our singleton instance
        instance = this;
    }

    public void SpawnTeams()
    {
        List<Character> newteam = new List<Character>(ProgressManager.instance.PlayerTeam);
        SpawnTeam(newteam, 0);
        SpawnTeam(ProgressManager.instance.EnemyTeam, 1);
        InitializeNeutralTeam();
        // Making a copy of the progressmanager.playerteam list and spawning a unit team out of it
    }

    // Spawning a team is also responsible for initializing the units!!!
    private void SpawnTeam(List<Character> TeamDetails, int TeamNumber)
    {
        List<Unit> NewTeam = new List<Unit>();

        for (int i = 0; i < TeamDetails.Count; i++)
        {
            if (TeamDetails[i] == null)
            {
                continue;
            }

            GameObject NewUnit = Instantiate(UnitPrefab, BattleMapManager.instance.GetSpawnLocation(TeamNumber, i), Quaternion.identity);
            NewUnit.transform.SetParent(UnitParent);

            Unit NewUnitScript = NewUnit.GetComponent<Unit>();
            NewUnitScript.Team = TeamNumber;
            NewUnitScript.OriginalTeam = TeamNumber;
            NewUnitScript.InitializeUnit(TeamDetails[i]);
            NewUnitScript.UnitID = unitID;

            // Going to adjust things that make it easier to test scenarios
            if (!PlayerPreferences.instance.Debugmode)
            {
                if (TeamNumber > 0 || GlobalVariables.Debug_PlayerIsAI)
                {
                    NewUnitScript.AIControlled = true;
                    NewUnitScript.AlwaysAI = true;
                }
            }

            // The team list with all the unit controllers have been added / created
            AliveUnitsInGame.Add(NewUnitScript);
            NewTeam.Add(NewUnitScript);
            unitID++;

            NewUnitScript.UnitAnimator.SetInteger("RaceID", NewUnitScript.Race);
        }

        ListOfTeams.Add(NewTeam);
    }

    public void InitializeNeutralTeam()
    {
        List<Unit> NewTeam = new List<Unit>();
        ListOfTeams.Add(NewTeam);
    }

    // Spawn neutral unit with copy
    public Unit SummonCloneOfUnit(Unit unit, int Team, Vector2Int Location, Character Summoner = null)
    {
        return SpawnNeutralUnit(0, Location, Team, Summoner, false, CopyOf: new CopyOfExistingUnitDetails(unit.CharacterDetails, false, true, -1));
    }

    // Spawn neutral unit with copy
    public Unit SummonSpecterOfUnit(Unit unit, int Team, Vector2Int Location, Character Summoner = null, float SetHpPercentageTo = -1)
    {
        return SpawnNeutralUnit(0, Location, Team, Summoner, false, CopyOf: new CopyOfExistingUnitDetails(unit.CharacterDetails, true, false, SetHpPercentageTo));
    }

    // Spawn neutral unit only taking in an ID -> given a monster type ID, does not generate a stat info
    public Unit SpawnNeutralUnit(int id, Vector2Int Location, int Team = 2, Character SummonedBy = null, bool PreventCopy = false, bool AddToTurnOrder = true, CopyOfExistingUnitDetails CopyOf = null, bool Summoned = true)
    {
        Vector2Int newlocation = Location;


        // A blocked spawn tile is moved to a random free nearby tile; GetRandomFreeTileNextToTile
        // returns the same tile when none is free, and the spawn then fails with null.
        if (BattleMapManager.instance.DoesThisTileHaveWalls(Location) || DoesThisTileHaveAliveUnitInIt(Location))
        {
            Vector2Int relo = BattleMapManager.instance.GetRandomFreeTileNextToTile(newlocation, 4);

            if (relo == newlocation) // Means there were no free spaces
            {
                return null;
            }

            newlocation = relo;
        }

        GameObject NewUnit = Instantiate(UnitPrefab, new Vector2(newlocation.x, newlocation.y), Quaternion.identity);
        NewUnit.transform.SetParent(UnitParent);
        // Adding Unit to Parent in the hierarchy

        Unit NewUnitScript = NewUnit.GetComponent<Unit>();



        Character Monster;

        if (CopyOf != null)
        {
            // The copy is a fresh instance, so removing items and changing stats does not touch
            // the original character.
            Monster = Instantiate(CopyOf.OriginalCharacter);

            if (CopyOf.Specter)
            {
                for (int i = 0; i < Monster.EquippedItems.Length; i++)
                {
                    Monster.EquippedItems[i] = null;
                }

                // A specter loses its equipment and half of its main stats.
                Monster.AdjustMainStatsByPercentage_Main(-0.5f);
                Monster.RecalculateEquipmenBonuses();

                NewUnitScript.Specter = true;
                NewUnitScript.Clone = false;
            }

            Monster.ReInstantiateCharacterEquipmentAndSkills();

            if (CopyOf.Clone)
            {
                NewUnitScript.Clone = true;
                NewUnitScript.Specter = false;

                // Clones start with every skill one turn further on cooldown, including racial
                // skills and skills granted by items.
                int cooldownadjustment = 1;

                foreach (Skill s in Monster.Skills)
                {
                    s.CurrentCooldown += cooldownadjustment;
                }
                if (Monster.RacialSkill)
                {
                    Monster.RacialSkill.CurrentCooldown += cooldownadjustment;
                }
                foreach (Item i in Monster.EquippedItems)
                {
                    if (i && i.GivesSkill)
                    {
                        i.GivesSkill.CurrentCooldown += cooldownadjustment;
                    }
                }
            }

            if (CopyOf.OnSpawnSetHPPercentageTo > 0)
            {
                // The HP percentage is clamped to at least 1, so a spawn never starts dead; for
                // example 0.25 × 30 = 7.5 rounds to 8.
                Monster.CurrentHP = Mathf.Clamp(Mathf.RoundToInt(CopyOf.OnSpawnSetHPPercentageTo * Monster.MaxHP.GetValue()), 1, 99999);
            }
        }
        else
        {
            Monster = GlobalCharacterData.instance.GetNeutralCharacter(id);
            Monster.InitializeCharacter(true, false, true);
        }



        Monster.Team = Team;

        NewUnitScript.Team = Team;
        NewUnitScript.OriginalTeam = Team;
        NewUnitScript.InitializeUnit(Monster);

        if (Team > 0 || GlobalVariables.SummonsAreAIControlled)
        {
            NewUnitScript.AIControlled = true;
            NewUnitScript.AlwaysAI = true;
        }



        NewUnitScript.Summoned = Summoned;

        // The team list with all the unit controllers have been added / created
        NewUnitScript.UnitID = unitID;
        AliveUnitsInGame.Add(NewUnitScript);
        // The team index must already exist in ListOfTeams; InitializeNeutralTeam creates team 2.
        ListOfTeams[Team].Add(NewUnitScript);


        NewUnitScript.UnitAnimator.SetInteger("RaceID", NewUnitScript.Race);
        NewUnitScript.UnitAnimator.enabled = true;
        // Animator needs a frame to calculate the new animation and update it accordingly in the next frame

        if (AddToTurnOrder)
        {
            TurnHandler.instance.AddUnitToTurnOrder(NewUnitScript);
        }
        // And the new unit gets added to the turn order

        if (SummonedBy)
        {
            Monster.SummonedBy = SummonedBy; // Setting the summoner

            // Are also, if the character has them, applying summoning specialties to the unit

            if (SummonedBy.DoesCharacterHaveThisSpeciality(CharacterSpeciality.SummonStatsPlus30))
            {
                NewUnitScript.CharacterDetails.AdjustMainStatsByPercentage_Special(0.3f);
            }
            if (SummonedBy.DoesCharacterHaveThisSpeciality(CharacterSpeciality.SummonsPlus5PDMG))
            {
                NewUnitScript.CharacterDetails.PhysicalDamage.AddSpecialModifier(5);
            }
            if (SummonedBy.DoesCharacterHaveThisSpeciality(CharacterSpeciality.SummonsExtraRandomSkill))
            {
                if (NewUnitScript.CharacterDetails.Skills.Count < 4)
                {
                    NewUnitScript.CharacterDetails.GainRandomSkill(true);
                }
            }
            if (SummonedBy.DoesCharacterHaveThisSpeciality(CharacterSpeciality.SummonAnotherBothHaveLowerStats))
            {
                // Creates another one with the speciality! only the first one
                if (!PreventCopy)
                {
                    // The twin is spawned with PreventCopy set, so it cannot spawn another; both
                    // copies then get the stat penalty.
                    SpawnNeutralUnit(id, Location, Team, SummonedBy, true, AddToTurnOrder, CopyOf, true);  // COPIES CANT COPY
                }

                NewUnitScript.CharacterDetails.AdjustMainStatsByPercentage_Special(-0.4f);
                // The -40% stat change can push HP to 0 or below, so it is raised back to 1.
                NewUnitScript.CharacterDetails.CurrentHP = Mathf.Clamp(NewUnitScript.CharacterDetails.CurrentHP, 1, 99999);
            }
        }

        unitID++;

        // Fresh monsters run their battle-entry activities; copies only refresh the secondary
        // stats they inherited.
        if (CopyOf == null)
        {
            Monster.ActivitiesOnEnteringBattle();
        }
        else
        {
            Monster.UpdateSecondaryStats();
        }
        // Toggling battle-specific states for character -> special skills, temporary buffs...


        if (Monster.CurrentHP <= 0)
        {
            Monster.CurrentHP = 1;
        }

        // The animator is kept on for two frames so the first animation starts, then turned off.
        StartCoroutine(SecondFrameNeutralUnitActions(NewUnitScript)); // Animations for neutral units sometimes are not triggered on the first frame, better disable the animator after a frame!

        AfterIndirectMoveActivities(NewUnitScript);
        NewUnitScript.UpdateHPBarAboveUnit();
        // Sets unit position to its own dynamic tile, updates current location...
        // Also adjusts team outline color

        return NewUnitScript;
    }

    IEnumerator SecondFrameNeutralUnitActions(Unit unit)
    {
        yield return null;
        yield return null;

        // An animator turned off on a dead unit would freeze its death animation.
        if (!unit.Dead) // Otherwise if death happens in the same frame it will actually make the unit play a hit animation before the death one
        {
            unit.UnitAnimator.enabled = false;
        }
    }




    public Unit SpawnObjectUnit(int type, Vector2 Location)
    {
        // Type 0 => Random

        if (type == 0)
        {
            // The random range skips enum value 0 and stops before the enum's count, so it matches
            // cases 1 to 5 only if BarrelType lists exactly None and those five values.
            type = Random.Range(1, System.Enum.GetValues(typeof(BarrelType)).Length);
        }

        Unit Thisunit = null;

        switch (type)
        {
            case 1: Thisunit = SpawnObjectUnit(ObjectUnit.Barrel, Location, BarrelType.Explosive); break;
            case 2: Thisunit = SpawnObjectUnit(ObjectUnit.Barrel, Location, BarrelType.Fire); break;
            case 3: Thisunit = SpawnObjectUnit(ObjectUnit.Barrel, Location, BarrelType.Knockback); break;
            case 4: Thisunit = SpawnObjectUnit(ObjectUnit.Barrel, Location, BarrelType.RandomDynamicTile); break;
            case 5: Thisunit = SpawnObjectUnit(ObjectUnit.Barrel, Location, BarrelType.Disease); break;

            case 100: Thisunit = SpawnObjectUnit(ObjectUnit.AnimalCage, Location); break;
        }

        return Thisunit;
    }

    /// <summary>
    /// Returns the code used by SpawnObjectUnit(int): 100 for the animal cage, 1 to 5 for barrels
    /// and 0 otherwise.
    /// </summary>
    public int GetIntTypeOfObject(Unit Object)
    {
        if (Object.ObjectType == ObjectUnit.AnimalCage)
        {
            return 100;
        }

        switch (Object.BarrelType)
        {
            case (BarrelType.None):
                return 0;
            case BarrelType.Explosive:
                return 1;
            case BarrelType.Fire:
                return 2;
            case BarrelType.Knockback:
                return 3;
            case BarrelType.RandomDynamicTile:
                return 4;
            case BarrelType.Disease:
                return 5;


        }

        return 0;
    }

    public void ChangeUnitsTeam(Unit unit, int NewTeam)
    {
        // The unit must be moved between team lists before its Team changes, since Team gives the
        // old index.
        ListOfTeams[unit.Team].Remove(unit);

        unit.CharacterDetails.Team = NewTeam;
        unit.Team = NewTeam;

        ListOfTeams[NewTeam].Add(unit);

        unit.AdjustTeamIndicator();
        unit.TurnOrderPortrait.AdjustTeamColor();

        if (PlayerPreferences.instance.PermanentUnitOutlines)
        {
            unit.AdjustUnitOutlineColor();
        }

        // Units joining team 0 are handed to the player unless summons are AI-controlled by the
        // global setting.
        if (NewTeam == 0 && !GlobalVariables.SummonsAreAIControlled)
        {
            unit.AIControlled = false;
            unit.AlwaysAI = false;
        }
        else
        {
            unit.AIControlled = true;
            unit.AlwaysAI = true;
        }
    }

    public Unit SpawnObjectUnit(ObjectUnit type, Vector2 Location, BarrelType barreltype = BarrelType.None)
    {
        Vector2Int newlocation = Vector2Int.RoundToInt(Location);

        // Objects search up to 5 tiles for a free spot, one more than neutral units.
        if (BattleMapManager.instance.DoesThisTileHaveWalls(Location) || DoesThisTileHaveAliveUnitInIt(Location))
        {
            Vector2Int relo = BattleMapManager.instance.GetRandomFreeTileNextToTile(newlocation, 5);

            if (relo == newlocation) // Means there were no free spaces
            {
                return null;
            }

            newlocation = relo;
        }

        GameObject NewUnit = Instantiate(UnitPrefab, new Vector2(newlocation.x, newlocation.y), Quaternion.identity);
        NewUnit.transform.SetParent(UnitParent);
        // Adding Unit to Parent in the hierarchy

        Unit NewUnitScript = NewUnit.GetComponent<Unit>();


        

        NewUnitScript.Team = 2;
        NewUnitScript.InitializeUnit(Instantiate(ObjectCharacterTemplate));
        // Objects start at 5 HP; explosive barrels are dropped to 1 below.
        NewUnitScript.InitializeHPForNewNeutralUnit(5);

        NewUnitScript.CharacterDetails.Object = true;

        NewUnitScript.Object = true;
        NewUnitScript.ObjectType = type;
        NewUnitScript.BarrelType = barreltype;
        

        
        NewUnitScript.UnitID = unitID;

        if (type == ObjectUnit.Barrel)
        {
            // Race must be set before the RaceID animator parameter and the colour pass read it.
            NewUnitScript.Race = 8001; // Better do this before adjusting the sprite
        }
        else if (type == ObjectUnit.AnimalCage)
        {
            NewUnitScript.Race = 8002; // Better do this before adjusting the sprite
        }

        NewUnitScript.UnitAnimator.SetInteger("RaceID", NewUnitScript.Race);
        NewUnitScript.UnitAnimator.enabled = true;
        // Animation is going to be played when they are destroyed

        



        // The team list with all the unit controllers have been added / created
        ListOfTeams[ListOfTeams.Count - 1].Add(NewUnitScript);
        AliveUnitsInGame.Add(NewUnitScript);
        unitID++;

        CharacterColorCustomizer.instance.AdjustColorForObjectUnit(NewUnitScript.UnitSprite.material, NewUnitScript);


        switch (type)
        {
            case ObjectUnit.Barrel:

                NewUnitScript.CharacterDetails.CharName = LocalizationManager.GetTranslation("BATTLEOBJECT/Barrel_" + barreltype.ToString() + "_name");

                switch (barreltype)
                {
                    case BarrelType.Explosive:
                        NewUnitScript.InitializeHPForNewNeutralUnit(1);
                        break;

                    case BarrelType.Knockback:
                        break;
                    case BarrelType.Fire:
                        break;
                    case BarrelType.Disease:
                        break;
                    case BarrelType.RandomDynamicTile:
                        break;
                }

                break;

            case ObjectUnit.AnimalCage: NewUnitScript.CharacterDetails.CharName = LocalizationManager.GetTranslation("BATTLEOBJECT/" + type.ToString() + "_name"); break;
            default: NewUnitScript.CharacterDetails.CharName = LocalizationManager.GetTranslation("UI.BATTLE/Object"); break;
        }



        AfterIndirectMoveActivities(NewUnitScript);
        // Sets unit position to its own dynamic tile, updates current location...
        // Also adjusts team outline color

        return NewUnitScript;
    }

    public bool MoveCommandGivenForUnit(int direction, bool FromArrowHub = false)
    {
        // While targeting, arrow input moves the targeting cursor. Only a skill preview is
        // cancelled here, and the move then goes through.
        if (UnitTargetingVisualizer.instance.TargetingActive && !FromArrowHub)
        {
            if (SkillController.instance.PreviewModeOn)
            {
                SkillController.instance.CancelSkillRangePreview();
            }
            else
            {
                UnitTargetingVisualizer.instance.MoveTargeting(direction);
                return false;
            }
        }

        Unit unit = TurnHandler.instance.UnitWithTurn;
        // A move is refused while important animations play or when no moves are left.
        if (unit == null || AnimationController.instance.AreThereImportantAnimationsRunning() || unit.MovesLeft <= 0) // Turn might be over already or considered over procedurally
        {
            return false;
        }


        Vector2 UnitLocation = unit.transform.position;
        Vector2 Direction = Vector2.zero;

        // Clockwise :
        // Left - 0
        // TopLeft - 1
        // Top - 2
        // TopRight - 3
        // Right - 4
        // BotRight - 5
        // Bot - 6
        // BotLeft - 7



        if (direction == 0)
        {
            Direction = Vector2.left;
        }
        else if (direction == 1)
        {
            Direction = Vector2.up + Vector2.left;
        }
        else if (direction == 2)
        {
            Direction = Vector2.up;
        }
        else if (direction == 3)
        {
            Direction = Vector2.up + Vector2.right;
        }
        else if (direction == 4)
        {
            Direction = Vector2.right;
        }
        else if (direction == 5)
        {
            Direction = Vector2.down + Vector2.right;
        }
        else if (direction == 6)
        {
            Direction = Vector2.down;
        }
        else if (direction == 7)
        {
            Direction = Vector2.down + Vector2.left;
        }
        else if (direction == 8)
        {
            TurnHandler.instance.PassTurn();
            return false;
        }

        Vector2 NewLocationV = UnitLocation + Direction;


        // TILE CHECK
        // First we check if there are any allies in the path
        Unit AlivePotentialTarget = DoesThisTileHaveAliveUnitInIt(NewLocationV);

        bool Hostile = false;
        if (AlivePotentialTarget != null && AlivePotentialTarget.Team != unit.Team)
        {
            Hostile = true;
        }

        if (AlivePotentialTarget != null)
        {
            // Another unit but alive could either block the path, for example an enemy or it could already be the target (melee weapon)
            if (!Hostile || !AlivePotentialTarget.IsThisUnitTargetable())
            {
                return false; // There is an ally on the square or a foe that cannot be targeted as alive
            }

            PerformMeleeAttack(unit, AlivePotentialTarget);

            return true;
        }
        else
        {
            if (unit.DoesUnitHaveThisBuff(BuffEffect.Rooted))
            {
                StartCoroutine(FloatingCombatText.instance.NewFloatingText(LocalizationManager.GetTranslation("BUFF/503"), "user_error", unit.transform.position, gameObject));
                AudioManager.instance.PlayEffect("Debuff_Rooted", 0.25f);
                return false;
            }

            if (DoesThisTileHaveWallInIt(NewLocationV))
            {
                // No 'false' warning for the player because it could just have misclicked

                return false; // There is a wall
            }
        }

        MoveUnit(unit, NewLocationV);
        return true;
    }

    public void PerformMeleeAttack(Unit Attacker, Unit Defender)
    {
        TutorialManager.instance.ShowTutorialTip_IfViable(new Vector2(0.83f, 0.98f), TutorialCategory.Battle, 4, 1);

        // For taking the rest of the actions during the animation, the position of both the unit and the abomination must be updated
        Attacker.UpdateCurrentLocation();
        Defender.UpdateCurrentLocation();

        CombatLog.instance.ToggleChildStatus(false); // Starting to fill the log
        // Targeting is cleared before the attack so the same input cannot start a second melee.
        SkillController.instance.ClearTargetingForSkill(); // Preventing double melee attack


        AttackDetails NewDetails = new AttackDetails();

        NewDetails.BasedOnSkill = SkillController.instance.DefaultAttackSkill;

        NewDetails.ShowMeleeMovementAnimation = true;
        NewDetails.CanPushBarrel = true;
        NewDetails.MeleeSkill = true;

        NewDetails.ShowImpactBlood = true;
        NewDetails.PlayMeleeImpactSound = true;

        // For calculationg the position of things based on their relative position
        NewDetails.TargetUnit = Defender;
        NewDetails.AttackingUnit = Attacker;

        NewDetails.ConsumesTurns = 1;
        NewDetails.UnitInitiated = true;

        NewDetails.LoggingType = CombatLogType.OmitSkillName;

        AttackManager.instance.HandleAttack(NewDetails);

        Attacker.CleanseOneSpecificBuff(BuffEffect.Sneaking);
    }

    public void JumpUnit(Unit unit, Vector2 NewPosition, float AltitudeMultiplier = 1, float SpeedMultiplier = 1, AttackDetails AttackAfterJump = null)
    {
        // The jump reaches 70% of the path at its peak, then falls onto the target; for example a
        // 4-tile jump peaks 2.8 tiles out.
        Vector2 InitialJumpPropulsion = (Vector2)unit.transform.position + 0.7f * (NewPosition - (Vector2)unit.transform.position);

        // Cosmetics

        float dist = Vector2.Distance(unit.transform.position, NewPosition);
        float Duration = SpeedMultiplier * AltitudeMultiplier * (1.5f * GlobalVariables.MovementAnimationDuration + 0.025f * dist);

        float AltitudeScale = AltitudeMultiplier * (1.5f + 0.13f * dist);

        // The rise takes 0.85 and the fall 1.3 of the base duration, so the landing sound at 69%
        // of the total plays late in the fall.
        float TimeToAscend = Duration * 0.85f;
        float TimeToDescend = Duration * 1.3f;
        float totalduration = TimeToAscend + TimeToDescend;

        
        Sequence animation = DOTween.Sequence();

        animation.OnStart(() =>
        {
            unit.AdjustSortingOrder(200);

            AnimationController.instance.AddToImportantAnimationList(AnimationType.Movement);
            AudioManager.instance.PlayEffect("Movement_Normal");

            AudioManager.instance.PlayEffectWithDelay("JumpLanding", totalduration * 0.69f, 1 + dist * 0.075f);

        }).Append(unit.transform.DOScale(AltitudeScale, TimeToAscend).SetEase(Ease.InSine)).Join(unit.transform.DOMove(InitialJumpPropulsion, TimeToAscend).SetEase(Ease.InSine)).Append(unit.transform.DOScale(1, TimeToDescend).SetEase(Ease.OutQuart)).Join(unit.transform.DOMove(NewPosition, TimeToDescend).SetEase(Ease.OutQuart)).OnComplete(() =>
        {
            // The final position is rounded so tweening float error does not leave the unit off
            // the grid.
            unit.transform.position = (Vector3Int)Vector2Int.RoundToInt(unit.transform.position);
            unit.transform.localScale = Vector2.one;

            unit.AdjustSortingOrder(-1);

            AfterIndirectMoveActivities(unit);

            if (AttackAfterJump != null)
            {
                AttackManager.instance.HandleAttack(AttackAfterJump);
            }

            AnimationController.instance.RemoveFromImportantAnimationList(AnimationType.Movement);
        });
    }

    public void MoveUnit(Unit unit, Vector2 NewPosition)
    {
        // Does not include checking for walls! that is prior
        // Checks where the unit actual end position after movement is done by raycasting from the movement attempt
        // Calculates the percentage of tiles the unit passes and adjusts the movement duration to it

        // Should check for bad dynamic tiles when the unit is moving for further tiles

        CombatLog.instance.ToggleChildStatus(false); // Starting to fill the log
        TurnHandler.instance.ChangeStateImmediately(TurnState.Wait); // Preventing double melee attack
        if (!unit.AIControlled)
        {
            SkillController.instance.ClearTargetingForSkill(); // Preventing double melee attack
        }

        // Cosmetics
        Vector2Int unitPos = Vector2Int.RoundToInt(unit.transform.position);
        Vector2Int MaximumMovePosition = Vector2Int.RoundToInt(NewPosition);
        // The move is cut short where a dynamic tile or a wall stops the unit, unless the unit
        // destroys dynamic tiles, in which case it goes the full distance.
        Vector2Int ActualEndPosition = BattleMapManager.instance.CheckWhereUnitMovementWillActuallyEnd(unitPos, MaximumMovePosition);
        
        // ActualEndPosition is where the unit will stop because of dynamic tiles (like liquids)
        // OR by walls

        if (unit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.DestroyDTilesOnMove))
        {
            ActualEndPosition = Vector2Int.RoundToInt(NewPosition);
        }

        // The rounded normalised step is one of the 8 unit directions, used to walk tile by tile
        // and to find the tile in front afterwards.
        Vector2Int Direction = Vector2Int.RoundToInt(((Vector2)(ActualEndPosition - unitPos)).normalized); // 0 or -1 or 1




        float tilefactor = Vector2.Distance(unitPos, ActualEndPosition);

        if (tilefactor > 1.5f)
        {
            tilefactor *= 1.2f; // A bit slower per tile when large jumps
        }
        int CurrentMovesLostFromUnit = 1;

        DynamicTile LiquidTile = BattleMapManager.instance.IsThereLiquidOnTile(ActualEndPosition);
        bool RemoveTheLiquid = false;

        // The amphibious perk makes a move onto liquid free a limited number of times per turn,
        // and that liquid is used up.
        if (unit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.MovingOnLiquidsIsFree) && LiquidTile && unit.AmphibiousActivationsThisTurn < GlobalVariables.AmphibiousPerkActivationsPerTurn)
        {
            unit.AmphibiousActivationsThisTurn++;
            CurrentMovesLostFromUnit = 0;
            RemoveTheLiquid = true;
        }

        if (CurrentMovesLostFromUnit > 0)
        {
            unit.AdjustCurrentMovesInThisTurn(-CurrentMovesLostFromUnit);
        }
        AudioManager.instance.PlayEffect("Movement_Normal");


        void HandleMovementActionForUnit()
        {
            unit.UpdateCurrentLocation();

            if (unit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.VampiricMove) && LiquidTile && LiquidTile.type == DynamicTileType.Blood)
            {
                AttackDetails NewDetails = new AttackDetails();
                NewDetails.AttackingUnit = unit;
                NewDetails.TargetUnit = unit; // attack itself!
                NewDetails.PreventCrit = true;
                NewDetails.damage = -3;
                NewDetails.HitAnimationType = 102;

                AttackManager.instance.HandleAttack(NewDetails);
                AudioManager.instance.PlayEffect("Holy0");

                RemoveTheLiquid = true;
            }

            if (unit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.RejuvenatingMove) && LiquidTile)
            {
                AttackDetails NewDetails = new AttackDetails();
                NewDetails.AttackingUnit = unit;
                NewDetails.TargetUnit = unit; // attack itself!
                NewDetails.PreventCrit = true;
                NewDetails.damage = 0;
                NewDetails.ManaBurn -= 6;
                NewDetails.HitAnimationType = 104;

                AttackManager.instance.HandleAttack(NewDetails);
                AudioManager.instance.PlayEffect("Magic0");
            }

            if (unit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.DestroyDTilesOnMove))
            {
                List<DynamicTile> tilesthere = BattleMapManager.instance.GetDynamicTilesOnTile(ActualEndPosition);

                if (RemoveTheLiquid)
                {
                    // Liquid that is removed below is taken out here so it is not destroyed twice.
                    tilesthere.Remove(LiquidTile);
                }

                for (int i = tilesthere.Count - 1; i >= 0; i--)
                {
                    if (tilesthere[i].type != DynamicTileType.DeathHole)
                    {
                        tilesthere[i].DestroyThisDynamicTile();
                    }

                }
            }

            if (RemoveTheLiquid)
            {
                LiquidTile.DestroyThisDynamicTile();
            }

            if (unit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.ApplyRandomDebuffAfterMoveToDirection))
            {
                Unit target = DoesThisTileHaveAliveUnitInIt(ActualEndPosition + Direction);
                if (target != null && !target.Dead && !target.Object)
                {
                    Buff newdebuff = GlobalBuffDatabase.instance.GetRandomNonDramaticDebuff();
                    bool applied = target.ApplyBuff(newdebuff, unit.CharacterDetails, newdebuff.DefaultDuration);

                    if (applied)
                    {
                        CombatLog.instance.CreateLogEntryForApplyBuff(unit, null, target, newdebuff);
                    }
                }
            }

            if (unit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.KnockbackAfterMoveToDirection))
            {
                Unit target = DoesThisTileHaveAliveUnitInIt(ActualEndPosition + Direction);
                if (target != null && !target.Dead)
                {
                    AttackDetails NewDetails = new AttackDetails();
                    NewDetails.AttackingUnit = unit;
                    NewDetails.TargetUnit = target;
                    NewDetails.PreventCrit = true;
                    NewDetails.damage = 0;
                    NewDetails.HitAnimationType = 43;
                    NewDetails.KnockbackAmount = 2;
                    NewDetails.LoggingType = CombatLogType.OmitEverything;

                    AttackManager.instance.HandleAttack(NewDetails);
                    AudioManager.instance.PlayEffect("Impact_Knockback_Minor");
                }
            }

            if (unit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.NewBarrelAfterEveryMove))
            {
                BattleMapManager.instance.SpawnBarrelsRandomlyOnSafeTiles(1);
            }




            // Spreading buffs reach every unit in the 3×3 square around the end tile, except the
            // mover, dead units and objects.
            foreach (Buff b in unit.ActiveBuffs)
            {
                if (b.SpreadsToNearbyUnitsOnMove)
                {
                    foreach (Unit u in GetAllTargetsWithinSquare(ActualEndPosition, 1))
                    {
                        if (u.Dead || u.Object || u == unit)  continue;
                        

                        if (u.ApplyBuff(b, null, b.Duration))
                        {
                            CombatLog.instance.CreateLogEntryForApplyBuff(unit, null, u, b);
                        }

                    }
                }
            }

            // Scripts that make the enemy and the hero jump to each other's position for example
            TurnHandler.instance.AfterMoveActions();
        }

        bool TraversingDynamicTiles = false;



        // Passed tiles only matter when the move was cut short; a full-length move tweens straight
        // to its end.
        if (ActualEndPosition != Vector2Int.RoundToInt(NewPosition)) // If there are obstacles on the way there is a possibility tiles can be passed => check
        {
            List<(int, Vector2Int)> ListOfHarmfulDTilesPassed = new List<(int, Vector2Int)>();
            int distance = HelperMethods.CalculateSimpleDistanceBetweenTiles(unitPos, ActualEndPosition);

            // So here we check all dynamic tiles that are obstacles on the way that are harmful for the unit
            // If there are no movement animations on the way, they are ignored
            for (int i = 1; i < distance; i++)
            {
                Vector2Int CurrentCell = unitPos + Direction * i;

                if (BattleMapManager.instance.DoesThisTileHaveHarmfulDynamicTiles(CurrentCell))
                {
                    ListOfHarmfulDTilesPassed.Add((i, CurrentCell));
                    TraversingDynamicTiles = true;
                }
            }

            if (ListOfHarmfulDTilesPassed.Count > 0)
            {
                // Duration per tile: a 3-tile move with tilefactor 3 × 1.2 = 3.6 gives 1.5 ×
                // MovementAnimationDuration × 3.6 / 3 per tile.
                float totalduration = GlobalVariables.MovementAnimationDuration * 1.5f * tilefactor / distance;
                Sequence MovementAnimation = DOTween.Sequence().SetEase(Ease.Linear); // I need a new sequence because duration of the tween is per tile when traversing tiles

                MovementAnimation.OnStart(() =>
                {
                    AnimationController.instance.AddToImportantAnimationList(AnimationType.Movement);

                }).OnComplete(() => HandleMovementActionForUnit());

                int PreviousIndex = 0;
                foreach ((int, Vector2Int) tile in ListOfHarmfulDTilesPassed)
                {
                    int index = tile.Item1;
                    Vector2Int location = tile.Item2;

                    // The unit tweens to each harmful tile in turn, and that tile's enter effects
                    // fire as it arrives.
                    MovementAnimation.Append(unit.transform.DOMove((Vector2)location, (index - PreviousIndex) * totalduration)).AppendCallback(() =>
                    {
                        foreach (DynamicTile dtile in BattleMapManager.instance.GetDynamicTilesOnTile(Vector2Int.RoundToInt(location)))
                        {
                            BattleMapManager.instance.ActivateDynamicTileOnUnit(unit, dtile, ActivationOccasion.EnterTile);
                        }
                    }).SetEase(Ease.Linear);

                    PreviousIndex = index;
                }

                MovementAnimation.Append(unit.transform.DOMove((Vector2)ActualEndPosition, (distance - PreviousIndex) * totalduration));
            }
        }

        if (!TraversingDynamicTiles) // Simple movement animation (else included in a case above
        {
            unit.transform.DOMove((Vector2)ActualEndPosition, GlobalVariables.MovementAnimationDuration * tilefactor).OnStart(() =>
            {
                AnimationController.instance.AddToImportantAnimationList(AnimationType.Movement);

            }).OnComplete(() => HandleMovementActionForUnit());
        }
    }

    public void AfterIndirectMoveActivities(Unit movingunit)
    {
        movingunit.UpdateCurrentLocation();
        // After movement, this position needs it to be based on the dynamic tile it sits on top
        
        ActivateDynamicTilesUnderUnitOnEnter(movingunit, Vector2Int.RoundToInt(movingunit.transform.position));
    }

    public void DisableArrows()
    {
        for (int i = 0; i < 9; i++)
        {
            ArrowHub.instance.AdjustThisDirection(i, 0);
        }
    }

    // This function is called when the unit is given the turn, in order to hide useless arrows
    // Else it would look as if the limitation of the game was not having enough tiles around the unit lmao, although that is true... i think
    public void CheckUnitDirections()
    {
         // Unit is set to null by the ExitSpawningMode function of the TurnHandler!
        Unit unitwithturn = TurnHandler.instance.UnitWithTurn;

        if (!unitwithturn)
        {
            return;
        }
        
        Vector2 UnitLocation = unitwithturn.transform.position;
        List<(Unit, bool, bool)> TilesToHighlightOnTargeting = new List<(Unit, bool, bool)>();
        
        ArrowHub.instance.AdjustThisDirection(8, 1); // Wait command is always possible
        // Can only halt in movement

        for (int i = 0; i < 8; i++)
        {
            Vector2 Direction = Vector2.zero;

            // Clockwise :
            // Left - 0
            // TopLeft - 1
            // Top - 2
            // TopRight - 3
            // Right - 4
            // BotRight - 5
            // Bot - 6
            // BotLeft - 7

            if (i == 0)
            {
                Direction = Vector2.left;
            }
            else if (i == 1)
            {
                Direction = Vector2.up + Vector2.left;
            }
            else if (i == 2)
            {
                Direction = Vector2.up;
            }
            else if (i == 3)
            {
                Direction = Vector2.up + Vector2.right;
            }
            else if (i == 4)
            {
                Direction = Vector2.right;
            }
            else if (i == 5)
            {
                Direction = Vector2.down + Vector2.right;
            }
            else if (i == 6)
            {
                Direction = Vector2.down;
            }
            else if (i == 7)
            {
                Direction = Vector2.down + Vector2.left;
            }

            Vector2 NewLocationV = UnitLocation + Direction;


            // TILE CHECK
            // First we check if there are any allies in the path
            Unit AlivePotentialTarget = DoesThisTileHaveAliveUnitInIt(NewLocationV);

            if (AlivePotentialTarget != null) // There is at least one unit on the square
            {
                if (AlivePotentialTarget.Team != unitwithturn.Team && AlivePotentialTarget.IsThisUnitTargetable())
                {
                    // Only an arrow towards a foe or a barrel
                    TilesToHighlightOnTargeting.Add((AlivePotentialTarget, true, true));
                    
                    if (AlivePotentialTarget.ObjectType == ObjectUnit.Barrel)
                    {
                        ArrowHub.instance.AdjustThisDirection(i, 3);
                        
                    }
                    else
                    {
                        ArrowHub.instance.AdjustThisDirection(i, 2);
                    }

                    continue;
                }
                else
                {
                    // Unit on the square but is not off interest because it is an ally or something
                    ArrowHub.instance.AdjustThisDirection(i, 0);
                    continue;
                }
            }
            else
            {
                if (unitwithturn.DoesUnitHaveThisBuff(BuffEffect.Rooted))
                {
                    ArrowHub.instance.AdjustThisDirection(i, 0);
                    continue;
                }

                if (DoesThisTileHaveWallInIt(NewLocationV))
                {
                    ArrowHub.instance.AdjustThisDirection(i, 0);
                    continue;
                }
            }
            ArrowHub.instance.AdjustThisDirection(i, 1); // Just standard direction for movement
        }

        UnitTargetingVisualizer.instance.HighlightUnitTargets(TilesToHighlightOnTargeting);
    }

    public void MakeUnitBleed(Unit target, int CausingDamage)
    {
        if (target.Object)
        {
            return;
        }

        DynamicTileType type = target.GetBloodType();
        int amount = 1;

        // Damage at or above the big limit spills 3 blood tiles, at or above the medium limit 2,
        // otherwise 1.
        if (CausingDamage >= GlobalVariables.BigBloodSpillageHPLimit)
        {
            amount = 3;
        }
        else if (CausingDamage >= GlobalVariables.MediumBloodSpillageHPLimit)
        {
            amount = 2;
        }

        BattleMapManager.instance.TryToSpawnDynamicTile(type, Vector2Int.RoundToInt(target.transform.position), target.CharacterDetails, -1, amount);
    }

    public void KillUnit(Unit ThisUnit, Character LikelyKiller = null)
    {
        ThisUnit.CharacterDetails.TotalDeaths += 1;

        if (!ThisUnit.Object)
        {
            // Neutral deaths get a shorter, quieter cheer than player or enemy deaths.
            if (ThisUnit.Team == 2)
            {
                AudienceManager.instance.StartCheer(0.5f, 1.5f * GlobalVariables.CheeringDurationMultiplier);
            }
            else
            {
                AudienceManager.instance.StartCheer(1.2f, 3.5f * GlobalVariables.CheeringDurationMultiplier);
            }
        }



        if (ThisUnit.CharacterDetails.CurrentHP > 0)
        {
            ThisUnit.CharacterDetails.CurrentHP = 0;
        }

        // A specter is only faded out once; setting CannotBeTargetedAsDead first keeps a second
        // kill from starting another fade.
        if (ThisUnit.Specter && !ThisUnit.CannotBeTargetedAsDead)
        {
            ThisUnit.CannotBeTargetedAsDead = true;
            ThisUnit.UnitHasBeenRemovedFromGame = true;
            StartCoroutine(ThisUnit.FadeAwayUnit(1, false));
        }

        ThisUnit.ClearTargetingOnThisUnit();
        DeadUnitsInGame.Add(ThisUnit);
        // The turn order entry is removed before Dead is set, so work started by
        // RemoveUnitFromTurnOrder still sees the unit as alive.
        TurnHandler.instance.RemoveUnitFromTurnOrder(ThisUnit); // Also already calls CheckAllUnitsDead()
        ThisUnit.Dead = true;

        if (ThisUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.Beast))
        {
            ThisUnit.AdjustBeastUnitEffect(false);
        }

        CombatLog.instance.CreateLogEntryForDeath(ThisUnit);

        ThisUnit.UnitTeamIndicator.gameObject.SetActive(false);
        ThisUnit.UnitHPBarParent.gameObject.SetActive(false);

        ThisUnit.ClearBuffs();

        if (ThisUnit.CannotBeTargetedAsDead)
        {
            ThisUnit.GetComponent<BoxCollider2D>().enabled = false;
        }

        // An object that cannot be targeted is removed at once; any other object waits in the
        // death-effect queue, which removes it from the alive list later.
        if (ThisUnit.Object)
        {
            if (ThisUnit.CannotBeTargetedAsDead)
            {
                AliveUnitsInGame.Remove(ThisUnit);
                UnitsToRemoveFromGame.Add(ThisUnit);
            }
            else
            {
                UnitDeathEffectsToActivate.Enqueue(ThisUnit);
            }
        }
        else
        {
            // Carries on the teamnumber of the knocking out team, as ThisUnit is still the original one
            // in a changed hospital team it would otherwise merge the teamnumber
            if (LikelyKiller != null)
            {
                ThisUnit.KnockedOutByTeam = LikelyKiller.Team;

                if (LikelyKiller.DoesCharacterHaveThisSpeciality(CharacterSpeciality.KnockedOutEnemiesExplode))
                {
                    ThisUnit.OnDeathInteractions.Add(TemporaryOnDeathInteraction.Explode);
                }
                if (LikelyKiller.DoesCharacterHaveThisSpeciality(CharacterSpeciality.SkeletonOnKO))
                {
                    ThisUnit.OnDeathInteractions.Add(TemporaryOnDeathInteraction.SpawnSkeleton);
                }
            }

            AudioManager.instance.PlayEffect("Unit_Death");
            AliveUnitsInGame.Remove(ThisUnit);

            // Units already removed from the game skip their on-death effects.
            if (!ThisUnit.UnitHasBeenRemovedFromGame && ThisUnit.CharacterDetails.DoesCharacterHaveOnDeathAbilities()) // If it has many special death effects
            {
                UnitDeathEffectsToActivate.Enqueue(ThisUnit);
            }

            ThisUnit.UnitAnimator.enabled = true;
            ThisUnit.UnitAnimator.SetBool("Resurrection", false);
            ThisUnit.UnitAnimator.SetBool("Death", true);
        }


        // Checking for special khonk out stuff
        if (!ThisUnit.Object) // Objects cant be killed normally and do not provide xp
        {
            // Units beyond teams 0 and 1 give no normal knockout XP.
            bool PreventXPGain = ThisUnit.Team > 1;
            bool ObtainedBerserk = false;
            bool Summoned = ThisUnit.Summoned;

            // A killer that is the victim's own character counts as having no killer, so
            // self-kills fall through to the turn-holder branches.
            if (LikelyKiller != null && LikelyKiller != ThisUnit.CharacterDetails)
            {
                // Killing a unit of your own team grants Berserk to the killer.
                if (LikelyKiller.Team == ThisUnit.Team)
                {
                    ObtainedBerserk = true;
                }

                LikelyKiller.ThisCharacterKnockedOutAnotherUnit(PreventXPGain, ObtainedBerserk, Summoned, ThisUnit.UnitHasBeenKnockedOutThisFight);
            }
            else if (ThisUnit == TurnHandler.instance.UnitWithTurn)
            {
                if (ThisUnit.Team > 0)
                {
                    if (!ThisUnit.UnitHasBeenKnockedOutThisFight)
                    {
                        if (!PreventXPGain)
                        {
                            BattleSceneManager.instance.AddToGeneralXPFromBattle(GlobalVariables.XPFromKnockout);
                        }
                        else
                        {
                            BattleSceneManager.instance.AddToGeneralXPFromBattle(GlobalVariables.XPFromKnockout_NeutralUnit);
                        }
                    }

                }
            }
            else
            {
                if (ThisUnit.Team == TurnHandler.instance.UnitWithTurn?.Team)
                {
                    ObtainedBerserk = true;
                }

                // Otherwise the unit that has the turn gets the knockout credit; if no unit has
                // the turn, no credit is given.
                TurnHandler.instance.UnitWithTurn?.CharacterDetails.ThisCharacterKnockedOutAnotherUnit(PreventXPGain, ObtainedBerserk, Summoned, ThisUnit.UnitHasBeenKnockedOutThisFight);
            }
        }


        foreach (Unit unit in AliveUnitsInGame)
        {
            if (!unit)
            {
                continue;
            }

            if (unit.Team == ThisUnit.Team)
            {
                if (unit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.GainBerserkWhenAllyDies))
                {
                    unit.ApplyBuff(GlobalBuffDatabase.instance.GetBuff("Berserk"), null, 1);
                }
            }
        }

        // Deactivating death animation wont work for units called this specific frame!!! should be deactivated in HP changes instead

        if (!ThisUnit.Object)
        {
            StartCoroutine(DeathActionsWithDelay(ThisUnit));
        }

        // This is set last so the knockout credit above still sees whether this is the first
        // knockout of the fight.
        ThisUnit.UnitHasBeenKnockedOutThisFight = true; // For xp gain RNG

        // The end of the game is checked after all bookkeeping, so the lists and XP are final when
        // it runs.
        TurnHandler.instance.CheckForGameEnd();
    }

    
    void PlayObjectDestructionAnimation(Unit unit)
    {
        unit.UnitAnimator.enabled = true;
        unit.UnitAnimator.SetBool("Death", true);
        int AnimationID = 53;
        float ColorReplacementOpacity = 0;
        Color? ColorReplacement = null;

        float SFXDelay = 0.2f;

        

        switch (unit.ObjectType)
        {
            case ObjectUnit.Barrel:


                switch (unit.BarrelType)
                {
                    case BarrelType.Explosive:
                        AnimationID = 51;
                        AudioManager.instance.PlayEffectWithDelay("BarrelDestruction_EXP", SFXDelay);
                        break;

                    case BarrelType.Knockback:
                        AnimationID = 34;
                        AudioManager.instance.PlayEffectWithDelay("BarrelDestruction_KB", SFXDelay);
                        break;

                    case BarrelType.Fire:
                        AnimationID = 36;
                        AudioManager.instance.PlayEffectWithDelay("BarrelDestruction_Fire", SFXDelay);
                        break;

                    case BarrelType.Disease:
                        AnimationID = 7;
                        ColorReplacementOpacity = 1f;
                        ColorReplacement = Color.green;
                        AudioManager.instance.PlayEffectWithDelay("BarrelDestruction_Debuff", SFXDelay);
                        break;

                    case BarrelType.RandomDynamicTile:
                        AnimationID = 7;
                        AudioManager.instance.PlayEffectWithDelay("BarrelDestruction_Mystery", SFXDelay);
                        break;
                }

                break;

            case ObjectUnit.AnimalCage:
                AnimationID = 8;
                AudioManager.instance.PlayEffectWithDelay("AnimalCageDestruction", SFXDelay);
                AudioManager.instance.PlayEffectWithDelay("Summon0", SFXDelay * 1.5f);
                break;
        }

        AttackManager.instance.PlayAnimationAtLocation(AnimationID, unit.transform.position, Color.white, ColorReplacementOpacity, ColorReplacement);
    }

    /// <summary>
    /// The corpse is pushed to z = 10 only after the death animation and any important animations
    /// finish, so it draws behind living units.
    /// </summary>
    private IEnumerator DeathActionsWithDelay(Unit deadunit)
    {
        yield return new WaitForSeconds(2f);

        if (deadunit.Dead)
            deadunit.AdjustSortingOrder(50);

        while (AnimationController.instance.AreThereImportantAnimationsRunning())
        {
            yield return null;
        }

        if (deadunit != null && deadunit.Dead)
        {
            deadunit.transform.position = new Vector3Int(Mathf.RoundToInt(deadunit.transform.position.x), Mathf.RoundToInt(deadunit.transform.position.y), 10);
        }
    }

    public IEnumerator ActivateUnitDeathEffects()
    {
        if (DeathEffectAnimationsRunning)
        {
            yield break;
        }

        AnimationController.instance.AddToImportantAnimationList(AnimationType.DeathEffect);
        DeathEffectAnimationsRunning = true;

        // One pass resolves one queued death; the loop only ends once the queue has stayed empty
        // across a 0.5 s wait, so deaths caused by these effects are picked up in the same run.
        while (true)
        {
            yield return new WaitForSeconds(0.05f);

            // Waiting for HowManyAnimationsAreRunning to drop to 1 treats this coroutine's own
            // DeathEffect entry as the one allowed animation.
            while (AnimationController.instance.HowManyAnimationsAreRunning() > 1)
            {
                yield return new WaitForSeconds(0.1f);
            }

            yield return null; // If there is a big battle death effect + a RandomUnitFound or another previous 'clearing' command running together

            // The count is checked again a frame later because another animation can start in the
            // frame right after the previous wait ended.
            if (AnimationController.instance.HowManyAnimationsAreRunning() > 1)
            {
                while (true)
                {
                    while (AnimationController.instance.HowManyAnimationsAreRunning() > 1) // If there is a big battle death effect + a RandomUnitFound or another previous 'clearing' command running together
                    {
                        yield return new WaitForSeconds(0.1f);
                    }
                    yield return null; // If there is a big battle death effect + a RandomUnitFound or another previous 'clearing' command running together
                    if (AnimationController.instance.HowManyAnimationsAreRunning() <= 1) // Sometimes if one animation just ended and the other was waiting in a SecondFrame check it might have entered!
                    {
                        break;
                    }
                }
            }


            if (UnitDeathEffectsToActivate.Count > 0)
            {
                Unit ThisUnit;
                // Null entries from destroyed units are skipped. The queue is not empty on entry,
                // but this loop would throw if every remaining entry were null.
                while (true)
                {
                    ThisUnit = UnitDeathEffectsToActivate.Dequeue();
                    if (ThisUnit != null)
                    {
                        break;
                    }
                    Debug.LogWarning("!!! UNIT WAS NULL DURING DEATH EFFECT TRIGGERING");
                }



                if (ThisUnit.Object)
                {
                    PlayObjectDestructionAnimation(ThisUnit);
                }


                ThisUnit.transform.position = Vector3Int.RoundToInt(ThisUnit.transform.position);

                yield return new WaitForSeconds(0.3f);

                

                // Objects take part in their effect and then go to UnitsToRemoveFromGame; they
                // never reach the on-death specialities below.
                if (ThisUnit.ObjectType != ObjectUnit.None)
                {
                    AliveUnitsInGame.Remove(ThisUnit);

                    // for barrels
                    switch (ThisUnit.ObjectType)
                    {
                        case ObjectUnit.Barrel:

                            int range = 1;

                            // Range 1 means the 3×3 square around the barrel, which includes its
                            // own tile; the barrel itself is skipped through u == ThisUnit.
                            List<Unit> TargetsinRange = GetAllTargetsWithinSquare(Vector2Int.RoundToInt(ThisUnit.transform.position), range);
                            
                            // Damage and tiles from barrels are credited to the unit that has the
                            // turn, or to no one if there is none.
                            Character CharWithDeathBarrelBenefits = null;
                            if (TurnHandler.instance.UnitWithTurn)
                            {
                                CharWithDeathBarrelBenefits = TurnHandler.instance.UnitWithTurn.CharacterDetails;
                            }

                            switch (ThisUnit.BarrelType)
                            {
                                case BarrelType.Explosive:
                                    foreach (Unit u in TargetsinRange)
                                    {
                                        if (u.Dead || u == ThisUnit)  continue;

                                        {
                                            AttackDetails NewDetails = new AttackDetails();
                                            NewDetails.ShowMeleeMovementAnimation = false;
                                            NewDetails.PreventCrit = true;
                                            NewDetails.TargetUnit = u;
                                            NewDetails.AttackingUnit = ThisUnit;
                                            NewDetails.IndirectAttacker = CharWithDeathBarrelBenefits;
                                            NewDetails.damage = GlobalVariables.ExplosiveBarrelDamage;
                                            NewDetails.ConsumesTurns = 0;

                                            AttackManager.instance.HandleAttack(NewDetails);
                                        }
                                    }
                                    break;

                                case BarrelType.Knockback:

                                    
                                    foreach (Unit u in TargetsinRange)
                                    {
                                        if (u.Dead || u == ThisUnit)  continue;
                                        
                                        {
                                            AttackDetails NewDetails = new AttackDetails();
                                            NewDetails.ShowMeleeMovementAnimation = false;
                                            NewDetails.TargetUnit = u;
                                            NewDetails.AttackingUnit = ThisUnit;
                                            NewDetails.IndirectAttacker = CharWithDeathBarrelBenefits;
                                            NewDetails.PreventCrit = true;
                                            NewDetails.damage = 0;
                                            NewDetails.ConsumesTurns = 0;
                                            NewDetails.KnockbackAmount = GlobalVariables.KnockbackBarrelKBAmount;
                                            NewDetails.PreventImpactAnimation = true;
                                            NewDetails.piercing = PierceType.Full;

                                            NewDetails.specialdamagetype = SpecialDamageType.Knockback;
                                            NewDetails.LoggingType = CombatLogType.OmitEverything;
                                            AttackManager.instance.HandleAttack(NewDetails);
                                        }
                                    }
                                    break;

                                case BarrelType.Fire:
                                    for (int i = -range; i <= range; i++)
                                    {
                                        for (int j = -range; j <= range; j++)
                                        {
                                            BattleMapManager.instance.TryToSpawnDynamicTile(DynamicTileType.Fire, Vector2Int.RoundToInt(ThisUnit.transform.position) + new Vector2Int(i, j), CharWithDeathBarrelBenefits);
                                        }
                                    }
                                    break;

                                case BarrelType.Disease:
                                    foreach (Unit u in TargetsinRange)
                                    {
                                        if (u.Dead || u == ThisUnit)  continue;

                                        Buff debuff = GlobalBuffDatabase.instance.GetRandomNonDramaticDebuff();
                                        u.ApplyBuff(debuff, null, debuff.DefaultDuration, false, false, CharWithDeathBarrelBenefits);
                                    }
                                    break;

                                case BarrelType.RandomDynamicTile:
                                    DynamicTileType type = GlobalDynamicTileDatabase.instance.GetRandomDynamicTileTemplate().type;
                                    for (int i = -range; i <= range; i++)
                                    {
                                        for (int j = -range; j <= range; j++)
                                        {
                                            BattleMapManager.instance.TryToSpawnDynamicTile(type, Vector2Int.RoundToInt(ThisUnit.transform.position) + new Vector2Int(i, j), CharWithDeathBarrelBenefits);
                                        }
                                    }
                                    break;
                            }
                            break;

                        case ObjectUnit.AnimalCage:
                            SpawnNeutralUnit(GlobalCharacterData.instance.GetNeutralUnitCategoryBasedOnProgression(), Vector2Int.RoundToInt(ThisUnit.transform.position), 2, null, PreventCopy: false, AddToTurnOrder: true, CopyOf: null, Summoned: false);
                            break;
                    }

                    UnitsToRemoveFromGame.Add(ThisUnit); // Special removal call after an effect

                    continue;
                }

                // Special interactions ON DEATH

                if (ThisUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.OnDeathKB5))
                {
                    Skill NewSkill = GlobalSkillList.instance.GetSpecialSkill_NonInstantiated(1000);
                    AttackDetails NewDetails = SkillController.instance.CreateNonTraditionalAttackOutOfSkill(NewSkill, ThisUnit);

                    NewDetails.PreventCrit = true;
                    NewDetails.LocationBasedTargeting = true;
                    NewDetails.SpecialLocation = Vector2Int.RoundToInt(ThisUnit.transform.position);

                    AttackManager.instance.HandleAttack(NewDetails);
                }

                if (ThisUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.OnDeathSpawnNeutralUnit))
                {
                    Skill NewSkill = GlobalSkillList.instance.GetSpecialSkill_NonInstantiated(1001);
                    AttackDetails NewDetails = SkillController.instance.CreateNonTraditionalAttackOutOfSkill(NewSkill, ThisUnit);

                    NewDetails.PreventCrit = true;
                    NewDetails.LocationBasedTargeting = true;
                    NewDetails.SpecialLocation = Vector2Int.RoundToInt(ThisUnit.transform.position);

                    AttackManager.instance.HandleAttack(NewDetails);
                }

                if (ThisUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.OnDeathSpawnTornadoes))
                {
                    Skill NewSkill = GlobalSkillList.instance.GetSpecialSkill_NonInstantiated(1002);
                    AttackDetails NewDetails = SkillController.instance.CreateNonTraditionalAttackOutOfSkill(NewSkill, ThisUnit);

                    NewDetails.PreventCrit = true;
                    NewDetails.LocationBasedTargeting = true;
                    NewDetails.SpecialLocation = Vector2Int.RoundToInt(ThisUnit.transform.position);

                    AttackManager.instance.HandleAttack(NewDetails);
                }
                if (ThisUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.OnDeathBuffsAndDebuffs))
                {
                    // The buff source is the dead unit's own character, so credit for these buffs
                    // and debuffs goes to the dead unit.
                    Character CharWithDeathBuffBenefits = ThisUnit?.CharacterDetails;

                    foreach (Unit u in AliveUnitsInGame)
                    {
                        if (u.Dead || u.Object)
                        {
                            continue;
                        }

                        if (u.Team == ThisUnit.Team)
                        {
                            u.ApplyBuff(GlobalBuffDatabase.instance.GetRandomNonDramaticBuff(), CharWithDeathBuffBenefits);
                        }
                        else
                        {
                            u.ApplyBuff(GlobalBuffDatabase.instance.GetRandomNonDramaticDebuff(), CharWithDeathBuffBenefits);
                        }
                    }
                }
                
                if (ThisUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.OnDeathSpawnSkeleton))
                {
                    Skill NewSkill = GlobalSkillList.instance.GetSpecialSkill_NonInstantiated(1007);
                    AttackDetails NewDetails = SkillController.instance.CreateNonTraditionalAttackOutOfSkill(NewSkill, ThisUnit);

                    NewDetails.TempValueForSpecialEffects = ThisUnit.Team;
                    
                    NewDetails.LocationBasedTargeting = true;
                    NewDetails.PreventCrit = true;
                    NewDetails.SpecialLocation = Vector2Int.RoundToInt(ThisUnit.transform.position);

                    AttackManager.instance.HandleAttack(NewDetails);
                }

                if (ThisUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.OnDeathSpawnSpecter))
                {
                    Skill NewSkill = GlobalSkillList.instance.GetSpecialSkill_NonInstantiated(1011);
                    AttackDetails NewDetails = SkillController.instance.CreateNonTraditionalAttackOutOfSkill(NewSkill, ThisUnit);

                    NewDetails.TempValueForSpecialEffects = ThisUnit.Team;
                    NewDetails.TargetUnit = ThisUnit;

                    NewDetails.PreventCrit = true;
                    
                    AttackManager.instance.HandleAttack(NewDetails);
                }

                if (ThisUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.OnDeathExplode))
                {
                    Skill NewSkill = GlobalSkillList.instance.GetSpecialSkill_NonInstantiated(1003);
                    AttackDetails NewDetails = SkillController.instance.CreateNonTraditionalAttackOutOfSkill(NewSkill, ThisUnit);

                    NewDetails.LocationBasedTargeting = true;
                    NewDetails.SpecialLocation = Vector2Int.RoundToInt(ThisUnit.transform.position);

                    NewDetails.PreventCrit = true;

                    AttackManager.instance.HandleAttack(NewDetails);
                }
                if (ThisUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.OnDeathHealAllies))
                {
                    Skill NewSkill = GlobalSkillList.instance.GetSpecialSkill_NonInstantiated(1009);
                    AttackDetails NewDetails = SkillController.instance.CreateNonTraditionalAttackOutOfSkill(NewSkill, ThisUnit);

                    NewDetails.PreventCrit = true;

                    AttackManager.instance.HandleAttack(NewDetails);
                }
                
                if (ThisUnit.OnDeathInteractions.Contains(TemporaryOnDeathInteraction.Explode))
                {
                    Skill NewSkill = GlobalSkillList.instance.GetSpecialSkill_NonInstantiated(1003);
                    AttackDetails NewDetails = SkillController.instance.CreateNonTraditionalAttackOutOfSkill(NewSkill, ThisUnit);

                    NewDetails.LocationBasedTargeting = true;
                    NewDetails.SpecialLocation = Vector2Int.RoundToInt(ThisUnit.transform.position);

                    NewDetails.PreventCrit = true;

                    AttackManager.instance.HandleAttack(NewDetails);
                }
                if (ThisUnit.OnDeathInteractions.Contains(TemporaryOnDeathInteraction.SpawnSkeleton))
                {
                    Skill NewSkill = GlobalSkillList.instance.GetSpecialSkill_NonInstantiated(1007);
                    AttackDetails NewDetails = SkillController.instance.CreateNonTraditionalAttackOutOfSkill(NewSkill, ThisUnit);

                    // A skeleton joins the team that made the knockout; a KnockedOutByTeam of -1
                    // falls back to the neutral team 2.
                    NewDetails.TempValueForSpecialEffects = ThisUnit.KnockedOutByTeam != -1 ? ThisUnit.KnockedOutByTeam : 2; // Player or Enemy units knockouts, when the knocking out team is unknown a random neutral character is
                    NewDetails.LocationBasedTargeting = true;
                    NewDetails.PreventCrit = true;
                    NewDetails.SpecialLocation = Vector2Int.RoundToInt(ThisUnit.transform.position);

                    AttackManager.instance.HandleAttack(NewDetails);
                }

                if (ThisUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.FinalBossPerk))
                {
                    Skill NewSkill = GlobalSkillList.instance.GetSpecialSkill_NonInstantiated(-9999);
                    AttackDetails NewDetails = SkillController.instance.CreateNonTraditionalAttackOutOfSkill(NewSkill, ThisUnit);

                    NewDetails.LocationBasedTargeting = true;

                    NewDetails.SpecialLocation = Vector2Int.RoundToInt(ThisUnit.transform.position);

                    NewDetails.PreventCrit = true;
                    
                    AttackManager.instance.HandleAttack(NewDetails);
                }

                // Temporary on-death interactions are cleared so a revived and killed-again unit
                // does not trigger them twice.
                ThisUnit.OnDeathInteractions.Clear();
            }
            else
            {
                yield return new WaitForSeconds(0.5f);
                if (UnitDeathEffectsToActivate.Count <= 0)
                {
                    break;
                }
            }


        }


        AnimationController.instance.RemoveFromImportantAnimationList(AnimationType.DeathEffect);
        DeathEffectAnimationsRunning = false;
    }

    // RESURRECTION
    public void ResurrectUnit(Unit ThisUnit, int HP = 1)
    {
        // Resurrection counts as an important animation until ResurrectionEndTasks sees the
        // animator leave the resurrection state.
        AnimationController.instance.AddToImportantAnimationList(AnimationType.Resurrection);

        AliveUnitsInGame.Add(ThisUnit);
        DeadUnitsInGame.Remove(ThisUnit);

        ThisUnit.UnitTeamIndicator.gameObject.SetActive(true);
        ThisUnit.UnitHPBarParent.gameObject.SetActive(true);
        ThisUnit.Dead = false;

        if (ThisUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.Beast))
        {
            ThisUnit.AdjustBeastUnitEffect(true);
        }

        ThisUnit.UnitAnimator.SetBool("Death", false);
        ThisUnit.UnitAnimator.SetBool("Resurrection", true);

        ThisUnit.ResetHPAfterDeath(HP);

        ThisUnit.AdjustSortingOrder(-1);

        ThisUnit.UpdateBuffVisualizationBar();

        TurnHandler.instance.RestoreUnitTurnOrderPortrait(ThisUnit);

        StartCoroutine(ResurrectionEndTasks(ThisUnit));

        CombatLog.instance.CreateLogEntryForResurrection(ThisUnit);
    }

    // Usually only used for self resurrections by skills etc
    public void ResurrectUnit(Unit ThisUnit, float hppercentage = 0.1f)
    {
        // With a float argument the percentage is taken of MaxHP; for example 0.1 × 45 rounds to 5
        // HP. A whole-number argument goes to the int overload as raw HP.
        ResurrectUnit(ThisUnit, Mathf.RoundToInt(ThisUnit.CharacterDetails.MaxHP.GetValue() * hppercentage));
    }

    private IEnumerator ResurrectionEndTasks(Unit ThisUnit)
    {
        yield return null;

        // The state seen one frame after the trigger is taken as the resurrection state; the wait
        // ends once the animator leaves it.
        int ResAnimation = ThisUnit.UnitAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash;
        while (true)
        {
            if (ThisUnit.UnitAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash != ResAnimation)
            {
                break;
            }

            yield return new WaitForSeconds(0.1f);
        }

        // The unit snaps back to z = 0 so it leaves the corpse depth set by DeathActionsWithDelay.
        ThisUnit.transform.position = new Vector3Int(Mathf.RoundToInt(ThisUnit.transform.position.x), Mathf.RoundToInt(ThisUnit.transform.position.y), 0);

        ThisUnit.UnitAnimator.SetBool("Resurrection", false);
        ThisUnit.UnitAnimator.enabled = false;

        AnimationController.instance.RemoveFromImportantAnimationList(AnimationType.Resurrection);
    }



    public bool WillKnockbackCauseCollisionDamage(Unit Attacker, Unit Defender, int KnockbackAmount)
    {
        if (KnockbackAmount == 0 || Defender.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.KBImmunity))
        {
            return false;
        }

        Buff U = Defender.DoesUnitHaveThisBuff(BuffEffect.Unsteady);

        if (U)
        {
            KnockbackAmount += Mathf.RoundToInt(U.EffectStrength);
        }

        Vector2Int TargetPos = Vector2Int.RoundToInt(Defender.transform.position);
        Vector2Int CasterPos = Vector2Int.RoundToInt(Attacker.transform.position);

        Vector2Int Direction = Vector2Int.RoundToInt(((Vector2)(TargetPos - CasterPos)).normalized);

        int TilesPassed = 0;
        for (int i = 1; i <= KnockbackAmount; i++)
        {
            // This prediction mirrors the wall and unit blocking in ShowKnockbackAnimation,
            // including the Unsteady bonus, but it ignores reserved positions and the immunity
            // override that ShowKnockbackAnimation allows.
            Vector2Int CurrentCell = TargetPos + Vector2Int.RoundToInt(Direction * i);

            // First we check for static obstacles in the arena
            if (BattleMapManager.instance.DoesThisTileHaveWalls(CurrentCell))
            {
                break; // No static and from above
            }

            // Then we check if there are any Units in the way
            Unit UnitHolder = DoesThisTileHaveAliveUnitInIt(CurrentCell);

            // Dead objects still block; the second half of the test keeps that rule the same as in
            // ShowKnockbackAnimation.
            if (UnitHolder != null && (!UnitHolder.Dead || (UnitHolder.Dead && UnitHolder.Object))) // Only if its an alive unit
            {
                break;
            }

            TilesPassed++;
        }

        // Collision happens whenever the knockback stops short of its full amount.
        if (KnockbackAmount - TilesPassed > 0)
        {
            return true;
        }
        else
        {
            return false;
        }
    }



    public Vector2Int GetRandomDirection()
    {
        List<Vector2Int> AllowedVectors = new List<Vector2Int> { new Vector2Int(-1, 0), new Vector2Int(-1, 1), new Vector2Int(0, 1), new Vector2Int(1, 1), new Vector2Int(1, 0), new Vector2Int(1, -1), new Vector2Int(0, -1), new Vector2Int(-1, -1) };

        return AllowedVectors[UnityEngine.Random.Range(0, AllowedVectors.Count)];
    }

    public IEnumerator KnockbackAnimationWithDelay(float delayAfterFirstKnockbackIsFinished, Unit Attacker, Unit Defender, int range, Vector2? UseThisAsAttackerPositionInstead = null, bool PreventCollision = false, bool TechnicallyNotKnockback = false)
    {
        // Tornadoes are ignored while the knockback is pending, so one cannot move the defender
        // before the queued push plays.
        Defender.TemporarilyIgnoreTornadoes = true;
        AnimationController.instance.AddToImportantAnimationList(AnimationType.AttackEffect);

        // One frame is waited so that knockbacks started this frame are already in
        // OngoingAnimations before the wait loop checks them.
        yield return null; // Ensuring lamp animations are already loaded into Ongoing

        while (AnimationController.instance.OngoingAnimations.Contains(AnimationType.Knockback))
        {
            yield return null;
        }

        yield return new WaitForSeconds(delayAfterFirstKnockbackIsFinished);
        Defender.TemporarilyIgnoreTornadoes = false;

        ShowKnockbackAnimation(Attacker, Defender, range, UseThisAsAttackerPositionInstead, PreventCollision, TechnicallyNotKnockback);

        AnimationController.instance.RemoveFromImportantAnimationList(AnimationType.AttackEffect);
    }

    public void ShowKnockbackAnimation(Unit Attacker, Unit Defender, int range, Vector2? UseThisAsAttackerPositionInstead = null, bool PreventCollision = false, bool TechnicallyNotKnockback = false)
    {
        // If attacker position is null it will go towards the defender
        // Else it will go away from a specific point compared to the defender
        // Useful for Telekinesis skilL!

        if (Defender.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.KBImmunity) && !TechnicallyNotKnockback)
        {
            StartCoroutine(FloatingCombatText.instance.NewFloatingText(LocalizationManager.GetTranslation("BATTLE.ERROR/Immune_KB"), "lighterror", Defender.transform.position, Defender.gameObject));
            return;
        }
        

        if (Defender.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.CheatDeathAfterVictimOfKB))
        {
            Buff NewBuff = GlobalBuffDatabase.instance.GetBuff(7);
            Defender.ApplyBuff(NewBuff, Defender.CharacterDetails);
            CombatLog.instance.CreateLogEntryForApplyBuff(Defender, null, Defender, NewBuff);
        }

        if (!TechnicallyNotKnockback)
        {
            AudioManager.instance.PlayEffect("Knockback");

            Buff U = Defender.DoesUnitHaveThisBuff(BuffEffect.Unsteady);

            if (U)
            {
                range += Mathf.RoundToInt(U.EffectStrength);
            }
        }

        Vector2Int TargetPos = Vector2Int.RoundToInt(Defender.transform.position);

        Vector2Int Direction;

        // If the direction is not specified, the knockback will go away from the attacker
        if (UseThisAsAttackerPositionInstead != null)
        {
            Direction = Vector2Int.RoundToInt(((Vector2)TargetPos - UseThisAsAttackerPositionInstead.Value).normalized);
        }
        else
        {
            Vector2 CasterPos = Attacker.transform.position;
            Direction = Vector2Int.RoundToInt(((Vector2)TargetPos - CasterPos).normalized);
        }



        List<Vector2Int> TilesPassed = new List<Vector2Int>();
        Vector2Int LandingTile = TargetPos;

        Unit UnitBlockingMovement = null;

        float KnockbackSpeedFactorXY = 1;
        if (Direction.x != 0 && Direction.y != 0)
        {
            KnockbackSpeedFactorXY = 1.41f; // Diagonal knockbacks (the square root of 2!!!) need to take diagonal into account so the speed is similar even if the distances are different
        }

        for (int i = 1; i <= range; i++)
        {
            Vector2Int CurrentCell = TargetPos + Direction * i;

            // First we check for static obstacles in the arena
            if (DoesThisTileHaveWallInIt(CurrentCell))
            {
                break;
            }

            // Then we check if there are any Units in the way
            Unit UnitHolder = DoesThisTileHaveAliveUnitInIt(CurrentCell);

            if (UnitHolder != null && (!UnitHolder.Dead || ( UnitHolder.Dead && UnitHolder.Object) )) // Only if its an alive unit, or a dead object should still count
            {
                UnitBlockingMovement = DoesThisTileHaveAliveUnitInIt(CurrentCell);
                
                break;
            }

            // Additionally there is the possibility that a closer enemy is already being moved with a knockback EARLIER in the same frame
            // In that case the latter knockback should be lowered by 1, there is also a dictionary that stops the other unit movement from going to the same place
            // and with it, overlapping with another unit
            if (KnockbackReservedPositions.ContainsValue(CurrentCell))
            {
                foreach(KeyValuePair<Unit, Vector2Int> entry in KnockbackReservedPositions)
                {
                    if (entry.Value == CurrentCell)
                    {
                        UnitBlockingMovement = entry.Key;
                    }
                }

                break;
            }

            TilesPassed.Add(CurrentCell);
        }

        int TilesPassedCount = TilesPassed.Count;

        if (TilesPassedCount > 0)
        {
            LandingTile = TilesPassed[TilesPassedCount - 1];
        }

        // KB only deals collision damage if the defender doesnt have up the desired KB amount
        int CollisionDamageAmount = range - TilesPassedCount;
        
        if (PreventCollision)
        {
            CollisionDamageAmount = 0;
        }

        // Creating a new KB movement prediction
        if (!KnockbackReservedPositions.ContainsKey(Defender))
        {
            KnockbackReservedPositions.Add(Defender, LandingTile);
        }
        else
        {
            Debug.LogWarning("!!! SAME UNIT ALREADY IN KNOCKBACK END POSITIONS " + Attacker + " " + Defender + " " + range);
        }


        //                           ADJUSTING LANDING SPEED

        // Animation also gets slower for larger knockback, so it takes into account how many tiles it passes, but the slowing is progressive so high knockback distances won't become unwatchable!!
        // It also decreases the speed of the animation so it doesnt feel quite as slidy (50% diff if max range [10], but almost 0% diff if 2 range or falling damage, because of the KB t the landing)
        float MaxDuration = GlobalVariables.MovementAnimationDuration * 1.5f;
        float minDuration = MaxDuration * 0.5f;

        // The 10 is becase the others get adjusted in the distance calculation
        float TimeToLandValue = Mathf.Lerp(MaxDuration, minDuration, (range - 1) / 10f);

        // Zero tiles passed still gets 0.35 of a tile, so a unit pinned against a wall shows a
        // short bump instead of a zero-length tween.
        float TilesPassedDynamicValue = Mathf.Clamp(TilesPassedCount, 0.35f, 10f);
        bool Bounceback = false;

        float BounceBackTileValue = 0.35f;

        if (CollisionDamageAmount > 0)
        {
            Bounceback = true;
            TilesPassedDynamicValue += BounceBackTileValue;
        }

        // Diagonal travel is multiplied by 1.41 so a diagonal tile takes about as long as its
        // greater length needs.
        float TotalDuration = TilesPassedDynamicValue * TimeToLandValue * KnockbackSpeedFactorXY; // Adjusting based on diagnoal movement for speed

        float BouncebackDuration = GlobalVariables.MovementAnimationDuration * 2.25f * KnockbackSpeedFactorXY;

        // Each doubling source stacks, so all three together make collision damage 8 times the
        // base.
        float BouncebackSpeedFactor = 1;
        if (Attacker && Attacker.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.KnockbackDamageDoubled))
        {
            BouncebackSpeedFactor *= 2;
        }

        if (Defender.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.Cursed_KnockbackOnSelfDamageDoubled))
        {
            BouncebackSpeedFactor *= 2;
        }

        if (ProgressManager.instance.CurrentFightSpecialRules.Contains(SpecialRule.DoubleCollisionDamage))
        {
            BouncebackSpeedFactor *= 2;
        }


        List<AttackDetails> CollisionsToHandle = new List<AttackDetails>();

        if (CollisionDamageAmount > 0) // Collision between units happens
        {
            Character SupposedCharacter = null;


            // Knockback from an object has no character to credit, so the unit that has the turn
            // is used as the indirect attacker.
            if (Attacker && Attacker.Object && TurnHandler.instance.UnitWithTurn) // Given to object extra when killed and triggers consequence for character
            {
                SupposedCharacter = TurnHandler.instance.UnitWithTurn.CharacterDetails;
            }


            AttackDetails BounceBackCollision = new AttackDetails();
            BounceBackCollision.TargetUnit = Defender;
            BounceBackCollision.AttackingUnit = Attacker;
            BounceBackCollision.IndirectAttacker = SupposedCharacter;
            // Damage is blocked tiles × DefaultKnockbackDamagePerTile × the doubling factor,
            // rounded; for example 2 × 5 × 2 = 20.
            BounceBackCollision.damage = Mathf.RoundToInt(CollisionDamageAmount * GlobalVariables.DefaultKnockbackDamagePerTile * BouncebackSpeedFactor);

            if (Attacker && Attacker.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.PercentualBonusToCollisionDamage))
            {
                BounceBackCollision.damage += Mathf.RoundToInt(Defender.CharacterDetails.MaxHP.GetValue() * 0.07f);
            }

            BounceBackCollision.specialdamagetype = SpecialDamageType.Knockback;
            BounceBackCollision.piercing = PierceType.Full;
            BounceBackCollision.LoggingType = CombatLogType.OmitAttacker;

            BounceBackCollision.ShowImpactBlood = true;
            BounceBackCollision.PlayMeleeImpactSound = true;
            BounceBackCollision.PreventCrit = true;

            if (Attacker && Attacker.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.CollisionsApplyRooted))
            {
                BounceBackCollision.ApplyBuffOnTarget = GlobalBuffDatabase.instance.GetDebuff(503);
                BounceBackCollision.ChanceToCauseBuffOnTarget = 100;
            }
            
            if (Attacker && Attacker.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.KBIncreasesTargetCDs))
            {
                BounceBackCollision.AfterActionsToProcess.Add(SkillSpecialInteraction.IncreaseEnemyCooldownsByOne);
            }


            CollisionsToHandle.Add(BounceBackCollision);

            if (UnitBlockingMovement != null)
            {
                AttackDetails BounceBackCollisionHit = new AttackDetails();
                BounceBackCollisionHit.TargetUnit = UnitBlockingMovement;
                BounceBackCollisionHit.AttackingUnit = Attacker;
                BounceBackCollisionHit.IndirectAttacker = SupposedCharacter;
                BounceBackCollisionHit.damage = Mathf.RoundToInt(CollisionDamageAmount * GlobalVariables.DefaultKnockbackDamagePerTile * BouncebackSpeedFactor);

                if (Attacker && Attacker.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.PercentualBonusToCollisionDamage))
                {
                    BounceBackCollisionHit.damage += Mathf.RoundToInt(UnitBlockingMovement.CharacterDetails.MaxHP.GetValue() * 0.07f);
                }

                BounceBackCollisionHit.specialdamagetype = SpecialDamageType.Knockback;
                BounceBackCollisionHit.LoggingType = CombatLogType.OmitAttacker;

                BounceBackCollisionHit.ShowImpactBlood = true;
                BounceBackCollisionHit.PlayMeleeImpactSound = true;
                BounceBackCollisionHit.piercing = PierceType.Full;
                BounceBackCollisionHit.PreventCrit = true;
                

                if (Attacker && Attacker.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.CollisionsApplyRooted))
                {
                    BounceBackCollisionHit.ApplyBuffOnTarget = GlobalBuffDatabase.instance.GetDebuff(503);
                    BounceBackCollisionHit.ChanceToCauseBuffOnTarget = 100;
                }

                if (Attacker && Attacker.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.KBIncreasesTargetCDs))
                {
                    BounceBackCollisionHit.AfterActionsToProcess.Add(SkillSpecialInteraction.IncreaseEnemyCooldownsByOne);
                }

                CollisionsToHandle.Add(BounceBackCollisionHit);
            }
        }
        
        
        if (Bounceback)
        {
            // The unit overshoots its landing tile by 0.35 of a tile towards the obstacle, takes
            // the collisions there, then slides back onto the tile.
            Vector2 newendpoint = (Vector2)LandingTile + (Vector2)Direction * BounceBackTileValue;

            DOTween.Sequence().Append(Defender.transform.DOMove(new Vector3(newendpoint.x, newendpoint.y, 0), TotalDuration)).OnStart(() =>
            {
                AnimationController.instance.AddToImportantAnimationList(AnimationType.Knockback);

            }).OnComplete(() =>
            {
                HandleKnockbackCollisions();

                // Bouncing back from the obstacle onto the landing tile
                DOTween.Sequence().AppendInterval(0.1f).Append(Defender.transform.DOMove(new Vector3(LandingTile.x, LandingTile.y, 0), BouncebackDuration)).OnComplete(() => HandleKnockbackOnCompleteActions());
            });
        }
        else
        {
            /// No bounceback -> Simple animation until destination!!

            DOTween.Sequence().Append(Defender.transform.DOMove(new Vector3(LandingTile.x, LandingTile.y, 0), TotalDuration)).OnStart(() =>
            {
                AnimationController.instance.AddToImportantAnimationList(AnimationType.Knockback);

            }).OnComplete(() => HandleKnockbackOnCompleteActions());
        }


        void HandleKnockbackCollisions()
        {
            foreach (AttackDetails collision in CollisionsToHandle)
            {
                AttackManager.instance.HandleAttack(collision);
            }
        }

        void HandleKnockbackOnCompleteActions()
        {
            Defender.UpdateCurrentLocation(); // Knockbacks create offsets and also are relevant for map interaction
            KnockbackReservedPositions.Remove(Defender);

            if (TilesPassedCount > 0)
            {
                ActivateDynamicTilesUnderUnitOnEnter(Defender, LandingTile);

                // The achievement counts only tiles actually travelled, not the range that was
                // asked for.
                if (Attacker && Attacker.Team == 0 && TilesPassedCount >= 8)
                {
                    SteamIntegration.instance.UnlockAchievement("ACH_LONG_KNOCKBACK");
                }
            }

            AnimationController.instance.RemoveFromImportantAnimationList(AnimationType.Knockback);
        }
    }



    // Only activates if the unit didnt stop by its own will in some location
    public void ActivateDynamicTilesUnderUnitOnEnter(Unit unit, Vector2Int Location)
    {
        // A death hole on a tile overrides everything else on it; only pit tiles are triggered in
        // that case.
        List<DynamicTile> entiretiles = BattleMapManager.instance.GetDynamicTilesOnTile(Location);

        // Only pit on the tile -> ignore all other tiles!

        bool TileIsAPit = false;

        foreach (DynamicTile tile in entiretiles)
        {
            if (tile.type == DynamicTileType.DeathHole)
            {
                TileIsAPit = true;
            }
        }

        if (TileIsAPit)
        {
            foreach (DynamicTile tile in entiretiles)
            {
                if (tile.type == DynamicTileType.DeathHole)
                {
                    BattleMapManager.instance.ActivateDynamicTileOnUnit(unit, tile, ActivationOccasion.EnterTile);
                }
            }
        }
        else
        {
            foreach (DynamicTile tile in entiretiles)
            {
                BattleMapManager.instance.ActivateDynamicTileOnUnit(unit, tile, ActivationOccasion.EnterTile);
            }
        }
    }




    // Walls are unwalkable and then also warning tiles for some special cases
    // Units are not considered somehow
    public bool DoesThisTileHaveWallInIt(Vector2 Cell, bool IncludeLOSBlockingNonWalls = false) // This function is called even outside the grid, a better way of handling this?
    {
        bool ItsAWallOrWarning = false;

        // WALL CHECK
        if (BattleMapManager.instance.DoesThisTileHaveWalls(Cell, IncludeLOSBlockingNonWalls))
        {
            ItsAWallOrWarning = true;
        }


        return ItsAWallOrWarning;
    }

    /// <summary>
    /// The input is already integer, so the rounding has no effect.
    /// </summary>
    public bool DoesThisTileHaveWallInIt(Vector2Int Cell, bool IncludeLOSBlockingNonWalls = false) // This function is called even outside the grid, a better way of handling this?
    {
        bool ItsAWallOrWarning = false;

        // WALL CHECK
        if (BattleMapManager.instance.DoesThisTileHaveWalls(Vector2Int.RoundToInt(Cell), IncludeLOSBlockingNonWalls))
        {
            ItsAWallOrWarning = true;
        }

        return ItsAWallOrWarning;
    }

    // Called from the debugmanager
    public void Debug_PrintUnits()
    {
        Debug.Log("Alive units: ");

        foreach (Unit unit in AliveUnitsInGame)
        {
            if(unit == null)
            {
                foreach (Unit unitn in AliveUnitsInGame)
                {
                    string s = "";
                    if(unitn == null)
                    {
                        s += "null";
                    }
                    else
                    {
                        s += unitn.CharacterDetails.CharName;
                    }

                    Debug.Log(s);
                }
                Debug.LogError("FOUND NULL UNIT");
                continue;
            }

            Debug.Log(unit.CharacterDetails.CharName);
        }

        Debug.Log("Dead units: ");

        foreach (Unit unit in DeadUnitsInGame)
        {
            if(unit == null)
            {
                foreach (Unit unitn in DeadUnitsInGame)
                {
                    string s = "";
                    if(unitn == null)
                    {
                        s += "null";
                    }
                    else
                    {
                        s += unitn.CharacterDetails.CharName;
                    }

                    Debug.Log(s);
                }
                Debug.LogError("FOUND NULL DEAD UNIT");
                continue;
            }

            Debug.Log(unit.CharacterDetails.CharName);
        }
    }
    // Checks if a unit is considered alive for a position
    public Unit DoesThisTileHaveAliveUnitInIt(Vector2 Cell) // This function is called even outside the grid, a better way of handling this?
    {
        return DoesThisTileHaveAliveUnitInIt(Vector2Int.RoundToInt(Cell));
    }
    public Unit DoesThisTileHaveAliveUnitInIt(Vector2Int Cell) // This function is called even outside the grid, a better way of handling this?
    {
        Unit TileUnit = null;
        int unithitsnumber = 0;

        // Only the first matching unit is returned; the loop breaks at the first hit, so
        // unithitsnumber never goes above 1.
        foreach (Unit unit in AliveUnitsInGame)
        {
            if (Vector2Int.RoundToInt(unit.transform.position) == Cell)
            {
                unithitsnumber++;
                TileUnit = unit;
                break;
            }
        }

        if (unithitsnumber > 1)
        {
            Debug.LogWarning("!!! Two units on same tile !!!: " + Cell);
        }

        return TileUnit;
    }

    // Checks if a unit is considered dead for a position
    public Unit DoesThisTileHaveCorpseInIt(Vector2Int Cell) // This function is called even outside the grid, a better way of handling this?
    {
        Unit TileUnit = null; ;

        foreach (Unit unit in DeadUnitsInGame)
        {
            if (Vector2Int.RoundToInt(unit.transform.position) == Cell)
            {
                TileUnit = unit;
                break;
            }
        }

        return TileUnit;
    }

    // For aoe effects
    public List<Unit> GetAllTargetsWithinSquare(Vector2Int Location, int Range)
    {
        // The square includes the centre tile, so a unit standing at Location is in the result.
        List<Unit> targets = new List<Unit>();

        for (int i = 0 - Range; i <= Range; i++)
        {
            for (int j = 0 - Range; j <= Range; j++)
            {
                Unit target = DoesThisTileHaveAliveUnitInIt(Location + new Vector2Int(i, j));

                if (target != null)
                {
                    targets.Add(target);
                }
            }
        }

        return targets;
    }

    /// <summary>
    /// A Team of -1 counts the 8 neighbours of every team; the unit's own tile is always skipped.
    /// </summary>
    public int HowManyUnitsFromTeamAreAroundUnit(Unit unit, int Team, Unit IgnoreThisUnit = null) // If Team = -1 then it counts all teams including the units own
    {
        int Range = 1;

        int unitcount = 0;

        bool RestrictingTeam = true;
        if (Team == -1)
        {
            RestrictingTeam = false;
        }


        Vector2Int UnitLocation = Vector2Int.RoundToInt(unit.transform.position);
        for (int i = 0 - Range; i <= Range; i++)
        {
            for (int j = 0 - Range; j <= Range; j++)
            {
                if (i == 0 && j == 0) continue;

                Unit targetnearby = DoesThisTileHaveAliveUnitInIt(UnitLocation + new Vector2Int(i, j));

                if (targetnearby != null && targetnearby != IgnoreThisUnit)
                {
                    if (!RestrictingTeam || (RestrictingTeam && targetnearby.Team == Team))
                    {
                        unitcount++;
                    }
                }
            }
        }

        return unitcount;
    }

    public bool IsUnitNextToObject(Unit unit)
    {
        int Range = 1;

        Vector2Int UnitLocation = Vector2Int.RoundToInt(unit.transform.position);
        for (int i = 0 - Range; i <= Range; i++)
        {
            for (int j = 0 - Range; j <= Range; j++)
            {
                if (i == 0 && j == 0) continue;

                Unit neighbour = DoesThisTileHaveAliveUnitInIt(UnitLocation + new Vector2Int(i, j));

                if (neighbour != null && neighbour.Object)
                {
                    return true;
                }
            }
        }

        return false;
    }

    public bool IsUnitNextToWall(Unit unit)
    {
        int Range = 1;

        Vector2Int UnitLocation = Vector2Int.RoundToInt(unit.transform.position);
        for (int i = 0 - Range; i <= Range; i++)
        {
            for (int j = 0 - Range; j <= Range; j++)
            {
                if (i == 0 && j == 0) continue;

                if (BattleMapManager.instance.DoesThisTileHaveWalls(UnitLocation + new Vector2Int(i, j)))
                {
                    return true;
                }
            }
        }

        return false;
    }

    public int HowManyAliveUnitsInTeam(int team)
    {
        int aliveunits = 0;

        // Null entries and dead units in the team list are not counted.
        foreach (Unit unit in ListOfTeams[team])
        {
            if (unit != null && !unit.Dead)
            {
                aliveunits += 1;
            }
        }

        return aliveunits;
    }



    // Automatically picks the right system
    public void HighlightTargetingAroundUnit(Unit unit, Skill skill, bool SecondaryTargetingMode = false, bool PreviewMode = false)
    {
        // IT FIRST GETS ALL TILES, AND THEN MOST UNITS !!!

        // We start by highlighting the positions of all things that would be targeted, and then we check the only ones that have a unit it

        // Highlight everything and then remove, rather than be picky here

        Vector2Int UnitLocation = Vector2Int.RoundToInt(unit.transform.position);
        List<Vector2Int> TilesToHighlight = new List<Vector2Int>();
        List<Vector2Int> ExclusionTiles = new List<Vector2Int>();
        List<Vector2Int> CosmeticTilesToHighlight = new List<Vector2Int>();
        List<Unit> AllUnitsWithinHighlightedTiles = new List<Unit>(); // Only Unit to be effected!




        // Local functions outside anything, used for each case below if necessary

        void ProcessThisCellForHighlighting(int x, int y)
        {
            Vector2Int CurrentCell = UnitLocation + new Vector2Int(x, y);

            // WALL AND OBSTACLE CHECK
            if (BattleMapManager.instance.DoesThisTileHaveWalls(CurrentCell))
            {
                return; // Not throughfareable
            }

            TilesToHighlight.Add(CurrentCell);
        }

        // The centre cell always counts as targetable. Other excluded cells are painted as
        // excluded, unless a line-of-sight blocker stands there, in which case they are dropped.
        void ProcessThisCellForExclusion(int x, int y)
        {
            if (x == 0 && y == 0)
            {
                ProcessThisCellForHighlighting(x, y); // Exclusion of 0 would be just targeting normally
                return;
            }

            Vector2Int CurrentCell = UnitLocation + new Vector2Int(x, y);

            // WALL AND OBSTACLE CHECK
            if (!BattleMapManager.instance.DoesThisTileHaveWalls(CurrentCell, true))
            {
                ExclusionTiles.Add(CurrentCell);
                CosmeticTilesToHighlight.Add(CurrentCell);
            }
        }

        void GetAliveUnitsOnHighlightedTiles()
        {
            foreach (Unit aliveunit in AliveUnitsInGame) // ONLY GETS ONE UNIT PER TILE!
            {
                if (TilesToHighlight.Contains(Vector2Int.RoundToInt(aliveunit.transform.position)))
                {
                    AllUnitsWithinHighlightedTiles.Add(aliveunit);
                }
            }
        }

        // We only highlight when there is no unit and recall a function for it
        void GetDeadUnitsOnFreeHighlightedTiles(bool ExcludeUnresurrectable, bool IgnoreObstaclesOnTopOfCorpses)
        {
            foreach (Unit deadunit in DeadUnitsInGame) // Only gets ONE unit per tile
            {
                if (ExcludeUnresurrectable && deadunit.CannotBeResurrected)
                {
                    continue; // Some abilities only target corpses with the CanResurrect feature
                }

                if (deadunit.CannotBeTargetedAsDead)
                {
                    continue; // Some abilities only target corpses with the CanResurrect feature
                }

                if (!TilesToHighlight.Contains(Vector2Int.RoundToInt(deadunit.transform.position)))
                {
                    continue;
                }

                if (!IgnoreObstaclesOnTopOfCorpses)
                {
                    if (DoesThisTileHaveAliveUnitInIt(deadunit.transform.position) || DoesThisTileHaveWallInIt(deadunit.transform.position))
                    {
                        continue; // There is an obstacle on the way!
                    }
                }
                AllUnitsWithinHighlightedTiles.Add(deadunit);
            }
        }


        // If selfcast, down the bottom!

        TargetingType targetingtype = skill.targetingtype;
        HighlightUnits highlightType = skill.highlightingtype;

        if (SecondaryTargetingMode)
        {
            highlightType = skill.secondaryhighlightingtype;
            targetingtype = skill.secondarytargetingtype;
        }

        // The "from target" variants use the same shape as their base type around the unit passed
        // in.
        if (targetingtype == TargetingType.SquareFromTarget)
        {
            targetingtype = TargetingType.Square;
        }

        if (targetingtype == TargetingType.StarFromTarget)
        {
            targetingtype = TargetingType.Star;
        }

        if (targetingtype == TargetingType.DirectLineFromTarget)
        {
            targetingtype = TargetingType.DirectLine;
        }

        int Range = skill.Range;

        // Only ranged skills gain the extra 2 range; melee skills with range 1 keep it.
        if (Range > 1)
        {
            if (unit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.PlusRangeTwo))
            {
                Range += 2;
            }
        }





        
        bool DealDamageToSelfOnCast = true;
        // For damage towards self: damage on cast is by default, unless not desired -> for example for targeting around another unit
        bool DamageVisualizationOnCast = true;


        /// Situational self targeting!
            
        bool ForcedHighlightTargetingWhenSelfIsOnSkillCast = false;
        // If mouse over unit, only casternow doeas dmag

        if (PreviewMode && highlightType == HighlightUnits.Self && Range == 0 && skill.AOERange > 0) // If instant cast and the highlighting is only on self: e.g Conversion self heal, second form of kit...
        {
            Range = skill.AOERange;
            highlightType = HighlightUnits.All; // Only if the targeting is instant skill cast does it include the self!

            ForcedHighlightTargetingWhenSelfIsOnSkillCast = true;
            DealDamageToSelfOnCast = false;
        }

        // If manually casting on self, the highlight halves right there!!

        // ALSO: Scenario where AOE is around self, but it's untyped just for purposes like grab!!

        /// Situational self targeting!

        int ExclusionRange = Mathf.Clamp(skill.ExclusionRange, 0, Range - 1);


        switch (targetingtype)
        {
            case TargetingType.Square:

                for (int x = 0 - Range; x <= Range; x++)
                {
                    for (int y = 0 - Range; y <= Range; y++)
                    {
                        if (skill.RequiresLineOfSight)
                        {
                            // In-arena cells inside the exclusion square are excluded without a
                            // line-of-sight test; every other cell must pass line of sight.
                            if (ExclusionRange > 0 && Mathf.Abs(x) <= ExclusionRange && Mathf.Abs(y) <= ExclusionRange && BattleMapManager.instance.IsThisCellWithinTheArena(UnitLocation + new Vector2Int(x, y)))
                            {
                                ProcessThisCellForExclusion(x, y); // Excludes it unless it has line of sight
                            }
                            else
                            {
                                AddToListAllNewCellsNotBlockedByLineOfSight(ref TilesToHighlight, UnitLocation, UnitLocation + new Vector2Int(x, y));
                            }
                        }
                        else if(BattleMapManager.instance.IsThisCellWithinTheArena(UnitLocation + new Vector2Int(x, y)))
                        {
                            if (ExclusionRange > 0 && Mathf.Abs(x) <= ExclusionRange && Mathf.Abs(y) <= ExclusionRange)
                            {
                                ProcessThisCellForExclusion(x, y);
                            }
                            else
                            {
                                // Not LOS
                                ProcessThisCellForHighlighting(x, y);
                            }
                        }
                        
                    }
                }

                break;

            


            case TargetingType.DirectLine:
                for (int x = 0 - Range; x <= Range; x++)
                {
                    for (int y = 0 - Range; y <= Range; y++)
                    {
                        // Only the horizontal and vertical lines through the unit.
                        if (x == 0 || y == 0)
                        {
                            if (skill.RequiresLineOfSight)
                            {
                                if (ExclusionRange > 0 && Mathf.Abs(x) <= ExclusionRange && Mathf.Abs(y) <= ExclusionRange && BattleMapManager.instance.IsThisCellWithinTheArena(UnitLocation + new Vector2Int(x, y)))
                                {
                                    ProcessThisCellForExclusion(x, y);
                                }
                                else
                                {
                                    AddToListAllNewCellsNotBlockedByLineOfSight(ref TilesToHighlight, UnitLocation, UnitLocation + new Vector2Int(x, y));
                                }
                            }
                            else if(BattleMapManager.instance.IsThisCellWithinTheArena(UnitLocation + new Vector2Int(x, y)))
                            {
                                if (ExclusionRange > 0 && Mathf.Abs(x) <= ExclusionRange && Mathf.Abs(y) <= ExclusionRange)
                                {
                                    ProcessThisCellForExclusion(x, y);
                                }
                                else
                                {
                                    ProcessThisCellForHighlighting(x, y);
                                }
                            }
                        }
                    }
                }

                break;


            case TargetingType.Star:
                for (int x = 0 - Range; x <= Range; x++)
                {
                    for (int y = 0 - Range; y <= Range; y++)
                    {
                        // The lines and both diagonals through the unit.
                        if (x == 0 || y == 0 || Mathf.Abs(x) == Mathf.Abs(y))
                        {
                            if (skill.RequiresLineOfSight)
                            {
                                if (ExclusionRange > 0 && Mathf.Abs(x) <= ExclusionRange && Mathf.Abs(y) <= ExclusionRange && BattleMapManager.instance.IsThisCellWithinTheArena(UnitLocation + new Vector2Int(x, y)))
                                {
                                    ProcessThisCellForExclusion(x, y);
                                }
                                else
                                {
                                    AddToListAllNewCellsNotBlockedByLineOfSight(ref TilesToHighlight, UnitLocation, UnitLocation + new Vector2Int(x, y));
                                }
                            }
                            else if(BattleMapManager.instance.IsThisCellWithinTheArena(UnitLocation + new Vector2Int(x, y)))
                            {
                                if (ExclusionRange > 0 && Mathf.Abs(x) <= ExclusionRange && Mathf.Abs(y) <= ExclusionRange)
                                {
                                    ProcessThisCellForExclusion(x, y);
                                }
                                else
                                {
                                    ProcessThisCellForHighlighting(x, y);
                                }
                            }
                        }
                    }
                }

                break;
        }

        
        // Checking for skill restrictions that only affect which tiles are highlighted

        bool OnlyTileType = (skill.ExtraTargetingRules.Contains(SpecialTargetingRules.BloodOnly));
        bool OnlySpecificDynamicTile = (skill.ExtraTargetingRules.Contains(SpecialTargetingRules.SpecificDTileOnly));
        bool DTilesOnlyNotPit = (skill.ExtraTargetingRules.Contains(SpecialTargetingRules.DTilesOnlyNotPit));
        bool NoPitsInDTileTypes = (skill.ExtraTargetingRules.Contains(SpecialTargetingRules.CantTargetPits));


        

        
        if (OnlyTileType)
        {
            List<Vector2Int> RemovalList = new List<Vector2Int>();
            foreach (Vector2Int location in TilesToHighlight)
            {
                if (!BattleMapManager.instance.IsThereDynamicTileOfTypeOnTile(location, DynamicTileType.Blood))
                {
                    RemovalList.Add(location);
                }
            }
            foreach (Vector2Int location in RemovalList)
            {
                TilesToHighlight.Remove(location);
            }

            // This tests skill.highlightingtype, not the secondary type, even in secondary
            // targeting mode.
            if (skill.highlightingtype == HighlightUnits.AllSquaresNotCaster || skill.highlightingtype == HighlightUnits.AllNonUnitSquares)
            {
                // No point targeting the tile the caster is standing on
                TilesToHighlight.Remove(UnitLocation);

                // And then if there is a different unit standing on that tile, the lower code removes it
            }
        }

        if (OnlySpecificDynamicTile)
        {
            List<Vector2Int> removedtiles = new List<Vector2Int>();
            foreach (Vector2Int location in TilesToHighlight)
            {
                if (!BattleMapManager.instance.IsThereDynamicTileOfTypeOnTile(location, skill.SpawnThisTile))
                {
                    removedtiles.Add(location);
                }
            }
            foreach (Vector2Int location in removedtiles)
            {
                TilesToHighlight.Remove(location);
            }

            if (skill.highlightingtype == HighlightUnits.AllSquaresNotCaster || skill.highlightingtype == HighlightUnits.AllNonUnitSquares)
            {
                // No point targeting the tile the caster is standing on
                TilesToHighlight.Remove(UnitLocation);

                // And then if there is a different unit standing on that tile, the lower code removes it
            }
        }

        // Not pit
        if (DTilesOnlyNotPit)
        {
            List<Vector2Int> removedtiles = new List<Vector2Int>();
            
            foreach (Vector2Int location in TilesToHighlight)
            {
                List<DynamicTile> alldtiles = BattleMapManager.instance.GetDynamicTilesOnTile(location);
                
                // Tiles with no dynamic tile are dropped, and so are tiles whose only dynamic tile
                // is a pit; a pit together with anything else stays.
                if (alldtiles.Count == 0)
                {
                    removedtiles.Add(location);
                    continue;
                }
                else if(alldtiles.Count == 1)
                {
                    if (alldtiles[0].type == DynamicTileType.DeathHole)
                    {
                        removedtiles.Add(location);
                        continue;
                    }
                }
            }
            foreach (Vector2Int location in removedtiles)
            {
                TilesToHighlight.Remove(location);
            }

            if (skill.highlightingtype == HighlightUnits.AllSquaresNotCaster || skill.highlightingtype == HighlightUnits.AllNonUnitSquares)
            {
                // No point targeting the tile the caster is standing on
                TilesToHighlight.Remove(UnitLocation);

                // And then if there is a different unit standing on that tile, the lower code removes it
            }
        }

        if (NoPitsInDTileTypes)
        {
            List<Vector2Int> RemovalList = new List<Vector2Int>();
            foreach (Vector2Int location in TilesToHighlight)
            {
                if (BattleMapManager.instance.IsThereDynamicTileOfTypeOnTile(location, DynamicTileType.DeathHole))
                {
                    RemovalList.Add(location);
                }
            }

            foreach (Vector2Int location in RemovalList)
            {
                TilesToHighlight.Remove(location);
            }
        }






        List<(Unit, bool, bool)> HighlightInfo = new List<(Unit, bool, bool)>();

        // More than 200 tiles is beyond a plausible targeting area, so only a warning is logged.
        if (TilesToHighlight.Count > 200)
        {
            Debug.LogWarning("!!! TOO MANY TILES TO HIGHLIGHT !!! Check code");
        }

        bool ResurrectTarget = (skill.SpecialInteractions.Contains(SkillSpecialInteraction.ResurrectTarget));
        bool CanTargetDeadUnitsBelowObstacles = (skill.ExtraTargetingRules.Contains(SpecialTargetingRules.CanTargetUnderObstacles));



        // A caster standing in thick smoke gets no tiles at all, only a marker on its own cell.
        if (skill.RequiresLineOfSight) // If targeting requires line of sight, thick smoke counts as obstacle for the units as well
        {
            if (BattleMapManager.instance.IsThereDynamicTileOfTypeOnTile(UnitLocation, DynamicTileType.ThickSmoke))
            {
                TilesToHighlight.Clear();
                CosmeticTilesToHighlight.Clear();
                ExclusionTiles.Clear();

                UnitTargetingVisualizer.instance.AddCosmeticTileFor_StuckInFog(UnitLocation);
            }
        }



        if (highlightType == HighlightUnits.AllOnlyDead || highlightType == HighlightUnits.FriendlyOnlyDead || highlightType == HighlightUnits.EnemiesOnlyDead)
        {
            GetDeadUnitsOnFreeHighlightedTiles(ResurrectTarget, CanTargetDeadUnitsBelowObstacles);
        }
        else
        {
            GetAliveUnitsOnHighlightedTiles();
        }

        // Filtering out units that are not allowed:

        if (skill.ExtraTargetingRules.Contains(SpecialTargetingRules.SummonedOnly))
        {
            List<Unit> RemovalList = new List<Unit>();
            foreach (Unit candidate in AllUnitsWithinHighlightedTiles)
            {
                if (!candidate.Summoned)
                {
                    RemovalList.Add(candidate);
                }
            }

            foreach (Unit candidate in RemovalList)
            {
                AllUnitsWithinHighlightedTiles.Remove(candidate);
            }
        }

        if (skill.ExtraTargetingRules.Contains(SpecialTargetingRules.CantTargetBoss))
        {
            List<Unit> RemovalList = new List<Unit>();
            foreach (Unit candidate in AllUnitsWithinHighlightedTiles)
            {
                if (candidate.CharacterDetails.Boss)
                {
                    RemovalList.Add(candidate);
                }
            }

            foreach (Unit candidate in RemovalList)
            {
                AllUnitsWithinHighlightedTiles.Remove(candidate);
            }
        }

        if (skill.ExtraTargetingRules.Contains(SpecialTargetingRules.CantTargetObject))
        {
            List<Unit> RemovalList = new List<Unit>();
            foreach (Unit candidate in AllUnitsWithinHighlightedTiles)
            {
                if (candidate.CharacterDetails.Object)
                {
                    RemovalList.Add(candidate);
                }
            }

            foreach (Unit candidate in RemovalList)
            {
                AllUnitsWithinHighlightedTiles.Remove(candidate);
            }
        }

        if (skill.ExtraTargetingRules.Contains(SpecialTargetingRules.TargetOnlyUnder20PercentHP))
        {
            List<Unit> RemovalList = new List<Unit>();
            foreach (Unit candidate in AllUnitsWithinHighlightedTiles)
            {
                if (candidate.GetCurrentHPPercentage() >= 0.2f)
                {
                    RemovalList.Add(candidate);
                }
            }

            foreach (Unit candidate in RemovalList)
            {
                AllUnitsWithinHighlightedTiles.Remove(candidate);
            }
        }

        // Deciding which units should be impacted or not by the skill
        foreach (Unit unitwithinaoe in AllUnitsWithinHighlightedTiles)
        {
            switch (highlightType)
            {
                case HighlightUnits.All:
                    if (unit.Team != unitwithinaoe.Team)
                    {
                        if (unitwithinaoe.IsThisUnitTargetable())
                        {
                            HighlightInfo.Add((unitwithinaoe, DealDamageToSelfOnCast, DamageVisualizationOnCast));
                        }
                    }
                    else if (unitwithinaoe == unit || unitwithinaoe.IsThisUnitTargetable(true))
                    {
                        // DealDamageToSelfOnCast is not a cosmetic check here, as damaging units is in this list in another part of the function SKILLCONTROLLER
                        HighlightInfo.Add((unitwithinaoe, DealDamageToSelfOnCast, DamageVisualizationOnCast));
                    }
                    break;

                case HighlightUnits.Enemies:
                    if (unit.Team != unitwithinaoe.Team)
                    {
                        if (unitwithinaoe.IsThisUnitTargetable())
                        {
                            HighlightInfo.Add((unitwithinaoe, DealDamageToSelfOnCast, DamageVisualizationOnCast));
                        }
                    }
                    break;

                case HighlightUnits.Friendly:
                    // The caster always qualifies as friendly; other allies must pass the
                    // targetable check as allies.
                    if (unitwithinaoe == unit || unit.Team == unitwithinaoe.Team && unitwithinaoe.IsThisUnitTargetable(true))
                    {
                        // Can't target alleys that are section under sections -> not alive! Only enemies.
                        HighlightInfo.Add((unitwithinaoe, DealDamageToSelfOnCast, DamageVisualizationOnCast));
                    }
                    break;

                case HighlightUnits.Objects:
                    if(unitwithinaoe.Object && !unitwithinaoe.Dead)
                    {
                        HighlightInfo.Add((unitwithinaoe, DealDamageToSelfOnCast, DamageVisualizationOnCast));
                    }
                    break;

                case HighlightUnits.FriendlyNotSelf:
                    if (unit.Team == unitwithinaoe.Team && unit != unitwithinaoe && unitwithinaoe.IsThisUnitTargetable(true))
                    {
                        HighlightInfo.Add((unitwithinaoe, DealDamageToSelfOnCast, DamageVisualizationOnCast));
                    }
                    break;

                case HighlightUnits.Self:
                    HighlightInfo.Add((unit, DealDamageToSelfOnCast, DamageVisualizationOnCast));
                    break;


                case HighlightUnits.EnemiesIncludingStealthed: // Also includes the potentially stealthed or missing enemies
                    if (unit.Team != unitwithinaoe.Team && unitwithinaoe.IsThisUnitTargetable(false, true))
                    {
                        HighlightInfo.Add((unitwithinaoe, DealDamageToSelfOnCast, DamageVisualizationOnCast));
                    }
                    break;

                case HighlightUnits.AllButSelf:
                    if (unit != unitwithinaoe)
                    {
                        if (unit.Team != unitwithinaoe.Team)
                        {
                            if (unitwithinaoe.IsThisUnitTargetable())
                            {
                                HighlightInfo.Add((unitwithinaoe, DealDamageToSelfOnCast, DamageVisualizationOnCast));
                            }
                        }
                        else if (unitwithinaoe.IsThisUnitTargetable(true))
                        {
                            HighlightInfo.Add((unitwithinaoe, DealDamageToSelfOnCast, DamageVisualizationOnCast));
                        }
                    }
                    break;

                // All units that are dead, can also be technically targeted as alive
                case HighlightUnits.EnemiesOnlyDead:
                    if (unit.Team != unitwithinaoe.Team && unitwithinaoe.Dead && unitwithinaoe.IsThisUnitTargetable(false, false, true))
                    {
                        HighlightInfo.Add((unitwithinaoe, DealDamageToSelfOnCast, DamageVisualizationOnCast));
                    }
                    break;

                case HighlightUnits.FriendlyOnlyDead:
                    if (unit.Team == unitwithinaoe.Team && unitwithinaoe.Dead && unitwithinaoe.IsThisUnitTargetable(true, false, true))
                    {
                        HighlightInfo.Add((unitwithinaoe, DealDamageToSelfOnCast, DamageVisualizationOnCast));
                    }
                    break;

                case HighlightUnits.AllOnlyDead:
                    if (unitwithinaoe.Dead && unitwithinaoe.IsThisUnitTargetable(false, false, true))
                    {
                        HighlightInfo.Add((unitwithinaoe, DealDamageToSelfOnCast, DamageVisualizationOnCast));
                    }
                    break;


                // These types target empty squares, so each tile with a living targetable unit is
                // taken out; the caster's own tile is drawn as cosmetic only.
                case HighlightUnits.AllNonUnitSquares:
                    if (!unitwithinaoe.Dead && unitwithinaoe.IsThisUnitTargetable(false, true))
                    {
                        TilesToHighlight.Remove(new Vector2Int(Mathf.RoundToInt(unitwithinaoe.transform.position.x), Mathf.RoundToInt(unitwithinaoe.transform.position.y)));
                        if (unitwithinaoe == unit)
                        {
                            CosmeticTilesToHighlight.Add(new Vector2Int(Mathf.RoundToInt(unitwithinaoe.transform.position.x), Mathf.RoundToInt(unitwithinaoe.transform.position.y)));
                        }
                    }
                    break;

                case HighlightUnits.AllSquaresNotCaster:
                    if (unitwithinaoe == TurnHandler.instance.UnitWithTurn)
                    {
                        TilesToHighlight.Remove(new Vector2Int(Mathf.RoundToInt(unitwithinaoe.transform.position.x), Mathf.RoundToInt(unitwithinaoe.transform.position.y)));
                        CosmeticTilesToHighlight.Add(new Vector2Int(Mathf.RoundToInt(unitwithinaoe.transform.position.x), Mathf.RoundToInt(unitwithinaoe.transform.position.y)));
                    }
                    break;
            }
        }

        // Only the caster is kept, as a damage entry with no estimate shown.
        if (skill.ExtraTargetingRules.Contains(SpecialTargetingRules.ExcludeDamageEstimationOnSelf))
        {
            HighlightInfo.Clear();
            HighlightInfo.Add((unit, true, false));
        }

        // interesting scenario: Retribution against Charm: should be able to recognize the real target of the charm and apply the damage
        // no more damage values appear

        if (skill.SpecialInteractions.Contains(SkillSpecialInteraction.DamageToAllUnitsOnTileType)) // Also adds all units on tile for damaging purposes
        {
            List<DynamicTile> AllTilesOfTargetedType = BattleMapManager.instance.GetAllTilesOfType(skill.SpawnThisTile);
            foreach (DynamicTile tile in AllTilesOfTargetedType)
            {
                Unit TileUnit = DoesThisTileHaveAliveUnitInIt(tile.Location);

                // Added to highlighting info because it is important for the skill
                if (TileUnit)
                {
                    HighlightInfo.Add((TileUnit, false, true));
                }
            }
        }

        if (skill.ID == -100005 && TilesToHighlight.Count > 0) // Special skill for shoota that damages the caster
        {
            HighlightInfo.Add((unit, false, true));
        }

        // a bit convulted code for this specific scenario, right! -> if Selfcast ai special skill that adds extra instant cast for self healing and has range > 0, instead of rage assets AOE!
        if (PreviewMode)
        {
            AllUnitsWithinHighlightedTiles.Clear();

            if (ForcedHighlightTargetingWhenSelfIsOnSkillCast)
            {
                // The caster's normal entry, which had damage turned off, is replaced by one that
                // is damaged but has no damage estimate shown.
                HighlightInfo.Remove((unit, DealDamageToSelfOnCast, DamageVisualizationOnCast));
                // In case the caster already belongs to the above targeting, we substitude it for the other type because we need to handle it manually due to AOE Change!
                HighlightInfo.Add((unit, true, false));

                // The caster itself wont deal damage, this is NOT a cosmetic check
            }
        }

        // Telekinesis exception: needs to prepare BOTH caster and target before opening the secondary targeting!
        if (skill.SpecialInteractions.Contains(SkillSpecialInteraction.Telekinesis) || skill.SpecialInteractions.Contains(SkillSpecialInteraction.ArcaneKnockback))
        {
            // Telekinesis and arcane knockback need the caster and the target prepared before
            // secondary targeting, so the visualizer is told to expect one more target.
            UnitTargetingVisualizer.instance.DoubleTargeting += 1; // Hack to do the caster AND the target
        }

        // Telekinesis exception ends


        // HERE THE HIGHLIGHT HAPPENS!

        if (highlightType == HighlightUnits.AllNonUnitSquares || highlightType == HighlightUnits.AllSquares || highlightType == HighlightUnits.AllSquaresNotCaster)
        {
            UnitTargetingVisualizer.instance.TargetSquares(TilesToHighlight, true);
            if (HighlightInfo.Count > 0)
            {
                UnitTargetingVisualizer.instance.HighlightUnitTargets(HighlightInfo);
            }
        }
        else
        {
            UnitTargetingVisualizer.instance.TargetSquares(TilesToHighlight);
            UnitTargetingVisualizer.instance.HighlightUnitTargets(HighlightInfo);
        }



        if (ExclusionTiles.Count > 0)
        {
            UnitTargetingVisualizer.instance.PaintExclusionSquares(ExclusionTiles);
        }

        if (CosmeticTilesToHighlight.Count > 0)
        {
            UnitTargetingVisualizer.instance.AddCosmeticTargetedSquares(CosmeticTilesToHighlight);
        }



        // AOE VISUALIZATION

        if (skill.ShowAOE == AoEVisualization.MatchAOERange
            || skill.ShowAOE == AoEVisualization.MatchAOERange_OnCaster
            || skill.ShowAOE == AoEVisualization.MatchSpecialEffectStrength_NOTINUSE
            || skill.ShowAOE == AoEVisualization.One_NOTINUSE)
        {
            // Skill Controllers calculates damage to everyone and Targeting Visualizer paints!

            // Damage is the same for all targets for now

            bool DamageToAllUnits = false;
            bool ExcludeCenterTile = false;

            if (skill.SpecialInteractions.Contains(SkillSpecialInteraction.AoEDamage) || skill.SpecialInteractions.Contains(SkillSpecialInteraction.DamageUnitInFreelySelectedTile))
            {
                DamageToAllUnits = true;
            }
            else if (skill.SpecialInteractions.Contains(SkillSpecialInteraction.AoEDamage_IgnoreCenter))
            {
                DamageToAllUnits = true;
                ExcludeCenterTile = true;
            }

            switch (skill.ShowAOE)
            {
                case AoEVisualization.MatchAOERange: UnitTargetingVisualizer.instance.ToggleAoEVisualizer(skill.AOERange, DamageToAllUnits, ExcludeCenterTile); break;

                case AoEVisualization.MatchAOERange_OnCaster: UnitTargetingVisualizer.instance.ToggleAoEVisualizerOnUnit(skill.AOERange, DamageToAllUnits, ExcludeCenterTile, unit); break;

                case AoEVisualization.MatchSpecialEffectStrength_NOTINUSE: UnitTargetingVisualizer.instance.ToggleAoEVisualizer(skill.SpecialEffectStrength, DamageToAllUnits, ExcludeCenterTile); break;

                case AoEVisualization.One_NOTINUSE: UnitTargetingVisualizer.instance.ToggleAoEVisualizer(1, DamageToAllUnits, ExcludeCenterTile); break;
            }
        }
    }


    public void MakeAdjustmentsForPermanentUnitOutlines(bool toggle)
    {
        foreach (List<Unit> units in ListOfTeams)
        {
            foreach (Unit unit in units)
            {
                if (toggle)
                {
                    unit.AdjustShaderOutline(0.6f);
                    unit.AdjustUnitOutlineColor();
                }
                else
                {
                    unit.AdjustShaderOutline(0);
                    unit.SetUnitOutlineColorToDefault();
                }
            }
        }
    }

    public void DebugClearTargetingHighlights()
    {
        UnitTargetingVisualizer.instance.ClearTargeting();
    }

    public void DebugDistanceBetweenUnits(Unit A, Unit B)
    {
        Debug.Log(Vector2.Distance(A.transform.position, B.transform.position));
    }

    public void DebugLineOfSight(Vector2 SpotA, Vector2 SpotB)
    {
        List<Vector2Int> AllowedTiles = new List<Vector2Int>();

        AddToListAllNewCellsNotBlockedByLineOfSight(ref AllowedTiles, Vector2Int.RoundToInt(SpotA), Vector2Int.RoundToInt(SpotB));

        UnitTargetingVisualizer.instance.TargetSquares(AllowedTiles);
    }

    // Only calculates the cells that are reachable by line of sight and not blocked by obstacles
        // Comes in pairs PER line, but also PASSES DIAGONALS < !!!
    void AddToListAllNewCellsNotBlockedByLineOfSight(ref List<Vector2Int> list, Vector2Int CellA, Vector2Int CellB)
    {
        // Method: raycast in triple lines between the AOE center and the checked cell

        int straightLinesToCheck = 2;
        int passThroughChecksToConfirm = 1; // Basically how many cells should confirm 'visibility' in order to proceed
        int succesfulLinesChecks = 0;



        Vector2Int InitialCellA = CellA; // For DynamicTiles only inlfuencing the start cell
        Vector2Int InitialCellB = CellB; // For DynamicTiles only inlfuencing the final cell

        // Both ends are swapped so the first line always runs upward; InitialCellA and
        // InitialCellB keep the caller's real start and end for the smoke and wall tests.
        if (CellA.y > CellB.y)
        {
            // Normalizing thme to check upwards!
            Vector2Int Temp = CellB;
            CellB = CellA;
            CellA = Temp;
        }

        // Line 1:
        // from corner A to corner B

        // Line 2
        // from corner B to corner A


        // Also calculates the diagonals even if not burning so the player can also see if there is smoke between diagonals!
        for (int LineNumber = 0; LineNumber < straightLinesToCheck; LineNumber++)
        {
            // The second pass swaps the ends and walks back, so a line that is blocked one way
            // round can still succeed the other way.
            if (LineNumber == 1)
            {
                // Line backward
                Vector2Int Temp = CellB;
                CellB = CellA;
                CellA = Temp;
            }

            // --- START ---
            float lerpprogress = 0;
            float step = LineOfSightStepDistance;




            float FinalDist = Vector2.Distance(CellA, CellB);

            Vector2 Direction = ((Vector2)CellB - (Vector2)CellA).normalized;

            bool FinalStepReached = false;

            Vector2Int PreviousCell = new Vector2Int(999, 999);

            while (true)
            {
                // The probe walks from CellA along the unit direction; lerpprogress is a distance
                // in tiles, so a step of 0.1 over a 3-tile line samples about 30 points before
                // clamping to FinalDist.
                Vector2 LerpPosition = CellA + Vector2.LerpUnclamped(Vector2.zero, Direction, lerpprogress);
                Vector2Int CurrentCell = Vector2Int.RoundToInt(LerpPosition);

                // Distance of the sample's fractional part from a half-tile; near 0 means the
                // sample sits on a tile edge, near 0.5 means it is at a tile centre.
                float xDecimalDistanceFromOriginalPlace = Mathf.Abs(0.5f - (LerpPosition.x % 1));
                // distance between the real position and the +/-0.5 possibilities it could fall within

                float yDecimalDistanceFromOriginalPlace = Mathf.Abs(0.5f - (LerpPosition.y % 1));
                // distance between the real position and the +/-0.5 possibilities it could fall within

                float Decimalsum = xDecimalDistanceFromOriginalPlace + yDecimalDistanceFromOriginalPlace;

                // If close to where it lerped last check, make it lerp further -> prevents raycast jump on single tile for certain angles
                if (CurrentCell == PreviousCell)
                {
                    lerpprogress += step;

                    if (FinalStepReached)
                    {
                        break;
                    }
                    else
                    {
                        if (lerpprogress > FinalDist)
                        {
                            lerpprogress = FinalDist;
                            FinalStepReached = true;
                        }

                        continue;
                    }

                }
                // ------------

                // Final step of the scanning -> will always correspond to a different cell

                if (CurrentCell == CellB)
                {
                    if (DoesThisTileHaveWallInIt(CurrentCell, true))
                    {
                        return; // The point only counts if its throughfare
                    }

                    if (!BattleMapManager.instance.IsThisCellWithinTheArena(CurrentCell))
                    {
                        return; // Points cant count if its outside
                    }

                    succesfulLinesChecks++;


                    break;
                }
                else if (CurrentCell == InitialCellA)
                {
                    if (BattleMapManager.instance.IsThereDynamicTileOfTypeOnTile(CurrentCell, DynamicTileType.ThickSmoke)) // if the attacker itself is stuck in a smokely LOS, DOESNT TARGET AT ALL
                    {
                        return;
                    }
                }
                else if (CurrentCell == InitialCellB)
                {
                    if (DoesThisTileHaveWallInIt(CurrentCell, true))
                    {
                        return; // The point only counts if its throughfare
                    }
                }
                else if (Decimalsum >= LineOfSightEasingOnEdges) // Makes raycasts more permissive in these edge ranges
                {
                    if (DoesThisTileHaveWallInIt(CurrentCell, true))
                    {
                        // A wall mid-line only fails this line; the loop then tries the reversed
                        // line, and one success out of two is enough.
                        break; // The point only counts if its throughfare
                    }

                    if (!BattleMapManager.instance.IsThisCellWithinTheArena(CurrentCell))
                    {
                        return; // Points cant count if its outside
                    }

                    Unit LOSBlocker = DoesThisTileHaveAliveUnitInIt(CurrentCell);
                    if (LOSBlocker && !LOSBlocker.Dead)
                    {
                        // Alive units block sight mid-line, but CellA and CellB are handled by the
                        // branches above, so the caster and the target never block themselves.
                        break; // Going to block all movement, like dynamic tiles etc!
                    }

                    PreviousCell = CurrentCell;
                }


                lerpprogress += step;

                if (FinalStepReached)
                {
                    break;
                }
                else
                {
                    if (lerpprogress > FinalDist)
                    {
                        lerpprogress = FinalDist;
                        FinalStepReached = true;
                    }
                }


            }

            // Eventually, every passthrough corner that reaches THIS point would be considered LOS with the target

            if (succesfulLinesChecks >= passThroughChecksToConfirm)
            {
                list.Add(InitialCellB);
                return;
            }
        }
    }

    // Debug checking
    public bool Debug_IsThereLineOfSight(Vector2Int CellA, Vector2Int CellB)
    {
        List<Vector2Int> AllowedTiles = new List<Vector2Int>();
        AddToListAllNewCellsNotBlockedByLineOfSight(ref AllowedTiles, CellA, CellB);

        if (AllowedTiles.Contains(CellB))
        {
            return true; // Found the tile CellB in the list of allowed tiles CellA can target
        }

        return false;
    }
    // Main one
    public bool IsThereLineOfSight(Vector2Int CellA, Vector2Int CellB, Unit IgnoreThisUnit = null)
    {
        // Same walk as AddToListAllNewCellsNotBlockedByLineOfSight, but it returns the result and
        // lets one given unit stand in the line without blocking it.
        int straightLinesToCheck = 2;
        int passThroughChecksToConfirm = 1; // Basically how many cells should confirm 'visibility' in order to proceed
        int succesfulLinesChecks = 0;


        Vector2Int InitialCellA = CellA; // For DynamicTiles only inlfuencing the start cell
        Vector2Int InitialCellB = CellB; // For DynamicTiles only inlfuencing the final cell

        if (CellA.y > CellB.y)
        {
            // Normalizing thme to check upwards!
            Vector2Int Temp = CellB;
            CellB = CellA;
            CellA = Temp;
        }

        // Line 1:
        // from corner A to corner B

        // Line 2
        // from corner B to corner A


        // ALSO CALCULATES THE DIAGONALS EVEN IF NOT BURNING, IN CASE PLAYER PREFERENCES THAN WANTS TO HAVE IT ONLY LIMIT DIAGONALS IF COVERS
        for (int LineNumber = 0; LineNumber < straightLinesToCheck; LineNumber++)
        {
            if (LineNumber == 1)
            {
                // Line backward
                Vector2Int Temp = CellB;
                CellB = CellA;
                CellA = Temp;
            }

            // --- START
            float lerpprogress = 0;
            float step = LineOfSightStepDistance;




            float FinalDist = Vector2.Distance(CellA, CellB);

            Vector2 Direction = ((Vector2)CellB - (Vector2)CellA).normalized;


            Vector2Int PreviousCell = new Vector2Int(999, 999);
            bool FinalStepReached = false;
            while (true)
            {
                Vector2 LerpPosition = CellA + Vector2.LerpUnclamped(Vector2.zero, Direction, lerpprogress);
                Vector2Int CurrentCell = Vector2Int.RoundToInt(LerpPosition);

                float xDecimalDistanceFromOriginalPlace = Mathf.Abs(0.5f - (LerpPosition.x % 1));
                // distance between the real position and the +/-0.5 possibilities it could fall within

                float yDecimalDistanceFromOriginalPlace = Mathf.Abs(0.5f - (LerpPosition.y % 1));
                // distance between the real position and the +/-0.5 possibilities it could fall within

                float Decimalsum = xDecimalDistanceFromOriginalPlace + yDecimalDistanceFromOriginalPlace;

                // If close to where it lerped last check, make it lerp further -> prevents raycast jump on single tile for certain angles
                if (CurrentCell == PreviousCell)
                {
                    lerpprogress += step;

                    if (FinalStepReached)
                    {
                        break;
                    }
                    else
                    {
                        if (lerpprogress > FinalDist)
                        {
                            lerpprogress = FinalDist;
                            FinalStepReached = true;
                        }

                        continue;
                    }
                    
                }
                // ------------

                // Final step of the scanning -> will always correspond to a different cell

                if (CurrentCell == CellB)
                {
                    if (DoesThisTileHaveWallInIt(CurrentCell, true))
                    {
                        return false; // The point only counts if its throughfare
                    }

                    if (!BattleMapManager.instance.IsThisCellWithinTheArena(CurrentCell))
                    {
                        return false; // Points cant count if its outside
                    }

                    succesfulLinesChecks++;


                    break;
                }
                else if (CurrentCell == InitialCellA)
                {
                    if (BattleMapManager.instance.IsThereDynamicTileOfTypeOnTile(CurrentCell, DynamicTileType.ThickSmoke)) // if the attacker itself is stuck in a smokely LOS, DOESNT TARGET AT ALL
                    {
                        return false;
                    }
                }
                else if (CurrentCell == InitialCellB)
                {
                    if (DoesThisTileHaveWallInIt(CurrentCell, true))
                    {
                        return false; // The point only counts if its throughfare
                    }
                }
                else if (Decimalsum >= LineOfSightEasingOnEdges) // Makes raycasts more permissive in these edge ranges
                {
                    if (DoesThisTileHaveWallInIt(CurrentCell, true))
                    {
                        break; // The point only counts if its throughfare
                    }

                    if (!BattleMapManager.instance.IsThisCellWithinTheArena(CurrentCell))
                    {
                        return false; // Points cant count if its outside
                    }

                    Unit LOSBlocker = DoesThisTileHaveAliveUnitInIt(CurrentCell);
                    // IgnoreThisUnit lets a caller test sight through a unit that is about to move
                    // or is the subject of the check.
                    if (LOSBlocker && !LOSBlocker.Dead && LOSBlocker != IgnoreThisUnit)
                    {
                        break; // Going to block all movement, like dynamic tiles etc!
                    }

                    PreviousCell = CurrentCell;
                }

                lerpprogress += step;

                if (FinalStepReached)
                {
                    break;
                }
                else
                {
                    if (lerpprogress > FinalDist)
                    {
                        lerpprogress = FinalDist;
                        FinalStepReached = true;
                    }
                }
            }

            // Eventually, every passthrough corner that reaches THIS point would be considered LOS with the target

            if (succesfulLinesChecks >= passThroughChecksToConfirm)
            {
                return true;
            }
        }

        return false;
    }


    // Called from the enter key in the debugmanager in Battle:
    public void TestHitEffect(Unit unit, int i, bool kill)
    {
        unit.HitEffectAnimator.SetInteger("HitEffect", 1);
        if (kill)
        {
            unit.HitEffectAnimator.SetInteger("HitEffect", 0);
        }
    }

    // Called from the debugmanager
    public void DEBUGPrintTeams()
    {
        foreach (List<Unit> units in ListOfTeams)
        {
            Debug.Log("new team");
            foreach (Unit unit in units)
            {
                Debug.Log(unit.CharacterDetails.CharName);
            }
        }
    }

    public void Debug_PrintOverlaps(int range, int DebugGridAdjustment = 0)
    {
        List<Vector2Int> allcells = new List<Vector2Int>();

        foreach (List<Unit> units in ListOfTeams)
        {
            foreach (Unit unit in units)
            {
                allcells.Add(Vector2Int.RoundToInt(unit.transform.position));
            }
        }
    }

    public void DebugMoveUnit(Unit unit, Vector2 NewPosition)
    {
        MoveUnit(unit, NewPosition);
    }
}
