/*
 * Holds the middle-difficulty CPU decision steps. Each override reads the board through game.map,
 * the player's nations and their connections. It then queues actions built by ActionFactory onto
 * the player's queue, which Player.Update runs one at a time from the head. The troop-need helpers
 * (CalculateTroopsNeededToAttack, CalculateTroopsNeededToDefend) and the target list come from the
 * base class; a positive need is treated as a reason to act. Steps that finish their work queue a
 * phase change so the turn moves on. ThinkAboutFortifications and ThinkAboutReinforcements can
 * instead return after queueing a single move or placement.
 */
using UnityEngine;
using System.Collections.Generic;

public class MediumCPUPlayerController : CPUPlayerController
{
	/// <summary>
	/// Picks one owned nation for the command center. The continent is the first fully owned one,
	/// else a random entry from GetContinentsToConquer, else the continent of a random owned
	/// nation. A random owned nation inside that continent is then chosen, and the
	/// set-command-center action is queued before END_TURN.
	/// </summary>
	protected override void ThinkAboutCommandCenter ()
	{
		List<Continent> continentsOwned = game.map.GetContinentsOwnedByPlayer (player);
		List<ContinentToConquer> otherOwnableContinents = GetContinentsToConquer ();
		
		
		Continent continentToThinkAbout = null;
		if (continentsOwned.Count > 0) {
			continentToThinkAbout = continentsOwned [0];
		}  else if (otherOwnableContinents.Count > 0) {
			continentToThinkAbout = otherOwnableContinents [Random.Range (0, otherOwnableContinents.Count)].continent;
		} else {
			// Integer Random.Range excludes its upper bound, so the index runs from 0 to Count-1.
			// This fallback needs the player to own at least one nation.
			continentToThinkAbout = player.NationsOwned [Random.Range (0, player.NationsOwned.Count)].continent;
		}
		
		List<Nation> nationsOwnedInContinent = new List<Nation>();
		foreach (Nation n in continentToThinkAbout.nations) {
			if (n.Owner == player) {
				nationsOwnedInContinent.Add (n);
			}
		}
		// The same exclusive upper bound keeps idx within the owned nations of the chosen
		// continent.
		int idx = Random.Range (0, nationsOwnedInContinent.Count);
		Nation nationChoice = null;
		try {
			nationChoice = nationsOwnedInContinent [idx];
		} catch (System.Exception e) {
			Debug.Log (idx);
			Debug.Log (e);
		}

		Debug.Log ("command center nation=" + nationChoice.name + " id=" + nationChoice.nationId);
		
		player.AddActionToQueue (ActionFactory.Instance.CreateSetCommandCenterAction (player, nationChoice));
		player.AddActionToQueue (ActionFactory.Instance.CreateSetPlayerPhaseAction (player, PlayerPhase.END_TURN));
	}
	
