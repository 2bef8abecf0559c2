using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Hard difficulty CPU. Each Think method queues actions on the player instead of acting directly,
/// and most of them end by queuing the next phase.
/// </summary>
public class HardCPUPlayerController : CPUPlayerController {
	
	/// <summary>
	/// Picks a continent in this order: a fully owned one, then a conquest target, then the
	/// continent of a random owned nation. Queues the command center placement, then END_TURN.
	/// </summary>
	protected override void ThinkAboutCommandCenter() {				
		List<Continent> continentsOwned = game.map.GetContinentsOwnedByPlayer(player);
		List<ContinentToConquer> continentsToConquer = GetContinentsToConquer();
		
		Continent selectedContinent = null;
		
		if (continentsOwned.Count > 0) { // CPU owns all nations in the continent:
			// Takes the first owned continent in map order.
			selectedContinent = continentsOwned[0];
		}
		else if (continentsToConquer.Count > 0) {
			// select continent from the list:
			foreach (ContinentToConquer cto in continentsToConquer) {
				// Skips continents that already hold a CPU command center, and those scored at
				// zero or below.
				if (!HasCPUCommandCenter(cto.continent) && cto.points > 0) {
					selectedContinent = cto.continent;
					break;
				}
			}
			// if none was found then pick a random continent to conquer
			if (selectedContinent == null) {
				// Count is positive here, so the exclusive upper bound always gives a valid index.
				int randomIndex = Random.Range(0, continentsToConquer.Count);
				selectedContinent = continentsToConquer[randomIndex].continent;
			}
		}
		else { // there are no continents owned or continents to conquer								
			// Requires at least one owned nation for a valid index.
			int randomIndex = Random.Range(0, player.NationsOwned.Count);
			selectedContinent = player.NationsOwned[randomIndex].continent;
		}
		
		Nation commandCenterNation = PickOwnRandomNationFromContinent(selectedContinent);
		Debug.Log("command center nation=" + commandCenterNation.name + " id="+commandCenterNation.nationId);
		player.AddActionToQueue(ActionFactory.Instance.CreateSetCommandCenterAction(player, commandCenterNation));
		player.AddActionToQueue(ActionFactory.Instance.CreateSetPlayerPhaseAction(player, PlayerPhase.END_TURN));
	}
	
	/// <summary>
	/// Precondition: the player owns at least one nation in the continent, otherwise the list below
	/// has no valid index.
	/// </summary>
	private Nation PickOwnRandomNationFromContinent(Continent continent) {
		List<Nation> nationsOwnedByPlayer = new List<Nation>();
		foreach (Nation nation in continent.nations) {
			if (nation.Owner == this.player) {
				nationsOwnedByPlayer.Add(nation);
			}
		}
		
		// The upper bound is exclusive, so 3 owned nations give index 0, 1 or 2.
		int randomIndex = Random.Range(0, nationsOwnedByPlayer.Count);
		
		return nationsOwnedByPlayer[randomIndex];
	}
	
