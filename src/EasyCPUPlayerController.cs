/*
 * Holds the decision rules for an easy computer player. Each Think method inspects the board and
 * the player's state, then queues actions through ActionFactory onto the player, usually ending
 * with an action that sets the next phase. The fields player, game, nationUsedToAttack and
 * conqueredNationInLastAttack come from the base class. So do the helpers
 * CalculateTroopsNeededToDefend, CalculateTroopsNeededToAttack, GetContinentsToConquer and
 * GetContinentInMostDangerousSituation. Reinforcement picks its target in priority order: command
 * center, the most endangered owned continent, a continent to conquer, then any nation with
 * foreign neighbors. Fortification queues at most one move per call.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class EasyCPUPlayerController : CPUPlayerController {

    protected override void ThinkAboutCommandCenter()
    {
        Nation commandCenterLocation = null;

        // Chooses uniformly among owned nations. Random.Range with ints excludes the upper bound,
        // so every index drawn is within the list.
        commandCenterLocation = player.NationsOwned[UnityEngine.Random.Range(0, player.NationsOwned.Count)];

        player.AddActionToQueue(ActionFactory.Instance.CreateSetCommandCenterAction(player, commandCenterLocation));
        // The turn ends right after the command center is placed.
        player.AddActionToQueue(ActionFactory.Instance.CreateSetPlayerPhaseAction(player, PlayerPhase.END_TURN));
    }

    /// <summary>
    /// Returns true whenever a card is passed in and false without one. Any card yields true, and a
    /// card type outside the three reinforcement sizes queues nothing. Each call queues at most one
    /// placement, or a phase change when there is nothing left to place.
    /// </summary>
    protected override bool ThinkAboutReinforcements(Card card)
    {
        if (player.Reinforcements == 0 && card == null) //if has no reinforcements end turn
        {
            // In a strategic game after the first reinforcement round, placing troops precedes
            // attacking, so the turn moves to the pre-attack card phase. Otherwise placing troops
            // is the whole turn and the turn ends.
            if (game.GameType == GameType.STRATEGIC_GAME_TYPE && game.RoundType != RoundType.FIRST_REINFORCEMENTS_ROUND)
            {
                player.AddActionToQueue(ActionFactory.Instance.CreateSetPlayerPhaseAction(player, PlayerPhase.PRE_ATTACK_CARDS));
            }
            else
            {
                player.AddActionToQueue(ActionFactory.Instance.CreateSetPlayerPhaseAction(player, PlayerPhase.END_TURN));
            }
            return false;
        }
        
        int troopsNeededToDefendCommandCenter = CalculateTroopsNeededToDefend(player.CommandCenterLocation);
        // The command center takes priority whenever it is still owned and short of troops.
        if (player.CommandCenterLocation != null && player.CommandCenterLocation.Owner == player && troopsNeededToDefendCommandCenter > 0)
        {
            bool usingReinforcementCard = false;
            if (card != null) //if has card, use it
            {
                usingReinforcementCard = true;
                switch (card.CardType)
                {
                    case CardType.SMALL_REINFORCEMENTS:
                        player.AddActionToQueue(ActionFactory.Instance.CreateSmallReinforcementAction(player, player.CommandCenterLocation, card));
                        break;

                    case CardType.MEDIUM_REINFORCEMENTS:
                        player.AddActionToQueue(ActionFactory.Instance.CreateMediumReinforcementAction(player, player.CommandCenterLocation, card));
                        break;

                    case CardType.BIG_REINFORCEMENTS:
						player.AddActionToQueue(ActionFactory.Instance.CreateBigReinforcementAction(player, player.CommandCenterLocation, card));
                        break;

                    default:
                        break;
				}
            }
            else
            {
                // Places only the shortfall. Needing 4 with 10 reinforcements places 4; needing 4
                // with 2 reinforcements places 2.
                int troopCount = Mathf.Min(troopsNeededToDefendCommandCenter, player.Reinforcements);
                player.AddActionToQueue(ActionFactory.Instance.CreatePlaceTroopAction(player, player.CommandCenterLocation, troopCount));
            }
            return (usingReinforcementCard);
        }

        //place troops in continent most taken over
        Continent mostTakenOverContinent = null;
        List<Continent> continentsOwnedByPlayer = game.map.GetContinentsOwnedByPlayer(player);
        if (continentsOwnedByPlayer.Count > 0)
        {
            mostTakenOverContinent = GetContinentInMostDangerousSituation(continentsOwnedByPlayer);
        }

        if (mostTakenOverContinent != null)
        {
            //get most threatened border connection
            Nation mostThreatenedNation = null;
            // Because this starts at 0 and the test is a strict >, only a border nation that
            // actually needs troops can be chosen. If none needs troops, the target stays null.
            int mostTroopsToDefend = 0;
            foreach (Nation n in mostTakenOverContinent.nations)
            {
                if (n.Owner == player)
                {
                    // Only nations with a connection to another continent count as borders worth
                    // defending here.
                    if (n.HasIntercontinentalConnection())
                    {
                        int troopsToDefendNation = CalculateTroopsNeededToDefend(n);
                        if (troopsToDefendNation > mostTroopsToDefend)
                        {
                            mostThreatenedNation = n;
                            mostTroopsToDefend = troopsToDefendNation;
                        }
                    }
                }
            }

            bool usingReinforcementCard = false;
            if (card != null) //use card
            {
                usingReinforcementCard = true;
                switch (card.CardType)
                {
                    case CardType.SMALL_REINFORCEMENTS:
                        player.AddActionToQueue(ActionFactory.Instance.CreateSmallReinforcementAction(player, mostThreatenedNation, card));
                        break;

                    case CardType.MEDIUM_REINFORCEMENTS:
                        player.AddActionToQueue(ActionFactory.Instance.CreateMediumReinforcementAction(player, mostThreatenedNation, card));
                        break;

                    case CardType.BIG_REINFORCEMENTS:
                        player.AddActionToQueue(ActionFactory.Instance.CreateBigReinforcementAction(player, mostThreatenedNation, card));
                        break;

                    default:
                        break;
                }
            }
            else
            {
                // Places a single troop per call, so the defense is spread over repeated calls.
                player.AddActionToQueue(ActionFactory.Instance.CreatePlaceTroopAction(player, mostThreatenedNation, Mathf.Min(player.Reinforcements, 1)));
            }
            return (usingReinforcementCard);
        }

        // Prefers the first suggested continent to conquer. Without suggestions it falls back to a
        // random continent returned by GetContinentsOwnedByPlayer. With neither, it returns false
        // and queues nothing.
        List<ContinentToConquer> continentsToConquer = GetContinentsToConquer();
        Continent continentToConquer = null;
        if (continentsToConquer.Count == 0)
        {
            //get continent most nations owned
            List<Continent> playerContinents = game.map.GetContinentsOwnedByPlayer(player);
            if (playerContinents.Count > 0)
            {
                continentToConquer = playerContinents[UnityEngine.Random.Range(0, playerContinents.Count)];
            }
        }
        else
        {
            continentToConquer = continentsToConquer[0].continent;
        }

        if (continentToConquer == null)
        {
            return false;
        }

        // mostTroopsAdvantage is the sum of foreign troops on same-continent neighbors and decides
        // first. Foreign troops across continents only break ties.
        int mostTroopsAdvantage = 0;
        int mostIntercontinentalTroops = 0;
        int troopsToAttack = 0;
        Nation nationToReinforce = null;

        foreach (Nation n in continentToConquer.nations)
        {
            if (n.Owner == player)
            {
                // Only owned nations that still need troops to attack are candidates.
                int troopsToAttackNation = CalculateTroopsNeededToAttack(n);
                if (troopsToAttackNation > 0)
                {
                    int normalConnectionTroopAdvantage = 0;
                    int intercontinentalConnectionTroops = 0;
                    foreach (Nation connection in n.connections)
                    {
                        if (connection.Owner != player)
                        {
                            // Example: an owned nation beside a foreign nation with 4 troops on
                            // this continent and another with 2 troops on a different continent
                            // scores 4 normal and 2 intercontinental.
                            if (Nation.IsConnectionIntercontinental(n, connection))
                            {
                                intercontinentalConnectionTroops += connection.Troops;
                            }
                            else
                            {
                                normalConnectionTroopAdvantage += connection.Troops;
                            }
                        }
                    }

                    if (normalConnectionTroopAdvantage > mostTroopsAdvantage)
                    {
                        mostTroopsAdvantage = normalConnectionTroopAdvantage;
                        troopsToAttack = troopsToAttackNation;
                        nationToReinforce = n;
                    }
                    else if (normalConnectionTroopAdvantage == mostTroopsAdvantage)
                    {
                        if (intercontinentalConnectionTroops > mostIntercontinentalTroops)
                        {
                            nationToReinforce = n;
                            troopsToAttack = troopsToAttackNation;
                            mostIntercontinentalTroops = intercontinentalConnectionTroops;
                        }
                    }

                }
            }
        }

        // Fallback when no candidate was found: the owned nation with the most neighbors held by
        // others gets all remaining reinforcements.
        if (nationToReinforce == null)
        {
            //place troops in nation with most connections
            int mostConnections = 0;
            foreach (Nation n in player.NationsOwned)
            {
                int connectionsForNation = 0;
                foreach (Nation connection in n.connections)
                {
                    if (connection.Owner != player)
                    {
                        connectionsForNation ++;
                    }
                }

                if (connectionsForNation > mostConnections)
                {
                    mostConnections = connectionsForNation;
                    nationToReinforce = n;
                    // Setting troopsToAttack to the whole pool makes the Min below place
                    // everything.
                    troopsToAttack = player.Reinforcements;
                }
            }
        }

        bool usedReinforcementCard = false;
        if (card != null) //use card
        {
            usedReinforcementCard = true;
            switch (card.CardType) 
            {
                case CardType.SMALL_REINFORCEMENTS:
                    player.AddActionToQueue(ActionFactory.Instance.CreateSmallReinforcementAction(player, nationToReinforce, card));
                    break;

                case CardType.MEDIUM_REINFORCEMENTS:
                    player.AddActionToQueue(ActionFactory.Instance.CreateMediumReinforcementAction(player, nationToReinforce, card));
                    break;

                case CardType.BIG_REINFORCEMENTS:
                    player.AddActionToQueue(ActionFactory.Instance.CreateBigReinforcementAction(player, nationToReinforce, card));
                    break;

                default:
                    break;
            }
        }
        else
        {
            // Caps the placement at the reinforcements the player still has.
            player.AddActionToQueue(ActionFactory.Instance.CreatePlaceTroopAction(player, nationToReinforce, Mathf.Min(player.Reinforcements, troopsToAttack)));
        }
        return (usedReinforcementCard);
    }

    /// <summary>
    /// Runs after a successful conquest. The attacking nation keeps the larger of its attack and
    /// defense needs plus one troop. The surplus moves into the conquered nation only if that
    /// nation needs troops, and a strategic game caps the move at 3. Example: 10 troops with a need
    /// of 4 leave 5 movable, which moves as 3 in a strategic game and as 5 otherwise.
    /// </summary>
    protected override void ThinkAboutMovingTroops()
    {
        int troopCountNeededToAttackNationUsedToAttack = CalculateTroopsNeededToAttack(nationUsedToAttack);
        int troopCountNeededToDefendNationUsedToAttack = CalculateTroopsNeededToDefend(nationUsedToAttack);
        float troopsActuallyNeededToFightNationUsedToAttack = Mathf.Max(troopCountNeededToAttackNationUsedToAttack, troopCountNeededToDefendNationUsedToAttack);

        float troopCountNeededToFightConqueredNation = Mathf.Max(CalculateTroopsNeededToAttack(conqueredNationInLastAttack), CalculateTroopsNeededToDefend(conqueredNationInLastAttack));

        int troopCountInAttackingNation = nationUsedToAttack.Troops;

        int troopsToMove = 0;
        if (troopCountInAttackingNation > troopsActuallyNeededToFightNationUsedToAttack && troopCountNeededToFightConqueredNation > 0)
        {
            float troopsAvailableForMovement = troopCountInAttackingNation - troopsActuallyNeededToFightNationUsedToAttack - 1;
            if (game.GameType == GameType.STRATEGIC_GAME_TYPE)
            {
                troopsToMove = (int)Mathf.Min(3, troopsAvailableForMovement);
            }
            else
            {
                troopsToMove = (int)troopsAvailableForMovement;
            }
        }

        if (troopsToMove > 0)
        {
            player.AddActionToQueue(ActionFactory.Instance.CreateMoveTroopAction(player, nationUsedToAttack, conqueredNationInLastAttack, troopsToMove));
        }
        // Queued whether or not troops moved, so play returns to the attack phase.
        player.AddActionToQueue(ActionFactory.Instance.CreateSetPlayerPhaseAction(player, PlayerPhase.ATTACK));
    }

    /// <summary>
    /// Scans owned nations in list order and queues the first useful move. It tries, in turn, an
    /// owned neighbor that needs defenders, an owned neighbor that needs attackers, then the owned
    /// neighbor with the most connections. Each return leaves without a phase change. Only when no
    /// nation can move does it queue the end of the turn.
    /// </summary>
    protected override void ThinkAboutFortifications()
    {
        foreach (Nation nationToFortify in player.NationsOwned)
        {
            int troopsAvailableForMovement = nationToFortify.NumberOfTroopsAvailableForMovement;
            if (troopsAvailableForMovement > 0)
            {
                int troopCountToDefend = CalculateTroopsNeededToDefend(nationToFortify);
                // Only the surplus over the nation's own defense need may leave, so troopsToMove
                // is always positive here.
                if (troopsAvailableForMovement > troopCountToDefend)
                {
                    int troopsToMove = troopsAvailableForMovement - troopCountToDefend;

                    //prioritize moving troops to defend other nations
                    foreach (Nation connection in nationToFortify.connections)
                    {
                        if (connection.Owner == player)
                        {
                            int troopsToDefendConnection = CalculateTroopsNeededToDefend(connection);
                            if (troopsToDefendConnection > 0)
                            {
                                // Sends no more than the neighbor needs and no more than the
                                // surplus.
                                player.AddActionToQueue(ActionFactory.Instance.CreateMoveTroopAction(player, nationToFortify, connection, Mathf.Min(troopsToDefendConnection, troopsToMove)));
                                return;
                            }
                        }
                    }

                    //prioritize moving troops to attack other nations
                    foreach (Nation connection in nationToFortify.connections)
                    {
                        if (connection.Owner == player)
                        {
                            int troopsToAttackConnection = CalculateTroopsNeededToAttack(connection);
                            if (troopsToAttackConnection > 0)
                            {
                                player.AddActionToQueue(ActionFactory.Instance.CreateMoveTroopAction(player, nationToFortify, connection, Mathf.Min(troopsToAttackConnection, troopsToMove)));
                                return;
                            }
                        }
                    }

                    //prioritize moving troops to nations with more connections
                    Nation moveToNation = null;
                    int maxConnectionCount = 0;
                    foreach (Nation connection in nationToFortify.connections)
                    {
                        // The neighbor must have more than 0 connections to be picked. Ties keep
                        // the earlier neighbor.
                        if (connection.Owner == player && connection.connections.Count > maxConnectionCount)
                        {
                            moveToNation = connection;
                            maxConnectionCount = connection.connections.Count;
                        }
                    }

                    if (moveToNation != null)
                    {
                        player.AddActionToQueue(ActionFactory.Instance.CreateMoveTroopAction(player, nationToFortify, moveToNation, troopsToMove));
                        return;
                    }
                }
            }
        }

        player.AddActionToQueue(ActionFactory.Instance.CreateSetPlayerPhaseAction(player, PlayerPhase.END_TURN));
    }

}
