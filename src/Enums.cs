/*
 * Declares the game's shared vocabulary as enums and int-constant classes, plus three interfaces
 * for highlighting and tooltips. Members without an explicit value count on from the one before,
 * starting at 0, so their number depends on their position. Inserting, removing or reordering such
 * members renumbers everything after them, which changes any stored or compared number. Types that
 * pin every value keep their numbers through reordering. Direction, InventoryIndexReference and
 * Team are static classes of int constants, so their members are plain ints and need no casts.
 */
using System;
/// <summary>
/// RandomFact is the only member and takes the value 0, so it is also the default of any unset
/// field of this type.
/// </summary>
public enum Accountant_Occasions
{
	RandomFact
}
/// <summary>
/// Values are implicit: EnterTile 0, LeaveTile 1, StartOfTurn 2, EndOfPlayerTurn 3. An unset field
/// reads as EnterTile, because there is no None member.
/// </summary>
public enum ActivationOccasion
{
	EnterTile,
	LeaveTile,
	StartOfTurn,
	EndOfPlayerTurn
}
/// <summary>
/// MainMenu is 0, so a field of this type that is never assigned reads as MainMenu.
/// </summary>
public enum ActiveScene
{
	MainMenu,
	Map,
	Battle
}
/// <summary>
/// In the order glory levels add them (ProgressManager.GetNewGloryEffectsForLevel).
/// </summary>
public enum AdditionalGloryEffect
{
	/// <summary>
	/// Values run from BetterAI = 0 to NoDeaths = 12. A member inserted mid-list shifts the number
	/// of every member after it.
	/// </summary>
	BetterAI,
	RecoverLessHP,
	HealingPotionsInShops,
	BetterElites,
	EnemiesGetPerk,
	BetterBosses,
	MoreBeasts,
	TougherEnemies,
	FatalKnockouts,
	EnemiesBuffed,
	TeamDebuffed,
	NoLosses,
	NoDeaths
}
/// <summary>
/// Members are numbered implicitly in declaration order, from MultiplyValueBy10 = 0 to
/// NormalMovementBasedOnEffectStrength = 27. They carry no logic of their own.
/// </summary>
public enum AIOperationalNotes
{
	MultiplyValueBy10,
	ValueIsDividedByDistanceFromNearestEnemy,
	IncreaseValueBy10IfWithin5TilesOfEnemyOtherwiseNegative,
	PreventUseIfNotDamagedRecentlyAndNotAttackingThisTurn,
	GeneralPositionalValueCheck,
	GeneralValueCheckOnSelf,
	CheckForKnockbackValue,
	ValueFromNearbyBlood_Self_BuffDuration,
	ValueFromNearbyBlood_Self_SpecialNumberHealing,
	UseOnlyBelow30PercentHP,
	Summons_OnlyBelow4Moves_UseOnSafeTileCloseToEnemy,
	Summons_UseOnSafeTileFarFromEnemy,
	Summons_UseOnSafeTileCloseToEnemy,
	CheckFoInstantBarrelCreationOpportunity,
	InceaseValueIfNoViableSkills,
	Instant_Self_UseBeforeAttackScalingFromSTRorPDMG,
	Instant_Self_UseBeforeAttackScalingFromAP,
	Instant_Self_UseBeforeDealingDamage,
	Summons_OnlyWhenCanAttack_FarthestViableAttackLocation,
	ForceUseAboveTurn2KitsuneRacial,
	AoETargeting_ExtraValueForUnits_1,
	AoETargeting_ForceRange_1,
	FreeformTargeting_ClosestSquareToEnemy_FROMLIMITEDLIST,
	Special_HeroicLeap,
	NeverUseOnTopOfLiquid,
	UseFreeformTargeting,
	InstantMovementBasedOnRange,
	NormalMovementBasedOnEffectStrength
}
/// <summary>
/// Movement is 0 and Resurrection is 7, with the others counted up in between.
/// </summary>
public enum AnimationType
{
	Movement,
	Attack,
	Knockback,
	Missile,
	AttackEffect,
	DeathEffect,
	SpecialDeath,
	Resurrection
}
/// <summary>
/// None (0) is the default: the skill shows no extra area.
/// </summary>
public enum AoEVisualization
{
	None = 0,
	/// <summary>
	/// The members after None are 1 to 4: MatchAOERange 1, MatchAOERange_OnCaster 2, and the two
	/// _NOTINUSE members 3 and 4.
	/// </summary>
	MatchAOERange,
	MatchAOERange_OnCaster,
	MatchSpecialEffectStrength_NOTINUSE,
	One_NOTINUSE
}
/// <summary>
/// The values are the codes of UnitBattleManager.SpawnObjectUnit(int) and GetIntTypeOfObject; a
/// random barrel is drawn from 1 up to the member count, so None and these five must stay exactly.
/// </summary>
public enum BarrelType
{
	/// <summary>
	/// A cast such as (BarrelType)3 yields Knockback. An int outside 0 to 5 still casts without
	/// error but matches no named member.
	/// </summary>
	None = 0,
	Explosive = 1,
	Fire = 2,
	Knockback = 3,
	RandomDynamicTile = 4,
	Disease = 5
}
/// <summary>
/// None (0) means no challenge, the value of a fresh ActiveBattleChallenge.
/// </summary>
public enum BattleChallengeType
{
	None = 0,
	/// <summary>
	/// The challenges are numbered implicitly from ExtraUnits = 1 up to CloneAlly = 9.
	/// </summary>
	ExtraUnits,
	TougherEnemies,
	AddBeast,
	EnemyStartsWithUnremovableBuff,
	PlayerStartsWithUnremovableDebuff,
	PlayerStartsWithLessHP,
	StunOneFriendly,
	SmarterAI,
	CloneAlly
}
/// <summary>
/// None (0) is the default of a buff that only changes stats.
/// </summary>
public enum BuffEffect
{
	None = 0,
	/// <summary>
	/// Members after None count up implicitly, so Berserk is 3 and Unsteady is 28.
	/// </summary>
	ActivateSkill,
	ActivateSkillOnExpirationNotRemoval,
	Berserk,
	Bleed,
	BlockDebuff,
	CautiousStart,
	DefyDeath,
	DoT,
	DoTPercentualOfMaxHP,
	Doomed,
	HealOnMove,
	HigherDamage_1Turn,
	HoT,
	HoTPercentual,
	IgnoreDTileDamageAndDebuffs,
	MeleeAttackerGetsBleeding,
	MeleeSpawnsAcid,
	MeleeSpawnsFire,
	NextSkillDoesNotConsumeTurn,
	OneAPPerTurn,
	PiercingAttack,
	PiercingAttack_Half,
	Rooted,
	Sneaking,
	Stun,
	SwitchTeam,
	Undying,
	Unsteady
}
public enum CharacterSpeciality
{
	None = 0,
	/// <summary>
	/// Pinning EquipAnything to 1 gives the same number that position alone would give. Everything
	/// after it counts on implicitly: Beast is 4, FinalBossPerk is 115 and StartOfTurnHealIfLowHP
	/// is 175. Adding a member anywhere but the end renumbers every later speciality.
	/// </summary>
	EquipAnything = 1,
	EquipWeaponOnArmorSlot,
	EquipAccessoryEverywhere,
	Beast,
	Abnormal,
	Boss,
	Chromatic,
	KBImmunity,
	CritImmunity,
	PlusRangeTwo,
	ZeroCooldowns,
	ApplyPoisonOnMelee,
	NormalMeleeReplaceDamageWithHalfKB,
	ChargesPlusOne,
	Gain3ChargesOnKill,
	GainChargeOnMeleeAttack,
	ReduceMPInsteadOfHP,
	SpawnedTilesSpread,
	SpawnedTilesMove,
	OneDamageEveryStep,
	CritDamagePlus33,
	KnockbackDistancePlus3,
	OnDeathKB5,
	OnDeathSpawnNeutralUnit,
	SpawnWithRandomLongBuff,
	KnockbackDamageDoubled,
	BerserkOnLowHP,
	ApplyRandomDebuffAfterMoveToDirection,
	GainRandomBuffIfNoBuffs,
	BuffsLastTwiceAsLong,
	DebuffsLastHalfAsLong,
	DebuffsAppliedToSurroundingEnemies,
	BuffImmunity,
	BuffsAppliedToSurroundingFriends,
	ApplyBleedOnMelee,
	BleedsTwiceAsEffective,
	DefyDeathOnce,
	OnDeathSpawnTornadoes,
	BleedFireAndImmuneToFire,
	BetterRewards,
	LowerCooldowns,
	OnDeathBuffsAndDebuffs,
	RandomStatFromKnockout,
	LowerManaCosts,
	CollisionsApplyRooted,
	HealOnKO,
	PierceProtection,
	ReceiveDoubleDamage,
	KnockedOutEnemiesExplode,
	DamageSurroundingUnitsOnMove,
	DamageSurroundingEnemyAfterHeal,
	Spawn10BarrelsAtBattleStart,
	EndOfTurnKBSurrounding,
	AddPercentualDamageOfCurrentHPToSkills,
	NewBarrelEveryTurn,
	BleedAcidAndImmuneToAcid,
	EndOfTurnElectricAttack,
	PlusOneFromPotions,
	RandomizeSkillsAtBattleStart,
	RandomizeSkillsAfterUse,
	DontSpawnBlood,
	PreventObjectSpawns,
	ApplyRootedOnMelee,
	AlwaysDealPercentual10OnMelee,
	SuperDamageOnBelow20,
	ApplyVulnerableOnMelee,
	EnemiesBleedMore,
	SkeletonOnKO,
	BonusDamageOnBlood,
	BonusToPushingKB,
	Pushing0Turn,
	CasterBleedsMore,
	MovingOnLiquidsIsFree,
	DotsHeal,
	ImmuneToDots,
	ZeroTurnSkillsLongerCooldowns,
	HealAtTurnStart,
	HealMPAtTurnStart,
	KBIncreasesTargetCDs,
	HighDamageAtLowHP,
	IncreaseDamageIfTakenDamageThisTurn,
	AlwaysPierce33,
	AlwaysDoubleAP,
	NewBarrelAfterEveryMove,
	EnemiesStartWith1AP,
	EndOfturnDebuffAllSurroundingUnits,
	LiquidSpreadingEffectsPlus50,
	VampiricMove,
	RejuvenatingMove,
	DestroyDTilesOnMove,
	SpawnFireOnTargetOnMelee,
	SpawnTornadoOnTargetOnMelee,
	SpawnIceOnTargetAndSurroundingOnMelee,
	SpawnAcidOnTargetOnMelee,
	SpawnSmokeOnTargetAndSurroundingOnMelee,
	SummonStatsPlus30,
	SummonsExtraRandomSkill,
	SummonsPlus5PDMG,
	SummonAnotherBothHaveLowerStats,
	OnDeathSpawnSkeleton,
	OnDeathExplode,
	OnDeathHealAllies,
	BuffAndDebuffsTwiceAsLong,
	BleedSmoke,
	OnAttackedByUnitInMelee_AgiBuff,
	OnAttackedByUnitInMelee_RandomBuff,
	OnAttackedByUnitInMelee_ImperviousBuff,
	OnAttackedByUnitInMelee_FleetingPowerBuff,
	OnAttackedByUnitInMelee_WindDebuff,
	OnAttackedByUnitInMelee_RootedDebuff,
	OnAttackedByUnitInMelee_BleedingDebuff,
	OnAttackedByUnitInMelee_RandomDebuff,
	BattleStart2Flies,
	BattleStart1Skeleton,
	FinalBossPerk,
	GainBerserkWhenAllyDies,
	DynamicTileDoubleDamageFirstTic,
	DoubleDurationDynamicTiles,
	FlankingBonus,
	FlankingTightlyPackedBonus,
	SolitaryTargetBonus,
	BonusCritIfTargetHasMoreHP,
	BonusCritIfTargetTeamHasMoreUnits,
	BonusProtectionIfNextToFriend,
	BonusProtectionIfNextToObject,
	BonusKBChanceIfNextToWall,
	GainExtraCharges,
	SingleKBAffectsAllEnemies,
	GainManaOnKO,
	GainHPOnMelee,
	GainMPOnMelee,
	NormalKBAppliedToAnotherEnemy,
	CanLearnSameSpellMultipleTimes,
	Cursed_LoseProtectionNearAllies,
	Cursed_LongerCooldowns,
	Cursed_EndOfTurnSpawnTornado,
	Cursed_SpawnWithLongDebuff,
	Cursed_KnockbackOnSelfDamageDoubled,
	NeutralAIAvoidsAttacking,
	AILessLikelyToAttack,
	AIMoreLikelyToAttack,
	PercentualBonusToCollisionDamage,
	RandomBuffOnKO,
	GainDeathDefiantAtTurnStart,
	StartBattleWithUndying,
	CannotBeHealed,
	StartBattleWithPermanentPhasing,
	KnockbackAfterMoveToDirection,
	OnAttackedByUnitInMelee_LethargicDebuff,
	OnAttackedByUnitInMelee_VulnerableDebuff,
	OnDeathSpawnSpecter,
	EndOfTurnDischarge,
	EndOfTurnSummonSpecter,
	EndOfTurnStealBlessing,
	DoubleCritFromAgility,
	DoubleAPFromAgility,
	DoubleKBFromStrength,
	DoubleManaFromWisdom,
	BonusDamageDuringDebuffed,
	AlwaysKBWhenInSmoke,
	DoubleCritInFire,
	SpecterOnKO,
	BonusDamageAfterKO,
	ExtraAPBasedOnTurn,
	GainSneakingEndOfTurn,
	CritsApplyKB,
	BuffSelfOnCrit,
	ProtBuffAfterVictimOfCrit,
	CheatDeathAfterVictimOfKB,
	StartOfTurnGainHPBasedOnMP,
	StartOfTurnGainMPBasedOnHP,
	RacialCanBeUsedTwice,
	LessDamageOnBloodTiles,
	HealAfterCrit,
	StartOfTurnHealIfLowHP
}
/// <summary>
/// Tutorial ids of TutorialCategory.Characters. Id 3 is taken by a literal (UIBattleEndScreen), so
/// the values are explicit.
/// </summary>
public enum CharacterTutorialTip
{
	BaseStatsExplanation = 0,
	Skills = 1,
	Equipment = 2,
	/// <summary>
	/// No member holds 3. A cast of 3 to this type still compiles and yields an unnamed value.
	/// </summary>
	Inventory = 4,
	InventoryConsumableItems = 5,
	Perk = 6,
	LevelUp = 7,
	GainLevelUpPoint = 8
}
/// <summary>
/// These are separate cases, not bit flags. OmitTargetAndDamage equals 1 | 2, but OmitAttacker (5)
/// also equals OmitSkillName | OmitDamage (4 | 1), so compare values for equality rather than
/// testing bits.
/// </summary>
public enum CombatLogType
{
	Default = 0,
	OmitDamage = 1,
	OmitTarget = 2,
	OmitTargetAndDamage = 3,
	OmitSkillName = 4,
	OmitAttacker = 5,
	OmitEverything = 6,
	OnlyKnockback = 7
}
public enum CursorType
{
	/// <summary>
	/// Default is 0, so an unassigned cursor field reads as Default.
	/// </summary>
	Default = 0,
	Select = 1,
	SelectOverTarget = 2
}
/// <summary>
/// Refers to an expandable “description” part for unique tiles.
/// </summary>
public enum DescAddition
{
	/// <summary>
	/// AvoidHarmfulTiles is the only member and holds 0.
	/// </summary>
	AvoidHarmfulTiles
}
/// <summary>
/// Codes of UnitBattleManager.MoveCommandGivenForUnit(int): clockwise from Left, 8 passes the turn.
/// </summary>
public static class Direction
{
	/// <summary>
	/// Values 0 to 7 cover the eight neighbouring directions, and PassTurn sits just outside that
	/// range at 8. As const fields, these numbers are copied into each caller at compile time.
	/// </summary>
	public const int Left = 0, LeftUp = 1, Up = 2, RightUp = 3, Right = 4, RightDown = 5, Down = 6, LeftDown = 7, PassTurn = 8;
}
/// <summary>
/// Every member is pinned, so reordering lines keeps their numbers. The value 2 is held by EMPTY.
/// </summary>
public enum DynamicTileType
{
	None = 0,
	Fire = 1,
	EMPTY = 2,
	Mud = 3,
	Water = 4,
	Blood = 5,
	SpikeTrap = 6,
	DeathHole = 7,
	Ice = 8,
	AcidMist = 9,
	ThickSmoke = 10,
	Wall = 11,
	Tornado = 12
}
/// <summary>
/// Implicit values run from TournamentLevel = 0 to EquippedItem_Any = 7. An unset field reads as
/// TournamentLevel.
/// </summary>
public enum EventCriteria
{
	TournamentLevel,
	ProgressionValue,
	RosterSize,
	GoldCost,
	GoldCostDynamic,
	GoldCostMultipliedByProgression,
	GoldCostMultipliedByTournamentLevel,
	EquippedItem_Any
}
public enum EventInteractions
{
	/// <summary>
	/// After None = 0 every member counts on implicitly: GoldGain is 6 and ClearFightEffects is 72.
	/// NextFight_TEMP12 to NextFight_TEMP19 hold 38 to 45, so removing any of them renumbers
	/// GoldGainMultipliedByTournamentLevel (46) and everything after it.
	/// </summary>
	None = 0,
	ItemBasedOnCategory,
	ItemBasedOnID,
	CompletelyRandomItem,
	Character,
	RandomCharacter,
	GoldGain,
	StartNewEvent,
	UnlockFutureEvent,
	Special,
	Visual_ChooseRandomTeammate,
	Silent_ChooseRandomTeammate,
	ChosenCharacter_ForgetRandomSkill,
	ChosenCharacter_IncreaseMainStats,
	ChosenCharacter_GainRandomPerk,
	ChosenCharacter_GainRandomSkill,
	ChosenCharacter_RandomizeStats,
	ChosenCharacter_RandomizeSkills,
	NextFight_RandomUnit_LessHP,
	NextFight_Team_LessHP,
	NextFight_RandomUnit_Debuff,
	NextFight_Team_Debuff,
	NextFight_RandomUnit_Buff,
	NextFight_Team_Buff,
	NextFight_Reward_Increase,
	NextFight_EnemyTeam_StatsIncreased,
	NextFight_EnemyTeam_ExtraUnits,
	NextFight_EnemyTeam_ExtraUnit_Specific,
	NextFight_EnemyTeam_ExtraUnit_Clone,
	NextFight_EnemyTeam_Buff,
	NextFight_EnemyTeam_Debuff,
	NextFight_FriendlyGoblins,
	NextFight_HostileGoblins,
	NextFight_EnemyTeam_StatsDecreased,
	NextFight_RandomEnemy_LessHP,
	NextFight_HostileSkeletons,
	NextFight_HostileOrcs,
	NextFight_HostileCultists,
	NextFight_TEMP12,
	NextFight_TEMP13,
	NextFight_TEMP14,
	NextFight_TEMP15,
	NextFight_TEMP16,
	NextFight_TEMP17,
	NextFight_TEMP18,
	NextFight_TEMP19,
	GoldGainMultipliedByTournamentLevel,
	ChosenCharacter_GainXP,
	ChosenCharacter_ReplaceRacial,
	XPToWholeTeam,
	SetCharacterInObjectSlotAsChosen,
	GainChosenCharacter,
	Team_IncreaseStat,
	Item_IncreaseStat,
	Item_IncreaseRandomMainStat,
	Visual_ChooseRandomEquippedItem_Any,
	Silent_ChooseRandomEquippedItem_Any,
	Team_ReplaceRacial_ChosenCharacter,
	ChosenCharacter_GainRacialSkillAsNormalSkill,
	Visual_GenerateRandomPerk,
	ChosenCharacter_GainChosenPerk,
	ChosenCharacter_DecreaseMainStats,
	GainItemInObjectSlot,
	GainPerkInObjectSlot,
	Visual_GenerateRandomPerk_SpecificRarity,
	ChosenCharacter_IncreaseStat,
	ChosenCharacter_DecreaseStat,
	ChosenCharacter_ForgetAllSkills,
	Visual_GenerateRandomPerk_Cursed,
	ItemBasedOnCategory_SpecificRarity,
	ChosenCharacter_GainRandomNegativePerk,
	TECHNICAL_MakeSureChosenCharacterHasRoomForTwoPerks,
	ClearFightEffects
}
/// <summary>
/// Numbers run from RandomUnit_LessHP = 0 to HostileCloneFromPlayerTeam = 18, with no None member.
/// They do not line up with the similarly named NextFight_ members of EventInteractions:
/// NextFight_RandomUnit_LessHP is 18 there, while RandomUnit_LessHP is 0 here. Converting between
/// the two types therefore needs a case-by-case mapping, not a cast.
/// </summary>
public enum FightStartEffecType
{
	RandomUnit_LessHP,
	Team_LessHP,
	RandomUnit_Debuff,
	Team_Debuff,
	RandomUnit_Buff,
	Team_Buff,
	Reward_Increase,
	EnemyTeam_StatsIncreased,
	EnemyTeam_ExtraUnits,
	FriendlyGoblins,
	HostileGoblins,
	EnemyTeam_Buff,
	EnemyTeam_Debuff,
	RandomEnemy_LessHP,
	EnemyTeam_StatsDecreased,
	HostileSkeletons,
	HostileOrcs,
	HostileCultists,
	HostileCloneFromPlayerTeam
}
public enum FightType
{
	/// <summary>
	/// None = 0 is the default; Normal, Elite and Boss hold 1 to 3.
	/// </summary>
	None = 0,
	Normal = 1,
	Elite = 2,
	Boss = 3
}
public enum GainsChargesFrom
{
	/// <summary>
	/// None = 0 is the default, so an unset field gains no charges by this value.
	/// </summary>
	None = 0,
	MeleeAttack = 1,
	Kill = 2,
	EveryTurnStart = 3
}
public enum GameDifficulty
{
	/// <summary>
	/// Easy is 0 and therefore the default of an unassigned field, and the levels rise by one up to
	/// Master = 3.
	/// </summary>
	Easy = 0,
	Normal = 1,
	Hard = 2,
	Master = 3
}
public enum GameEndResult
{
	/// <summary>
	/// None = 0 is the value before any result is set.
	/// </summary>
	None = 0,
	Victory = 1,
	Defeat = 2,
	Tie = 3
}
public enum GameMode
{
	/// <summary>
	/// Traditional is 0, so an unset mode reads as Traditional.
	/// </summary>
	Traditional = 0,
	Endless = 1
}
public enum GamePlatform
{
	/// <summary>
	/// None = 0 is the default; Steam is 1 and GOG is 2 by implicit numbering.
	/// </summary>
	None = 0,
	Steam,
	GOG
}
/// <summary>
/// Tutorial ids of TutorialCategory.General. Ids 0, 1, 2, 20, 30 and 40 are taken by literals, so
/// the values are explicit.
/// </summary>
public enum GameplayTutorialTip
{
	CharactersTab = 3,
	CrimeWave = 4
}
public enum GoblinNPC_Types
{
	/// <summary>
	/// Sponsor is 0 and Accountant is 1.
	/// </summary>
	Sponsor,
	Accountant
}
public enum HighlightUnits
{
	/// <summary>
	/// All is 0, so an unassigned field of this type reads as All. Values are pinned from 0 to 14
	/// with no gaps.
	/// </summary>
	All = 0,
	Enemies = 1,
	Friendly = 2,
	FriendlyNotSelf = 3,
	Self = 4,
	EnemiesIncludingStealthed = 5,
	AllButSelf = 6,
	EnemiesOnlyDead = 7,
	FriendlyOnlyDead = 8,
	AllOnlyDead = 9,
	AllNonUnitSquares = 10,
	AllSquares = 11,
	AllSquaresNotCaster = 12,
	Objects = 13,
	TEMP = 14
}
/// <summary>
/// Members take a bool to switch a highlight on or off, plus a separate one-shot flash.
/// </summary>
public interface IHighlightable
{
	void ToggleHightlight(bool toggle);
	void FlashHighlight();
}
public interface ITooltipOpener
{
	bool IsMouseOverThis();
	UnityEngine.GameObject ReturnOwnerObject();
}
/// <summary>
/// The default of 0 for type in GetSpecialIntValue is compiled into each call site, so callers that
/// omit the argument pass 0. GetIconLinksToShow returns TooltipMiniIconType values declared later
/// in this file. LinkToAnotherTooltip and GetChildTooltips return further ITooltippable objects, so
/// one tooltip can lead to others.
/// </summary>
public interface ITooltippable
{
	System.Collections.Generic.List<string> GetDescription();
	string GetName();
	UnityEngine.Sprite GetImage();
	bool ShouldImageBeForced();
	ITooltippable LinkToAnotherTooltip();
	System.Collections.Generic.List<ITooltippable> GetChildTooltips();
	System.Collections.Generic.List<TooltipMiniIconType> GetIconLinksToShow();
	int GetSpecialIntValue(int type = 0);
	Skill GetRelatedSkill();
}
public enum InteractionPolarity
{
	/// <summary>
	/// Positive is 0 and so the default of an unset field.
	/// </summary>
	Positive = 0,
	Negative = 1,
	Neutral = 2
}
/// <summary>
/// Indexes of Character.GetEquippedItemSkill(int), from 0.
/// </summary>
public static class InventoryIndexReference
{
	/// <summary>
	/// Four slots indexed from 0, so Item4 = 3 is the highest index.
	/// </summary>
	public const int Item1 = 0, Item2 = 1, Item3 = 2, Item4 = 3;
}
public enum ItemType
{
	/// <summary>
	/// Static is 0 and the default; the other kinds are pinned from 1 to 9.
	/// </summary>
	Static = 0,
	Spellbook = 1,
	StatBoost = 2,
	Equippable = 3,
	Relic = 4,
	BattleUsable = 5,
	SpecialEquippable = 6,
	GainRandomPerk = 7,
	GainSpecificPerk = 8,
	HealingPotion = 9
}
/// <summary>
/// Defines basic rules that enemy AI will follow when deciding where to move.
/// </summary>
public enum LocationOrderCriteria
{
	None = 0,
	CloseToEnemyCenterFarFromOwn = 1,
	FarFromEnemyCenterFarFromOwn = 2,
	Random = 3,
	MaximizeKnockbackPotential = 4,
	MaximizeBloodWithinRange1 = 5,
	MaximizeLowDurationDynamicTiles = 6,
	FarFromTarget = 7,
	MinimizeMoves = 8,
	MaximizeBloodUnderUser = 9
}
/// <summary>
/// None = 0 is the default. Shop is 9, placed after the specific shop kinds 4 to 6.
/// </summary>
public enum MapDotType
{
	None = 0,
	Fight = 1,
	EliteFight = 2,
	BossFight = 3,
	EquipmentShop = 4,
	RecruitShop = 5,
	MagicShop = 6,
	Event = 7,
	Treasure = 8,
	Shop = 9
}
public enum NeutralUnitGroup
{
	/// <summary>
	/// CompletelyRandom is 0 and so the default, with the four groups of RandomCritters to
	/// RandomOrclings at 1 to 4.
	/// </summary>
	CompletelyRandom,
	RandomCritters,
	RandomHumanoids,
	RandomCultists,
	RandomOrclings
}
public enum ObjectStartupScenario
{
	None = 0,
	Random = 1,
	OnlyBarrels = 2
}
public enum ObjectUnit
{
	/// <summary>
	/// These numbers are independent of BarrelType: ObjectUnit.Barrel and BarrelType.Explosive are
	/// both 1 but belong to different types.
	/// </summary>
	None = 0,
	Barrel = 1,
	AnimalCage = 2
}
public enum PathFindingIssue
{
	None = 0,
	IceOnPath = 1,
	TornadoOnPath = 2
}
public enum PierceType
{
	/// <summary>
	/// The numbers do not follow the pierced share. Third is 3 while Full is 2, so comparing values
	/// with &lt; or &gt; does not rank how much is pierced.
	/// </summary>
	None = 0,
	Half = 1,
	Full = 2,
	Third = 3
}
public enum Rarity
{
	/// <summary>
	/// Cursed is 0, so an unset Rarity reads as Cursed, not Common. From Common = 1 to Legendary =
	/// 5 the numbers rise by one.
	/// </summary>
	Cursed = 0,
	Common = 1,
	Uncommon = 2,
	Rare = 3,
	Epic = 4,
	Legendary = 5
}
public enum RewardType
{
	/// <summary>
	/// After None = 0 the values count up implicitly: Gold 1, Item 2, Character 3,
	/// DiscoverableWeapon 4, and DiscoverableSpellbook_Support 13.
	/// </summary>
	None = 0,
	Gold,
	Item,
	Character,
	DiscoverableWeapon,
	DiscoverableArmor,
	DiscoverableRelic,
	DiscoverableSpellbook,
	DiscoverableJewellery,
	DiscoverableBattleUsable,
	DiscoverableCharacter,
	DiscoverableSpellbook_Physical,
	DiscoverableSpellbook_Magic,
	DiscoverableSpellbook_Support
}
public enum RoughUnitRoleClassification
{
	/// <summary>
	/// Melee is 0, so an unset classification reads as Melee.
	/// </summary>
	Melee = 0,
	Ranged = 1
}
public enum RunModifier
{
	/// <summary>
	/// Values run from SmallTeam = 0 to StartWithBeast = 12. An unset field reads as SmallTeam,
	/// because there is no None member.
	/// </summary>
	SmallTeam,
	ShortTournament,
	LongTournament,
	PermanentDeath,
	NoRaceRestrictions,
	MoreSpecialRules,
	MoreObjects,
	SpawnWithRandomPerk,
	MeleeDebuffs,
	HighKBEnemies,
	SmartEnemies,
	SpawnWithVisionaryPerk,
	StartWithBeast
}
public enum ScalingAmount
{
	/// <summary>
	/// The numbers are positions, not the amounts. One is 0, Half is 1, Two is 3 and Four is 6, so
	/// Half compares greater than One, and a value cannot be used directly as a multiplier.
	/// </summary>
	One = 0,
	Half = 1,
	OneAndHalf = 2,
	Two = 3,
	TwoAndHalf = 4,
	Three = 5,
	Four = 6
}
public enum ShopWareTypes
{
	/// <summary>
	/// Values are pinned from Weapons = 0 to Characters = 5.
	/// </summary>
	Weapons = 0,
	Armor = 1,
	Spellbooks = 2,
	Statboosts = 3,
	Accessories = 4,
	Characters = 5
}
public enum SkillCategory
{
	/// <summary>
	/// Unspecified is 0 and the default of an unset category.
	/// </summary>
	Unspecified = 0,
	Physical = 1,
	Magic = 2,
	Support = 3
}
/// <summary>
/// Skill interactions that are too complex for what the basic components can handle.
/// </summary>
public enum SkillSpecialInteraction
{
	/// <summary>
	/// Every member is pinned, running from 0 to 141 without gaps, so lines can be reordered
	/// without renumbering. JumpToTile_PerformSkillOnNextInDiretionAfter (90) and
	/// JumpToTile_PerformSkillOnNextTileInDirectionAfter (140) are two distinct values.
	/// </summary>
	None = 0,
	AoEDamage = 1,
	DamageAllFromCasterToTarget = 2,
	DamageUnitInFreelySelectedTile = 3,
	AoEDamage_IgnoreCenter = 4,
	SpawnSpecialTileOnTargetLocation = 5,
	TeleportCaster = 6,
	Telekinesis = 7,
	SwitchPositionWithTarget = 8,
	PullTarget = 9,
	PullFromAllDirections_Caster = 10,
	TeleportRandomly = 11,
	SpawnDynamicTilesAroundTarget_AndOnCenter = 12,
	SpawnDynamicTilesAroundTarget = 13,
	SpawnDynamicTilesFromCasterToTarget = 14,
	SpawnDynamicTilesNextToTarget = 15,
	SpawnDynamicTilesEverywhere = 16,
	RemoveDynamicTilesAOE = 17,
	CopyTileToSurroundingTiles = 18,
	IncreaseHealingByNearbyBlood = 19,
	IncreaseDamageByNearbyBlood = 20,
	MakeTargetBleedToSurroundingTiles = 21,
	MakeBloodDisappearAroundUnit = 22,
	ResurrectTarget = 23,
	ResetCooldowns = 24,
	TEMP = 25,
	AlternativeInteraction = 26,
	ReduceDamageToZero = 27,
	TargetSensitiveAffectMana = 28,
	Consume_10percent = 29,
	ManaDrainBasedOnDamage = 30,
	ChangeTeam = 31,
	SpreadThroughLiquid = 32,
	TurnBloodIntoXTile = 33,
	DamageToAllUnitsOnTileType = 34,
	SpreadDebuffsToSurroundingUnits = 35,
	PurgeOneBuff = 36,
	PurgeOneDebuff = 37,
	PurgeAllBuffs = 38,
	PurgeAllDebuffs = 39,
	PurgeAllEffects = 40,
	SummonNeutralUnitOnTile = 41,
	SummonNeutralUnitOnAllCorpses = 42,
	RemoveAllCorpses = 43,
	RemoveCorpse = 44,
	KnockbackUnitsAroundTarget = 45,
	ArcaneKnockback = 46,
	KnockbackTarget = 47,
	RandomDirectionKnockback = 48,
	KnockbackPlusRandomKBIfCollission = 49,
	IncreaseEnemyCooldowns = 50,
	IncreaseEnemyCooldownsByOne = 51,
	RandomDirectionKnockbackAllEnemies = 52,
	ExtraDamageForEachRemovableBuffOrDebuff = 53,
	DoubleDamageIfXBuffs = 54,
	TripleDamageIfXDebuffs = 55,
	ExtraDamageForEachBuff = 56,
	ExtraDamageForEachDebuff = 57,
	ApplyRandomDebuffImmediately = 58,
	SpawnRandomBarrel = 59,
	SpawnRandomBarrelsAroundTarget = 60,
	SpawnBarrelsRandomly = 61,
	KillUnit = 62,
	DestroyAllObjects = 63,
	HealAllAllies = 64,
	ExtraDamageForSpecificDebuffStacksOnTarget = 65,
	ExtraDamageForAllBuffsOnSelf = 66,
	ExtraDamageForAllDebuffsOnSelf = 67,
	StealRandomBuff = 68,
	PurgeSpecificBuff = 69,
	HealCasterEqualToTargetHP = 70,
	ApplyDebuffIfKBDMG = 71,
	RandomDebuffToAllSurrounding = 72,
	AdjustBuffDurationBasedOnSurroundingBloodPiles = 73,
	HealingBasedOnDamage = 74,
	DamageUnitsBehindTarget = 75,
	DamageUnitsBehindTargetUntilNoMore = 76,
	AdjustCurrentMoves = 77,
	DoubleDamageIfSelfXEffects = 78,
	AfterEffect_Buff = 79,
	KnockbackBasedOnCurrentAP = 80,
	RemoveTargetedDTileOfType = 81,
	RestoreMPBasedOnDynamicTilesAOE = 82,
	ReduceDTileDurationBy10_Caster = 83,
	IncreaseDamageForEachDTileUnder11 = 84,
	IncreaseMPForEachDTileUnder11_Caster = 85,
	DoubleDamageIfSpecificDebuffOnTargetOverLimit = 86,
	HealSelf = 87,
	JumpToTile = 88,
	JumpToTile_PerformNoTargetSkillAfter = 89,
	JumpToTile_PerformSkillOnNextInDiretionAfter = 90,
	IncreaseDamagePercentuallyByDistanceMinusOne = 91,
	DoubledCritChance = 92,
	SpawnSmokeAroundTargetAndOnCenter = 93,
	ApplyBuffToAllFriendly = 94,
	ApplyBuffToAllEnemies = 95,
	TurnBloodTileIntoNeutralUnit = 96,
	TurnAllBloodTilesIntoNeutralUnits = 97,
	DoubleRandomBuffDuration = 98,
	DoubleRandomDebuffDuration = 99,
	CreateClone = 100,
	CreateSpecter = 101,
	TurnTargetIntoSummoned = 102,
	RemoveUnitFromBattle = 103,
	IncreaseDamageBasedOnCharges = 104,
	KnockbackBasedOnCharges = 105,
	SummonUnitsBasedOnCharges = 106,
	DebuffToSurroundingEnemies = 107,
	MakeBloodDisappearFromTile = 108,
	LiquidSpread_AddRandomKB = 109,
	DealDamageToXRandomUnitsWithinRange = 110,
	DebuffToSurroundingUnits = 111,
	DamageAllEnemies = 112,
	AOEDamageOnAllDTilesOfType = 113,
	AddOneChargeToAllSkills = 114,
	DoubleDamageOnSummons = 115,
	KnockbackAllEnemiesInSameDirection = 116,
	KnockbackBasedOnTargetHP = 117,
	TurnWaterIntoXTile = 118,
	AoEResurrect = 119,
	IfTargetDiesSpawn1HPSpecter = 120,
	SpawnBarrelsFromCasterToTarget = 121,
	AoEBuff = 122,
	SpawnDynamicTileOnAllEnemies = 123,
	SpawnScalingNeutralTeamUnit = 124,
	SpawnScalingNeutralTeamUnitsRandomly = 125,
	SpawnCopyObjectsAroundObject = 126,
	IncreaseDamagePercentuallyByDistance = 127,
	AfterEffect_AttackerGainsBuff = 128,
	AfterEffect_AttackerHealsFor10 = 129,
	Create1HPFriendlySpecterOfTarget = 130,
	SummonFriendlyCritters = 131,
	SummonEnemyCritters = 132,
	SpawnRandomBarrelOnAllEnemies = 133,
	TripledKBChance = 134,
	KnockbackBasedOnDistanceMinus1 = 135,
	RangedKnockbackBasedOnDistance = 136,
	Create1HPSpecterOfAllEnemies = 137,
	GainBuffOnSelfIfTargetDies = 138,
	AttackAllEnemiesWithinLineOfSightFromCaster = 139,
	JumpToTile_PerformSkillOnNextTileInDirectionAfter = 140,
	DoubleDamageIfXDebuffs = 141
}
/// <summary>
/// Codes of DragDropSlot.SlotType (an int): OnDrop treats 5 as the inventory and 10 as the roster.
/// </summary>
public enum SlotType
{
	PlayerInventory = 5,
	Roster = 10
}
public enum SpecialCaseReward
{
	/// <summary>
	/// MapNodeTreasure is 0 and EventTreasure is 1.
	/// </summary>
	MapNodeTreasure,
	EventTreasure
}
public enum SpecialDamageType
{
	/// <summary>
	/// None = 0 is the default, and every other member is pinned from 1 to 7.
	/// </summary>
	None = 0,
	Knockback = 1,
	/// <summary>
	/// Fire, falling into pits, stuff like that.
	/// </summary>
	Environmental = 2,
	PercentualOfCurrentHP = 3,
	PercentualOfMaxHP = 4,
	Debuff = 5,
	ManaDamage = 6,
	PercentualOfMissingHP = 7
}
public enum SpecialEnemy
{
	/// <summary>
	/// CloneFromPlayerTeam is 0 and the default; FanOfPlayer is 1.
	/// </summary>
	CloneFromPlayerTeam,
	FanOfPlayer
}
public enum SpecialRule
{
	/// <summary>
	/// The values form two blocks: 0 to 10, and 1001 to 1006 for the Spawn...AtStart members.
	/// Nothing uses 11 to 1000, so the two blocks are told apart by a single comparison with 1000.
	/// </summary>
	None = 0,
	DoubleMoves = 1,
	DoubleDamage = 2,
	BiggerCrits = 3,
	HalfManaCosts = 4,
	SpawnNeutralUnits = 5,
	SpecialMap = 6,
	TilesMove = 7,
	SpawnBarrelEveryTurn = 8,
	DoubleCollisionDamage = 9,
	MoreKnockbacks = 10,
	SpawnFiresAtStart = 1001,
	SpawnIceAtStart = 1002,
	SpawnAcidGasAtStart = 1003,
	SpawnTornadoesAtStart = 1004,
	SpawnLOSGasAtStart = 1005,
	SpawnSpikesAtStart = 1006
}
public enum SpecialTargetingRules
{
	/// <summary>
	/// BloodOnly is 0, so an unset rule reads as BloodOnly. The members are pinned up to
	/// CantTargetPits = 10.
	/// </summary>
	BloodOnly = 0,
	DTilesOnlyNotPit = 1,
	SummonedOnly = 2,
	CanTargetUnderObstacles = 3,
	CantTargetBoss = 4,
	CantTargetObject = 5,
	ForceTargetSelf = 6,
	ExcludeDamageEstimationOnSelf = 7,
	TargetOnlyUnder20PercentHP = 8,
	SpecificDTileOnly = 9,
	CantTargetPits = 10
}
public enum Sponsor_Occasions
{
	/// <summary>
	/// Implicit values run from Newcomer = 0 to Treasure = 10.
	/// </summary>
	Newcomer,
	FirstChest,
	NewLevel,
	FinalBoss,
	FightWin,
	FightLost,
	FightTie,
	WinGame,
	LoseGame,
	Boon,
	Treasure
}
public enum StatEffectType
{
	/// <summary>
	/// The lowercase members hold 0 and 1, with adjust as the default.
	/// </summary>
	adjust = 0,
	permanent_increase = 1
}
public enum StatTypes
{
	/// <summary>
	/// None = 0 is the default. The stats are pinned from STR = 1 to MovesLeft = 15.
	/// </summary>
	None = 0,
	STR = 1,
	AGI = 2,
	WIS = 3,
	VIT = 4,
	PhysicalDamage = 5,
	KnockbackChance = 6,
	AP = 7,
	CriticalChance = 8,
	MP = 9,
	MagicDamage = 10,
	HP = 11,
	Protection = 12,
	CurrentMP = 13,
	CurrentHP = 14,
	MovesLeft = 15
}
public enum TargetingType
{
	/// <summary>
	/// Each FromTarget member equals its base shape plus 3: SquareFromTarget 3 = Square 0 + 3,
	/// DirectLineFromTarget 4 = 1 + 3, and StarFromTarget 5 = 2 + 3.
	/// </summary>
	Square = 0,
	DirectLine = 1,
	Star = 2,
	/// <summary>
	/// Includes an extra layer of selection where the holder can select the effect’s “source” point.
	/// </summary>
	SquareFromTarget = 3,
	/// <summary>
	/// Includes an extra layer of selection where the holder can select the effect’s “source” point.
	/// </summary>
	DirectLineFromTarget = 4,
	/// <summary>
	/// Includes an extra layer of selection where the holder can select the effect’s “source” point.
	/// </summary>
	StarFromTarget = 5
}
public enum TauntType
{
	/// <summary>
	/// None = 0 is the default, and the taunts are pinned at 1 to 4.
	/// </summary>
	None = 0,
	Lobby_Weak = 1,
	Lobby_Strong = 2,
	Lobby_Insult = 3,
	Emperor = 4
}
/// <summary>
/// Values of Unit.Team (an int): 0 the player's, 1 the enemy's, 2 objects and neutrals.
/// </summary>
public static class Team
{
	/// <summary>
	/// As const fields, these values are copied into each caller at compile time.
	/// </summary>
	public const int PlayerCharacter = 0, EnemyCharacter = 1, NeutralObject = 2;
}
/// <summary>
/// Describe what a unit should do when the temporary effect ends.
/// </summary>
public enum TemporaryOnDeathInteraction
{
	None = 0,
	Explode = 1,
	SpawnSkeleton = 2
}
public enum TooltipMiniIconType
{
	/// <summary>
	/// Values are implicit, from NoLOS = 0 to MeleeAttack = 53. AOERange1 to AOERange5 hold 6 to 10
	/// and EffectAOE1 to EffectAOE5 hold 11 to 15, each set consecutive, so AOERange1 + 2 is
	/// AOERange3.
	/// </summary>
	NoLOS,
	TargetDirectLine,
	TargetStar,
	Exclusion1,
	Exclusion2,
	TargetingTemp3,
	AOERange1,
	AOERange2,
	AOERange3,
	AOERange4,
	AOERange5,
	EffectAOE1,
	EffectAOE2,
	EffectAOE3,
	EffectAOE4,
	EffectAOE5,
	PreventsLiquids,
	SpreadsThroughLiquids,
	PreventsAerials,
	PreventsNonAerials,
	HasSpreading,
	HasMoving,
	HasSpreadingAtDuration,
	HasMovingAtDuration,
	SpawnTileWhenDurationEnds,
	RemovesAllTiles,
	Clone,
	Specter,
	CantTargetBoss,
	CantTargetObject,
	PreventCrit,
	ChargeOnKO,
	ChargeOnMelee,
	Targeting_All,
	Targeting_Enemies,
	Targeting_Friendlies,
	Targeting_Self,
	Targeting_FriendliesNotSelf,
	Targeting_AllNotSelf,
	Targeting_EnemiesDead,
	Targeting_FriendliesDead,
	Targeting_Dead,
	Targeting_AllTiles,
	Targeting_AllTilesNoUnits,
	Targeting_AllTilesNotSelf,
	Targeting_SpecificTiles,
	Targeting_Summoned,
	Targeting_FriendlySummoned,
	Targeting_EnemySummoned,
	Objects,
	UnderUnits,
	UnoccupiedTile,
	RemovesFire,
	MeleeAttack
}
public enum TooltipSpecialInstructions
{
	/// <summary>
	/// DockLeft is 0 and the default; the four docks hold 0 to 3.
	/// </summary>
	DockLeft,
	DockRight,
	DockTop,
	DockBottom
}
/// <summary>
/// Values form two blocks: 0 to 10, and 100 to 104, where GameEnd through GameEndAftermath are the
/// only members at 100 or above. Victory 101, Defeat 102 and Tie 103 are exactly 100 more than the
/// same names in GameEndResult.
/// </summary>
[Serializable]
public enum TurnState
{
	GameStart = 0,
	GameStartPreparations = 1,
	StartGlobalTurn = 2,
	DealPlayerTurn = 3,
	HumanPlayerCanActPreCheck = 4,
	HumanPlayerCanAct = 5,
	ContinueAITurn = 6,
	EndPlayerTurnStep1 = 7,
	EndPlayerTurnStep2 = 8,
	EndGlobalTurn = 9,
	Wait = 10,
	GameEnd = 100,
	Victory = 101,
	Defeat = 102,
	Tie = 103,
	GameEndAftermath = 104
}
public enum TutorialCategory
{
	/// <summary>
	/// General is 0 and the default, with Battle, Map and Characters at 1 to 3.
	/// </summary>
	General = 0,
	Battle = 1,
	Map = 2,
	Characters = 3
}
