/*
 * Holds the state of one match and drives its turn order. StartGame sets the opening round type
 * and starts the active player's turn. EndTurn ends that turn, advances playersTurnIndex past
 * players who have lost, and moves the round type forward. The phases run through nation
 * selection, command center selection and first reinforcements into attack rounds, with
 * reinforcement rounds in between in strategic games. CheckIfFinished decides the winner and
 * raises OnGameDidFinishEvent. UpdateState and SaveState read and write the whole match as a
 * Hashtable, including the map, the players and the ActionFactory action counter.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Game : MonoBehaviour {

    // Events
    public delegate void OnGameDidFinish(Game game);

    // Unity singleton
    public static Game Instance
    {
        get
        {
            // Looks the Game up in the scene on every access, yielding null when none exists.
            return GameObject.FindObjectOfType(typeof(Game)) as Game;
        }
    }

    public Map map;

    /// <summary>
    /// Set only from the optional matchId key in UpdateState.
    /// </summary>
    int gameId;

    GameType gameType;
    bool selectNations;
    int initialTroopCountPerNation;
    RoundType roundType;
    bool withCommandCenter;
    int maxDefendingDice;

    /// <summary>
    /// Counter for the current phase. During nation selection it grows by one per turn; in attack
    /// and reinforcement phases it grows by one per full cycle. Leaving a setup phase resets it to
    /// 0.
    /// </summary>
    int roundNumber;
    public int nationsPerReinforcementRatio = 2; //amount of nations needed to earn a reinforcement

    List<Player> players;
    bool finished;
    /// <summary>
    /// Index into players of the player whose turn it is.
    /// </summary>
    int playersTurnIndex;
    /// <summary>
    /// Index where the current cycle began. When EndTurn's advancing index reaches it again, the
    /// round is complete and the round type changes.
    /// </summary>
    int roundStartPlayerIndex;

    public Player lastPlayerThatLost;
    public Player winner;

    public int difficulty;
    public bool ranked;

    public event OnGameDidFinish OnGameDidFinishEvent;

    public int GameId
    {
        get
        {
            return (gameId);
        }
    }

    public GameType GameType
    {
        get
        {
            return (gameType);
        }

        set
        {
            gameType = value;
        }
    }

    public bool SelectNations
    {
        get
        {
            return (selectNations);
        }

        set
        {
            selectNations = value;
        }
    }

    public int InitialTroopCountPerNation
    {
        get
        {
            return initialTroopCountPerNation;
        }

        set
        {
            initialTroopCountPerNation = value;
        }
    }

    public RoundType RoundType
    {
        get
        {
            return (roundType);
        }

        set
        {
            roundType = value;
        }
    }

    public bool WithCommandCenter
    {
        get
        {
            return (withCommandCenter);
        }

        set
        {
            withCommandCenter = value;
        }
    }

    public int MaxDefendingDice
    {
        get
        {
            return maxDefendingDice;
        }

        set
        {
            maxDefendingDice = value;
        }
    }

    public int RoundNumber
    {
        get
        {
            return (roundNumber);
        }
        set
        {
            roundNumber = value;
        }
    }

    public List<Player> Players
    {
        get
        {
            return (players);
        }

        set
        {
            players = value;
        }
    }

    public bool Finished
    {
        get
        {
            return (finished);
        }

        set
        {
            finished = value;
        }
    }

    /// <summary>
    /// The first turn goes to whatever playersTurnIndex already holds.
    /// </summary>
    public void StartGame()
    {
        if (selectNations)
        {
            RoundType = RoundType.SELECT_NATIONS_ROUND;
        }
        else
        {
            RoundType = (withCommandCenter ? RoundType.COMMAND_CENTER_SELECTION_ROUND : RoundType.FIRST_REINFORCEMENTS_ROUND);
        }
        roundNumber = 0;

        GetActivePlayer().StartTurn();
    }

    public void EndTurn()
    {
        Player currentPlayer = GetActivePlayer();
        currentPlayer.EndTurn();
        // A turn that finished the game stops here, so no next player is started.
        if (finished)
        {
            return;
        }

        //move on to next player and turn
        if (roundType == RoundType.SELECT_NATIONS_ROUND)
        {
            //increase by 1 the player index and do so until it finds someone who hasn't lost
            do
            {
                // The modulo wraps past the last player, and the loop skips anyone who has lost.
                playersTurnIndex = (playersTurnIndex + 1) % players.Count;
            } while (GetActivePlayer().Lost);


            // Nation selection lasts until every nation has an owner, not for a fixed number of
            // rounds.
            if (map.AllNationsHaveOwner())
            {
                //change game status to next phase
                roundType = withCommandCenter ? RoundType.COMMAND_CENTER_SELECTION_ROUND : RoundType.FIRST_REINFORCEMENTS_ROUND;
                // Resets the counter and records the player who acts next as the start of the new
                // phase's cycle.
                roundNumber = 0;

                //save index of the first player
                roundStartPlayerIndex = playersTurnIndex;
            }
            else
            {
                roundNumber++;
            }
        }
        else if (roundType == RoundType.COMMAND_CENTER_SELECTION_ROUND)
        {
            //increase by 1 the player index and do so until it finds someone who hasn't lost
            do
            {
                playersTurnIndex = (playersTurnIndex + 1) % players.Count;
            } while (GetActivePlayer().Lost);

			// Counts only players still in play. The phase moves on once each of them has a
			// command center.
			bool allPlayersHaveSelectedCommandCenter = true;
			foreach(Player p in players)
			{
                if (p.Lost)
                {
                    continue;
                }

				if(p.CommandCenterLocation == null)
				{
                    allPlayersHaveSelectedCommandCenter = false;
					break;
				}
			}
			if(allPlayersHaveSelectedCommandCenter)
			{
				//change game status to next phase
                roundType = RoundType.FIRST_REINFORCEMENTS_ROUND;
                roundNumber = 0;

                //save index of the first player
                roundStartPlayerIndex = playersTurnIndex;
			}
        }
        else if (RoundType.FIRST_REINFORCEMENTS_ROUND == roundType) //increase player index but do not increase round and set first player to start the attack rounds
        {
            //increase by 1 the player index and do so until it finds someone who hasn't lost
            do
            {	
				playersTurnIndex = (playersTurnIndex + 1) % players.Count;
                // The check runs at every step of the skip loop, so reaching the start index ends
                // the phase even if that player has lost and is skipped.
                if (playersTurnIndex == roundStartPlayerIndex)
                {
                    // First reinforcements lead into a first attack round in a strategic game, or
                    // straight into normal attack rounds otherwise.
                    roundType = gameType == GameType.STRATEGIC_GAME_TYPE ? RoundType.FIRST_ATTACK_ROUND : RoundType.ATTACK_ROUND;
                    roundNumber = 0;
                    roundStartPlayerIndex = playersTurnIndex;
                }
            } while (GetActivePlayer().Lost);
        }
        else if (roundType == RoundType.REINFORCEMENT_ROUND) //increase both player index and round
        {
            //increase by 1 the player index and do so until it finds someone who hasn't lost
            do
            {
                playersTurnIndex = (playersTurnIndex + 1) % players.Count;
                if (playersTurnIndex == roundStartPlayerIndex)
                {
                    roundType = RoundType.ATTACK_ROUND;
                    roundNumber++;
                    roundStartPlayerIndex = playersTurnIndex;
                }
            } while (GetActivePlayer().Lost);
        }
        else if (roundType == RoundType.FIRST_ATTACK_ROUND) //increase both player index and round
        {
            //increase by 1 the player index and do so until it finds someone who hasn't lost
            do
            {
                playersTurnIndex = (playersTurnIndex + 1) % players.Count;
                if (playersTurnIndex == roundStartPlayerIndex)
                {
                    // In a strategic game, the first attack round hands over to normal attack
                    // rounds rather than to a reinforcement round.
                    roundType = RoundType.ATTACK_ROUND;
                    roundNumber++;
                    roundStartPlayerIndex = playersTurnIndex;
                }
            } while (GetActivePlayer().Lost);
        }
        else
        {
            //increase by 1 the player index and do so until it finds someone who hasn't lost
            do
            {
                playersTurnIndex = (playersTurnIndex + 1) % players.Count;
                if (playersTurnIndex == roundStartPlayerIndex)
                {
                    // Every round type not handled above lands here. From attack rounds, a
                    // strategic game alternates with reinforcement rounds, while other games stay
                    // in attack rounds. Example in a strategic game: ATTACK_ROUND, then
                    // REINFORCEMENT_ROUND, then ATTACK_ROUND again, with roundNumber rising by one
                    // at each switch.
                    roundType = gameType == GameType.STRATEGIC_GAME_TYPE ? RoundType.REINFORCEMENT_ROUND : RoundType.ATTACK_ROUND;
                    roundNumber++;
                    roundStartPlayerIndex = playersTurnIndex;
                }
            } while (GetActivePlayer().Lost);
        }

        // Starts the next active player's turn under the updated round type.
        GetActivePlayer().StartTurn();
    }

    public Player GetActivePlayer()
    {
        return (players[playersTurnIndex]);
    }

    /// <summary>
    /// Returns the first player with a matching id, or null.
    /// </summary>
    public Player GetPlayerWithId(int playerId)
    {
        foreach (Player player in players)
        {
            if (player.playerId == playerId)
            {
                return (player);
            }
        }

        return null;
    }

    public Player GetPlayerWithColorId(int colorId)
    {
        foreach (Player player in players)
        {
            if (player.colorId == colorId)
            {
                return (player);
            }
        }

        return (null);
    }

    /// <summary>
    /// Searches every player's hand and returns null when no hand holds that id.
    /// </summary>
    public Card GetCardWithId(int cardId)
    {
        foreach (Player player in players)
        {
            foreach (Card card in player.Cards)
            {
                if (card.CardId == cardId)
                {
                    return card;
                }
            }
        }
        return null;
    }

    public void CheckIfFinished()
    {
        //find winner and check if finished
        int playersInPlay = 0;
        Player playerInPlay = null;
        foreach (Player player in players)
        {
            if (!player.Lost)
            {
                playersInPlay++;
                playerInPlay = player;
            }
        }

        // With one player left, that player wins. With none left, winner becomes null.
        if (playersInPlay <= 1)
        {
            finished = true;
            winner = playerInPlay;
        }

        // Raised on every call while finished is true, including when finished was already set
        // earlier, for example by UpdateState.
        if ( finished && OnGameDidFinishEvent != null )
        {
            OnGameDidFinishEvent(this);
        }
    }

    public void UpdateState( Hashtable gameHt)
    {
        // Map state is applied first, before the nation owners are reset below.
        map.UpdateState(gameHt["map"] as Hashtable);

        // Player objects are created only on the first update, one new GameObject with a Player
        // component per entry. Later updates reuse them and match table entries by position, so
        // the entry order must stay the same.
        if (players == null)
        {
            players = new List<Player>();
            ArrayList playersHt = gameHt["players"] as ArrayList;
            foreach(Hashtable playerHt in playersHt)
            {
                // Numbers in the table are expected as boxed doubles, so each is unboxed as double
                // before the int conversion. Unboxing a boxed double straight to int throws
                // InvalidCastException.
                int colorId = (int)(double)playerHt["colorId"];

                GameObject playerGameObject = new GameObject(string.Format("Player {0}", colorId));
                Player player = playerGameObject.AddComponent<Player>();
                player.colorId = colorId;
                player.game = this;
                players.Add(player);
            }
        }

        //reset nation owners
        for (int i = 0; i < map.nations.Length; i++)
        {
            Nation nation = map.nations[i];
            // Clearing every owner first means no ownership from earlier state survives unless the
            // player data sets it again.
            nation.Owner = null;
        }
        for (int i = 0; i < players.Count; i++) 
        {
            Player player = players[i];
            Hashtable playerHt = (gameHt["players"] as ArrayList)[i] as Hashtable;
            player.UpdateState(playerHt);
        }

        if (gameHt.ContainsKey("matchId"))
        {
            gameId = (int)(double)gameHt["matchId"];
        }
        // Enums are stored as numbers and cast back through int.
        gameType = (GameType)(int)(double)gameHt["gameType"];
        selectNations = (bool)gameHt["selectNations"];
        withCommandCenter = (bool)gameHt["withCommandCenter"];
        maxDefendingDice = (int)(double)gameHt["maxDefendingDice"];
        initialTroopCountPerNation = (int)(double)gameHt["initialTroopCountPerNation"];
        finished = (bool)gameHt["finished"];

        playersTurnIndex = (int)(double)gameHt["playersTurnIndex"];
        roundNumber = (int)(double)gameHt["roundNumber"];
        roundType = (RoundType)(int)(double)gameHt["roundType"];
        roundStartPlayerIndex = (int)(double)gameHt["roundStartPlayerIndex"];
        nationsPerReinforcementRatio = (int)(double)gameHt["nationsPerReinforcementRatio"];
        // Restores the shared action id counter so new actions continue from the saved value.
        ActionFactory.Instance.lastActionId = (int)(double)gameHt["lastActionId"];

        // A missing key clears the field rather than leaving it from earlier state. This matches
        // SaveState, which writes the key only when the field is set.
        if (gameHt.ContainsKey("lastPlayerThatLost"))
        {
            lastPlayerThatLost = GetPlayerWithId((int)(double)gameHt["lastPlayerThatLost"]);
        }
        else
        {
            lastPlayerThatLost = null;
        }
    }

    public void SaveState(Hashtable ht)
    {
        Hashtable mapHt = new Hashtable();
        // Each part writes into its own nested table, so the layout mirrors the keys that
        // UpdateState reads.
        map.SaveState(mapHt);
        ht["map"] = mapHt;
        
        ArrayList playersHt = new ArrayList();
        foreach (Player player in players)
        {
            Hashtable playerHt = new Hashtable();
            player.SaveState(playerHt);
            playersHt.Add(playerHt);
        }
        ht["players"] = playersHt;
        ht["playersTurnIndex"] = playersTurnIndex;
        // Enum values are stored as doubles, while most other numbers here are stored as boxed
        // ints.
        ht["roundType"] = (double)(int)roundType;
        ht["roundNumber"] = roundNumber;
        ht["roundStartPlayerIndex"] = roundStartPlayerIndex;
        ht["nationsPerReinforcementRatio"] = nationsPerReinforcementRatio;
        ht["gameType"] = (double)(int)gameType;
        ht["maxDefendingDice"] = maxDefendingDice;
        ht["initialTroopCountPerNation"] = initialTroopCountPerNation;
        ht["selectNations"] = selectNations;
        ht["withCommandCenter"] = withCommandCenter;
        ht["finished"] = finished;
        if (lastPlayerThatLost != null)
        {
            ht["lastPlayerThatLost"] = lastPlayerThatLost.playerId;
        }
        ht["lastActionId"] = (double)ActionFactory.Instance.lastActionId;
    }
}
