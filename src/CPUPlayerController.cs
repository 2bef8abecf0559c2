/*
 * Drives a computer-controlled player: it subscribes to its Player's turn-start and
 * action-executed events, and each frame Update runs a decision routine for the player's current
 * phase, but only once the action queue is empty and a delay has run out. The routines queue
 * actions through ActionFactory rather than changing game state themselves. The queued phase
 * changes step the player through selection, reinforcement, card, attack, troop-move, fortify and
 * end-turn phases. The event handlers reset per-turn counters, queue the next phase and set the
 * pause after each executed action. SaveState and UpdateState carry the strategy fields through a
 * Hashtable that refers to nations by id.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CPUPlayerController : MonoBehaviour 
{
	/* GLOBALS */
	private Dijkstra dijkstra = new Dijkstra();

	/// <summary>
	/// Set only through the Player setter, which also subscribes the event handlers; OnDestroy
	/// unsubscribes through this reference, so it must have been assigned.
	/// </summary>
	protected Player player;
	[HideInInspector]
	public Game game;
	[HideInInspector]
	public GameViewController gameViewController;

	/// <summary>
	/// Null means there is no route. It is recomputed at turn start while the command center is
	/// lost, cleared at END_TURN in attack rounds, and persisted by SaveState.
	/// </summary>
	protected List<Nation> pathToCommandCenter = null;
	
	/// <summary>
	/// Reset to 0 at each turn start and increased only by attacks queued through the threshold
	/// pass in ThinkNextAttack, not by the fallback pass.
	/// </summary>
	protected int attacksMade;
	/// <summary>
	/// Read by ThinkNextAttack: any nonzero value raises the attack threshold and turns off the
	/// fallback attack pass.
	/// </summary>
	protected int numberOfConqueredNations = 0;
	
	/// <summary>
	/// Seconds left before Update may decide again; set by the action-executed handler according to
	/// the action type and counted down by Time.deltaTime.
	/// </summary>
	protected float waitTime = 0;

	/// <summary>
	/// Minimum offensive capacity a nation needs in the first attack pass; UpdateState loads it
	/// from the hashtable and SaveState writes it back.
	/// </summary>
	[HideInInspector]
	public double safeOwnEnemyTroopsRatio;
	
	/// <summary>
	/// Attacking nation of the last conquest, kept for the troop-move step and persisted by id.
	/// </summary>
	[HideInInspector]
	public Nation nationUsedToAttack;
	/// <summary>
	/// Nation taken by the last attack; set on a conquest and cleared to null when an attack fails.
	/// </summary>
	[HideInInspector]
	public Nation conqueredNationInLastAttack;

	/// <summary>
	/// Write-only: assigning a player subscribes both handlers to that player's events.
	/// </summary>
	public Player Player
	{
		set
		{
			this.player = value;
			this.player.OnPlayerDidStartTurnEvent += HandlePlayerOnPlayerDidStartTurnEvent;
			this.player.OnActionDidExecuteEvent += HandlePlayerOnActionDidExecuteEvent;
		}
	} // property

	/// <summary>
	/// Detaches the handlers so the player's events stop calling into a destroyed controller.
	/// </summary>
	private void OnDestroy()
	{
		this.player.OnPlayerDidStartTurnEvent -= HandlePlayerOnPlayerDidStartTurnEvent;
		this.player.OnActionDidExecuteEvent -= HandlePlayerOnActionDidExecuteEvent;
	}

    /// <summary>
    /// Runs when the player's turn starts. It resets the attack counter and queues a phase chosen
    /// by round type, so the next Update dispatches to the matching decision routine.
    /// </summary>
    private void HandlePlayerOnPlayerDidStartTurnEvent(Player player)
    {
		this.attacksMade = 0;

		Game game = player.game;
		if (game.RoundType == RoundType.SELECT_NATIONS_ROUND)
		{
			player.AddActionToQueue(ActionFactory.Instance.CreateSetPlayerPhaseAction(player, 
				PlayerPhase.NATION_SELECTION));
		}
		else if (game.RoundType == RoundType.COMMAND_CENTER_SELECTION_ROUND)
		{
			player.AddActionToQueue(ActionFactory.Instance.CreateSetPlayerPhaseAction(player, 
				PlayerPhase.COMMAND_CENTER_SELECTION));
		}
		else if ((game.RoundType == RoundType.FIRST_REINFORCEMENTS_ROUND) || 
		         (game.RoundType == RoundType.REINFORCEMENT_ROUND) || 
		         ((game.RoundType == RoundType.ATTACK_ROUND) && (game.GameType == GameType.INVASION_GAME_TYPE)))
		{
			// Reinforcement rounds, and attack rounds in the invasion game type, start with
			// reinforcements; every round reaching the final else starts with pre-attack cards.
			player.AddActionToQueue(ActionFactory.Instance.CreateSetPlayerPhaseAction(player, 
				PlayerPhase.REINFORCEMENTS));
		}
		else
		{
			player.AddActionToQueue(ActionFactory.Instance.CreateSetPlayerPhaseAction(player, 
				PlayerPhase.PRE_ATTACK_CARDS));		
		}
		// After the command-center selection round (this relies on the enum order), a route is
		// computed only while another player holds the command center's nation.
		if (game.WithCommandCenter && (game.RoundType > RoundType.COMMAND_CENTER_SELECTION_ROUND) &&
		    (player.CommandCenterLocation.Owner != player))
		{
			this.pathToCommandCenter = this.dijkstra.PathToNation(player.CommandCenterLocation, player);
		}
		
		/* CPU: we don't want GUI interaction, disable the controls */
		gameViewController.statusLabel.text = string.Format(Localization.Localize("IsPlaying"), player.playerName);
		// The CPU takes no GUI input, so the turn buttons are disabled and only the info button
		// stays usable.
		gameViewController.cardsButton.isEnabled = false;
		NGUITools.SetActive(gameViewController.cancelCardButton.gameObject, false);
		gameViewController.doneButton.isEnabled = false;
		gameViewController.infoButton.isEnabled = true;
		gameViewController.fortifyButton.isEnabled = false;
    }

    /// <summary>
    /// Reacts to each action this player executes: it records conquest results, queues any
    /// follow-up phase and sets waitTime so that Update pauses before its next decision.
    /// </summary>
    private void HandlePlayerOnActionDidExecuteEvent(PlayerAction action)
    {
		switch (action.ActionType)
		{
		case PlayerActionType.ATTACK_ACTION:
		{
			AttackAction attackAction = action as AttackAction;
			// A conquest remembers both nations and switches to MOVING_TROOPS with a 0.3 s pause;
			// a failed attack gets a 0.2 s pause.
			if (attackAction.ConqueredNation == true)
			{
				this.conqueredNationInLastAttack = attackAction.DefendingNation;	
				this.nationUsedToAttack = attackAction.AttackingNation;
				
				player.AddActionToQueue(
					ActionFactory.Instance.CreateSetPlayerPhaseAction(player, PlayerPhase.MOVING_TROOPS));

				this.waitTime = 0.3f;
			}
			else
			{
				this.conqueredNationInLastAttack = null;
				this.waitTime = 0.2f;
			}
			break;
		}
		case PlayerActionType.MOVE_TROOPS_ACTION:
		{
			// Only a move made in the post-conquest MOVING_TROOPS phase returns to ATTACK; a troop
			// move in any other phase leaves the phase unchanged.
			if (player.PlayerPhase == PlayerPhase.MOVING_TROOPS)
			{
				player.AddActionToQueue(
					ActionFactory.Instance.CreateSetPlayerPhaseAction(player, PlayerPhase.ATTACK));		
			} 
			break;
		}
		case PlayerActionType.ADD_REINFORCEMENT_ACTION:
		{
			// Short pause between single reinforcement placements.
			this.waitTime = 0.05f;
			break;
		}
		// All card actions pause for 0.1 s; action types not listed in this switch keep whatever
		// waitTime remains.
		case PlayerActionType.SMALL_AIR_RAID_ACTION:
		case PlayerActionType.MEDIUM_AIR_RAID_ACTION:
		case PlayerActionType.NUCLEAR_AIR_RAID_ACTION:
		case PlayerActionType.SMALL_REINFORCEMENTS_ACTION:
		case PlayerActionType.MEDIUM_REINFORCEMENTS_ACTION:
		case PlayerActionType.BIG_REINFORCEMENTS_ACTION:
		{
			this.waitTime = 0.1f;
			break;				
		}
		} // switch
    }

    private void Start()
	{
	}
		
	/// <summary>
	/// Each frame it acts only for the active player in a game that has not finished, and only
	/// after the wait has run out and the action queue has drained. Each pass therefore queues a
	/// single decision, based on state the earlier actions have already changed.
	/// </summary>
	private void Update()
	{
		if (game.GetActivePlayer() != this.player)
		{
			return;	
		}
		
		if (game.Finished == true)
		{
			return;	
		}		
		
		// Wait a bit of time between each action
		this.waitTime -= Time.deltaTime;
		// Example: waitTime 0.3 with 0.016 s frames returns early for 18 frames and proceeds on
		// the 19th, at -0.004. The overshoot is clamped to 0 so it does not shorten the next wait.
		if (this.waitTime > 0)
		{
			return;		
		} 
		else if (this.waitTime < 0)
		{
			this.waitTime = 0;
		}
				
		// A routine that only queues a phase change lets that change run first; the next pass then
		// dispatches on the new phase.
		if (this.player.ActionQueue.Count == 0)
		{
			switch (player.PlayerPhase)
			{
			case PlayerPhase.NATION_SELECTION:
			{
				this.ThinkAboutNationSelection();
				break;
			}
			case PlayerPhase.COMMAND_CENTER_SELECTION:
			{
				this.ThinkAboutCommandCenter();
				break;
			}
			case PlayerPhase.REINFORCEMENTS:
			{
				this.ThinkAboutReinforcements(null);
				break;	
			}
			case PlayerPhase.PRE_ATTACK_CARDS:
			{
				this.ThinkAboutPreAttackCards();
				break;	
			}
			case PlayerPhase.ATTACK:
			{
				// Air-raid cards take priority: an attack is considered only in a pass where no
				// during-attack card was played.
				if (this.ThinkAboutUsingDuringAttackCards() == false)
				{
					this.ThinkNextAttack();
				}
				break;	
			}
			case PlayerPhase.POST_ATTACK_CARDS:
			{
				this.ThinkAboutCardsPostAttacks();
				break;	
			}
			case PlayerPhase.MOVING_TROOPS:
			{
				this.ThinkAboutMovingTroops();
				break;	
			}
			case PlayerPhase.FORTIFY:
			{
				this.ThinkAboutFortifications();
				break;	
			}
			case PlayerPhase.END_TURN:
			{
				// Change to NOTHING to avoid the extra checking between actions
				player.AddActionToQueue(
					ActionFactory.Instance.CreateSetPlayerPhaseAction(player, PlayerPhase.NOTHING));		
				
				// In attack rounds the command-center route lasts only for the current turn.
				if ((game.RoundType == RoundType.ATTACK_ROUND) && 
				    (this.pathToCommandCenter != null))
				{
					this.pathToCommandCenter = null;
				}

				Card card = null;
				// A card is drawn only if a nation was conquered this turn; otherwise the end-turn
				// action gets null.
				if (player.NumberOfConqueredNationsInTurn > 0)
				{
					card = CardFactory.Instance.PickCard();	
				}
				player.AddActionToQueue(ActionFactory.Instance.CreateEndTurnAction(player, game, card));
				break;	
			}
			} // switch
		} // if
	} // func
	
	/// <summary>
	/// Chooses a nation in the selection round, then queues the selection followed by END_TURN.
	/// </summary>
	private void ThinkAboutNationSelection()
	{
		Debug.Log("owned=" + player.NationsOwned.Count);
		Nation selNation = null;
		// With no nations yet, it prefers a continent with no owner at all, picks the one with the
		// fewest nations (the first one on ties, since the comparison is strict) and takes its
		// most connected nation.
		if (player.NationsOwned.Count == 0)
		{
			List<Continent> freeContinents = new List<Continent>();
			foreach (Continent continent in game.map.continents)
			{
				bool freeContinent = true;
				foreach(Nation nation in continent.nations)
				{
					if(nation.Owner != null)
					{
						freeContinent = false;
						break;	
					}
				}
				if (freeContinent == true)
				{
					freeContinents.Add(continent);	
				}
			}
			
			if (freeContinents.Count > 0)
			{
				Continent minNationsContinent = freeContinents[0];
				foreach (Continent freeContinent in freeContinents)
				{
					if (freeContinent.nations.Count < minNationsContinent.nations.Count)
					{
						minNationsContinent = freeContinent;
					}
				}
				
				selNation = minNationsContinent.GetMostConnectedNation(null);
			}
			else
			{
				// Find any free nation and pick it
				Nation pickedNation = null;
				// Fallback: the first unowned nation in map order.
				foreach (Continent continent in game.map.continents)
				{
					foreach(Nation nation in continent.nations)
					{
						if(nation.Owner == null)
						{
							pickedNation = nation;
							break;	
						}
					}
					if(pickedNation != null)
					{
						break;	
					}
				}
				selNation = pickedNation;
			}
			
			
		}
		else
		{
			// Otherwise it looks for a continent that still has a free nation and where one
			// opponent holds more than half; for example 4 of 7 nations is about 0.57 and
			// qualifies, while 3 of 6 is exactly 0.5 and does not.
			Continent pickedContinent = null;
			foreach (Continent continent in game.map.continents)
			{
				bool freeContinent = false;
				foreach(Nation nation in continent.nations)
				{
					if(nation.Owner == null)
					{
						freeContinent = true;
						break;
					}
				}
				if(freeContinent)
				{
					// Check the percentage of control you have of it
					foreach (Player otherPlayer in game.Players)
					{
						if (otherPlayer != this.player)
						{
							float nationsOwned = 0;
							foreach (Nation nation in continent.nations)
							{
								if (nation.Owner == otherPlayer)
								{
									nationsOwned ++;
								}
							}
							float percentageOwned = nationsOwned / continent.nations.Count;
							if ((percentageOwned < 1) && (percentageOwned > 0.5f))
							{
								// If some other player owns more than half of a continent, take it!
								pickedContinent = continent;
								break;								
							}
						}
					}
				}
				if (pickedContinent != null)
				{
					break;	
				}
			}
			
			if (pickedContinent != null)
			{
				selNation = pickedContinent.GetMostConnectedNation(null);
			}
			else
			{
				// Doesn't it have at least one free nation?
				List<Continent> continentsWithFreeNation = new List<Continent>();
				foreach (Continent continent in game.map.continents)
				{
					foreach(Nation nation in continent.nations)
					{
						if(nation.Owner == null)
						{
							continentsWithFreeNation.Add(continent);
							break;
						}
					}
				}
				
				// Calculate the continent with most nations owned
				Continent selContinent = null;
				// The >= comparison makes later continents win ties, so when we own nothing in any
				// candidate, the last continent with a free nation is chosen.
				float maxNationsOwned = 0;
				foreach (Continent continent in continentsWithFreeNation)
				{
					float nationsOwned = 0;
					foreach (Nation nation in continent.nations)
					{
						if (nation.Owner == this.player)
						{
							nationsOwned ++;
						}
					}
					if (nationsOwned >= maxNationsOwned)
					{
						selContinent = continent;
						maxNationsOwned = nationsOwned;
					}
				}
				
				
				// Calculate the most connected nation to our nations in that continent
				Nation nationInCurrentContinent = null;
				// Among the free nations of that continent, it picks the one with the most of our
				// nations as neighbours; ties again go to the later nation.
				float mostConnections = 0;
				foreach (Nation nation in selContinent.nations)
				{
					if (nation.Owner == null)
					{
						float connections = 0;
						foreach (Nation otherNation in nation.connections)
						{
							if (otherNation.Owner == this.player)
							{
								connections ++;
							}
						}
						if (connections >= mostConnections)
						{
							nationInCurrentContinent = nation;
							mostConnections = connections;
						}
					}
				}
				selNation = nationInCurrentContinent;
			}
		}
		
		player.AddActionToQueue(ActionFactory.Instance.CreateSelectNationAction(player, selNation));
		player.AddActionToQueue(ActionFactory.Instance.CreateSetPlayerPhaseAction(player, PlayerPhase.END_TURN));
	} // func
		
	/// <summary>
	/// Queues one attack per call at most: first through the capacity threshold, then through an
	/// aggressive fallback, and otherwise moves on to POST_ATTACK_CARDS. Update calls it again once
	/// the queue has drained, so attacks continue until no candidate is left.
	/// </summary>
	protected virtual void ThinkNextAttack()
	{		
		// Calculate the offensive capabilities of each nation owned
		List<NationOffensivePossibility> offPossibilities = new List<NationOffensivePossibility>();
		foreach (Nation nation in player.NationsOwned)
		{
			// Nations with a single troop or marked unavailable for attack are skipped. Only
			// positive capacities are kept, in NationsOwned order, and the list is not sorted
			// afterwards.
			if ((nation.Troops > 1) && 
			    (player.NationsUnavailableForAttack.Contains(nation) == false))
			{
				float offCapacity = this.CalculateOffensiveCapacity(nation);
				if (offCapacity > 0)
				{			
					NationOffensivePossibility poss = new NationOffensivePossibility();
					poss.nation = nation;
					poss.offensiveCapacity = offCapacity;
					offPossibilities.Add(poss);
				}
			}
		}

		// Try to do the first attack by order of offense
		bool sortieMade = false;
		// The threshold grows with conquests: a ratio r with 4 conquests becomes r * sqrt(4) = 2r.
		double safeRatio = (this.numberOfConqueredNations == 0) ? 
			(this.safeOwnEnemyTroopsRatio) : 
				(this.safeOwnEnemyTroopsRatio * Mathf.Sqrt(this.numberOfConqueredNations));
		foreach (NationOffensivePossibility poss in offPossibilities)
		{
			if (poss.offensiveCapacity >= safeRatio)
			{
				Nation selAttackNation = null;
				float selAttackNationTroops = 0;
				// Only neighbours of other players available for attack are targets. The
				// command-center nation or an empty nation is taken at once. Otherwise the best
				// score wins, where score is max(own - enemy, 1), times 1.5 inside the same
				// continent; for 10 against 4 in one continent that is 6 * 1.5 = 9.
				foreach (Nation nation in poss.nation.connections)
				{
					if ((nation.Owner != this.player) && 
					    (player.PlayersUnavailableForAttack.Contains(nation.Owner) == false))
					{
						if (this.player.CommandCenterLocation == nation)
						{
							selAttackNation = nation;
							break;
						}
						else if (nation.Troops == 0)
						{
							selAttackNation = nation;
							break;
						}
						else
						{
							float troopsOfNationWithTroops = 
								Mathf.Max((poss.nation.Troops - nation.Troops), 1);
							if (poss.nation.continent == nation.continent)
							{
								troopsOfNationWithTroops *= 1.5f;
							}
							if (troopsOfNationWithTroops > selAttackNationTroops)
							{
								selAttackNation = nation;
								selAttackNationTroops = troopsOfNationWithTroops;
							}
						}
					}
				}
				
				if (selAttackNation != null)
				{
					sortieMade = true;
					player.AddActionToQueue(
						ActionFactory.Instance.CreateAttackAction(player, poss.nation, selAttackNation));
					attacksMade++;
					break;
				}
			}
		}
	
		// If no sortie was made and no conquest was made, allow some more aggressive sorties
		if ((sortieMade == false) && (this.numberOfConqueredNations == 0))
		{
			// Runs only when nothing passed the threshold and nothing has been conquered. Any
			// candidate with at least twice a neighbour's troops attacks it, for example 6 against
			// 3, without the capacity threshold.
			foreach (NationOffensivePossibility poss in offPossibilities)
			{	
				Nation selAttackNation = null;
				foreach (Nation nation in poss.nation.connections)
				{
					if ((nation.Owner != this.player) && 
					    (player.PlayersUnavailableForAttack.Contains(nation.Owner) == false))
					{
						if (poss.nation.Troops >= (2 * nation.Troops))
						{
							selAttackNation = nation;
							break;
						}
					}
				} // foreach connection
				if (selAttackNation) // if
				{
					sortieMade = true;
					player.AddActionToQueue(
						ActionFactory.Instance.CreateAttackAction(player, poss.nation, selAttackNation));
					break;
				}
			} // foreach poss
		} // if no sortie made
		
		// Proceed to use the cards
		if (sortieMade == false)
		{  
			// With no attack queued, the attack phase ends and the next pass handles post-attack
			// cards.
			player.AddActionToQueue(
				ActionFactory.Instance.CreateSetPlayerPhaseAction(player, PlayerPhase.POST_ATTACK_CARDS));
		}
	} // func
	
	
	/// <summary>
	/// Plays the first card in hand whose routine queues an action and stops there; with no card
	/// played, the phase advances to FORTIFY. A defence-bonus card is used only while militia
	/// support is 0.
	/// </summary>
	protected void ThinkAboutCardsPostAttacks()
	{	
		bool actionMade = false;
		if (player.Cards.Count > 0)
		{
			foreach (Card card in player.Cards)
			{					
				switch (card.CardType)
				{					
				case CardType.KILL_THE_GENERAL:
				{
					actionMade = this.ThinkAboutKillingAGeneral(card);
					break;					
				}
				case CardType.FORCED_ALIANCE:
				{
					actionMade = this.ThinkAboutForcingAnAlliance(card);
					break;					
				}
				case CardType.SABOTAGE:
				{
					actionMade = this.ThinkAboutSabotaging(card);
					break;					
				}
				case CardType.DEFENSE_BONUS:
				{
					if (player.MilitiaSupport == 0)
					{
						actionMade = true;
						player.AddActionToQueue(
							ActionFactory.Instance.CreateMilitiaAction(player, card));
					}
					break;					
				}
				} // switch
				
				// Stopping after one card means the next pass scans the hand again once that
				// card's action has run.
				if (actionMade == true)
				{
					break;	
				}
			} // for
		} // if
		
		if (actionMade == false)
		{
			// Finish moving
			player.AddActionToQueue(
				ActionFactory.Instance.CreateSetPlayerPhaseAction(player, PlayerPhase.FORTIFY));
		} // if		
	}
	
	protected virtual void ThinkAboutMovingTroops()
	{
		throw new UnityException("ThinkAboutMovingTroops needs implementation");
	}

	protected virtual void ThinkAboutFortifications()
	{
		throw new UnityException("ThinkAboutFortifications needs implementation");
	}
	
	/// <summary>
	/// Targets the enemy neighbour of any owned nation with the most troops. Because
	/// selNationTroops starts at 1, a target needs at least 2 troops, and ties keep the first one
	/// found.
	/// </summary>
	protected bool ThinkAboutKillingAGeneral(Card card)
	{
		Nation selNation = null;
		int selNationTroops = 1;
		
		foreach (Nation nation in player.NationsOwned)
		{
			foreach (Nation otherNation in nation.connections)
			{
				if ((otherNation.Owner != this.player) && (otherNation.Troops > selNationTroops))
				{
					selNation = otherNation;
					selNationTroops = otherNation.Troops;
				}	
			}	
		}
		
		// Generate the kill the general action
		bool result = false;
		if (selNation != null)
		{
			result = true;
			player.AddActionToQueue(
			ActionFactory.Instance.CreateKillTheGeneralAction(player, selNation, card));
		} // if
		
		return result;
	}
	
	/// <summary>
	/// Uses the same scan as the kill-the-general choice, but skips players unavailable for attack
	/// and returns the owner of the strongest neighbouring nation.
	/// </summary>
	protected bool ThinkAboutForcingAnAlliance(Card card)
	{
		Player selPlayer = null;
		int selNationTroops = 1;
		
		foreach (Nation nation in player.NationsOwned)
		{
			foreach (Nation otherNation in nation.connections)
			{
				if ((otherNation.Owner != this.player) && 
				    (otherNation.Troops > selNationTroops) && 
				    (player.PlayersUnavailableForAttack.Contains(otherNation.Owner) == false))
				{
					selPlayer = otherNation.Owner;
					selNationTroops = otherNation.Troops;
				}	
			}	
		}
				
		// Generate the force alliance action
		bool result = false;
		if (selPlayer != null)
		{
			result = true;
			player.AddActionToQueue(
				ActionFactory.Instance.CreateForceAllianceAction(player, selPlayer, card));
		} // if
		
		return result;
	}
	
	/// <summary>
	/// Chooses the opponent available for attack that owns the most nations. One with no nations is
	/// never chosen, since the count must be above 0, and ties keep the earlier player.
	/// </summary>
	protected bool ThinkAboutSabotaging(Card card)
	{
		Player selPlayer = null;
		int selNationsOwned = 0;
		
		foreach (Player otherPlayer in game.Players)
		{
			if ((otherPlayer != this.player) && 
			    (otherPlayer.NationsOwned.Count > selNationsOwned) && 
			    (player.PlayersUnavailableForAttack.Contains(otherPlayer) == false))
			{
				selPlayer = otherPlayer;
				selNationsOwned = otherPlayer.NationsOwned.Count;
			}
		}
				
		// Generate the sabotage action
		bool result = false;
		if (selPlayer != null)
		{
			result = true;
			player.AddActionToQueue(
				ActionFactory.Instance.CreateSabotageAction(player, selPlayer, card));
		} // if
		
		return result;
	}
	
	protected virtual void ThinkAboutCommandCenter()
	{
		throw new UnityException("ThinkAboutCommandCenter needs implementation");
	}
		
	/// <summary>
	/// Adds, for each neighbour owned by another player, its troops minus one; unowned neighbours
	/// count nothing. Enemies with 5 and 3 troops give 4 + 2 = 6, and a null nation gives 0.
	/// </summary>
	protected int CalculateTroopsNeededToDefend(Nation nation)
	{
		if (nation == null)
		{
			return 0;	
		}

		int troopsNeeded = 0;
		foreach (Nation otherNation in nation.connections)
		{
			if ((otherNation.Owner != null) && (otherNation.Owner != this.player))
			{
				troopsNeeded += (otherNation.Troops - 1);	
			}
		} // foreach
		
		return Mathf.Max(troopsNeeded, 0);
	}
	
	/// <summary>
	/// Movable troops (troops - 1) divided by the movable troops of enemy neighbours, scaled by
	/// min(3, movable / 3). 10 troops against neighbours of 4 and 3 give 9 / (3 + 2) = 1.8, times 3
	/// = 5.4. With no movable enemy troops the base is the movable count itself, so 4 movable give
	/// 4 * 4/3, about 5.33. A nation with one troop or fewer scores 0.
	/// </summary>
	protected float CalculateOffensiveCapacity(Nation nation)	
	{
		int nationTroops = nation.Troops - 1;
		float offenseCapacity = 0;
		if (nationTroops > 0)
		{
			int enemyTroops = 0;
			int totalEnemyTroops = 0;
			foreach (Nation connection in nation.connections)
			{
				if ((connection.Owner != null) && (connection.Owner != this.player))
				{
					int connectionTroops = connection.Troops;
					if (connectionTroops > 1)
					{			
						enemyTroops += (connectionTroops - 1);				
					}							
					totalEnemyTroops += connectionTroops;
				}
			} // foreach connection
			if ((totalEnemyTroops == 0) || (enemyTroops == 0))
			{
				offenseCapacity = nationTroops;
			}
			else
			{
				offenseCapacity = (float) nationTroops / (float) enemyTroops;										
			}
			
			offenseCapacity *= Mathf.Min(3f, (nationTroops / 3f));
		} // if
	
		return offenseCapacity;
	}
	
	protected virtual bool ThinkAboutReinforcements(Card card)
	{
		throw new UnityException("ThinkAboutReinforcements needs implementation");
	}
	
	/// <summary>
	/// Plays at most one pre-attack card per call: a nuclear raid, a card steal, a reinforcement
	/// card through the virtual hook, or a morale card while no boost is active. When no card
	/// produces an action, or the hand is empty, the phase moves to ATTACK.
	/// </summary>
	protected virtual void ThinkAboutPreAttackCards()
	{	
		bool actionMade = false;

		if (player.Cards.Count > 0)
		{
			foreach (Card card in player.Cards)
			{					
				switch (card.CardType)
				{
				case CardType.BIG_AIR_RAID:
				{
					actionMade = this.ThinkAboutDoingANuclearAttack(card);
					break;	
				}
				case CardType.STEAL_CARD:
				{
					actionMade = this.ThinkAboutStealingACard(card);
					break;					
				}
				case CardType.SMALL_REINFORCEMENTS:
				{
					actionMade = this.ThinkAboutReinforcements(card);
					break;					
				}
				case CardType.MEDIUM_REINFORCEMENTS:
				{
					actionMade = this.ThinkAboutReinforcements(card);
					break;					
				}
				case CardType.BIG_REINFORCEMENTS:
				{
					actionMade = this.ThinkAboutReinforcements(card);
					break;					
				}
				case CardType.ATTACK_BONUS:
				{			
					if (player.MoraleBoost == 0)
					{	
						actionMade = true;
						player.AddActionToQueue(
							ActionFactory.Instance.CreateMoraleAction(player, card));
					}
					break;					
				}
				} // switch
	
				if (actionMade == true)
				{
					break;	
				}
			} // for
			
			if (actionMade == false)
			{
				// Done using cards before attacking
				player.AddActionToQueue(
					ActionFactory.Instance.CreateSetPlayerPhaseAction(player, PlayerPhase.ATTACK));
			} // if

		} // if .... cards
		else
		{
			// Done using cards before attacking
			player.AddActionToQueue(
				ActionFactory.Instance.CreateSetPlayerPhaseAction(player, PlayerPhase.ATTACK));
		}
	}
	
	
	/// <summary>
	/// Tries small and medium air-raid cards in hand order and returns true as soon as one raid is
	/// queued, which makes Update skip attacking for that pass.
	/// </summary>
	private bool ThinkAboutUsingDuringAttackCards()
	{
		if (player.Cards.Count > 0)
		{
			bool actionMade = false;
			foreach (Card card in player.Cards)
			{					
				switch (card.CardType)
				{
				case CardType.SMALL_AIR_RAID:
				{
					actionMade = this.ThinkAboutDoingAnAirRaid(CardFactory.SMALL_AIR_RAID_DESTRUCTION, card);
					break;	
				}
				case CardType.MEDIUM_AIR_RAID:
				{
					actionMade = this.ThinkAboutDoingAnAirRaid(CardFactory.MEDIUM_AIR_RAID_DESTRUCTION, card);
					break;	
				}
				} // switch	
				
				if (actionMade)
				{
					return true;	
				}			
			} // foreach
		} // if
		
		return false;
	}
	
	/// <summary>
	/// The target continent is the top entry of GetContinentsToConquer, or, if that list is empty,
	/// a random continent the player owns entirely; with neither it returns false. A target must
	/// have at least as many troops as the raid destroys, border one of our nations and belong to a
	/// player available for attack. If the continent has none, matching enemy neighbours of our
	/// nations are searched instead.
	/// </summary>
	private bool ThinkAboutDoingAnAirRaid(int bombs, Card card)
	{
		Nation selNation = null;
		List<ContinentToConquer> continentsToConquer = this.GetContinentsToConquer();
		Continent selContinent = null;
		if (continentsToConquer.Count == 0)
		{
			List<Continent> continentsOwned = game.map.GetContinentsOwnedByPlayer(player);
			if (continentsOwned.Count > 0)
			{
				selContinent = continentsOwned[Random.Range(0, continentsOwned.Count)];	
			}
		}
		else
		{
			selContinent = continentsToConquer[0].continent;	
		}
		if (selContinent == null)
		{
			return false;	
		}
		
		foreach (Nation nation in selContinent.nations) 
		{
			if (nation.Owner != this.player)
			{
				if ((bombs <= nation.Troops) && nation.IsConnectedToNationOwnedBy(player) && 
				    (player.PlayersUnavailableForAttack.Contains(nation.Owner) == false))
				{
					selNation = nation;
					break;
				}
			}
		}
		
		if (selNation == null)
		{
			foreach (Nation nation in player.NationsOwned)
			{
				foreach (Nation otherNation in nation.connections)
				{
					if (otherNation.Owner != this.player)
					{
						if ((bombs <= otherNation.Troops) && otherNation.IsConnectedToNationOwnedBy(player) && 
						    (player.PlayersUnavailableForAttack.Contains(otherNation.Owner) == false))
						{
							selNation = otherNation;
							break;
						}
					}
				}	
			}
		}
		
		bool result = false;
		if (selNation != null)
		{
			result = true;
			// The bomb count also decides the action: any value other than the small raid's count
			// queues a medium raid.
			if (bombs == CardFactory.SMALL_AIR_RAID_DESTRUCTION)
			{
				player.AddActionToQueue(
					ActionFactory.Instance.CreateSmallAirRaidAction(player, selNation, card));
			}
			else
			{
				player.AddActionToQueue(
					ActionFactory.Instance.CreateMediumAirRaidAction(player, selNation, card));
			}
		}
		
		return result;
	}
	
	private bool ThinkAboutDoingANuclearAttack(Card card)
	{
		Nation selNation = null;
		int selDestruction = CardFactory.NUCLEAR_AIR_RAID_DIRECT_DESTRUCTION;
		
		foreach (Continent continent in game.map.continents)
		{
			foreach (Nation nation in continent.nations)
			{
				if ((nation.Owner != this.player) && 
				    (nation.Troops >= CardFactory.NUCLEAR_AIR_RAID_DIRECT_DESTRUCTION) && 
				    (player.PlayersUnavailableForAttack.Contains(nation.Owner) == false))
				{
					int calculatedDestruction = CardFactory.NUCLEAR_AIR_RAID_DIRECT_DESTRUCTION;
					foreach (Nation otherNation in nation.connections)
					{
						if (otherNation.Owner == this.player)
						{
							calculatedDestruction -= CardFactory.NUCLEAR_AIR_RAID_INDIRECT_DESTRUCTION;	
						}
						else
						{
							calculatedDestruction += CardFactory.NUCLEAR_AIR_RAID_INDIRECT_DESTRUCTION;	
						}
					}
					if (calculatedDestruction >= selDestruction)
					{
						selNation = nation;
						selDestruction = calculatedDestruction;
					}
				}
			} // foreach
		}
		
				
		// Generate the nuclear attack action
		bool result = false;
		if (selNation != null)
		{
			result = true;
			player.AddActionToQueue(
				ActionFactory.Instance.CreateNuclearAction(player, selNation, card));
		} // if
		
		return result;
	}

	/// <summary>
	/// Chooses the available opponent holding the most cards, at least one, and takes one of its
	/// cards at random; Random.Range with int arguments excludes the upper bound, so the index
	/// stays valid.
	/// </summary>
	private bool ThinkAboutStealingACard(Card card)
	{
		Player selPlayer = null;
		int numCards = 0;
		
		foreach (Player otherPlayer in game.Players)
		{
			if ((otherPlayer != this.player) && (otherPlayer.Cards.Count > numCards) && 
			    (player.PlayersUnavailableForAttack.Contains(otherPlayer) == false))
			{
				selPlayer = otherPlayer;
				numCards = otherPlayer.Cards.Count;
			}
		}
		
		// Generate the steal card action
		bool result = false;
		if (selPlayer != null)
		{
			result = true;
			Card cardToSteal = selPlayer.Cards[Random.Range(0, selPlayer.Cards.Count)];
			
			player.AddActionToQueue(
				ActionFactory.Instance.CreateStealCardAction(player, selPlayer, card, cardToSteal));
		} // if
		
		return result;
	}	
	
	/// <summary>
	/// For each of our nations in a continent, adds its defence need once per intercontinental
	/// connection, so nations with several outside links count several times. Returns the continent
	/// with the highest total; it returns null if the list is empty or every total is 0, and ties
	/// keep the earlier continent.
	/// </summary>
	protected Continent GetContinentInMostDangerousSituation(List<Continent> continentsOwned)
	{
		Continent mostInDangerContinent = null;
		int mostDanger = 0;

		foreach (Continent continent in continentsOwned)
		{
			int calculateDanger = 0;
			foreach (Nation nation in continent.nations)
			{
				if (nation.Owner == this.player)
				{
					foreach (Nation otherNation in nation.connections)
					{
						if (Nation.IsConnectionIntercontinental(nation, otherNation))
						{
							calculateDanger += CalculateTroopsNeededToDefend(nation);	
						}
					} // foreach other owned nations	
				}
			} // for each nation owned in continent
			
			if (calculateDanger > mostDanger)
			{
				mostInDangerContinent = continent;	
				mostDanger = calculateDanger;
			}
		} // foreach
		
		return mostInDangerContinent;
	}
	
	/// <summary>
	/// A continent and its score from GetContinentsToConquer.
	/// </summary>
	protected struct ContinentToConquer
	{
		public Continent continent;
		public float points;
	}
	
	/// <summary>
	/// An owned nation and its CalculateOffensiveCapacity value, as gathered by ThinkNextAttack.
	/// </summary>
	protected struct NationOffensivePossibility
	{
		public Nation nation;
		public float offensiveCapacity;
	}
	
	/// <summary>
	/// Scores each continent we are in but do not fully own as (our nations / nations with an
	/// owner) times (our troops / all troops), then sorts so index 0 has the highest score. For
	/// example, 3 of 6 owned nations and 12 of 30 troops give 0.5 * 0.4 = 0.2.
	/// </summary>
	protected List<ContinentToConquer> GetContinentsToConquer()
	{
		List<ContinentToConquer> continentsToConquer = new List<ContinentToConquer>();
		foreach (Continent continent in player.game.map.continents)
		{
			if (continent.IsOwnedBy(player) == false)
			{
				float ownNations = continent.GetNationCountOwnedBy(player);
				if (ownNations == 0)
				{
					continue;	
				}
				float totalNationsOwned = 0;
				foreach (Nation nation in continent.nations)
				{
					// Counts every nation that has an owner, whichever player it is.
					if (nation.Owner)
					{
						totalNationsOwned++;	
					}
				}
				float ownNationsPossibility = 1;
				if (totalNationsOwned > 0)
				{
					ownNationsPossibility = ownNations / totalNationsOwned;	
				}
				
				float ownTroops = continent.GetTroopCountOwnedBy(player);
				float totalTroops = continent.GetTroopCount();
				float ownTroopsPossibility = ownTroops / totalTroops;
				
				float points = ownNationsPossibility * ownTroopsPossibility;
				ContinentToConquer ctc = new ContinentToConquer();
				ctc.continent = continent;
				ctc.points = points;
				continentsToConquer.Add(ctc);
			} // if
		} // foreach
		
		// Sorts in descending order of points; List.Sort is not stable, so equal scores can come
		// out in any order.
		continentsToConquer.Sort(
			delegate (ContinentToConquer x, ContinentToConquer y) 
			{
				if (x.points > y.points)
				{
					return -1;	
				}
				else if (x.points < y.points)
				{
					return 1;	
				}
				return 0;
			} // delegate
		);	
	
		return continentsToConquer;
	}
		
	/// <summary>
	/// Three times the average troop count of neighbours owned by other players, truncated:
	/// neighbours of 4 and 5 give 27 / 2 = 13.5, returned as 13. With no such neighbours it returns
	/// 0.
	/// </summary>
	protected int CalculateTroopsNeededToAttack(Nation nation)
	{
		int enemyNations = 0;
		int troops = 0;
		foreach (Nation otherNation in nation.connections)
		{
			if ((otherNation.Owner != null) && (otherNation.Owner != this.player))
			{
				enemyNations++;
				troops += otherNation.Troops;
			}
		}
		if (enemyNations > 0)
		{
			return (int)(((float)troops * 3) / ((float)enemyNations));
		}
		return 0;
	}
	
	/// <summary>
	/// True if a nation in the continent is its owner's command center and that owner has a
	/// CPUPlayerController component, subclasses included.
	/// </summary>
	protected bool HasCPUCommandCenter(Continent continent)	
	{
		foreach (Nation nation in continent.nations)
		{
			if ((nation.Owner != null) && (nation.Owner.CommandCenterLocation != null) && 
			    (nation.Owner.CommandCenterLocation == nation))
			{
				if (nation.Owner.GetComponent<CPUPlayerController>() != null)
				{
					return true;	
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Compares by reference against each continent's nation list.
	/// </summary>
	protected bool IsNationInContinents(List<Continent> continents, Nation nation)
	{
		foreach (Continent continent in continents)
		{
			if (continent.nations.Contains(nation))
			{
				return true;	
			}
		}
		
		return false;
	}
		
	/// <summary>
	/// Restores what SaveState writes. Values are unboxed as double, so they must be stored as
	/// boxed doubles, and each stored id is used directly as an index into map.nations.
	/// safeOwnEnemyTroopsRatio is required; a missing optional key leaves its field unchanged.
	/// </summary>
	public virtual void UpdateState(Hashtable cpuHt)
	{
		this.safeOwnEnemyTroopsRatio = (double) cpuHt["safeOwnEnemyTroopsRatio"];
		if (cpuHt.ContainsKey("conqueredNationInLastAttack") == true)
		{
			this.conqueredNationInLastAttack = player.game.map.nations[(int) ((double)cpuHt["conqueredNationInLastAttack"])];
		}
		if (cpuHt.ContainsKey("nationUsedToAttack") == true)
		{
			this.nationUsedToAttack = player.game.map.nations[(int) ((double)cpuHt["nationUsedToAttack"])];
		}		
		if (cpuHt.ContainsKey("pathToCommandCenter") == true)
		{
			ArrayList pathCC = cpuHt["pathToCommandCenter"] as ArrayList;
			this.pathToCommandCenter = new List<Nation>();
			foreach (double otherNationId in pathCC)
			{
				this.pathToCommandCenter.Add(player.game.map.nations[(int)otherNationId]);	
			}
		}
	}
	
	/// <summary>
	/// Writes the ratio, the nation references as nationId and the route as an ArrayList of ids,
	/// leaving out null fields. cpuDifficulty comes from the exact runtime type: 0, 1 or 2, and 0
	/// for any other type.
	/// </summary>
	public virtual void SaveState(Hashtable cpuHt)
	{
		cpuHt["safeOwnEnemyTroopsRatio"] = safeOwnEnemyTroopsRatio;
		if (this.conqueredNationInLastAttack != null)
		{
			cpuHt["conqueredNationInLastAttack"] = this.conqueredNationInLastAttack.nationId;
		}
		if (this.nationUsedToAttack != null)
		{
			cpuHt["nationUsedToAttack"] = this.nationUsedToAttack.nationId;
		}
		if (this.pathToCommandCenter != null)
		{
			ArrayList pathCC = new ArrayList();
			foreach (Nation otherNation in this.pathToCommandCenter)
			{
				pathCC.Add(otherNation.nationId);	
			}
			cpuHt["pathToCommandCenter"] = pathCC;
		}
		
		int difficulty = 0;
		if (this.GetType() == typeof(EasyCPUPlayerController))
		{
			difficulty = 0;	
		}
		else if (this.GetType() == typeof(MediumCPUPlayerController))
		{
			difficulty = 1;
		}
		else if (this.GetType() == typeof(HardCPUPlayerController))
		{
			difficulty = 2;	
		}		
		cpuHt["cpuDifficulty"] = difficulty;
	}
	
}