	/// <summary>
	/// Decides how many troops follow a conquest from nationUsedToAttack into
	/// conqueredNationInLastAttack. The running total may go negative, and only a positive result
	/// queues a move.
	/// </summary>
	protected override void ThinkAboutMovingTroops() {
		int troopsToMove = 0;
		
		// following a path to the command center:
		if (pathToCommandCenter != null) {
			// move all troops towards the command center, leaving 1 troop behind:
			troopsToMove = nationUsedToAttack.Troops - 1;
		} else {
			List<Continent> continentsOwned = game.map.GetContinentsOwnedByPlayer(player);
			
			// check for intercontinental connections:
			if (continentsOwned.Contains(nationUsedToAttack.continent) && nationUsedToAttack.HasIntercontinentalConnection()) {
				// if attacker nation continent owned by player : keep 2 troops to strengthen it
				troopsToMove -= 2;
			}
			
			if (continentsOwned.Contains(conqueredNationInLastAttack.continent) && conqueredNationInLastAttack.HasIntercontinentalConnection()) {
				// if nation conquered is continent owned by player: move 2 troops to strenthen position
				troopsToMove += 2;
			}
			
			// check if all enemies around the conquered nation are also connected to the attacking nation:
			bool enemiesCoveredByAttacker = true;
			// Covered means every enemy neighbour of the conquered nation also borders the
			// attacker. Both nations then face the same threats, so nothing is added.
			foreach (Nation enemy in conqueredNationInLastAttack.connections) {
				if (enemy.Owner != this.player) {
					bool isShared = false;
					foreach (Nation connection in nationUsedToAttack.connections) {
						if (enemy == connection) {
							isShared = true;
							break;
						}
					}
					enemiesCoveredByAttacker = enemiesCoveredByAttacker && isShared;
				}
			}
			
			if (!enemiesCoveredByAttacker) {
				// check if all enemies around the attacking nation are also connected to the conquered nation:
				bool enemiesCoveredByConquered = true;
				// Converse test: if the attacker has no enemy neighbour that the conquered nation
				// lacks, the attacker can be emptied forward.
				foreach (Nation enemy in nationUsedToAttack.connections) {
					if (enemy.Owner != this.player) {
						bool isShared = false;
						foreach (Nation connection in conqueredNationInLastAttack.connections) {
							if (connection == enemy) {
								isShared = true;
								break;
							}
						}
						enemiesCoveredByConquered = enemiesCoveredByConquered && isShared;
					}
				}
				
				if (enemiesCoveredByConquered) {
					int troopsToMoveTowardsConqueredNation = nationUsedToAttack.Troops - 1;
					
					// at most 3 troops for strategic, all the rest if it is classic
					if (game.GameType == GameType.STRATEGIC_GAME_TYPE) {
						// Example: an attacker with 8 troops offers 7, but a strategic game sends
						// 3.
						troopsToMove += Mathf.Min (3, troopsToMoveTowardsConqueredNation);
					}
					else {						
						troopsToMove += troopsToMoveTowardsConqueredNation;
					}
				}
				else {
					// The attacker keeps the larger of its attack need and its defence need.
					int tofight = CalculateTroopsNeededToAttack(nationUsedToAttack);
					int defensetofight = CalculateTroopsNeededToDefend(nationUsedToAttack);
					
					float minimumTroopsToFight = Mathf.Max(tofight, defensetofight);
					
					// keep extra troops for an intercontinental connection
					if (nationUsedToAttack.HasIntercontinentalConnection()) {
						foreach (Continent coo in continentsOwned) {
							if (coo.nations.Contains(nationUsedToAttack)) {
								// The int overload excludes the maximum, so this adds 1 or 2. It
								// applies only when the attacker lies in a fully owned continent.
								minimumTroopsToFight += Random.Range(1, 3);
								break;
							}
						}
					}
					
					float troopsNeededAtConqueredNation = Mathf.Max(CalculateTroopsNeededToAttack(conqueredNationInLastAttack), CalculateTroopsNeededToDefend(conqueredNationInLastAttack));
					int nationTroops = nationUsedToAttack.Troops;
					
					// Sends only what exceeds the kept minimum plus one, and only when the
					// conquered nation itself needs troops.
					if (nationTroops > minimumTroopsToFight && troopsNeededAtConqueredNation > 0) {
						// Example: 10 troops with a minimum of 6 sends 3 and keeps 7.
						int extraTroopsAbleToSend = (int)(nationTroops - minimumTroopsToFight - 1);
						
						if (game.GameType == GameType.STRATEGIC_GAME_TYPE) {
							troopsToMove += (int)(Mathf.Min (3f, extraTroopsAbleToSend));
						}
						else {
							troopsToMove += extraTroopsAbleToSend;
						}
					}
				}
			}
		}
		
		
		if (troopsToMove > 0) {
			// Clamped so at least one troop stays in the attacking nation.
			troopsToMove = Mathf.Min(troopsToMove,nationUsedToAttack.Troops - 1);
			
			// Limit to 3 troops in strategic mode:
			if (game.GameType == GameType.STRATEGIC_GAME_TYPE) {
				// Outside attack rounds, the strategic cap of 3 does not apply here.
				if (game.RoundType == RoundType.ATTACK_ROUND || game.RoundType == RoundType.FIRST_ATTACK_ROUND) {
					troopsToMove = Mathf.Min(3, troopsToMove);
				}
			}
			
			player.AddActionToQueue(ActionFactory.Instance.CreateMoveTroopAction(player, nationUsedToAttack, conqueredNationInLastAttack, troopsToMove));
		}
		
		// Always returns to the attack phase, whether or not troops moved.
		player.AddActionToQueue(ActionFactory.Instance.CreateSetPlayerPhaseAction(player, PlayerPhase.ATTACK));
	}

