/*
 * Represents a participant in the game: its nations, cards, reinforcements, phase and per-game
 * tallies. A queue of PlayerAction objects runs one at a time from Update. StartTurn grants
 * reinforcements and sets the phase from the game's round type and game type, then raises the
 * start-turn event. Controllers queue work through AddActionToQueue. UpdateState rebuilds the
 * whole player, including any CPU controller, from a Hashtable whose keys match those SaveState
 * writes; nations resolve through game.map.nations and players through their colorId.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class Player : MonoBehaviour
{
	public int playerId;
	public int colorId;
	public string playerName;
	public PlayerType playerType;
	public int cardIdx;
	
	List<Nation> nationsOwned;
	public Game game;
	Nation commandCenterLocation;
	int reinforcements;
	PlayerPhase phase;
	
	/// <summary>
	/// Each sabotage point cuts 25% of the nation-based reinforcement grant, up to 100%.
	/// </summary>
	int sabotaged;
	
	int numberOfConqueredNationsInTurn;
	int numberOfConqueredNationsInGame;
	int numberOfNationsLostInGame;
	int numberOfTroopsLostInGame;
	int numberOfTroopsKilledInGame;
	
	int militiaSupport;
	int moraleBoost;
	
	List<Card> cards;
	
	bool lost;
	LostReason lostReason;
	
	List<Nation> nationsUnavailableForAttack;
	/// <summary>
	/// Players this player may not attack; Nation.HasEnemyConnection and
	/// GetEnemyControlledNationConnectionsCount consult it.
	/// </summary>
	List<Player> playersUnavailableForAttack;
	
	/// <summary>
	/// Pending actions; only the head runs, as handled in Update.
	/// </summary>
	List<PlayerAction> actionQueue;
	
	public delegate void OnActionDidExecute(PlayerAction action);
	public event OnActionDidExecute OnActionDidExecuteEvent;
	
	public delegate void OnPlayerDidStartTurn(Player player);
	public event OnPlayerDidStartTurn OnPlayerDidStartTurnEvent;
	
	public delegate void OnPlayerDidEndTurn(Player player);
	public event OnPlayerDidEndTurn OnPlayerDidEndTurnEvent;
	
	public delegate void OnPlayerDidLose(Player player);
	public event OnPlayerDidLose OnPlayerDidLoseEvent;
	
	int rankedPoints;
	
	public int level;
	
	public List<Nation> NationsOwned {
		get {
			return nationsOwned;
		}
	}
	
	public Nation CommandCenterLocation {
		get {
			return commandCenterLocation;
		}
		set {
			commandCenterLocation = value;
		}
	}
	
	public int Reinforcements {
		get {
			return reinforcements;
		}
		set {
			reinforcements = value;
		}
	}
	
	public PlayerPhase PlayerPhase {
		get {
			return phase;
		}
		set {
			phase = value;
		}
	}
	
	public int Sabotaged {
		get {
			return sabotaged;
		}
		set {
			sabotaged = value;
		}
	}
	
	public int NumberOfConqueredNationsInTurn {
		get {
			return numberOfConqueredNationsInTurn;
		}
		set {
			numberOfConqueredNationsInTurn = value;
		}
	}
	
	public int NumberOfConqueredNationsInGame {
		get {
			return numberOfConqueredNationsInGame;
		}
		set {
			numberOfConqueredNationsInGame = value;
		}
	}
	
	public int NumberOfNationsLostInGame {
		get {
			return numberOfNationsLostInGame;
		}
		set {
			numberOfNationsLostInGame = value;
		}
	}
	
	public int NumberOfTroopsLostInGame {
		get {
			return numberOfTroopsLostInGame;
		}
		set {
			numberOfTroopsLostInGame = value;
		}
	}
	
	public int NumberOfTroopsKilledInGame {
		get {
			return numberOfTroopsKilledInGame;
		}
		set {
			numberOfTroopsKilledInGame = value;
		}
	}
	
	public int MilitiaSupport {
		get {
			return militiaSupport;
		}
		set {
			militiaSupport = value;
		}
	}
	
	public int MoraleBoost {
		get {
			return moraleBoost;
		}
		set {
			moraleBoost = value;
		}
	}
	
	public List<Card> Cards {
		get {
			return cards;
		}
	}
	
	public bool Lost {
		get {
			return lost;
		}
		set {
			lost = value;
		}
	}
	
	public LostReason LostReason {
		get {
			return lostReason;
		}
		set {
			lostReason = value;
		}
	}
	
	public List<Nation> NationsUnavailableForAttack {
		get {
			return nationsUnavailableForAttack;
		}
	}
	
	public List<Player> PlayersUnavailableForAttack {
		get {
			return playersUnavailableForAttack;
		}
	}
	
	public List<PlayerAction> ActionQueue {
		get {
			return actionQueue;
		}
	}
	
	public int RankedPoints {
		get {
			return rankedPoints;
		}
		set {
			rankedPoints = value;
		}
	}
	
	/// <summary>
	/// The lists are created here so they exist before Start and before any queueing.
	/// </summary>
	void Awake ()
	{
		nationsOwned = new List<Nation> ();
		actionQueue = new List<PlayerAction> ();
		cards = new List<Card> ();
		nationsUnavailableForAttack = new List<Nation>();
		playersUnavailableForAttack = new List<Player>();
	}
	
	
	
	/// <summary>
	/// The first reinforcements round grants the map's initial count plus continent bonuses.
	/// Reinforcement rounds, and attack rounds in invasion games, grant a nation-based count plus
	/// continent bonuses. Strategic attack rounds and the first attack round go straight to ATTACK.
	/// </summary>
	public void StartTurn ()
	{
		if (game.RoundType == RoundType.FIRST_REINFORCEMENTS_ROUND) {
			Reinforcements += game.map.initialReinforcementCount;
			PlayerPhase = PlayerPhase.REINFORCEMENTS;
			
			//Add continent reinforcements
			foreach (Continent cont in game.map.continents) {
				if (cont.IsOwnedBy (this)) {
					// Each fully owned continent adds half its nation count, with integer
					// division: 7 nations give 3.
					Reinforcements += cont.nations.Count/2;
				}
			}
			
		} else if (game.RoundType == RoundType.REINFORCEMENT_ROUND || 
			(game.RoundType == RoundType.ATTACK_ROUND && game.GameType == GameType.INVASION_GAME_TYPE)) {
			//Add nations reinforcements
			float sabotageRatio = Mathf.Min(Sabotaged * 0.25f, 1f);
			// Example: 13 nations, a ratio of 3 and a minimum of 3 give about 4. Sabotaged 2 makes
			// the ratio 0.5, so the cast truncates the result to 2. Sabotaged 4 or more cuts this
			// part to 0.
			Reinforcements += (int)((1f-sabotageRatio) * Mathf.Max (nationsOwned.Count/game.nationsPerReinforcementRatio,
				game.map.minimumReinforcementCount));
			
			
			//Add continent reinforcements
			foreach (Continent cont in game.map.continents) {
				if (cont.IsOwnedBy (this)) {
					Reinforcements += cont.nations.Count/2;
				}
			}
			
			//Make sure you have at least 1 reinforcements
			if (Reinforcements < 1) {
				// The floor is applied after sabotage and continent bonuses, so every
				// reinforcement turn grants at least one troop.
				Reinforcements = 1;
			}
			
			PlayerPhase = PlayerPhase.REINFORCEMENTS;
		} else if (game.RoundType == RoundType.ATTACK_ROUND && 
			game.GameType == GameType.STRATEGIC_GAME_TYPE || 
			game.RoundType == RoundType.FIRST_ATTACK_ROUND) {
			PlayerPhase = PlayerPhase.ATTACK;
		}
		
		// Sabotage is cleared after the grant above has used it. In invasion games this happens on
		// attack rounds, and otherwise on reinforcement rounds.
		if (game.GameType == GameType.INVASION_GAME_TYPE) {
			if (game.RoundType == RoundType.ATTACK_ROUND || 
				game.RoundType == RoundType.FIRST_ATTACK_ROUND) {
				Sabotaged = 0;
			}
		} else {
			if (game.RoundType == RoundType.FIRST_REINFORCEMENTS_ROUND || 
				game.RoundType == RoundType.REINFORCEMENT_ROUND) {
				Sabotaged = 0;
			}
		}
		
		
		NumberOfConqueredNationsInTurn = 0;
		
		if( game.RoundType == RoundType.ATTACK_ROUND ||
		 	game.RoundType == RoundType.FIRST_ATTACK_ROUND) {
			MilitiaSupport = 0;
		}
		
		// Clearing the received counts makes movable troops start the turn at troops minus one in
		// each owned nation.
		ResetNumberOfTroopsReceivedInOwnedNations();
		
		if (OnPlayerDidStartTurnEvent != null) {
			OnPlayerDidStartTurnEvent(this);
		}
	}
	
	public void EndTurn ()
	{
		if (OnPlayerDidEndTurnEvent != null) {
			OnPlayerDidEndTurnEvent(this);
		}
	}
	
	
	
	public void AddActionToQueue (PlayerAction action)
	{
		actionQueue.Add (action);
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Each frame looks only at the head action. It is started once; when it reports
		// FullyExecuted, it is removed, the executed event is raised and its GameObject is
		// destroyed. The next action therefore starts on a later frame.
		if (actionQueue.Count > 0) {
			PlayerAction pa = actionQueue [0];
			
			if (!pa.Started) {
				pa.Run ();
			}
			if (pa.FullyExecuted) {
				actionQueue.RemoveAt (0);
				
				if (OnActionDidExecuteEvent != null) {
					OnActionDidExecuteEvent(pa);
				}
				
				Destroy (pa.gameObject);
			}
		}
	}
	
	/// <summary>
	/// Marks the player as lost. When nationsRemain is false, every owned nation is emptied and
	/// unowned, which turns it white. Cards, boosts and attack restrictions are cleared before
	/// game.CheckIfFinished runs, and the lose event fires last.
	/// </summary>
	public void SetPlayerLost (LostReason reason, bool nationsRemain)
	{
		lost = true;
		lostReason = reason;
		
		//if nations are to be removed from the map (when quitting/afk player)
		if (!nationsRemain) {
			foreach (Nation nat in nationsOwned) {
				nat.Owner = null;
				nat.Troops = 0;
			}
			nationsOwned.Clear ();
		}
		
		
		cards.Clear ();
		moraleBoost = 0;
		militiaSupport = 0;
		
		nationsUnavailableForAttack.Clear();
		playersUnavailableForAttack.Clear();
		
		game.lastPlayerThatLost = this;
		
		game.CheckIfFinished ();
		
		if (OnPlayerDidLoseEvent != null) {
			OnPlayerDidLoseEvent(this);
		}
	}
	
	public void ResetNumberOfTroopsReceivedInOwnedNations ()
	{
		foreach (Nation nat in nationsOwned) {
			nat.NumberOfTroopsReceivedThisRound = 0;
		}
	}
	
	public int GetTotalNumberOfTroops() {
		int totalNumber = 0;
		foreach (Nation nat in nationsOwned) {
			totalNumber += nat.Troops;
		}
		return totalNumber;
	}
	
	/// <summary>
	/// Numbers in the snapshot are boxed doubles, hence the (int)(double) casts. The level, type,
	/// commandCenterLocationId and cpu keys are checked for; every other key is read
	/// unconditionally.
	/// </summary>
	public void UpdateState (Hashtable playerHt)
	{
		colorId = (int)(double)playerHt["colorId"];
		phase = (PlayerPhase)(int)(double)playerHt["thinkingAbout"];
		playerId = (int)(double)playerHt["userId"];
		playerName = playerHt["name"] as string;
		
		if(playerHt.ContainsKey("level")) {
			level = (int)(double)playerHt["level"];
		}
		
		if(playerHt.ContainsKey("type")) {
			playerType = (PlayerType)(int)(double)playerHt["type"];
		}
		
		// Ownership is rebuilt in both directions: the list here and each nation's Owner, which
		// also recolours the nation.
		nationsOwned.Clear ();
		ArrayList nationsOwnedId = playerHt ["nationsOwnedIds"] as ArrayList;
		foreach (double natId in nationsOwnedId) {
			Nation nat = game.map.nations [(int)natId];
			nationsOwned.Add (nat);
			nat.Owner = this;
		}
		
		nationsUnavailableForAttack.Clear();
		ArrayList nationsUnavailableIds = playerHt["nationsUnavailableForAttack"] as ArrayList;
		foreach (double natId in nationsUnavailableIds) {
			Nation nat = game.map.nations [(int)natId];
			nationsUnavailableForAttack.Add(nat);
		}
		
		playersUnavailableForAttack.Clear();
		// Blocked players are stored by colorId and resolved through game.GetPlayerWithColorId, so
		// those players must already be set up.
		ArrayList playerColorIdsUnavailable = playerHt["playerColorIdsUnavailableForAttack"] as ArrayList;
		foreach (double playerColorId in playerColorIdsUnavailable) {
			Player pla = game.GetPlayerWithColorId((int)playerColorId);
			playersUnavailableForAttack.Add(pla);
		}
		
		// Without this key, the previous command center stays in place.
		if(playerHt.ContainsKey("commandCenterLocationId")) {
			commandCenterLocation = game.map.nations[(int) (double)playerHt["commandCenterLocationId"]];
		}
		
		cards.Clear ();
		ArrayList cardsHt = playerHt ["cards"] as ArrayList;
		// Cards are recreated through CardFactory from their stored type and id.
		foreach (Hashtable cardHt in cardsHt) {
			CardType cardType = (CardType) (int)(double)cardHt["Type"];
			int id = (int)(double)cardHt["Id"];
			Card card = CardFactory.CreateCard (cardType, id);
			cards.Add(card);
		}
		
		reinforcements = (int)(double)playerHt ["numberOfReinforcementsAvailable"];
		
		numberOfConqueredNationsInTurn = (int)(double)playerHt ["numberOfConqueredNations"];
		numberOfConqueredNationsInGame = (int)(double)playerHt ["numberOfConqueredNationsInGame"];
		numberOfNationsLostInGame = (int)(double)playerHt ["numberOfNationsLostInGame"];
		numberOfTroopsKilledInGame = (int)(double)playerHt ["numberOfTroopsKilledInGame"];
		numberOfTroopsLostInGame = (int)(double)playerHt ["numberOfTroopsLostInGame"];
		
		moraleBoost = (int)(double)playerHt ["moraleBoost"];
		militiaSupport = (int)(double)playerHt ["militiaSupport"];
		
		sabotaged = (int)(double)playerHt ["sabotaged"];
		
		lost = (bool)playerHt ["lost"];
		lostReason = (LostReason)(int)(double)playerHt ["lostReason"];
		
		// A cpu entry adds a controller chosen by cpuDifficulty (0, 1 or 2) to this GameObject and
		// passes it the rest of the entry.
		if (playerHt.ContainsKey ("cpu")) {
			Hashtable cpuHt = playerHt ["cpu"] as Hashtable;
			int difficulty = (int)(double)cpuHt ["cpuDifficulty"];

			CPUPlayerController c = null;
			if (difficulty == 0) {
				c = gameObject.AddComponent<EasyCPUPlayerController> ();
			} else if (difficulty == 1) {
				c = gameObject.AddComponent<MediumCPUPlayerController> ();
			} else if (difficulty == 2) {
				c = gameObject.AddComponent<HardCPUPlayerController> ();
			}
			c.game = game;
			c.Player = this;
			c.UpdateState(cpuHt);
		 }
		// Pending actions are dropped, so nothing queued before the snapshot runs afterwards.
		actionQueue.Clear ();
	}
	
	/// <summary>
	/// Writes the keys UpdateState reads, as boxed ints and bools. Nations go out as nationIds and
	/// blocked players as colorIds.
	/// </summary>
	public void SaveState(Hashtable playerHt) {
		playerHt["colorId"] = colorId;
		playerHt["userId"] = playerId;
		playerHt["type"] = (int)playerType;
		playerHt["name"] = playerName;
		playerHt["thinkingAbout"] = (int)phase;
		
		ArrayList nationIds = new ArrayList ();
		foreach (Nation nat in nationsOwned) {
			nationIds.Add (nat.nationId);
		}
		playerHt ["nationsOwnedIds"] = nationIds;

		ArrayList unavailableNationIds = new ArrayList ();
		foreach (Nation nat in nationsUnavailableForAttack) {
			unavailableNationIds.Add (nat.nationId);
		}
		playerHt ["nationsUnavailableForAttack"] = unavailableNationIds;
		
		ArrayList unavailableColorIds = new ArrayList ();
		foreach (Player pla in playersUnavailableForAttack) {
			unavailableColorIds.Add (pla.colorId);
		}
		playerHt ["playerColorIdsUnavailableForAttack"] = unavailableColorIds;
		
		if(commandCenterLocation != null) {
			playerHt["commandCenterLocationId"] = commandCenterLocation.nationId;
		}
		
		ArrayList cardsHt = new ArrayList();
		foreach (Card card in cards) {
			Hashtable cardHt = new Hashtable();
			cardHt["Type"] = (int)card.CardType;
			cardHt["Id"] = card.CardId;
			cardsHt.Add (cardHt);
		}
		playerHt ["cards"] = cardsHt;
		
		playerHt ["numberOfReinforcementsAvailable"] = Reinforcements;
		
		playerHt ["numberOfConqueredNations"] = numberOfConqueredNationsInTurn;
		playerHt ["numberOfConqueredNationsInGame"] = numberOfConqueredNationsInGame;
		playerHt ["numberOfNationsLostInGame"] = numberOfNationsLostInGame;
		playerHt ["numberOfTroopsKilledInGame"] = numberOfTroopsKilledInGame;
		playerHt ["numberOfTroopsLostInGame"] = numberOfTroopsLostInGame;
		
		playerHt ["moraleBoost"] = moraleBoost;
		playerHt ["militiaSupport"] = militiaSupport;
		
		playerHt ["sabotaged"] = sabotaged;
		
		playerHt ["lost"] = lost;
		playerHt ["lostReason"] = (int)lostReason;
		
		// GetComponent finds any CPUPlayerController subclass, such as the one UpdateState adds,
		// and its state nests under the cpu key.
		CPUPlayerController c = GetComponent<CPUPlayerController>();
		if(c != null) {
			Hashtable cpuHt = new Hashtable();
			c.SaveState(cpuHt);
			playerHt["cpu"] = cpuHt;
		}
	}
	
}
