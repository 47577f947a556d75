using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using System;

public partial class AI : MonoBehaviour
{
	//the AI system works by cycling through a series of components, starting with skills that most effectively damage the player and level them off with sequentially less effective skills
	
	//each skill uses different targeting (i.e the Attack skill has enemy FORMATION because being adjacent to the target is what's important, whereas the cone has PLAYER-TARGETS because the logic for determining user location is different)
	
	//we put all viable skills in a descending order, try to use the most effective in the first cycle, then the second most effective in the second cycle, etc until AI can't find anything it can use
	//(within this system there are ways to make the AI avoid hazards on the battlefield)
	
	//at the end of which AI resorts to moving towards a target, using a set list of preferable targets according to its 'PerceivedValue_EnemyTargetPriority' field

	private IEnumerator HandleAIActionProcessingCoroutine()
	{
		// Re-entry guard: a second start while a run is active exits at once. Every exit path
		// below clears AIProcessRunning, so any new early return must clear it too, or the AI
		// never runs again.
		if (AIProcessRunning == true)
		{
			yield break;
		}
		AIProcessRunning = true;
		// Reset at the start of each run; the final continue check at the end of the travel
		// fallback reads it before restarting the AI.
		AboutToPassCurrentTurn = false;
		
		#region Wait For Animations

			// The short wait followed by a yielded frame gives animations triggered on this frame
			// a chance to register before the nested loop polls them.
			if (AnimationController.instance.AreThereImportantAnimationsRunning() == true)
			{
				yield return new WaitForSeconds(0.1f);
			}
		
			yield return null;

			// The inner loop waits out the current animations. The extra frame then catches
			// animations chained on as they finish, so the outer loop only exits after a frame
			// with nothing running.
			while (AnimationController.instance.AreThereImportantAnimationsRunning() == true)
			{
				while (AnimationController.instance.AreThereImportantAnimationsRunning() == true)
				{
					yield return new WaitForSeconds(0.1f);
				}
				yield return null;
			}
		
		#endregion


		#region If AI Is Dead at Start Of Processing
		// A dead unit must never act. Its turn is either left to advance on its own or is ended
		// explicitly below.
		if (Current_ControlledAIUnit.Dead == true)
		{
			Debug.Log("AI was dead at start of processing");
			// The flag is cleared before any early exit in this branch, so the unit can be
			// processed again later.
			this.AIProcessRunning = false;
			// Turn states with an enum value of 100 or more exit right away, without forcing a
			// turn change.
			if ((int)TurnHandler.instance.CurrentTurnState >= 100)
			{
				yield break;
			}

			if (TurnHandler.instance.CurrentTurnState != TurnState.Wait)
			{
				Debug.LogWarning("Turn state was: " + TurnHandler.instance.CurrentTurnState.ToString() + " when AI was dead at turn start");
				yield break;
			}

			// Only the unit that holds the turn may end it. This keeps a stale coroutine from
			// ending another unit's turn.
			if (TurnHandler.instance.UnitWithTurn != this.Current_ControlledAIUnit)
			{
				Debug.LogWarning("Dead AI still had process running even though another unit had turn");
				yield break;
			}

			yield return new WaitForSeconds(0.1f);

			#region Wait For Animations

				do
				{
					while (AnimationController.instance.AreThereImportantAnimationsRunning() == true)
					{
						yield return new WaitForSeconds(0.1f);
					}
					yield return null;
				}
				while (AnimationController.instance.AreThereImportantAnimationsRunning() == true);

			#endregion

			//we give the turn a moment to move on by itself, if it doesn't, we end it
			var currentlyExecutingAITurnState = TurnHandler.instance.CurrentTurnState;
			// Gives the turn up to 40 x 0.1s = 4s to move on by itself. Any change of unit or
			// state during that time means something else handled it.
			for (int i = 0; i < 40; i++)
			{
				if (TurnHandler.instance.UnitWithTurn != this.Current_ControlledAIUnit)
				{
					yield break;
				}
				if (TurnHandler.instance.CurrentTurnState != currentlyExecutingAITurnState)
				{
					yield break;
				}
				yield return new WaitForSeconds(0.1f);
			}

			#region Wait For Animations

				do
				{
					while (AnimationController.instance.AreThereImportantAnimationsRunning() == true)
					{
						yield return new WaitForSeconds(0.1f);
					}
					yield return null;
				}
				while (AnimationController.instance.AreThereImportantAnimationsRunning() == true);

			#endregion

			// Checked again after the animation wait, because the turn may have advanced during
			// it.
			if (TurnHandler.instance.UnitWithTurn != this.Current_ControlledAIUnit)
			{
				yield break;
			}
			if (TurnHandler.instance.CurrentTurnState != currentlyExecutingAITurnState)
			{
				yield break;
			}

			// The turn is forced forward only when it is still this dead unit's and still in the
			// same state after the grace period.
			TurnHandler.instance.ChangeStateImmediately(TurnState.EndPlayerTurnStep1);
			yield break;
		}
		#endregion


		#region If Battle Is Ending

			// No decision-making once the battle is flagged to end.
			if (TurnHandler.instance.GameShouldEnd > 0)
			{
				this.AIProcessRunning = false;
				yield break;
			}

		#endregion

		//we're starting the AI process at end of turn - we check if any enemies might trigger behavior to attack during this turn (we also look for status effects that affect processing further down)
		AITurnStartActions(this.Current_ControlledAIUnit);

		//we get all skills ordered by their value
		var OrderedPreferrableSkills = GetOrderedListOfPreferableSkills();
		//we calculate what skills don't have any effect on the player, but are very useful when available (the best example is an 'aoe stun' or something similar - if the player is far away, using this is viable, but if he's standing next to skeleton, we can do much more
		var AvailableSituationalSkills = GetListOfAvailableSituationalSkills();

		//we clear our backup values
		var preferableskillbackup = (Skill: (Skill)null, UseLocation: Vector2Int.zero, Value: 0f, Target: (Unit)null, HazardPathIndex: 0, HazardPathNodes: (List<Node>)null, PathIssue: PathFindingIssue.None);
		//currentskillvaluelimit helps us quantify how selective the AI should be with skills, and whether to use situational skills
		var currentskillvaluelimit = 1f;
		//normally behavior looks like this: turn 1 uses the most valuable skill, turn 2 the second most valuable, etc - when a skill of value of X is found, it will use it as long as it has value of 0.1 * X or more, basically instantly becoming less selective
		var firstSkillLowValueLimit = 0f;

		if (OrderedPreferrableSkills.Count > 0)
		{
			// The cut-off depends on difficulty and on the top-ranked value. Skills ranked at or
			// above it count as "first tier".
			firstSkillLowValueLimit = GetOptimalValueForDifficultyLevel(currentskillvaluelimit, OrderedPreferrableSkills[0].PerceivedFinalValue);
		}
		
		//we get a skill matching our performance value limit
		var skillcounter = -1;
		// skillcounter ends as the index of the last skill whose value meets the cut-off. It stays
		// -1 when the list is empty or even the top skill falls short. This relies on the list
		// being sorted by descending value.
		foreach (var item in OrderedPreferrableSkills)
		{
			//we reached the skill value limit we want
			if (item.PerceivedFinalValue >= firstSkillLowValueLimit)
			{
				skillcounter++;
			}
			else
			{
				break;
			}
		}

		//this is used to refine the skill used further down
		var skillcyclingside = -1;
		// The search starts at skillcounter and walks upwards toward index 0, the best skill. If
		// skillcounter is already 0, there is nothing above it, so it walks down the list right
		// away.
		if (skillcounter == 0)
		{
			skillcyclingside = 1;
		}

		//we also initialise our counter with the newly found skill id
		var CurrentAIActionID = skillcounter;

		#region Find Best Usable Skill

		//if we couldn't find a single acceptable position to use the skill, we skip to the next skill
		//(we move the skillcounter up if the top values have nothing usable, and down if the lowest values have nothing usable)
		for (; CurrentAIActionID < OrderedPreferrableSkills.Count; CurrentAIActionID = CurrentAIActionID + skillcyclingside)
		{
			//if the ai cycled all the way to the bottom (or there are no skills it can use), then we prime the cycle to look from top to bottom
			if (CurrentAIActionID < 0)
			{
				CurrentAIActionID = skillcounter;
				skillcyclingside = 1;
				continue;
			}

			//AI will curb its performance - the lower an AI skill is ranked, the more strict this limit function will be
			//(this limit function is completely made up by me and will likely need a lot of tuning - preferably one that's dependant on many different variables)
			if (currentskillvaluelimit >= OrderedPreferrableSkills[CurrentAIActionID].PerceivedFinalValue)
			{
				break;
			}

			//we get a possible skill to use
			var PossibleAIskill = OrderedPreferrableSkills[CurrentAIActionID].ActualSkill;
			var PossibleUsePosition = OrderedPreferrableSkills[CurrentAIActionID].UseLocation;
			var skillstarget = OrderedPreferrableSkills[CurrentAIActionID].target;
			
			//crowd control skills have no targets, so we check if the result of the skill is negative inside it, or not
				//if the skill is CC and would have negative effect, we give it an opposite target (i.e if the AI is a golem, and has 'root' skill, and the target is a human, we mark golem as the target)
			//skills that have no negative effect are just used on-the-spot if it's possible
			//(free roaming skills are handled like targeted skills)
			if (skillstarget == Current_ControlledAIUnit && PossibleAIskill.AINotes.Contains(AIOperationalNotes.UseFreeformTargeting) == false)
			{
				var ConditionsForUsingSkill = false;
				
				//we're checking if the AI would like to use the skill enough to reposition itself
				if (Current_MovesRemaining == 1)
				{
					ConditionsForUsingSkill = true;
				}
				else if (PossibleAIskill.ConsumesTurns == 0 && Current_ControlledAIUnit.CharacterDetails.DoesCharacterHaveThisSpeciality(CharacterSpeciality.ZeroCooldowns) == false)
				{
					ConditionsForUsingSkill = true;
				}
				else if (BattleMapManager.instance.DoesThisTileHaveHarmfulDynamicTiles(Current_ControlledAIUnit.CurrentLocation, false) == false)
				{
					ConditionsForUsingSkill = true;
				}
				else
				{
					//there is a free tile near the AI
					var FreeSubtitute = GetRandomFreeTileNextToTile(Current_ControlledAIUnit.CurrentLocation, LocationOrderCriteria.Random, 5);
					if (FreeSubtitute == Current_ControlledAIUnit.CurrentLocation)
					{
					 	ConditionsForUsingSkill = true;
					}
					else
					{
						var zeronumber = 0;
						var pathissue = PathFindingIssue.None;
						// The move budget of 20 and hazard avoidance of 99 apply only to this
						// short step off a harmful tile.
						var PossibleMovementPath = GetMovementRouteForLocation(Current_ControlledAIUnit.CurrentLocation, FreeSubtitute, 20, 99, ref zeronumber, ref pathissue);
						//if there is no safe route, we won't consider repositioning into it, we'll instead just use the skill
						if (PossibleMovementPath == null || (IsPathFatalToAI(PossibleMovementPath, zeronumber) == true))
						{
							ConditionsForUsingSkill = true;
						}
						else
						{
							//we check various movement amounts until we find a spot where we can use the skill
							var maxstepcount = Mathf.Min(PossibleMovementPath.Count, Current_MovesRemaining-1);
							for (int i = 0; i < maxstepcount; i++)
							{
								yield return new WaitForSeconds(GlobalVariables.DelayBeforeAIMove * WaitMultiplier);
								
								#region Wait For Animations

									while (AnimationController.instance.AreThereImportantAnimationsRunning() == true)
									{
										yield return new WaitForSeconds(0.1f);
									}
									
								#endregion

								#region If AI is Dead
								if (Current_ControlledAIUnit.Dead == true)
								{
									if (AIDebugLogging == true)
									{
										Debug.Log("AI unit died between movement steps");
									}
									StartCoroutine(EndTurnIfNeeded());
									this.AIProcessRunning = false;
									yield break;
								}
								#endregion


								//we check if use a situational skill
								var opportunityvalue = CheckForSituationalOpportunities(AvailableSituationalSkills, AboutToUseSkill: PossibleAIskill, CurrentTarget: skillstarget);
								//if the situational skill is worth it sufficiently, then we interrupt the selfmovement
								if (opportunityvalue.situationalvalue > OrderedPreferrableSkills[CurrentAIActionID].PerceivedFinalValue)
								{
									
									if (AIDebugLogging == true)
									{
										Debug.Log("Going to use an opportunity: " + opportunityvalue.ToString());
									}

									// When the opportunity has no separate user tile, the skill is
									// aimed from the user's current location.
									StartCoroutine(UseSkill(opportunityvalue.skill, opportunityvalue.skill_user_position_tile ?? opportunityvalue.user.CurrentLocation, opportunityvalue.user));
		
									this.AIProcessRunning = false;
									yield break;
								}

								var nextmovementtile = GetAdjustedCoordinate(PossibleMovementPath[i]);
								
								UnitBattleManager.instance.MoveUnit(Current_ControlledAIUnit, nextmovementtile);
								//tiles that move the unit on by themselves need the AI process to restart from the new location
								if (BattleMapManager.instance.IsThereDynamicTileOfTypeOnTile(nextmovementtile, DynamicTileType.Tornado) != null ||
									BattleMapManager.instance.IsThereDynamicTileOfTypeOnTile(nextmovementtile, DynamicTileType.Ice) != null)
								{
									yield return new WaitForSeconds(0.1f);
									
									#region Wait For Animations

										while (AnimationController.instance.AreThereImportantAnimationsRunning() == true)
										{
											yield return new WaitForSeconds(0.1f);
										}

										yield return new WaitForSeconds(0.1f);
										
									#endregion

									this.AIProcessRunning = false;
									// The restart happens only while the same unit turn is still
									// rolling. This keeps the AI from acting in a turn that has
									// already been handed on.
									if (CheckIfTurnShouldBeContinue() == true && TurnHandler.instance.RollingUnitTurnID == this.CurrentAITurnID)
									{
										HandleAIAction(this.Current_ControlledAIUnit);
									}
									yield break;
								}
							}

							//we check if we can still move
							if (Current_ControlledAIUnit.MovesLeft > 0)
							{
								ConditionsForUsingSkill = true;
							}
							PossibleMovementPath = null;
						}
					}
				}
					
				//we reposition itself, ei if conditions exit, else we just use the skill
					
				if (ConditionsForUsingSkill == true)
				{
					yield return new WaitForSeconds(GlobalVariables.DelayBeforeAIMove * WaitMultiplier);
									
					#region Wait For Animations

						while (AnimationController.instance.AreThereImportantAnimationsRunning() == true)
						{
							yield return new WaitForSeconds(0.1f);
						}
									
					#endregion
						
					#region If AI is Dead
					if (Current_ControlledAIUnit.Dead == true)
					{
						if (AIDebugLogging == true)
						{
							Debug.Log("AI unit died between movement steps");
						}
						StartCoroutine(EndTurnIfNeeded());
						this.AIProcessRunning = false;
						yield break;
					}
					#endregion
					
					if (AIDebugLogging == true)
					{
						Debug.Log("About to use a skill: " + PossibleAIskill);
					}
					StartCoroutine(UseSkill(PossibleAIskill, PossibleUsePosition, skillstarget));
					this.AIProcessRunning = false;
					yield break;
				}
			}
			else
			{
				//we have a skill that isn't CLWD, so we check which tiles this skill can be used on
				
				List<Vector2Int> preferablelocations = null; 

				// The barrel-pushing melee is used only at its ranked position, with no search for
				// other tiles.
				if (PossibleAIskill == MeleeForBarrelPushing) //this is a weird failsafe to avoid AI breaking in certain barrels, which shouldn't happen unless a janky setup (edge case issue)
				{
					preferablelocations = new List<Vector2Int>{PossibleUsePosition}; 
				}
				else
				{
					// Candidate tiles must be reachable within Current_MovesRemaining - 1 moves.
					preferablelocations = GetListOfPotentiaLocationsForUsingSkill(Current_ControlledAIUnit.CurrentLocation, PossibleUsePosition, PossibleAIskill, Current_MovesRemaining - 1);
				}

				//if the skill can be used, we look for a way to possibly travel to a location to use it
				if (preferablelocations == null || preferablelocations.Count == 0)
				{
					//if the preffered skill can't be used, we try to see whether a movement skill gets us in range of it
					foreach (var item in AvailableSituationalSkills)
					{
						var supplementaryskillmovenumber = 0;
						// Normal walking (moves minus one) is added to the movement skill's reach.
						// A rooted unit keeps only the instant-movement reach, and skips
						// effect-strength movement entirely.
						var supplementaryskillmovenumber2 = Current_MovesRemaining - 1;
						if (item.AINotes.Contains(AIOperationalNotes.InstantMovementBasedOnRange) == true)
						{
							supplementaryskillmovenumber = item.Range;
							if (Current_UnitIsRooted == true)
							{
								supplementaryskillmovenumber2 = 0;
							}
						}
						else if (Current_UnitIsRooted == false && item.AINotes.Contains(AIOperationalNotes.NormalMovementBasedOnEffectStrength) == true)
						{
							supplementaryskillmovenumber = item.SpecialEffectStrength;
						}
						else
						{
							continue;
						}
							
							
						preferablelocations = GetListOfPotentiaLocationsForUsingSkill(Current_ControlledAIUnit.CurrentLocation, PossibleUsePosition, PossibleAIskill, supplementaryskillmovenumber2 + supplementaryskillmovenumber, IgnoreRooted: true);

						if (preferablelocations != null && preferablelocations.Count > 0)
						{
							if (AIDebugLogging == true)
							{
								Debug.Log("Able to hit with skill thanks to movement option: " + item.ID + " " + PossibleAIskill.ID);
							}

							//if the skill moves the user by its effect strength, we use it on the spot
							if (item.AINotes.Contains(AIOperationalNotes.NormalMovementBasedOnEffectStrength) == true)
							{
								yield return new WaitForSeconds(GlobalVariables.DelayBeforeAIMove * WaitMultiplier);
										
								#region Wait For Animations

									while (AnimationController.instance.AreThereImportantAnimationsRunning() == true)
									{
										yield return new WaitForSeconds(0.1f);
									}
										
								#endregion
									
								#region If AI is Dead
								if (Current_ControlledAIUnit.Dead == true)
								{
									Debug.LogWarning("!!! AI unit died before using instant movement skill? Should not happen probably");
									StartCoroutine(EndTurnIfNeeded());
									this.AIProcessRunning = false;
									yield break;
								}
								#endregion

								if (AIDebugLogging == true)
								{
									Debug.Log("About to use a skill: " + PossibleAIskill);
								}
								StartCoroutine(UseSkill(item, Current_ControlledAIUnit.CurrentLocation, Current_ControlledAIUnit));
								this.AIProcessRunning = false;
								yield break;
							}
							else
							{
								//this is reassign the variables so that the movement process below can do its thing
								var preferablelocations3 = OrderSkillUseLocationsBasedOnSkillType(PossibleAIskill, preferablelocations, skillstarget);

								// The movement skill becomes the skill to use, aimed at the
								// best-ranked tile from which the original skill could then be
								// used.
								PossibleAIskill = item;
								//AI prefers attacking, support, or hurt itself, depending on the situational needs for the skill
								PossibleUsePosition = preferablelocations3[0].Location;
								skillstarget = null;

								preferablelocations = GetListOfPotentiaLocationsForUsingSkill(Current_ControlledAIUnit.CurrentLocation, PossibleUsePosition, item, Current_MovesRemaining - 1);
								break;
							}
						}
					}
				}

				//if the skill can be used, we look for a way to possibly travel to a location to use it
				if (preferablelocations != null && preferablelocations.Count > 0)
				{
					List<(Vector2Int Location, float PerceivedFinalValue)> preferablelocations2 = null;
					// A single candidate needs no ranking; it gets a nominal value of 1.
					if (preferablelocations.Count == 1)
					{
						preferablelocations2 = new List<(Vector2Int Location, float PerceivedFinalValue)> { (preferablelocations[0], 1f) };
					}
					else
					{
						//AI prefers attacking, support, or hurt itself, depending on the situational needs for the skill
						preferablelocations2 = OrderSkillUseLocationsBasedOnSkillType(PossibleAIskill, preferablelocations, skillstarget);
					}

					var lowvalue = 0f;
					if (preferablelocations2.Count > 0)
					{
						// The cut-off lies somewhere between the worst and best tile values,
						// depending on difficulty. Tiles are walked in the same up-then-down order
						// as the skills above.
						lowvalue = GetOptimalValueForDifficultyLevel(preferablelocations2[preferablelocations2.Count-1].PerceivedFinalValue, preferablelocations2[0].PerceivedFinalValue);
					}

	        		var prefindexer = -1; 

					foreach (var item in preferablelocations2)
					{
						if (item.PerceivedFinalValue < lowvalue)
						{
							break;
						}
						prefindexer++;
					}

					var adder = -1;
					if (prefindexer == 0)
					{
						adder = 1;
					}
					var CurrentLocationID = prefindexer;
						
						
					for (; CurrentLocationID < preferablelocations2.Count; CurrentLocationID = CurrentLocationID + adder)
					{
						if (CurrentLocationID < 0)
						{
							CurrentLocationID = prefindexer;
							adder = 1;
							continue;
						}
					
						var preferredposition = preferablelocations2[CurrentLocationID].Location;
		
						if (AIDebugLogging == true)
						{
							Debug.Log("Trying to find path to: " + preferredposition);
						}

						//if we're already standing on the location, we use the skill right away
						if (preferredposition == Current_ControlledAIUnit.CurrentLocation)
						{
							//we check if use a situational skill
							var opportunityvalue = CheckForSituationalOpportunities(AvailableSituationalSkills, AboutToUseSkill: PossibleAIskill, CurrentTarget: skillstarget);
							//if the situational skill is worth it sufficiently, then we interrupt the selfmovement
							if (opportunityvalue.situationalvalue > OrderedPreferrableSkills[CurrentAIActionID].PerceivedFinalValue)
							{
								
								if (AIDebugLogging == true)
								{
									Debug.Log("Going to use an opportunity: " + opportunityvalue.ToString());
								}

								StartCoroutine(UseSkill(opportunityvalue.skill, opportunityvalue.skill_user_position_tile ?? opportunityvalue.user.CurrentLocation, opportunityvalue.user));
			
								this.AIProcessRunning = false;
								yield break;
							}

							yield return new WaitForSeconds(GlobalVariables.DelayBeforeAIMove * WaitMultiplier);

							if (AIDebugLogging == true)
							{
								Debug.Log("About to use a skill (in current location): " + PossibleAIskill);
							}
							StartCoroutine(UseSkill(PossibleAIskill, PossibleUsePosition, skillstarget));
							this.AIProcessRunning = false;
							yield break;
						}
					
						//we get the movement path
						var zeronumber = 0;
						var pathissue = PathFindingIssue.None;
						// The path uses the default hazard avoidance and a budget of moves minus
						// one.
						var Unit_Path = GetMovementRouteForLocation(Current_ControlledAIUnit.CurrentLocation, preferredposition, Current_MovesRemaining - 1, DefaultHazardAvoidance_Value, ref zeronumber, ref pathissue);
						
						// Null, fatal or over-long paths skip to the next candidate tile;
						// over-long means more than moves minus one steps.
						if (Unit_Path == null || IsPathFatalToAI(Unit_Path, zeronumber) == true || Unit_Path.Count > Current_MovesRemaining-1)
						{
							continue;
						}
						
						//AI likes to look a bit mindful if it has the option to avoid hazards
						//AI is programmed to check at the in-battle charts - if skill is more valuable overall than AI's limit, but avoiding dynamic tiles leads to the AI dropping lower on the library, it will consider avoiding the dynamic tiles and resort to the lower tier skill - if it drops completely in the list still, we loop back to try to find a usable skill above it (the one it dropped out off)
						
						//current skill value minus a % of the hazardous tiles on the path, skill is used once a skill with smaller value than this resulting number is found, there are probably skils (like a golem that heals himself) which especially dislike using something on a hazardous tile
						if (zeronumber > 0)
						{
							if (preferableskillbackup.Skill == null)
							{
								// Example: value 10, two hazardous tiles,
								// MovementHazardAvoidance_Value 0.1 gives 10 x (1 - 0.2) = 8. Any
								// later skill worth 8 or less ends the search and the backup is
								// used. The clamp keeps the limit from going below 0 on long
								// hazardous paths.
								currentskillvaluelimit = Mathf.Clamp(OrderedPreferrableSkills[CurrentAIActionID].PerceivedFinalValue*(1-zeronumber*AIValues.MovementHazardAvoidance_Value), 0, float.MaxValue);
								preferableskillbackup = (PossibleAIskill, PossibleUsePosition, OrderedPreferrableSkills[CurrentAIActionID].PerceivedFinalValue, skillstarget, zeronumber, Unit_Path, pathissue);

								if (AIDebugLogging == true)
								{
									Debug.Log("Setting skill scenario backup value limit to: " + currentskillvaluelimit);
								}
							}
							else
							{
								// Only the first backup sets the limit. Later candidates replace
								// it only when their path has fewer hazardous tiles.
								if (preferableskillbackup.HazardPathIndex > zeronumber)
								{
									preferableskillbackup = (PossibleAIskill, PossibleUsePosition, OrderedPreferrableSkills[CurrentAIActionID].PerceivedFinalValue, skillstarget, zeronumber, Unit_Path, pathissue);
								}
							}
							
							continue;
						}
						
						//we travel across the path
						foreach (Node node in Unit_Path)
						{
							yield return new WaitForSeconds(GlobalVariables.DelayBeforeAIMove * WaitMultiplier);
										
							#region Wait For Animations

								while (AnimationController.instance.AreThereImportantAnimationsRunning() == true)
								{
									yield return new WaitForSeconds(0.1f);
								}
										
							#endregion
									
							#region If AI is Dead
							if (Current_ControlledAIUnit.Dead == true)
							{
								if (AIDebugLogging == true)
								{
									Debug.Log("AI unit died between movement steps");
								}
								StartCoroutine(EndTurnIfNeeded());
								this.AIProcessRunning = false;
								yield break;
							}
							#endregion

							//we check if use a situational skill
							var opportunityvalue = CheckForSituationalOpportunities(AvailableSituationalSkills, AboutToUseSkill: PossibleAIskill, CurrentTarget: skillstarget);
							//if the situational skill is worth it sufficiently, then we interrupt the selfmovement
							if (opportunityvalue.situationalvalue > OrderedPreferrableSkills[CurrentAIActionID].PerceivedFinalValue)
							{
								
								if (AIDebugLogging == true)
								{
									Debug.Log("Going to use an opportunity: " + opportunityvalue.ToString());
								}

								StartCoroutine(UseSkill(opportunityvalue.skill, opportunityvalue.skill_user_position_tile ?? opportunityvalue.user.CurrentLocation, opportunityvalue.user));
			
								this.AIProcessRunning = false;
								yield break;
							}


							var nextmovementtile = GetAdjustedCoordinate(node);
							
							UnitBattleManager.instance.MoveUnit(Current_ControlledAIUnit, nextmovementtile);
							//tiles that move the unit on by themselves need the AI process to restart from the new location
							if (BattleMapManager.instance.IsThereDynamicTileOfTypeOnTile(nextmovementtile, DynamicTileType.Tornado) != null ||
								BattleMapManager.instance.IsThereDynamicTileOfTypeOnTile(nextmovementtile, DynamicTileType.Ice) != null)
							{
								yield return new WaitForSeconds(0.1f);
							
								#region Wait For Animations

									while (AnimationController.instance.AreThereImportantAnimationsRunning() == true)
									{
										yield return new WaitForSeconds(0.1f);
									}

									yield return new WaitForSeconds(0.1f);
								
								#endregion

								this.AIProcessRunning = false;
								if (CheckIfTurnShouldBeContinue() == true && TurnHandler.instance.RollingUnitTurnID == this.CurrentAITurnID)
								{
									HandleAIAction(this.Current_ControlledAIUnit);
								}
								yield break;
							}
						}

						Unit_Path = null;
						
						//we use the skill
						yield return new WaitForSeconds(GlobalVariables.DelayBeforeAIMove * WaitMultiplier);
										
						#region Wait For Animations

							while (AnimationController.instance.AreThereImportantAnimationsRunning() == true)
							{
								yield return new WaitForSeconds(0.1f);
							}
										
						#endregion
						
						#region If AI is Dead
						if (Current_ControlledAIUnit.Dead == true)
						{
							if (AIDebugLogging == true)
							{
								Debug.Log("AI unit died between movement steps");
							}
							StartCoroutine(EndTurnIfNeeded());
							this.AIProcessRunning = false;
							yield break;
						}
						#endregion
										
						if (AIDebugLogging == true)
						{
							Debug.Log("About to use a skill: " + PossibleAIskill);
						}

						StartCoroutine(UseSkill(PossibleAIskill, PossibleUsePosition, skillstarget));
						this.AIProcessRunning = false;
						yield break;
					
					}
					
					
					//we nullify the ids to make sure the code moves onto the next skill
					PossibleAIskill = null;
					PossibleUsePosition = Vector2Int.zero;
					skillstarget = null;
				}
			}
		}
		
		#endregion


		#region goto: If Arrived At Preferred Location
		
		// Reached only when no safe path was found. The stored hazardous route is walked, with the
		// same opportunity, death and Tornado/Ice checks as a safe route.
		if (preferableskillbackup.Skill != null)
		{
			//we travel across the path
			foreach (Node node in preferableskillbackup.HazardPathNodes)
			{
				yield return new WaitForSeconds(GlobalVariables.DelayBeforeAIMove * WaitMultiplier);
				
				#region Wait For Animations

					while (AnimationController.instance.AreThereImportantAnimationsRunning() == true)
					{
						yield return new WaitForSeconds(0.1f);
					}
							
				#endregion
						
				#region If AI is Dead
				if (Current_ControlledAIUnit.Dead == true)
				{
					if (AIDebugLogging == true)
					{
						Debug.Log("AI unit died between movement steps");
					}
					StartCoroutine(EndTurnIfNeeded());
					this.AIProcessRunning = false;
					yield break;
				}
				#endregion


				//we check if use a situational skill
				var opportunityvalue = CheckForSituationalOpportunities(AvailableSituationalSkills, AboutToUseSkill: preferableskillbackup.Skill, CurrentTarget: preferableskillbackup.Target);
				//if the situational skill is worth it sufficiently, then we interrupt the selfmovement
				if (opportunityvalue.situationalvalue > preferableskillbackup.Value)
				{
					
					if (AIDebugLogging == true)
					{
						Debug.Log("Going to use an opportunity: " + opportunityvalue.ToString());
					}

					StartCoroutine(UseSkill(opportunityvalue.skill, opportunityvalue.skill_user_position_tile ?? opportunityvalue.user.CurrentLocation, opportunityvalue.user));
			
					this.AIProcessRunning = false;
					yield break;
				}

				var nextmovementtile = GetAdjustedCoordinate(node);

				UnitBattleManager.instance.MoveUnit(Current_ControlledAIUnit, nextmovementtile);
				//tiles that move the unit on by themselves need the AI process to restart from the new location
				if (BattleMapManager.instance.IsThereDynamicTileOfTypeOnTile(nextmovementtile, DynamicTileType.Tornado) != null ||
					BattleMapManager.instance.IsThereDynamicTileOfTypeOnTile(nextmovementtile, DynamicTileType.Ice) != null)
				{
					yield return new WaitForSeconds(0.1f);
				
					#region Wait For Animations

						while (AnimationController.instance.AreThereImportantAnimationsRunning() == true)
						{
							yield return new WaitForSeconds(0.1f);
						}

						yield return new WaitForSeconds(0.1f);
							
					#endregion

					this.AIProcessRunning = false;
					if (CheckIfTurnShouldBeContinue() == true && TurnHandler.instance.RollingUnitTurnID == this.CurrentAITurnID)
					{
						HandleAIAction(this.Current_ControlledAIUnit);
					}
					yield break;
				}
			}
		
			yield return new WaitForSeconds(GlobalVariables.DelayBeforeAIMove * WaitMultiplier);
	
			#region Wait For Animations

				while (AnimationController.instance.AreThereImportantAnimationsRunning() == true)
				{
					yield return new WaitForSeconds(0.1f);
				}
		
			#endregion
									
			#region If AI is Dead
			if (Current_ControlledAIUnit.Dead == true)
			{
				if (AIDebugLogging == true)
				{
					Debug.Log("AI unit died between movement steps");
				}
				StartCoroutine(EndTurnIfNeeded());
				this.AIProcessRunning = false;
				yield break;
			}
			#endregion
										
										
			if (AIDebugLogging == true)
			{
				Debug.Log("About to use a skill: " + preferableskillbackup.Skill);
			}
			StartCoroutine(UseSkill(preferableskillbackup.Skill, preferableskillbackup.UseLocation, preferableskillbackup.Target));
			this.AIProcessRunning = false;
			yield break;
		}
		#endregion
		
		
		if (AIDebugLogging == true)
		{
			Debug.Log("No viable skills, resort to traveling");	
		}
		
		
		var OrderedListOfTargets = GetOrderedListOfPreferableTargets();
		List<Node> Unit_TargetPath = null;
		
		PathFindingIssue targetpathissue = PathFindingIssue.None;
		// Same backup scheme as for skills, but for plain movement toward targets when no skill
		// applies.
		var preferablebackuppath = (preferablemovepathbackup_Path: (List<Node>)null, preferablemovepathbackup_Value: 0f, preferablemovepathbackup_PathLength:0, preferablemovepathbackup_PathIssue: PathFindingIssue.None);
		
		var backuplimit = 0f;
		
		#region Find Route to Target

		for (int Actionnumber = 0; Actionnumber < OrderedListOfTargets.Count; Actionnumber++)
		{
			//the target is worth less than the backup path we already found
			if (OrderedListOfTargets[Actionnumber].ActionValue < backuplimit)
			{
				Unit_TargetPath = preferablebackuppath.preferablemovepathbackup_Path;
				targetpathissue = preferablebackuppath.preferablemovepathbackup_PathIssue;
				break;
			}
			
			var unitlocationtarget = OrderedListOfTargets[Actionnumber].TargetUnit.CurrentLocation;
			
			// The route is aimed at a free tile next to the target. When no neighbour is free, the
			// call returns the target's own tile and the target is skipped.
			unitlocationtarget = GetRandomFreeTileNextToTile(unitlocationtarget, LocationOrderCriteria.Random, 5);
			
			//if there is no free tile next to the preferred target, we get the next
			if (unitlocationtarget == OrderedListOfTargets[Actionnumber].TargetUnit.CurrentLocation)
			{
				continue;
			}
			
			//if the target can be reached by AI, then
			var zeronumber = 0;
			targetpathissue = PathFindingIssue.None;
			// A move budget of 99 lets the route run past this turn's moves; only the first
			// Current_MovesRemaining nodes are walked.
			Unit_TargetPath = GetMovementRouteForLocation(Current_ControlledAIUnit.CurrentLocation, unitlocationtarget, 99, 20, ref zeronumber, ref targetpathissue);

			//if this path is fatal (leads directly into death), then try looking for another route
			if (Unit_TargetPath != null && IsPathFatalToAI(Unit_TargetPath, zeronumber) == true)
			{
				// Fatal paths are discarded outright and never kept as a backup.
				Unit_TargetPath = null;
			}
			else if (zeronumber > 0 && Unit_TargetPath != null)
			{
				if (preferablebackuppath.preferablemovepathbackup_Path == null)
				{
					preferablebackuppath = (Unit_TargetPath, OrderedListOfTargets[Actionnumber].ActionValue, zeronumber, targetpathissue);

					// The target discount is twice the skill one. Example: value 10, two hazardous
					// tiles, 0.1 gives 10 x (1 - 0.4) = 6.
					backuplimit = Mathf.Clamp(OrderedListOfTargets[Actionnumber].ActionValue*(1-zeronumber*AIValues.MovementHazardAvoidance_Value*2), 0, float.MaxValue);
					
					if (AIDebugLogging == true)
					{
						Debug.Log("Setting target selection backup value limit to: " + backuplimit);
					}
				}
				else
				{
					if (preferablebackuppath.preferablemovepathbackup_PathLength > zeronumber)
					{
						preferablebackuppath = (Unit_TargetPath, OrderedListOfTargets[Actionnumber].ActionValue, zeronumber, targetpathissue);
					}
				}

				// On the last target, the best backup is used even if the loop never drops below
				// the limit.
				if ((Actionnumber+1) == OrderedListOfTargets.Count)
				{
					Unit_TargetPath = preferablebackuppath.preferablemovepathbackup_Path;
					targetpathissue = preferablebackuppath.preferablemovepathbackup_PathIssue;
				}
			}
			else if (Unit_TargetPath != null)
			{
				// The first safe, non-fatal path ends the search.
				break;
			}
		}
		// A hazardous backup path is still used when the last target gave no route.
		if (Unit_TargetPath == null && preferablebackuppath.preferablemovepathbackup_Path != null)
		{
			Unit_TargetPath = preferablebackuppath.preferablemovepathbackup_Path;
			targetpathissue = preferablebackuppath.preferablemovepathbackup_PathIssue;
		}
		#endregion


		#region If AI Can't Find a Viable Route to Any Target

		// No route at all: with no targets, or while rooted, the turn is passed. Otherwise the
		// unit steps toward the top target one move at a time.
		if (Unit_TargetPath == null)
		{	
			if (OrderedListOfTargets.Count == 0)
			{
				Debug.LogWarning("!!! AI HAS NO TARGETS");

				StartCoroutine(PassWithDelay());
				this.AIProcessRunning = false;
				yield break;
			}
			else
			{
				if (AIDebugLogging == true)
				{
					Debug.Log("AI couldn't find a good path to any target");
				}
			}

			if (Current_UnitIsRooted == true)
			{
				StartCoroutine(PassWithDelay());
				this.AIProcessRunning = false;
				yield break;
			}
		
			//we step towards the most preferred target one move at a time
			for (int i = 0; i < Current_MovesRemaining; i++)
			{
				yield return new WaitForSeconds(GlobalVariables.DelayBeforeAIMove * WaitMultiplier);
							
				#region Wait For Animations

					while (AnimationController.instance.AreThereImportantAnimationsRunning() == true)
					{
						yield return new WaitForSeconds(0.1f);
					}

				#endregion
							
				#region If AI is Dead
				if (Current_ControlledAIUnit.Dead == true)
				{
					if (AIDebugLogging == true)
					{
						Debug.Log("AI unit died between movement steps (movetowards)");
					}
					StartCoroutine(EndTurnIfNeeded());
					this.AIProcessRunning = false;
					yield break;
				}
				#endregion

				yield return new WaitForSeconds(0.1f);

				#region check for high value skills (distant)

				//if we find a situational skill that deals very high direct damage from afar, we interrupt the movement, and use the skill instead
				var opportunityvalue = CheckForSituationalOpportunities(AvailableSituationalSkills, AboutToUseSkill: null, CurrentTarget: null);
				// While moving without a skill, only opportunities above the fixed
				// ValueLimitForSituationalOpportunity interrupt movement.
				if (opportunityvalue.situationalvalue > AIValues.ValueLimitForSituationalOpportunity)
				{
					if (AIDebugLogging == true)
					{
						Debug.Log("Going to use an opportunity: " + opportunityvalue.ToString());
					}

					StartCoroutine(UseSkill(opportunityvalue.skill, opportunityvalue.skill_user_position_tile ?? opportunityvalue.user.CurrentLocation, opportunityvalue.user));
					this.AIProcessRunning = false;
					yield break;
				}

				#endregion

				if (OrderedListOfTargets.Count == 0)
				{
					break;
				}

				var moveresult = MoveTowardsUnit(OrderedListOfTargets[0].TargetUnit);
				// MoveTowardsUnit result 0 stops stepping, and 5 ends the run with no restart or
				// pass. Result 2 restarts the process after animations, just as Tornado/Ice do.
				if (moveresult == 0)
				{
					break;
				}
				if (moveresult == 5)
				{
					this.AIProcessRunning = false;
					yield break;
				}
				if (moveresult == 2)
				{
					yield return new WaitForSeconds(0.1f);
			
					#region Wait For Animations

						while (AnimationController.instance.AreThereImportantAnimationsRunning() == true)
						{
							yield return new WaitForSeconds(0.1f);
						}
					
						yield return new WaitForSeconds(0.1f);
					
					#endregion

					this.AIProcessRunning = false;
					if (CheckIfTurnShouldBeContinue() == true && TurnHandler.instance.RollingUnitTurnID == this.CurrentAITurnID)
					{
						HandleAIAction(this.Current_ControlledAIUnit);
					}
					yield break;
				}
			}
				
				
			//after moving AI is done with its turn, but it can sometimes continue into next turn if movement didn't consume all moves - in cases where there are still AI characters, player might break AI by doing so, so we check for it
			this.AIProcessRunning = false;
			
			// If the turn is still this unit's after walking, the run waits 4s plus animations. It
			// restarts only if the turn has still not passed on.
			if (CheckIfTurnShouldBeContinue() == true && TurnHandler.instance.RollingUnitTurnID == this.CurrentAITurnID && AboutToPassCurrentTurn == false)
			{
				yield return new WaitForSeconds(4);
				
				#region Wait For Animations

					while (AnimationController.instance.AreThereImportantAnimationsRunning() == true)
					{
						yield return new WaitForSeconds(0.1f);
					}
					
					yield return new WaitForSeconds(0.1f);
					
				#endregion

				if (CheckIfTurnShouldBeContinue() == true && TurnHandler.instance.RollingUnitTurnID == this.CurrentAITurnID && AboutToPassCurrentTurn == false)
				{
					Debug.Log("Rare occasion: AI continued turn after full process");
					HandleAIAction(this.Current_ControlledAIUnit);
				}
			
			}
			yield break;
		}
		#endregion
		

		#region Travel Across Path to Target
		
		for (int i = 0; i < Current_MovesRemaining; i++)
		{
			yield return new WaitForSeconds(GlobalVariables.DelayBeforeAIMove * WaitMultiplier);
			
			#region Wait For Animations

				while (AnimationController.instance.AreThereImportantAnimationsRunning() == true)
				{
					yield return new WaitForSeconds(0.1f);
				}
				
			#endregion

			// Running out of moves here ends the run without passing the turn.
			if (Current_ControlledAIUnit.MovesLeft <= 0)
			{
				Debug.LogWarning("!!! FOR SOME REASON AI RAN OUT OF MOVES TOO EARLY");
				this.AIProcessRunning = false;
				yield break;
			}
					
			#region If AI is Dead
			if (Current_ControlledAIUnit.Dead == true)
			{
				if (AIDebugLogging == true)
				{
					Debug.Log("AI unit died between movement steps (movepath)");
				}
				StartCoroutine(EndTurnIfNeeded());
				this.AIProcessRunning = false;
				yield break;
			}
			#endregion

			// When the path has fewer nodes than moves left, the process restarts instead of
			// idling, so it can re-plan from the nearer tile.
			if (i >= Unit_TargetPath.Count)
			{
				if (AIDebugLogging == true)
				{
					Debug.Log("AI: Ran out of path nodes to follow to target - all targets likely walled off");
				}

				yield return new WaitForSeconds(0.1f);

				this.AIProcessRunning = false;
				if (CheckIfTurnShouldBeContinue() == true && TurnHandler.instance.RollingUnitTurnID == this.CurrentAITurnID)
				{
					HandleAIAction(this.Current_ControlledAIUnit);
				}
				yield break;
			}

			#region check for high value skills (distant)

			//if we find a situational skill that deals very high direct damage from afar, we interrupt the movement, and use the skill instead
			var opportunityvalue = CheckForSituationalOpportunities(AvailableSituationalSkills, AboutToUseSkill: null, CurrentTarget: null);
			if (opportunityvalue.situationalvalue > AIValues.ValueLimitForSituationalOpportunity)
			{
				if (AIDebugLogging == true)
				{
					Debug.Log("Going to use an opportunity: " + opportunityvalue.ToString());
				}

				StartCoroutine(UseSkill(opportunityvalue.skill, opportunityvalue.skill_user_position_tile ?? opportunityvalue.user.CurrentLocation, opportunityvalue.user));
				this.AIProcessRunning = false;
				yield break;
			}

			#endregion

			var nextmovementtiledist = GetAdjustedCoordinate(Unit_TargetPath[i]);
			if (AIDebugLogging == true)
			{
				Debug.Log("Moving AI unit to: " + nextmovementtiledist);
			}

			UnitBattleManager.instance.MoveUnit(Current_ControlledAIUnit, nextmovementtiledist);
			//tiles that move the unit on by themselves need the AI process to restart from the new location
			if (BattleMapManager.instance.IsThereDynamicTileOfTypeOnTile(nextmovementtiledist, DynamicTileType.Tornado) != null ||
				BattleMapManager.instance.IsThereDynamicTileOfTypeOnTile(nextmovementtiledist, DynamicTileType.Ice) != null)
			{
				yield return new WaitForSeconds(0.1f);
			
				#region Wait For Animations

					while (AnimationController.instance.AreThereImportantAnimationsRunning() == true)
					{
						yield return new WaitForSeconds(0.1f);
					}
				
					yield return new WaitForSeconds(0.1f);
				
				#endregion

				this.AIProcessRunning = false;
				if (CheckIfTurnShouldBeContinue() == true && TurnHandler.instance.RollingUnitTurnID == this.CurrentAITurnID)
				{
					HandleAIAction(this.Current_ControlledAIUnit);
				}
				yield break;
			}
		}

		// A full walk hands control back to the process while the same turn is still rolling, for
		// example to use a skill now in reach.
		this.AIProcessRunning = false;
		
		if (CheckIfTurnShouldBeContinue() == true && TurnHandler.instance.RollingUnitTurnID == this.CurrentAITurnID)
		{
			HandleAIAction(this.Current_ControlledAIUnit);
		}
		
		#endregion
	}
}