	/// <summary>
	/// Queues at most one move per call, taken from the first owned nation that qualifies. END_TURN
	/// is queued only when no nation yields a move.
	/// </summary>
	protected override void ThinkAboutFortifications() {
		List<Continent> continentsOwnedByPlayer = game.map.GetContinentsOwnedByPlayer(player);
		
		foreach (Nation nation in player.NationsOwned) {
			int troops = nation.NumberOfTroopsAvailableForMovement;
			if (troops > 0) {
				// defend troops first:
				int minimumDefendingTroops = CalculateTroopsNeededToDefend(nation);
			
				// first condition : if countinent is owned and there is a intercontinent connection in the nation we keep some extra troops to defend:
				if (IsNationInContinents(continentsOwnedByPlayer, nation)) {
					if (nation.HasIntercontinentalConnection()) {
						// Holds back 2 more troops on an intercontinental border of a fully owned
						// continent.
						minimumDefendingTroops += 2;
					}
				}
			
				// Check if there are more troops than the demanded to defend:
				if (troops > minimumDefendingTroops) {
					// Surplus over the defensive minimum. If the offensive step is reached, it is
					// replaced by the surplus over the offensive minimum.
					int extraTroops = troops - minimumDefendingTroops;
				
					// move to own nations that have less defense than this nation has if is already under threat of attack
					foreach (Nation connection in nation.connections) {
						if (connection.Owner == this.player) {
							// The neighbour's shortfall: its defence need minus the troops it
							// already holds.
							int troopsNeededToDefend = CalculateTroopsNeededToDefend(connection) - connection.Troops;
							if (troopsNeededToDefend > 0) {
								// move all troops until completion of defense or until all troops from node are depleted
								player.AddActionToQueue(ActionFactory.Instance.CreateMoveTroopAction(player, nation, connection, Mathf.Min(troopsNeededToDefend, extraTroops)));
								return;
							}
						}
					}
				
					// move first troops to own offensive nations:
					// first condition : troops left has to be greater than the minimum to attack:
					int minimumOffensiveTroops = CalculateTroopsNeededToAttack(nation);
					// The offensive surplus is measured from the attack need, not the defence
					// need.
					if (troops > minimumOffensiveTroops) {
						// update extra troops
						extraTroops = troops - minimumOffensiveTroops;
						
						// find an own nation that is offensive possible:
						foreach (Nation connection in nation.connections) {
							if (connection.Owner == this.player) {
								int troopsNeededToAttack = CalculateTroopsNeededToAttack(connection);
								// move minimum of needed troops to attack or extra troops available:
								if (troopsNeededToAttack > 0) {
									// Moves to the first owned neighbour with a positive attack
									// need, capped by the surplus.
									player.AddActionToQueue(ActionFactory.Instance.CreateMoveTroopAction(player, nation, connection, Mathf.Min(troopsNeededToAttack, extraTroops)));
									return;
								}
							}
						}
					}
				
					// move wherever possible as long as first condition is fulfilled :
					if (troops > minimumOffensiveTroops && troops > minimumDefendingTroops) {
						Nation safestConnection = null;
					
						// find safest connection, the own nation with the most connections:
						int safety = nation.GetEnemyControlledNationConnectionsCount(this.player);
						foreach (Nation connection in nation.connections) {
							if (connection.Owner == this.player && connection.connections.Count > safety) {
								safestConnection = connection;
								safety = connection.connections.Count;
							}
						}
					
						if (safestConnection != null) {
							// Example: 8 movable troops with an attack need of 5 sends 3.
							player.AddActionToQueue(ActionFactory.Instance.CreateMoveTroopAction(player, nation, safestConnection, extraTroops));
							return;
						} else { // nation doesnt have intercontinental connection : find nation in continent with intercontinental connection
							// Reached only when no neighbour beat the bar. A nation that already
							// has an intercontinental link keeps its troops.
							if (!nation.HasIntercontinentalConnection()) {
								foreach (Nation connection in nation.connections) {
									if (connection.Owner == this.player && connection.HasIntercontinentalConnection()) {
										player.AddActionToQueue(ActionFactory.Instance.CreateMoveTroopAction(player, nation, connection, extraTroops));
										return;
									}
								}
							}
						}
					}
				}
			}
		}
		
		player.AddActionToQueue(ActionFactory.Instance.CreateSetPlayerPhaseAction(player, PlayerPhase.END_TURN));
	}