	/// <summary>
	/// Runs after a conquest to decide how many troops follow from nationUsedToAttack into
	/// conqueredNationInLastAttack. Each side's requirement is the larger of its attack need and
	/// its defence need. Troops move only when the attacker holds more than its own requirement and
	/// the conquered nation needs something.
	/// </summary>
	protected override void ThinkAboutMovingTroops ()
	{
		int troopNeededForNationUsedToAttack = CalculateTroopsNeededToAttack (nationUsedToAttack);
		int troopNeededToDefendNationUsedToAttack = CalculateTroopsNeededToDefend (nationUsedToAttack);
		
		
		float requiredTroopsAtAttackingNation = Mathf.Max (troopNeededForNationUsedToAttack, troopNeededToDefendNationUsedToAttack);
		float troopsNeededAtConqueredNation = Mathf.Max (CalculateTroopsNeededToAttack (conqueredNationInLastAttack), 
		                                                 CalculateTroopsNeededToDefend (conqueredNationInLastAttack));
		int troopsAvailableAtAttackingNation = nationUsedToAttack.Troops;
		int numberOfTroopsToMove = 0;
		
		if (troopsAvailableAtAttackingNation > requiredTroopsAtAttackingNation && troopsNeededAtConqueredNation > 0) {
			// One troop is held back beyond the requirement. Example: 10 troops and a requirement
			// of 6 give a diff of 3, so both game types move 3. With 14 troops the diff is 7:
			// strategic games still move only 3, while other game types move 7.
			float diff = troopsAvailableAtAttackingNation - requiredTroopsAtAttackingNation - 1f;
			//for strategic game-type move only 3 troops for efficiency
			if (game.GameType == GameType.STRATEGIC_GAME_TYPE) {
				numberOfTroopsToMove = (int)Mathf.Min (3, diff);
			} else {
				numberOfTroopsToMove = (int)diff;
			}
		}
		
		// The diff is 0 when the attacker holds exactly requirement + 1, so no move is queued in
		// that case.
		if (numberOfTroopsToMove > 0) {
			player.AddActionToQueue(ActionFactory.Instance.CreateMoveTroopAction (player, nationUsedToAttack, conqueredNationInLastAttack, 
			                                                                      numberOfTroopsToMove));
		}
		
		// The phase returns to ATTACK whether or not troops moved.
		player.AddActionToQueue (ActionFactory.Instance.CreateSetPlayerPhaseAction (player, PlayerPhase.ATTACK));
	}
	
	/// <summary>
	/// Queues at most one fortifying move per call. It looks at the first owned nation, in
	/// NationsOwned order, that has movable troops beyond its own defence need. Its surplus goes to
	/// an owned neighbour that needs defending, else to one that needs troops to attack, else to
	/// the owned neighbour with the most connections.
	/// </summary>
	protected override void ThinkAboutFortifications ()
	{
		foreach (Nation n in player.NationsOwned) {
			// This count excludes troops received this round, or keeps one troop behind when none
			// were received.
			int numberOfTroopsAvailable = n.NumberOfTroopsAvailableForMovement;
			
			if (numberOfTroopsAvailable > 0) {
				
				int troopNeededToDefendNationUsed = CalculateTroopsNeededToDefend (n);
				
				// Only troops beyond this nation's own defence need count as surplus. Example: 8
				// movable troops and a need of 3 leave a surplus of 5.
				if (numberOfTroopsAvailable > troopNeededToDefendNationUsed) {
					
					int surplusTroopsInNation = numberOfTroopsAvailable - troopNeededToDefendNationUsed;
					
					foreach (Nation connection in n.connections) {
						if (connection.Owner == player) {
							int neededToDefendConnection = CalculateTroopsNeededToDefend (connection);
							if (neededToDefendConnection > 0) {
								// The amount is capped by the surplus, so the source keeps its own
								// defence need. Example: a surplus of 4 and a neighbour needing 6
								// move 4.
								player.AddActionToQueue (ActionFactory.Instance.CreateMoveTroopAction (player, n, connection, 
								                                                                       Mathf.Min (neededToDefendConnection, surplusTroopsInNation)));
								return;
							}
						}
					}
					
					// Second choice is an owned neighbour with a positive attack need, again
					// capped by the surplus.
					foreach (Nation connection in n.connections) {
						if (connection.Owner == player) {
							int neededToAttack = CalculateTroopsNeededToAttack (connection);
							if (neededToAttack > 0) {
								player.AddActionToQueue (ActionFactory.Instance.CreateMoveTroopAction (player, n, connection, 
								                                                                       Mathf.Min (neededToAttack, surplusTroopsInNation)));
								return;
							}
						}
					}
					
					// Third choice: the whole surplus goes to the owned neighbour with the most
					// connections. The strict comparison keeps the first neighbour on ties and
					// never picks one with zero connections.
					Nation maxExitConnectionSelected = null;
					int maxExitConnections = 0;
					foreach (Nation conn in n.connections) {
						if (conn.Owner == player && conn.connections.Count > maxExitConnections) {
							maxExitConnectionSelected = conn; 
							maxExitConnections = conn.connections.Count;
						}
					}
					if (maxExitConnectionSelected != null) {
						player.AddActionToQueue (ActionFactory.Instance.CreateMoveTroopAction (player, n, maxExitConnectionSelected,
						                                                                       surplusTroopsInNation));
						return;
					}
					
				}
				
			}
		}
		
		// Reached only when no owned nation produced a move, so the turn ends.
		player.AddActionToQueue (ActionFactory.Instance.CreateSetPlayerPhaseAction (player, PlayerPhase.END_TURN));
	}
	