	/// <summary>
	/// Returns true whenever a card was passed and one of the placement steps ran. Priority order:
	/// regain a lost command center, defend an owned one, guard an endangered continent, then build
	/// toward a conquest target.
	/// </summary>
	protected override bool ThinkAboutReinforcements(Card card) {

		// No Reinforcement in first turn:
		if (player.Reinforcements == 0 && card == null) {
			// Invasion games outside the first reinforcement round move on to drawing cards; every
			// other case ends the turn.
			if (game.GameType == GameType.INVASION_GAME_TYPE && game.RoundType != RoundType.FIRST_REINFORCEMENTS_ROUND) {
				// grab cards:
				player.AddActionToQueue(ActionFactory.Instance.CreateSetPlayerPhaseAction(player, PlayerPhase.PRE_ATTACK_CARDS));
			} else {
				player.AddActionToQueue(ActionFactory.Instance.CreateSetPlayerPhaseAction(player, PlayerPhase.END_TURN));
			}
			return false;
		}

		// prioritize placing troops on command center first:
		if (player.CommandCenterLocation != null && player.CommandCenterLocation.Owner != player) {
			// place troops unto neighbors (first neighbor found) of command center if the nation doesnt belong to the owner:
			foreach (Nation connection in player.CommandCenterLocation.connections) {
				if (connection.Owner == player) {// place troops in first available connection:
					bool isCard = false;
					
					if (card != null) {
						isCard = true;
						
						switch(card.CardType) {
						case CardType.SMALL_REINFORCEMENTS:
							player.AddActionToQueue( ActionFactory.Instance.CreateSmallReinforcementAction(player, connection, card) );
							break;
						case CardType.MEDIUM_REINFORCEMENTS:
							player.AddActionToQueue( ActionFactory.Instance.CreateMediumReinforcementAction(player, connection, card) );
							break;
						case CardType.BIG_REINFORCEMENTS:
							player.AddActionToQueue( ActionFactory.Instance.CreateBigReinforcementAction(player, connection, card) );
							break;
						default:
							break;
						}
					} else {
						// All pending reinforcements go onto this one neighbour.
						player.AddActionToQueue(ActionFactory.Instance.CreatePlaceTroopAction(player, connection, player.Reinforcements));
					}
					
					// Stops at the first owned neighbour. If there is none, control falls through
					// to the next steps.
					return isCard;
				}
			}
		}

		// placing on command center if troops are needed to meet defense
		int troopsToDefend = CalculateTroopsNeededToDefend(player.CommandCenterLocation);
		// Applies only when the CPU still holds its command center and it is short of defence.
		if (player.CommandCenterLocation != null && player.CommandCenterLocation.Owner == player && troopsToDefend > 0) {
			bool isCard = false;
			
			if (card != null) {
				isCard = true;
				switch(card.CardType) {
				case CardType.SMALL_REINFORCEMENTS:
					player.AddActionToQueue( ActionFactory.Instance.CreateSmallReinforcementAction(player, player.CommandCenterLocation, card) );
					break;
				case CardType.MEDIUM_REINFORCEMENTS:
					player.AddActionToQueue( ActionFactory.Instance.CreateMediumReinforcementAction(player, player.CommandCenterLocation, card) );
					break;
				case CardType.BIG_REINFORCEMENTS:
					player.AddActionToQueue( ActionFactory.Instance.CreateBigReinforcementAction(player, player.CommandCenterLocation, card) );
					break;
				default:
					break;
				}
			} else {
				// Example: a defence need of 4 with 3 reinforcements places 3.
				int amount = Mathf.Min(troopsToDefend, player.Reinforcements);
				player.AddActionToQueue(ActionFactory.Instance.CreatePlaceTroopAction(player, player.CommandCenterLocation, amount));
			}
			
			return isCard;
		}

		// check first if its needed to place troops to stop an invasion in a continent owned
		Continent continent = null;

		List<Continent> continentsOwnedByPlayer = game.map.GetContinentsOwnedByPlayer(player);
		if (continentsOwnedByPlayer.Count > 0) {
			continent = GetContinentInMostDangerousSituation(continentsOwnedByPlayer);
		}
		
		if (continent != null) {
			Nation bestNation = null;
			// Starts at 0, so only owned intercontinental nations with a positive defence need can
			// be chosen.
			int maxTroopsNeeded = 0;// find best nation to place troops :
			foreach (Nation nation in continent.nations) {
				if (nation.Owner == player && nation.HasIntercontinentalConnection()) {
					int troopsNeededToDefend = CalculateTroopsNeededToDefend(nation);
					if (troopsNeededToDefend > maxTroopsNeeded) {
						bestNation = nation;
						maxTroopsNeeded = troopsNeededToDefend;
					}
				}
			}
			
			bool isCard = false;
			
			if (card != null) {
				isCard = true;
				switch(card.CardType) {
				case CardType.SMALL_REINFORCEMENTS:
					player.AddActionToQueue( ActionFactory.Instance.CreateSmallReinforcementAction(player, bestNation, card) );
					break;
				case CardType.MEDIUM_REINFORCEMENTS:
					player.AddActionToQueue( ActionFactory.Instance.CreateMediumReinforcementAction(player, bestNation, card) );
					break;
				case CardType.BIG_REINFORCEMENTS:
					player.AddActionToQueue( ActionFactory.Instance.CreateBigReinforcementAction(player, bestNation, card) );
					break;
				default:
					break;
				}
			} else {
				// only 1 troop to place to defend intercontinent
				player.AddActionToQueue(ActionFactory.Instance.CreatePlaceTroopAction(player, bestNation, Mathf.Min(player.Reinforcements, 1)));
			}
			
			return isCard;
		} else { // No continent is under threat in a owned continent:

			List<ContinentToConquer> continentsToConquer = GetContinentsToConquer();
		
			Continent continentToReinforce = null;
		
			// With no conquest target, a random owned continent is reinforced; otherwise the first
			// target in the list.
			if (continentsToConquer.Count == 0) {
				List<Continent> continentsOwned = game.map.GetContinentsOwnedByPlayer(player);
				if (continentsOwned.Count > 0) {
					int randomContinentIndex = Random.Range(0, continentsOwned.Count);
					continentToReinforce = continentsOwned[randomContinentIndex];
				}
			} else {
				continentToReinforce = continentsToConquer[0].continent;
			}
		
			int maximumTotalRequirements = 0;
		
			int maximumEnemyTroopsTrans = 0;
		
			int troopsToMove = 0;
		
			Nation nationToPlaceTroops = null;
			foreach (Nation nation in continentToReinforce.nations) {
				if (nation.Owner == player) { // only use to attack will be reinforcements
				
					int attackRequirements = this.CalculateTroopsNeededToAttack(nation);
					
					if (attackRequirements > 0) {
						// count enemy troops around the nation:
						int enemyTroops = 0;
						int enemyTroopsTrans = 0;
						
						foreach (Nation connection in nation.connections) {
							if (connection.Owner != player) {
								// Enemy troops across an intercontinental link are tallied
								// separately and used only for ties.
								if (Nation.IsConnectionIntercontinental(nation, connection)) {
									enemyTroopsTrans += connection.Troops;
								} else {
									enemyTroops += connection.Troops;
								}
							}
						}
						
						// The most same-continent enemy troops wins. An equal count wins only with
						// a larger intercontinental total than the one recorded.
						if (enemyTroops > maximumTotalRequirements) {
							maximumTotalRequirements = enemyTroops;
							troopsToMove = attackRequirements;
							nationToPlaceTroops = nation;
						} else if (enemyTroops == maximumTotalRequirements && enemyTroopsTrans > maximumEnemyTroopsTrans) {
							nationToPlaceTroops = nation;
							troopsToMove = attackRequirements;
							maximumEnemyTroopsTrans = enemyTroopsTrans;
						}
					}
				}
			}
			
			// Fallback across all owned nations: the one with the most enemy neighbours receives
			// every reinforcement. Nations with no enemy neighbour are never picked.
			if (nationToPlaceTroops == null) {
				// find random nation to build up - to nation with most edges
				int numberOfEdges = 0;
				foreach (Nation nation in player.NationsOwned) {
					
					int connects = 0;
					foreach (Nation connection in nation.connections) {
						if (connection.Owner != player) {
							connects++;
						}
					}
					
					// select best connects:
					if (connects > numberOfEdges) {
						numberOfEdges = connects;
						nationToPlaceTroops = nation;
						troopsToMove = player.Reinforcements;
					}
				}
			}
			
			bool isCard = false;
			
			if (card != null) {
				isCard = true;
				switch(card.CardType) {
				case CardType.SMALL_REINFORCEMENTS:
					player.AddActionToQueue( ActionFactory.Instance.CreateSmallReinforcementAction(player, nationToPlaceTroops, card) );
					break;
				case CardType.MEDIUM_REINFORCEMENTS:
					player.AddActionToQueue( ActionFactory.Instance.CreateMediumReinforcementAction(player, nationToPlaceTroops, card) );
					break;
				case CardType.BIG_REINFORCEMENTS:
					player.AddActionToQueue( ActionFactory.Instance.CreateBigReinforcementAction(player, nationToPlaceTroops, card) );
					break;
				default:
					break;
				}
			} else {
				// Never places more than the chosen attack need or the reinforcements available.
				player.AddActionToQueue(ActionFactory.Instance.CreatePlaceTroopAction(player, nationToPlaceTroops, Mathf.Min(player.Reinforcements, troopsToMove)));
			}
			
			return isCard;		
		}
	}
	
	/// <summary>
	/// Queues at most one attack per call. POST_ATTACK_CARDS is queued only when no attack was
	/// found and the path was not advanced.
	/// </summary>
	protected override void ThinkNextAttack() {
		bool attackActionAdded = false;
		
		// first check if is command center controller.
		if (pathToCommandCenter != null && pathToCommandCenter.Count > 1) {
			Nation nationFrom = pathToCommandCenter[0];
			Nation nationTo = pathToCommandCenter[1];
			if (nationFrom.Owner == player) {
				if (nationTo.Owner == player) {
					// conquered next nation in path:
					pathToCommandCenter.Remove(nationFrom);
					return;
				}
				else {
					// Attacks only if the source may still attack, can leave a troop behind, and
					// the target's owner may be attacked.
					if (!(player.NationsUnavailableForAttack.Contains(nationFrom) || nationFrom.Troops <= 1 || player.PlayersUnavailableForAttack.Contains(nationTo.Owner))) {
						attackActionAdded = true;
						player.AddActionToQueue(ActionFactory.Instance.CreateAttackAction(player, nationFrom, nationTo));
					}
				}
			}
		} else {
			List<NationOffensivePossibility> offensivePossibilities = new List<NationOffensivePossibility>();
			
			foreach (Nation nation in player.NationsOwned) {
				// More than one troop is needed, since one must stay behind.
				if (nation.Troops > 1 && !player.NationsUnavailableForAttack.Contains(nation)) {
					float offensiveCapacity = this.CalculateOffensiveCapacity(nation);
					if (offensiveCapacity > 0) { // has at least 1 free potential attack
						NationOffensivePossibility nop = new NationOffensivePossibility();
						nop.nation = nation;
						nop.offensiveCapacity = offensiveCapacity;
						offensivePossibilities.Add(nop);
					}
				}
			}

			/**
			 * AI algorithm:
			 * 		o The AI will start eradicating countinents first by finding the nation with best strengths and use remaining points to attack another nation.
			 * 		o If nothing has been conquered yet, the AI passively attacks nations where it has at least twice the enemy troops.
			 */
			
			// start eradicating continents first by attacking stronger nations to eradicate opponents:
			foreach (NationOffensivePossibility nop in offensivePossibilities) {
				// determine what is a safe value to own/enemy troops ratio
				// The troops ratio grows with every conquered nation so as to be more passive in conquering
				double safeValue = (numberOfConqueredNations == 0) ? safeOwnEnemyTroopsRatio : safeOwnEnemyTroopsRatio * Mathf.Sqrt(numberOfConqueredNations);
				if (nop.offensiveCapacity >= safeValue) {
					// find nation that has less troops from connections
					Nation nationConnection = null;
					float enemyTroopsToAttackRatio = 0;
					foreach (Nation connection in nop.nation.connections) {
						// find safest nation, first nation should be the own CC
						if (connection.Owner != this.player && !player.PlayersUnavailableForAttack.Contains(connection.Owner)) {
							// The player's own command center, if held by an enemy next door, is
							// attacked before anything else.
							if (player.CommandCenterLocation == connection) {
								nationConnection = connection;
								break;
							}
							
							// An empty enemy nation is taken at once.
							if (connection.Troops == 0) {
								nationConnection = connection;
								break;
							}
							
							// The troop difference is floored at 1 and raised by half when both
							// nations share a continent. Example: 7 against 3 in one continent
							// scores 6.
							float troopRatio = Mathf.Max(nop.nation.Troops - connection.Troops, 1);
							if (nop.nation.continent == connection.continent) {
								troopRatio *= 1.5f;
							}
							// The strict comparison keeps the first of equally scored neighbours.
							if (troopRatio > enemyTroopsToAttackRatio) {
								nationConnection = connection;
								enemyTroopsToAttackRatio = troopRatio;
							}
						}
					}
					
					if (nationConnection != null) {
						attackActionAdded = true;
						player.AddActionToQueue(ActionFactory.Instance.CreateAttackAction(player, nop.nation, nationConnection));
						attacksMade++;
						break;
					}
				}
			}
			
			// If didnt find any continent to eradicate and conquered nr of nations are 0, we do passive attacks that are safe if enemy doesnt play first.
			if (!attackActionAdded && numberOfConqueredNations == 0) {
				foreach (NationOffensivePossibility nop in offensivePossibilities) {
					// find enemy nation with at most half the troops
					Nation nationConnection = null;
					foreach (Nation connection in nop.nation.connections) {
						if (connection.Owner != this.player && !player.PlayersUnavailableForAttack.Contains(connection.Owner)) {
							// Own troops must be at least double the defender's: 6 attacks 3 but
							// not 4.
							if (nop.nation.Troops >= 2 * connection.Troops) {
								nationConnection = connection;
								break;
							}
						}
					}
					
					// Uses Unity's implicit bool, which is false for null or a destroyed object.
					if (nationConnection) {
						attackActionAdded = true;
						player.AddActionToQueue(ActionFactory.Instance.CreateAttackAction(player, nop.nation, nationConnection));
						break;
					}
				}
			}
		}
		
		if (!attackActionAdded) {
			player.AddActionToQueue(ActionFactory.Instance.CreateSetPlayerPhaseAction(player, PlayerPhase.POST_ATTACK_CARDS));
		}
	}
}