	/// <summary>
	/// Decides one placement per call, either playing the given card or placing plain troops, and
	/// returns true only when a card was played. Priority runs in this order: an owned neighbour of
	/// a lost command center; the command center itself if it needs defence; the most threatened
	/// border nation of the owned continent in most danger; a border nation on a target continent;
	/// finally, the owned nation with the most neighbours held by others.
	/// </summary>
	protected override bool ThinkAboutReinforcements (Card card)
	{
		
		// With nothing left to place, the turn advances. Invasion games outside the first
		// reinforcements round go to the pre-attack cards phase, and every other case ends the
		// turn.
		if (player.Reinforcements == 0 && card == null) {
			//We done
			if(game.GameType == GameType.INVASION_GAME_TYPE && game.RoundType != RoundType.FIRST_REINFORCEMENTS_ROUND) {
				player.AddActionToQueue (ActionFactory.Instance.CreateSetPlayerPhaseAction (player, PlayerPhase.PRE_ATTACK_CARDS));
			} else {
				player.AddActionToQueue (ActionFactory.Instance.CreateSetPlayerPhaseAction (player, PlayerPhase.END_TURN));
			}
			return false;
		}
		
		//We've reinforcements
		//If the command center is lost - put them into an owned nation connected to it
		
		if (player.CommandCenterLocation != null && player.CommandCenterLocation.Owner != player) {
			//look at our neighboring nations
			foreach (Nation connection in player.CommandCenterLocation.connections) {
				// The first owned neighbour of the lost command center takes everything: either
				// the card, played according to its type, or all remaining reinforcements in one
				// placement.
				if (connection.Owner == player) {
					bool cardWasUsed = false;
					if (card != null) {
						cardWasUsed = true;
						switch (card.CardType) {
						case CardType.SMALL_REINFORCEMENTS:
							player.AddActionToQueue (ActionFactory.Instance.CreateSmallReinforcementAction (player, connection, card));
							break;
						case CardType.MEDIUM_REINFORCEMENTS:
							player.AddActionToQueue (ActionFactory.Instance.CreateMediumReinforcementAction (player, connection, card));
							break;
						case CardType.BIG_REINFORCEMENTS:
							player.AddActionToQueue (ActionFactory.Instance.CreateBigReinforcementAction (player, connection, card));
							break;
						}
					} else {
						player.AddActionToQueue (ActionFactory.Instance.CreatePlaceTroopAction (player, connection,  player.Reinforcements));
					}
					return cardWasUsed;
				}
			}
		}
		
		int troopsNeededForCommandCenter = CalculateTroopsNeededToDefend (player.CommandCenterLocation);
		
		// The command center is reinforced only while it is still owned and its defence need is
		// positive.
		if (player.CommandCenterLocation != null && player.CommandCenterLocation.Owner == player && troopsNeededForCommandCenter > 0) {
			bool cardWasUsed = false;
			if (card != null) {
				cardWasUsed = true;
				switch (card.CardType) {
				case CardType.SMALL_REINFORCEMENTS:
					player.AddActionToQueue (ActionFactory.Instance.CreateSmallReinforcementAction (player, player.CommandCenterLocation, card));
					break;
				case CardType.MEDIUM_REINFORCEMENTS:
					player.AddActionToQueue (ActionFactory.Instance.CreateMediumReinforcementAction (player, player.CommandCenterLocation, card));
					break;
				case CardType.BIG_REINFORCEMENTS:
					player.AddActionToQueue (ActionFactory.Instance.CreateBigReinforcementAction (player, player.CommandCenterLocation, card));
					break;
				}
			} else {
				// The placement is capped at the shortfall. Example: a need of 3 with 5
				// reinforcements places 3, and a need of 7 with 5 reinforcements places 5.
				int numberOfTroopsToUse = Mathf.Min (troopsNeededForCommandCenter, player.Reinforcements);
				player.AddActionToQueue (ActionFactory.Instance.CreatePlaceTroopAction (player, player.CommandCenterLocation, numberOfTroopsToUse));
			}
			return cardWasUsed;
		}
		
		//Defend continents that are being attacked
		Continent continentInDangerOfBeingLost = null;
		
		List<Continent> continentsOwnedByPlayer = game.map.GetContinentsOwnedByPlayer (player);
		if(continentsOwnedByPlayer.Count > 0) {
			// Only fully owned continents are ranked; when the ranking returns null, this
			// defensive step is skipped.
			continentInDangerOfBeingLost = GetContinentInMostDangerousSituation (continentsOwnedByPlayer);
		}
		if (continentInDangerOfBeingLost != null) {
			Nation mostThreatenedNation = null;
			int mostTroopsToDefend = 0;
			// Considers owned nations that have a link to another continent; the one with the
			// largest positive defence need wins, and ties keep the first.
			foreach (Nation nat in continentInDangerOfBeingLost.nations) {
				if (nat.Owner == player && nat.HasIntercontinentalConnection()) {
					int troopsNeededToDefend = CalculateTroopsNeededToDefend (nat);
					if (troopsNeededToDefend > mostTroopsToDefend) {
						mostThreatenedNation = nat;
						mostTroopsToDefend = troopsNeededToDefend;
					}
				}
			}
			
			bool cardWasUsed = false;
			if (card != null) {
				cardWasUsed = true;
				switch (card.CardType) {
				case CardType.SMALL_REINFORCEMENTS:
					player.AddActionToQueue (ActionFactory.Instance.CreateSmallReinforcementAction (player, mostThreatenedNation, card));
					break;
				case CardType.MEDIUM_REINFORCEMENTS:
					player.AddActionToQueue (ActionFactory.Instance.CreateMediumReinforcementAction (player, mostThreatenedNation, card));
					break;
				case CardType.BIG_REINFORCEMENTS:
					player.AddActionToQueue (ActionFactory.Instance.CreateBigReinforcementAction (player, mostThreatenedNation, card));
					break;
				}
			} else {
				// Plain troops go out one at a time here, so each call places a single troop on
				// the threatened nation.
				player.AddActionToQueue (ActionFactory.Instance.CreatePlaceTroopAction (player, mostThreatenedNation, Mathf.Min (player.Reinforcements, 1)));
			}
			return cardWasUsed;
		}
		
		//Attack continents that can be conquered
		
		//find targeted continents
		
		List<ContinentToConquer> targetedContinents = GetContinentsToConquer ();
		Continent continentToThinkAbout = null;
		// Targets come from GetContinentsToConquer. With none, a random fully owned continent is
		// backed up instead. With no owned continent either, the scoring below is skipped and the
		// fallback search runs.
		if (targetedContinents.Count == 0) {
			
			
			List<Continent> continentsOwned = game.map.GetContinentsOwnedByPlayer (player);
			//at this stage we just backup our existing continents
			if (continentsOwned.Count > 0) {
				continentToThinkAbout = continentsOwned [Random.Range (0, continentsOwned.Count)];
			}
			
			//with no continents we fall back to the nation with most enemy connections
		} else {
			// Only the first target is used, in whatever order GetContinentsToConquer returns
			// them.
			continentToThinkAbout = targetedContinents [0].continent;
		}
		
		int bestTroopsForAttacking = 0;
		int bestTroopsForDefending = 0;
		int troopsForBestDefending = 0;
		Nation bestDefendAndAttack = null;
		if (continentToThinkAbout != null) {
			// Scores each owned nation with a positive attack need. A larger sum of enemy troops
			// on same-continent neighbours wins outright. On a tie, a nation replaces the pick
			// when its other-continent sum exceeds bestTroopsForDefending, which only the tie
			// branch updates. Example: A sees 4 mainland and 2 abroad, and B sees 4 and 5, so B is
			// picked.
			foreach (Nation n in continentToThinkAbout.nations) {
				if (n.Owner == player) {
					int troopsNeededToAttack = CalculateTroopsNeededToAttack (n);
					//if there are troops to attack then there is a border we can attack
					if (troopsNeededToAttack > 0) {
						int troopsMainland = 0;
						int troopsOtherContinent = 0;
						foreach (Nation connection in n.connections) {
							if (connection.Owner != player) {
								if (Nation.IsConnectionIntercontinental (n, connection)) {
									troopsOtherContinent += connection.Troops;
								} else {
									troopsMainland += connection.Troops;
								}
							}
						}
						if (troopsMainland > bestTroopsForAttacking) {
							bestTroopsForAttacking = troopsMainland;
							troopsForBestDefending = troopsNeededToAttack;
							bestDefendAndAttack = n;
						} else if (troopsMainland == bestTroopsForAttacking && troopsOtherContinent > bestTroopsForDefending) {
							bestDefendAndAttack = n;
							troopsForBestDefending = troopsNeededToAttack;
							bestTroopsForDefending = troopsOtherContinent;
						}
					}
				}
			}
		}
		
		
		//bestDefendAndAttack==null when the board has become fragmented (no more connections)
		//in that case attack somewhere else
		if (bestDefendAndAttack == null) {
			
			// Fallback: the owned nation with the most neighbours held by others, with ties
			// keeping the first. Its amount is set to all remaining reinforcements.
			int maxExitConnections = 0;
			foreach (Nation ownedNation in player.NationsOwned) {
				
				int exitConnCount = 0;
				foreach (Nation connection in ownedNation.connections) {
					if (connection.Owner != player) {
						exitConnCount++;
					}
				}
				
				if (exitConnCount > maxExitConnections) {
					bestDefendAndAttack = ownedNation; 
					troopsForBestDefending = player.Reinforcements;
					maxExitConnections = exitConnCount;
				}
			}
			
			
		}
		
		// A card is played on the chosen nation according to its type, and the return value tells
		// the caller the card was spent.
		bool cardWasUsed2 = false;
		if (card != null) {
			cardWasUsed2 = true;
			switch (card.CardType) {
			case CardType.SMALL_REINFORCEMENTS:
				player.AddActionToQueue (ActionFactory.Instance.CreateSmallReinforcementAction (player, bestDefendAndAttack, card));
				break;
			case CardType.MEDIUM_REINFORCEMENTS:
				player.AddActionToQueue (ActionFactory.Instance.CreateMediumReinforcementAction (player, bestDefendAndAttack, card));
				break;
			case CardType.BIG_REINFORCEMENTS:
				player.AddActionToQueue (ActionFactory.Instance.CreateBigReinforcementAction (player, bestDefendAndAttack, card));
				break;
			}
		} else {
			// Places the smaller of the remaining reinforcements and the chosen amount. That
			// amount is the picked nation's attack need, or all reinforcements in the fallback.
			player.AddActionToQueue (ActionFactory.Instance.CreatePlaceTroopAction (player, bestDefendAndAttack, 
			                                                                        Mathf.Min (player.Reinforcements, troopsForBestDefending)));
		}
		return cardWasUsed2;
		
	}
}
