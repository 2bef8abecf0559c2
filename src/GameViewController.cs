/*
 * Runs one match screen. Start reads the launch settings left on a Data object, builds the chosen
 * map and a Game, and sets up players from a save, from server state, or from offline per-slot
 * settings. Player and game events come back here to choose the local input tool, queue popup text
 * per player in messages, and refresh labels and buttons. Online, each frame takes one websocket
 * message, lets the connection-state handler act on it, buffers anything not handled in every
 * state, then drains that buffer into game state and player action queues. Local phase changes and
 * turn ends are sent as PlayerActionMessages before being queued locally, and a ping counter
 * starts reconnection and resynchronisation after repeated silence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Holoville.HOTween;

public class GameViewController : MonoBehaviour, IFocusable
{
    /// <summary>
    /// Connection phases for online play. CONNECTED is the first member, so it is the enum default
    /// and the state a new controller starts in. RECONNECTING waits for a Connected reply, SYNCHING
    /// waits for a Resynch carrying the full game, and FORCEKICKED is entered on ForceKick and is
    /// never left.
    /// </summary>
    public enum ConnectionState {
        CONNECTED,
        RECONNECTING,
        SYNCHING,
        FORCEKICKED
    };
    
    /// <summary>
    /// Set in Start from whether the Online key is present. It decides between the server-driven
    /// path and the local-only path everywhere, including how IsPlayerLocal decides who owns a
    /// player.
    /// </summary>
    private bool online = false;
    
    public Transform mapParent;
    // Action buttons
    public UIImageButton menuButton;
    public UIImageButton cardsButton;
    /// <summary>
    /// Only hidden, in the remote-turn branch of UpdateUserInterface.
    /// </summary>
    public UIImageButton cancelCardButton;
    public UIImageButton infoButton;
    public UIImageButton doneButton;
    public UIImageButton fortifyButton;
    public UIImageButton chatButton;
    public UISprite chatButtonBackground;
    // Labels and images
    public UISprite playerTurnSprite;
    public UILabel playerTurnLabel;
    public UILabel statusLabel;
    public UILabel timerLabel;
    public CardsViewController cardsViewController;
    public InfoPanelViewController infoPanelViewController;
    public SettingsViewController settingsViewController;
    public AlertViewController alertViewController;
    public GameOverViewController gameOverViewController;
    public ChatViewController chatViewController;

    /// <summary>
    /// Also played when the game ends with a winner who is not local.
    /// </summary>
    public AudioClip playerLostAudioClip;
    public AudioClip playerWonAudioClip;
    
    private string chatButtonNormalImage = "gamebutton6_off-5@2x";
    /// <summary>
    /// Set on chatButtonBackground when a chat message arrives while the chat view is closed.
    /// </summary>
    private string chatButtonLitImage = "gamebutton6_lit-5@2x";

    private Game game;
    /// <summary>
    /// Pending popup text per player, keyed by playerId rather than by position in game.Players.
    /// Each init method adds one empty list per player, so SendMessageToPlayer and UpdatePlayerTool
    /// rely on every playerId having an entry. A non-empty list makes UpdatePlayerTool choose
    /// MESSAGE_TOOL.
    /// </summary>
    private Dictionary<int, List<string>> messages;
    /// <summary>
    /// Server messages that HandleMessageAllStates did not consume, in arrival order. HandleMessage
    /// always takes index 0 and removes it, so entries are applied first in, first out.
    /// </summary>
    private List<Hashtable> bufferedMessages;
    
    /// <summary>
    /// The input tool enabled for the local player, or null when no local player is acting.
    /// ActivatePlayerTool also disables and closes the previous tool when it replaces this, which a
    /// direct assignment would skip.
    /// </summary>
    public LocalPlayerTool playerTool;

    /// <summary>
    /// Counts down in UpdateOnline and restarts at 3 after each SendPing call, even when SendPing
    /// returns without sending because the connection is not CONNECTED.
    /// </summary>
    private float pingTimer = 3; // Ping each 3 seconds

    // Online variables
    private float onlineTurnTimer;
    /// <summary>
    /// Stays false until the first TimerTick arrives, so the label reads 0:00 until then.
    /// </summary>
    private bool onlineTimerRunning;
    /// <summary>
    /// Gates feeding websocket text into the handlers. initOnline turns it on, and ForceKick and
    /// OnDestroy turn it off. While it is off, UpdateOnline still takes messages from Online but
    /// discards them.
    /// </summary>
    private bool receivingMessages = false;
    /// <summary>
    /// Shown in the reconnecting alert. SendPing sets it to 1 when it starts reconnecting, and
    /// UpdateOnline adds one each time a socket attempt finishes without connecting.
    /// </summary>
    private int reconnectAttempts;
    /// <summary>
    /// Pings sent since the last incoming message. HandleWebsocketOnTextMessageRecv resets it to 0
    /// for every received message, whatever its command.
    /// </summary>
    private int unansweredPings;

    /// <summary>
    /// Chooses which state handler sees each message before HandleMessageAllStates. It is changed
    /// by Reconnect, the reconnecting and synching handlers, and the ForceKick branch.
    /// </summary>
    private ConnectionState connectionState;
    
    /// <summary>
    /// Setting it after Start changes how Update, IsPlayerLocal and the send paths behave straight
    /// away. It does not rerun any of the setup Start did for the other mode.
    /// </summary>
    public bool OnlineGame {
        get {
            return online;
        }
        set {
            online = value;
        }
    }
    
    public Game Game {
        get {
            return game;
        }
    }

    /// <summary>
    /// Returns the live dictionary rather than a copy, so changes made through it affect what
    /// UpdatePlayerTool sees.
    /// </summary>
    public Dictionary<int, List<string>> Messages {
        get {
            return messages;
        }
    }
    
    static int debugCardType = 8;

    void Awake() {
        // Created here rather than in Start so the buffer exists from the moment the component is
        // alive.
        bufferedMessages = new List<Hashtable>();
    }
    
    void Start() {
        // Registers this controller with the focus stack; OnDestroy removes it again.
        FocusController.Instance.Push(this);
        
        // Launch settings are handed over in a Data object's hashtable. That object must be in the
        // scene when this runs, and it is destroyed at the end of Start.
        Data data = GameObject.FindObjectOfType(typeof(Data)) as Data;
        Hashtable gameSettings = data.ht;

        // Only the presence of the Online key matters, not its value. Both the map lookup and the
        // init dispatch use the same precedence: a SaveGame entry wins over Online, and Online
        // wins over plain offline settings.
        online = gameSettings.ContainsKey("Online");
        int mapId = 0;
        if (gameSettings.ContainsKey("SaveGame")) {
            Hashtable mapHt = (gameSettings["SaveGame"] as Hashtable)["map"] as Hashtable;
            // Saved and server states store the map id as a boxed double, so it is unboxed to
            // double and then narrowed to int. Unboxing straight to int would throw
            // InvalidCastException. The offline Map entry is already a boxed int.
            mapId = (int)(double)mapHt["mapId"];
        } else if (online) {
            Hashtable mapHt = (gameSettings["Game"] as Hashtable)["map"] as Hashtable;
            mapId = (int)(double)mapHt["mapId"];
        } else {
            mapId = (int)gameSettings["Map"];
        }
        
        // The map is built before the Game, so game.map is set by the time the init methods assign
        // nations or apply state.
        Map map = CreateMap(mapId);
        map.mapId = mapId;
        // Parenting at local origin makes the map take mapParent's position, rotation and scale.
        map.transform.parent = mapParent;
        map.transform.localPosition = Vector3.zero;
        
        GameObject gameGo = new GameObject("Game");
        game = gameGo.AddComponent<Game>();
        game.map = map;
        game.OnGameDidFinishEvent += HandleGameOnGameDidFinishEvent;
        game.ranked = gameSettings.ContainsKey("Ranked");
        
        // The capacity of 6 only pre-sizes the dictionary. The per-player lists are added by
        // whichever init method runs next.
        messages = new Dictionary<int, List<string>>(6);
        if (gameSettings.ContainsKey("SaveGame")) {
            initSaveGame(gameSettings);
        } else if (online) {
            initOnline(gameSettings);
        } else {
            initOffline(gameSettings);
        }
        
        // Destroyed only after the init method has read everything it needs from gameSettings.
        GameObject.Destroy(data.gameObject);

    }

    /// <summary>
    /// Builds players from per-slot settings. playerTypes and playerNames are parallel lists
    /// indexed by slot. A slot holding NONE_PLAYER_TYPE is skipped but still uses up an id, so ids
    /// and colors match slot positions. Example: types [HUMAN, NONE, CPU] give players with ids 0
    /// and 2, named from entries 0 and 2.
    /// </summary>
    void initOffline(Hashtable gameSettings) {
        ArrayList playerTypes = gameSettings["PlayerTypes"] as ArrayList;
        ArrayList playerNames = gameSettings["PlayerNames"] as ArrayList;

        // Read before players are created, because it picks each CPU's controller class.
        game.difficulty = (int)gameSettings["Difficulty"];
               
        List<Player> players = new List<Player>();
        int playerId = 0;
        foreach (int val in playerTypes) {
            PlayerType playerType = (PlayerType)val;
            if (playerType != PlayerType.NONE_PLAYER_TYPE) {
                GameObject playerGo = new GameObject("Player " + playerId);
                Player player = playerGo.AddComponent<Player>();
                switch (playerType) {
                    case PlayerType.CPU_PLAYER_TYPE:
                        CPUPlayerController cpu = null;
                        // Difficulty 0 picks the easy controller and 1 the medium one. Every other
                        // value, including out-of-range ones, gets the hard controller.
                        if (game.difficulty == 0) {
                            cpu = playerGo.AddComponent<EasyCPUPlayerController>();
                        } else if (game.difficulty == 1) {
                            cpu = playerGo.AddComponent<MediumCPUPlayerController>();
                        } else {
                            cpu = playerGo.AddComponent<HardCPUPlayerController>();
                        }
                        cpu.Player = player;
                        cpu.game = game;
                        cpu.gameViewController = this;

                        // Each CPU's ratio is fixed by its slot number, so CPUs in different slots
                        // get different values. Slots above 5 keep the default of 1.
                        double safeOwnEnemyTroopsRatio = 1;
                        switch(playerId) {
                            case 0:
                                safeOwnEnemyTroopsRatio = 1.2;
                                break;
                            case 1:
                                safeOwnEnemyTroopsRatio = 0.85;
                                break;
                            case 2:
                                safeOwnEnemyTroopsRatio = 0.9;
                                break;
                            case 3:
                                safeOwnEnemyTroopsRatio = 1.1;
                                break;
                            case 4:
                                safeOwnEnemyTroopsRatio = 1;
                                break;
                            case 5:
                                safeOwnEnemyTroopsRatio = 0.8;
                                break;
                        }
                        cpu.safeOwnEnemyTroopsRatio = safeOwnEnemyTroopsRatio;
                        
                        break;
                    case PlayerType.HUMAN_PLAYER_TYPE:
                        break;
                }
                
                // The name comes from the same slot index as the type, not from the count of
                // players created so far.
                player.playerName = playerNames[playerId] as string;
                player.game = game;
                players.Add(player);
                player.colorId = playerId;
                player.playerId = playerId;
                // Add throws on a duplicate key, but ids here come from a counter, so each one is
                // distinct.
                messages.Add(player.playerId, new List<string>());
                
                // OnDestroy removes these subscriptions. Players from every init path get the same
                // four handlers.
                player.OnPlayerDidStartTurnEvent += HandlePlayerOnPlayerDidStartTurnEvent;
                player.OnActionDidExecuteEvent += HandlePlayerOnActionDidExecuteEvent;
                player.OnPlayerDidEndTurnEvent += HandlePlayerOnPlayerDidEndTurnEvent;                
                player.OnPlayerDidLoseEvent += HandlePlayerOnPlayerDidLoseEvent;
            }
            playerId++;
        }
        
        // Game settings
        game.GameType = (GameType)(int)gameSettings["GameType"];
        bool selectNations = (bool)gameSettings["SelectNations"];
        game.SelectNations = selectNations;
        int initialTroopCount = (int)gameSettings["InitialTroopCount"];
        game.InitialTroopCountPerNation = initialTroopCount;
        
        // Random turn order. Each pass takes a random index among the remaining players and moves
        // that player to the end of randomPlayers. With 3 players, the first pick is from 3, the
        // next from 2, and the last is forced.
        List<Player> randomPlayers = new List<Player>();
        
        while(players.Count > 0) {
            // Mathf.Abs makes the random int non-negative, so the modulo gives an index from 0 to
            // Count-1.
            int index = Mathf.Abs(Arc4RandomNumberGenerator.CryptographicallyRandomNumber()) % players.Count;
            
            Player randomPlayer = players[index];
            randomPlayers.Add(randomPlayer);
            players.Remove(randomPlayer);
        }
        
        game.Players = randomPlayers;
        
        // Without nation selection, nations are dealt out now. They are drawn in random order and
        // handed to players from the end of game.Players backwards, wrapping around. Example: 3
        // players and 7 nations give indices 2,1,0,2,1,0,2, so the last player in the list gets 3
        // nations and the others get 2.
        if (!selectNations) {
            List<Nation> nations = new List<Nation>();            
            foreach (Nation nation in game.map.nations) {
                nations.Add(nation);
            }
    
            int currentPlayer = game.Players.Count - 1;
            while(nations.Count > 0) {
                Nation nation = nations[UnityEngine.Random.Range(0, nations.Count)];
                Player player = game.Players[currentPlayer];
                
                nation.Owner = player;
                player.NationsOwned.Add(nation);
                nations.Remove(nation);
                currentPlayer--;
                if (currentPlayer < 0) {
                    currentPlayer = game.Players.Count - 1;
                }
                // Every dealt nation starts with the configured initial troop count.
                nation.Troops = initialTroopCount;
            }
        }
        
        game.WithCommandCenter = (bool)gameSettings["WithCommandCenter"];
        
        game.MaxDefendingDice = (int)gameSettings["MaxDefendingDice"];
        
        // Chat is hidden offline and for save games; initOnline shows it.
        NGUITools.SetActive(chatButton.gameObject, false);
        // Runs only after players, turn order, dealt nations and the rule options are all set on
        // the game.
        game.StartGame();
    }
    
    /// <summary>
    /// Takes the whole game, including its players, from the server state instead of creating them.
    /// receivingMessages is switched on first, so messages are accepted from the next Update
    /// onward.
    /// </summary>
    void initOnline(Hashtable gameSettings) {
        receivingMessages = true;
        
        game.UpdateState(gameSettings["Game"] as Hashtable);
        // The chat room uses the game id.
        chatViewController.roomId = game.GameId;

        ArrayList chatPlayers = new ArrayList();
        foreach (Player player in game.Players) {
            player.game = game;
            messages.Add(player.playerId, new List<string>());
            player.OnPlayerDidStartTurnEvent += HandlePlayerOnPlayerDidStartTurnEvent;
            player.OnActionDidExecuteEvent += HandlePlayerOnActionDidExecuteEvent;
            player.OnPlayerDidEndTurnEvent += HandlePlayerOnPlayerDidEndTurnEvent;                
            player.OnPlayerDidLoseEvent += HandlePlayerOnPlayerDidLoseEvent;
            // The chat player list holds everyone except the local user. Ids are boxed as double,
            // the same form numbers take in the parsed message hashtables.
            if (!IsPlayerLocal(player)) chatPlayers.Add(new Hashtable { { "UserId", (double)player.playerId }, { "Alias", player.playerName } });
        }
        chatViewController.UpdatePlayerList(chatPlayers);
        
        NGUITools.SetActive(chatButton.gameObject, true);
        // Refreshed here because players already exist and the active player may already be local.
        UpdatePlayerTool();
        UpdatePlayersTurnLabel();
        UpdateUserInterface();
    }

    /// <summary>
    /// Restores state from a saved hashtable. The players come from game.UpdateState, so any CPU
    /// controller found on them is given a reference back to this controller. Unlike initOnline,
    /// this does not call UpdateUserInterface.
    /// </summary>
    void initSaveGame(Hashtable gameSettings) {
        game.UpdateState(gameSettings["SaveGame"] as Hashtable);

        foreach (Player player in game.Players) {
            player.game = game;
            messages.Add(player.playerId, new List<string>());
            player.OnPlayerDidStartTurnEvent += HandlePlayerOnPlayerDidStartTurnEvent;
            player.OnActionDidExecuteEvent += HandlePlayerOnActionDidExecuteEvent;
            player.OnPlayerDidEndTurnEvent += HandlePlayerOnPlayerDidEndTurnEvent;                
            player.OnPlayerDidLoseEvent += HandlePlayerOnPlayerDidLoseEvent;
            CPUPlayerController cpu = player.GetComponent<CPUPlayerController>();
            if (cpu != null) {
                cpu.gameViewController = this;
            }
        }
        
        NGUITools.SetActive(chatButton.gameObject, false);
        UpdatePlayerTool();
        UpdatePlayersTurnLabel();
    }

    /// <summary>
    /// The timer label is refreshed every frame in both modes. Online work runs first, so a
    /// TimerTick handled this frame shows at once.
    /// </summary>
    void Update() {
        if (online) {            
            UpdateOnline();
        }
        
        UpdateTurnTimer();
    }

    void UpdateOnline() {
        if (onlineTimerRunning) {
            onlineTurnTimer = onlineTurnTimer - Time.deltaTime;
            if (onlineTurnTimer < 0) {
                onlineTurnTimer = 0;
            }
        }
        
        // At most one new message is taken from Online per frame. It is taken even when
        // receivingMessages is false, and then it is dropped.
        string message = Online.GetMessage();
        if (receivingMessages) {
            if (message != null) {
                HandleWebsocketOnTextMessageRecv(message);
            }
        }
        
        // Drains the whole buffer in this frame. HandleMessage returns true after handling any
        // entry, recognised or not, and false only once the buffer is empty.
        bool moreMessages = false;
        do {
            moreMessages = HandleMessage();
        } while(moreMessages);

        pingTimer -= Time.deltaTime;
        if (pingTimer <= 0) {
            SendPing();
            pingTimer = 3; // 3secs
        }
        
        // Reconnection stuff
        if (connectionState == ConnectionState.RECONNECTING) {
            // While reconnecting, a socket that has finished without connecting counts as a failed
            // attempt. A new attempt starts at once, and each one raises the number shown in the
            // alert.
            HTTP.WebSocket socket = Online.Instance.websocket;
            if (socket != null && socket.isDone && (!socket.connected)) {
                reconnectAttempts += 1;
                Reconnect();
            }
        }
    }

    /// <summary>
    /// Stops message intake and detaches every handler the init methods subscribed, so players that
    /// are still alive no longer call into this object.
    /// </summary>
    void OnDestroy() {
        receivingMessages = false;
        foreach (Player player in game.Players) {
            player.OnPlayerDidStartTurnEvent -= HandlePlayerOnPlayerDidStartTurnEvent;
            player.OnActionDidExecuteEvent -= HandlePlayerOnActionDidExecuteEvent;
            player.OnPlayerDidEndTurnEvent -= HandlePlayerOnPlayerDidEndTurnEvent;                
            player.OnPlayerDidLoseEvent -= HandlePlayerOnPlayerDidLoseEvent;
        }
        
        game.OnGameDidFinishEvent -= HandleGameOnGameDidFinishEvent;
        
        FocusController.Instance.Remove(this);
    }
    
    /// <summary>
    /// Close opens the settings panel rather than leaving the game.
    /// </summary>
    public void Close() {
        ShowSettings();
    }

    void HandlePlayerOnPlayerDidLoseEvent (Player player)
    {
        // If player lost and now game is over, this means that the game ended
        // because all enemies were killed and only this last guy remained. 
        // In such case don't show the player lost popup
        if (game.Finished) {
            // When Finished is true, game.winner is expected to be set, because
            // DisplayGameOverAlert branches on it.
            DisplayGameOverAlert(game.winner);
        } else {
            DisplayPlayerLost(player);
        }
    }

    /// <summary>
    /// A local loser gets a popup that continues to the stats screen or back to the lobby. A remote
    /// loser gets an informational popup with no follow-up callback.
    /// </summary>
    void DisplayPlayerLost(Player loser) {
        if (IsPlayerLocal(loser)) {
            DisplayHumanPlayerLostPopup(loser);
        } else {
            DisplayRemotePlayerLostPopup(loser);
        }
    }

    /// <summary>
    /// Killed, unset and unlisted reasons lead to the stats screen. AFK and disconnect kicks skip
    /// the stats and go straight back to the lobby through QuitGameToLobby.
    /// </summary>
    void DisplayHumanPlayerLostPopup(Player loser) {
        NGUITools.PlaySound(playerLostAudioClip);
        if (loser.LostReason == LostReason.LOST_REASON_KILLED || loser.LostReason == LostReason.LOST_REASON_NONE) {
            alertViewController.Show(string.Format(Localization.Localize("YourArmiesCrushedMessage"), loser.playerName), ShowGameOverStats);
        } else if (loser.LostReason == LostReason.LOST_REASON_COMMAND_CENTER) {
            alertViewController.Show(string.Format(Localization.Localize("YouLostFailedToRegainCommandCenterMessage"), loser.playerName), ShowGameOverStats);
        } else if (loser.LostReason == LostReason.LOST_REASON_AFK) {
            alertViewController.Show(string.Format(Localization.Localize("YouAreKickedAFKMessage"), loser.playerName), QuitGameToLobby);
        } else if (loser.LostReason == LostReason.LOST_REASON_DISCONNECT) {
            alertViewController.Show(string.Format(Localization.Localize("YouAreKickedDisconnectedMessage"), loser.playerName), QuitGameToLobby);
        } else {
            alertViewController.Show(string.Format(Localization.Localize("YourArmiesCrushedMessage"), loser.playerName), ShowGameOverStats);
        }        
    }
    
    /// <summary>
    /// A disconnect and an unset reason both read as the player having quit. The command-center
    /// text also names the nation held in loser.CommandCenterLocation.
    /// </summary>
    void DisplayRemotePlayerLostPopup(Player loser) {
        if (loser.LostReason == LostReason.LOST_REASON_DISCONNECT || loser.LostReason == LostReason.LOST_REASON_NONE) {
            alertViewController.Show(string.Format(Localization.Localize("PlayerQuitMessage"), loser.playerName), null);
        } else if (loser.LostReason == LostReason.LOST_REASON_KILLED) {
            alertViewController.Show(string.Format(Localization.Localize("PlayerCrushedMessage"), loser.playerName), null);
        } else if (loser.LostReason == LostReason.LOST_REASON_COMMAND_CENTER) {
            alertViewController.Show(string.Format(Localization.Localize("PlayerKilledBecauseOfCommandCenter"), loser.playerName, loser.CommandCenterLocation.name), null);
        } else if (loser.LostReason == LostReason.LOST_REASON_AFK) {
            alertViewController.Show(string.Format(Localization.Localize("PlayerKickedAFKMessage"), loser.playerName), null);
        } else {
            alertViewController.Show(string.Format(Localization.Localize("YourArmiesCrushedMessage"), loser.playerName), null);
        }
    }

    /// <summary>
    /// Offline, the game is paused behind the stats screen by setting timeScale to 0. Online, time
    /// keeps running.
    /// </summary>
    void ShowGameOverStats () {
        if (!online) Time.timeScale = 0;
        gameOverViewController.Show(HandleGameOverDidClose);
    }

    /// <summary>
    /// With no winner the match goes on, so only the offline pause is undone. With a winner,
    /// timeScale is reset to 1 in both modes before leaving, so the next scene does not start
    /// paused.
    /// </summary>
    void HandleGameOverDidClose () {
        if (game.winner == null)
        {
            if (!online) Time.timeScale = 1;
        }
        else
        {
            Time.timeScale = 1;
            
            // Go back to main menu
            if (online) {
                QuitGameToLobby();
            } else {
                Application.LoadLevel("Menu");
            }
        }
    }
    
    /// <summary>
    /// Picks the end-of-game popup from the local user's side and from why the final loser lost;
    /// game.lastPlayerThatLost must be set beforehand. The branch for a non-local winner has no
    /// disconnect case, so a disconnect there shows the crushed message. That message names both
    /// the last loser and the winner.
    /// </summary>
    void DisplayGameOverAlert(Player winner) {
        if (IsPlayerLocal(winner)) { 
            NGUITools.PlaySound(playerWonAudioClip);
            Player lastPlayerThatLost = game.lastPlayerThatLost;
            LostReason lostReason = game.lastPlayerThatLost.LostReason;
            if (lostReason == LostReason.LOST_REASON_KILLED || lostReason == LostReason.LOST_REASON_NONE) {
                alertViewController.Show(Localization.Localize("YouAreVictoriousEnemiesCrushedMessage"), ShowGameOverStats);
            } else if (lastPlayerThatLost.LostReason == LostReason.LOST_REASON_COMMAND_CENTER) {
                alertViewController.Show(string.Format(Localization.Localize("YouAreVictoriousEnemyLostCommandCenterMessage"), lastPlayerThatLost.playerName), ShowGameOverStats);
            } else if (lastPlayerThatLost.LostReason == LostReason.LOST_REASON_AFK) {
                alertViewController.Show(string.Format(Localization.Localize("YouAreVictoriousEnemyKickedMessage"), lastPlayerThatLost.playerName), ShowGameOverStats);                
            } else if (lastPlayerThatLost.LostReason == LostReason.LOST_REASON_DISCONNECT) {
                alertViewController.Show(string.Format(Localization.Localize("YouAreVictoriousEnemyQuitMessage"), lastPlayerThatLost.playerName), ShowGameOverStats);
            } else {
                alertViewController.Show(Localization.Localize("YouAreVictoriousEnemiesCrushedMessage"), ShowGameOverStats);
            }
        } else {
            NGUITools.PlaySound(playerLostAudioClip);
            Player lastPlayerThatLost = game.lastPlayerThatLost;
            LostReason lostReason = game.lastPlayerThatLost.LostReason;
            if (lostReason == LostReason.LOST_REASON_KILLED || lostReason == LostReason.LOST_REASON_NONE) {
                alertViewController.Show(string.Format(Localization.Localize("YourArmiesCrushedGameOverMessage"), lastPlayerThatLost.playerName, winner.playerName), ShowGameOverStats);
            } else if (lastPlayerThatLost.LostReason == LostReason.LOST_REASON_COMMAND_CENTER) {
                alertViewController.Show(string.Format(Localization.Localize("YouLostFailedToRegainCommandCenterGameOverMessage"), lastPlayerThatLost.playerName, winner.playerName), ShowGameOverStats);
            } else if (lastPlayerThatLost.LostReason == LostReason.LOST_REASON_AFK) {
                alertViewController.Show(string.Format(Localization.Localize("YouAreKickedAFKGameOverMessage"), lastPlayerThatLost.playerName, winner.playerName), ShowGameOverStats);
            } else {
                alertViewController.Show(string.Format(Localization.Localize("YourArmiesCrushedGameOverMessage"), lastPlayerThatLost.playerName, winner.playerName) , ShowGameOverStats);
            }
        }
    }

    void HandleGameOnGameDidFinishEvent (Game game)
    {
          
    }

    /// <summary>
    /// Only refreshes the interface. Tool switching for the next player happens in the start-turn
    /// handler.
    /// </summary>
    void HandlePlayerOnPlayerDidEndTurnEvent (Player player)
    {
        UpdateUserInterface();
    }
    
    /// <summary>
    /// Instantiates the map prefab from Resources by id. mapId must be one of the seven constants
    /// handled; any other id leaves mapGo null, and GetComponent then throws.
    /// </summary>
    Map CreateMap(int mapId) {
        GameObject mapGo = null;
        switch (mapId) {
            case Map.CLASSIC_WORLD_MAP_ID:
                mapGo = Instantiate(Resources.Load("Classic World Map")) as GameObject;
                break;
            case Map.WORLD_DOMINATION_MAP_ID:
                mapGo = Instantiate(Resources.Load("World Domination Map")) as GameObject;
                break;
            case Map.EUROPEAN_THEATER_MAP_ID:
                mapGo = Instantiate(Resources.Load("European Theater Map")) as GameObject;
                break;
            case Map.OPERATION_OVERLORD_MAP_ID:
                mapGo = Instantiate(Resources.Load("Operation Overlord Map")) as GameObject;
                break;
            case Map.PACIFIC_THEATER_MAP_ID:
                mapGo = Instantiate(Resources.Load("Pacific Theater Map")) as GameObject;
                break;
            case Map.HOME_FRONT_MAP_ID:
                mapGo = Instantiate(Resources.Load("Home Front Map")) as GameObject;
                break;
            case Map.EASTERN_FRONT_MAP_ID:
                mapGo = Instantiate(Resources.Load("Eastern Front Map")) as GameObject;
                break;
        }
        
        Map map = mapGo.GetComponent<Map>();
        
        return map;
    }

    /// <summary>
    /// Online, a player is local when its id matches the server's local user id. Offline, every
    /// non-CPU player counts as local, so with two human seats both are local and both get tools on
    /// their turns.
    /// </summary>
    public bool IsPlayerLocal(Player player) {
        if (online) {
            return player.playerId == Online.localUserId;
        } else {
            if (player.GetComponent<CPUPlayerController>() != null) {
                return false;
            } else {
                return true;
            }
        }
    }
    
    bool IsCurrentPlayerLocal() {
        return IsPlayerLocal(game.GetActivePlayer());
    }

    /// <summary>
    /// Entry point for every raw websocket text. The connection-state handler runs before
    /// HandleMessageAllStates, so a reconnect or resynch reply updates connectionState before the
    /// message is considered for the buffer. In the CONNECTED and FORCEKICKED states no state
    /// handler runs.
    /// </summary>
    void HandleWebsocketOnTextMessageRecv (string message)
    {
        unansweredPings = 0;
        Debug.Log(">>>>>> " + message);
        Hashtable ht = MiniJsonExtensions.hashtableFromJson(message);
        switch (connectionState) {
            case ConnectionState.RECONNECTING:
                HandleMessageInReconnectingState(ht);
                break;
            case ConnectionState.SYNCHING:
                HandleMessageInSynchingState(ht);
                break;
        }
        HandleMessageAllStates(ht);
    }


    /// <summary>
    /// Handles commands that mean the same in every state and buffers everything else for
    /// HandleMessage. Commands the state handlers already acted on, such as Connected or Resynch,
    /// are not listed here, so they are buffered as well, and a buffered Resynch is applied again
    /// when the buffer drains.
    /// </summary>
    void HandleMessageAllStates(Hashtable ht) {
        object command = ht["Command"];
        if (command.Equals("JoinedLobby")) {
            // The lobby scene is loaded only here. QuitGameToLobby only sends requests and does
            // not change scene itself.
            GoToOnlineLobby();
        } else if (command.Equals("ChatMessage")) {
            if (!chatViewController.opened) {
                // The lit sprite marks unread chat only while the chat view is closed.
                chatButtonBackground.spriteName = chatButtonLitImage;
            }
            chatViewController.ReceivedMessage(ht);
        } else if (command.Equals("TimerTick")) {
            // Turn time countdown
            onlineTurnTimer = (float)(double)(ht["Seconds"]);
            // Each tick replaces the local countdown with the server's value, which corrects drift
            // from counting down by frame time.
            onlineTimerRunning = true;
        } else if (command.Equals("Ping")) {
            // Pings for another room are ignored; only pings for this game id get a Pong.
            int roomId = (int)(double)(ht["RoomId"]);
            if (roomId == game.GameId) {
                SendPong();
            }
        } else if (command.Equals("Pong")) {
        } else if (command.Equals("ForceKick")) {
            // A Pong needs no handling, because receiving any message already reset
            // unansweredPings. ForceKick disconnects, stops intake and moves to FORCEKICKED, which
            // also stops SendPing. It then offers only a route back to the menu.
            Online.Disconnect();
            receivingMessages = false;
            connectionState = ConnectionState.FORCEKICKED;
            AlertViewController.Instance.Show(Localization.Localize("ConnectionLostMessage"), GoToMenu);
        } else {
            bufferedMessages.Add(ht);
        }
    }

    /// <summary>
    /// While reconnecting, only a Connected reply matters. It moves to SYNCHING and requests the
    /// full game state.
    /// </summary>
    void HandleMessageInReconnectingState(Hashtable ht) {
        object command = ht["Command"];
        if (command.Equals("Connected")) {
            connectionState = ConnectionState.SYNCHING;
            SendResync();
        }
    }

    /// <summary>
    /// While synching, a Resynch reply replaces the whole game state, refreshes the view, returns
    /// to CONNECTED and hides the reconnect alert. A closed match or a kick means the local session
    /// is over. The kick branches first apply the server state, then mark the local player lost
    /// with the matching reason and show the local-loser popup, which leads back to the lobby.
    /// </summary>
    void HandleMessageInSynchingState(Hashtable ht) {
        object command = ht["Command"];
        if (command.Equals("Resynch")) {
            game.UpdateState(ht["Game"] as Hashtable);
            UpdatePlayerTool();
            UpdatePlayersTurnLabel();
            UpdateUserInterface();
            connectionState = ConnectionState.CONNECTED;
            alertViewController.Hide();
        } else if (command.Equals("MatchClosed")) {
            alertViewController.Show(Localization.Localize("MatchClosedTitle2") + "\n" + Localization.Localize("MatchClosedMessage2"), QuitGameToLobby);
        } else if (command.Equals("KickedAfk")) {
            game.UpdateState(ht["Game"] as Hashtable);
            
            Player player = game.GetPlayerWithId((int)(double)Online.localUserId);
            player.SetPlayerLost(LostReason.LOST_REASON_AFK, true);
            DisplayPlayerLost(player);
        } else if (command.Equals("KickedDisconnected")) {
            game.UpdateState(ht["Game"] as Hashtable);
            
            Player player = game.GetPlayerWithId((int)(double)Online.localUserId);
            player.SetPlayerLost(LostReason.LOST_REASON_DISCONNECT, true);
            DisplayPlayerLost(player);
        }
    }
    
    /// <summary>
    /// Handles the oldest buffered message and removes it, returning false only when nothing was
    /// buffered. A command that matches no branch is dropped silently, because the removal runs
    /// whichever branch was taken.
    /// </summary>
    bool HandleMessage() {
        if (bufferedMessages.Count == 0) {
            return false;
        }
        
        Hashtable ht = bufferedMessages[0];
        string command = ht["Command"] as string;
        if (command.Equals("Resynch")) {
            // Resynch command
            game.UpdateState(ht["Game"] as Hashtable);
            // Tool, turn label and interface are refreshed after the state replacement, in the
            // same order used after a turn starts.
            UpdatePlayerTool();
            UpdatePlayersTurnLabel();
            UpdateUserInterface();
        } else if (command.Equals("GameOver")) {
            // Game Over
            game.winner = game.GetPlayerWithId(int.Parse(ht["Winner"] as string));
            game.Finished = true;
            // The winner is looked up by player id parsed from a string, but the loser is looked
            // up by color id from a number, so the two keys are not interchangeable.
            game.lastPlayerThatLost = game.GetPlayerWithColorId((int)(double)ht["Loser"]);
            game.lastPlayerThatLost.Lost = true;
            // The loser is marked directly here rather than through SetPlayerLost, and the popup
            // comes from DisplayGameOverAlert, not DisplayPlayerLost.
            game.lastPlayerThatLost.LostReason = (LostReason)(int)(double)(ht["LoserReason"]);
	        // Ranked point fields are read only when the game is ranked.
	        if (game.ranked) {
	            game.winner.RankedPoints = (int)(double)(ht["WinnerRankedPoints"]);
		        game.lastPlayerThatLost.RankedPoints = (int)(double)(ht["LoserRankedPoints"]);
	        }
            DisplayGameOverAlert(game.winner);
        } else if (command.Equals("PlayerLost")) {
            // Player Lost
            int playerId = int.Parse(ht["Player"] as string);
            // The reason arrives as a number, while the player id arrives as a string.
            LostReason lostReason = (LostReason)(int)(double)(ht["Reason"]);
            Player player = game.GetPlayerWithId(playerId);
            player.SetPlayerLost(lostReason, true);
            DisplayPlayerLost(player);
        } else if (command.Equals("UpdateRankedPoints")) { 
            // Update Ranked Points
            int playerId = int.Parse(ht["Player"] as string);
            Player player = game.GetPlayerWithId(playerId);
            player.RankedPoints = (int)(double)(ht["RankedPoints"]);
        } else if (ht.ContainsKey("ActionId")){
            // An online action
            int actionId = (int)(double)ht["ActionId"];
            // An action whose ActionId differs from ActionFactory's lastActionId is not applied. A
            // Resynch request is sent instead, and the state that comes back replaces the game. A
            // matching action is parsed and queued on the player who sent it.
            if (actionId != ActionFactory.Instance.lastActionId) {
                // Ask for a resynch
                SendResync();
            } else {
                PlayerAction action = ParseAction(ht);        
                Player fromPlayer = action.ActionOrigin;
                fromPlayer.AddActionToQueue(action);
            }
        }
        bufferedMessages.RemoveAt(0);
        
        return true;
    }
    
    /// <summary>
    /// Requests the full state of this match. The reply is handled as a Resynch message, by the
    /// synching handler and then again through the buffer.
    /// </summary>
    void SendResync() {
        Hashtable ht = new Hashtable();
        ht.Add("Command", "Resynch");
        ht.Add("MatchId", game.GameId);
        Online.Send(ht);
    }
    
    /// <summary>
    /// Turns a GameMessage hashtable into a PlayerAction, looking nations, cards and players up by
    /// id. A command other than GameMessage, or an unknown MessageType, gives null.
    /// </summary>
    PlayerAction ParseAction(Hashtable actionHt) {
        object command = actionHt["Command"];
        if (command.Equals("GameMessage")) {
            PlayerAction action = null;

            // The sender id arrives as a string, while the nation, card and target ids inside
            // ActionData arrive as numbers.
            Player fromPlayer = game.GetPlayerWithId(int.Parse(actionHt["FromUserId"] as string)) ;
            string messageType = actionHt["MessageType"] as string;
            Hashtable actionData = actionHt["ActionData"] as Hashtable;
            if (messageType.Equals(OnlineMessage.PLACE_TROOP_MESSAGE)) {
                Nation nation = game.map.GetNationWithId((int)(double)actionData["NationId"]);
                // Each placement message places exactly one troop.
                action = ActionFactory.Instance.CreatePlaceTroopAction(fromPlayer, nation, 1);
            } else if (messageType.Equals(OnlineMessage.END_TURN_MESSAGE)) {
                Card card = null;
                // A card is present only when the sender conquered a nation that turn.
                // EndLocalPlayerTurn adds CardId and CardType in that case, and the card is
                // rebuilt from them here rather than looked up in the game.
                if (actionData.ContainsKey("CardId")) {
                    int cardId = (int)(double)actionData["CardId"];
                    int cardType = (int)(double)actionData["CardType"];
                    card = CardFactory.CreateCard((CardType)cardType, cardId);
                }
                action = ActionFactory.Instance.CreateEndTurnAction(fromPlayer, game, card);
            } else if (messageType.Equals(OnlineMessage.SELECT_NATION_MESSAGE)) {
                Nation nation = game.map.GetNationWithId((int)(double)actionData["NationId"]);
                action = ActionFactory.Instance.CreateSelectNationAction(fromPlayer, nation);
            } else if (messageType.Equals(OnlineMessage.SET_COMMAND_CENTER_MESSAGE)) {
                Nation nation = game.map.GetNationWithId((int)(double)actionData["NationId"]);
                action = ActionFactory.Instance.CreateSetCommandCenterAction(fromPlayer, nation);
            } else if (messageType.Equals(OnlineMessage.ATTACK_MESSAGE)) {
                Nation fromNation = game.map.GetNationWithId((int)(double)actionData["FromNationId"]);
                Nation toNation = game.map.GetNationWithId((int)(double)actionData["ToNationId"]);
                int attackingLosses = (int)(double)actionData["AttackingLosses"];
                int defendingLosses = (int)(double)actionData["DefendingLosses"];
                // Both dice lists are optional; when one is absent, null is passed on to the
                // factory.
                List<int> attackingDice = null;
                List<int> defendingDice = null;
                if (actionData.ContainsKey("AttackingDice")) {
                    attackingDice = new List<int>();
                    foreach (object dice in actionData["AttackingDice"] as ArrayList) {
                        attackingDice.Add((int)(double)dice);
                    }
                }
                if (actionData.ContainsKey("DefendingDice")) {
                    defendingDice = new List<int>();                    
                    foreach (object dice in actionData["DefendingDice"] as ArrayList) {
                        defendingDice.Add((int)(double)dice);
                    }
                }

                action = ActionFactory.Instance.CreateAttackActionWithOutcome(fromPlayer, fromNation, toNation, attackingLosses, defendingLosses, attackingDice, defendingDice);
            } else if (messageType.Equals(OnlineMessage.MOVE_TROOP_MESSAGE)) {
                Nation fromNation = game.map.GetNationWithId((int)(double)actionData["FromNationId"]);
                Nation toNation = game.map.GetNationWithId((int)(double)actionData["ToNationId"]);
                int troops = (int)(double)actionData["Troops"];
                action = ActionFactory.Instance.CreateMoveTroopAction(fromPlayer, fromNation, toNation, troops);
            } else if (messageType.Equals(OnlineMessage.LIGHT_BOMB_MESSAGE)) {
                Nation onNation = game.map.GetNationWithId((int)(double)actionData["NationId"]);
                // Cards played as actions are looked up in the game by id, unlike the end-turn
                // card, which is created fresh.
                Card card = game.GetCardWithId((int)(double)actionData["CardId"]);
                action = ActionFactory.Instance.CreateSmallAirRaidAction(fromPlayer, onNation, card);
            } else if (messageType.Equals(OnlineMessage.MEDIUM_BOMB_MESSAGE)) {
                Nation onNation = game.map.GetNationWithId((int)(double)actionData["NationId"]);
                Card card = game.GetCardWithId((int)(double)actionData["CardId"]);
                action = ActionFactory.Instance.CreateMediumAirRaidAction(fromPlayer, onNation, card);
            } else if (messageType.Equals(OnlineMessage.NUCLEAR_BOMB_MESSAGE)) {
                Nation onNation = game.map.GetNationWithId((int)(double)actionData["NationId"]);
                Card card = game.GetCardWithId((int)(double)actionData["CardId"]);
                // Indirect hits keep the order of the ids in the message.
                List<Nation> indirectNationsHits = new List<Nation>();
                foreach (object nationId in actionData["IndirectNationIdHits"] as ArrayList) {
                    indirectNationsHits.Add(game.map.GetNationWithId((int)(double)nationId));
                }
                action = ActionFactory.Instance.CreateNuclearActionWithIndirectHit(fromPlayer, onNation, card, indirectNationsHits);
            } else if (messageType.Equals(OnlineMessage.MORALE_MESSAGE)) {
                Card card = game.GetCardWithId((int)(double)actionData["CardId"]);
                action = ActionFactory.Instance.CreateMoraleAction(fromPlayer, card);
            } else if (messageType.Equals(OnlineMessage.MILITIA_SUPPORT_MESSAGE)) {
                Card card = game.GetCardWithId((int)(double)actionData["CardId"]);
                action = ActionFactory.Instance.CreateMilitiaAction(fromPlayer, card);
            } else if (messageType.Equals(OnlineMessage.LIGHT_REINFORCEMENTS_MESSAGE)) {
                Nation onNation = game.map.GetNationWithId((int)(double)actionData["NationId"]);
                Card card = game.GetCardWithId((int)(double)actionData["CardId"]);
                action = ActionFactory.Instance.CreateSmallReinforcementAction(fromPlayer, onNation, card);
            } else if (messageType.Equals(OnlineMessage.MEDIUM_REINFORCEMENTS_MESSAGE)) {
                Nation onNation = game.map.GetNationWithId((int)(double)actionData["NationId"]);
                Card card = game.GetCardWithId((int)(double)actionData["CardId"]);
                action = ActionFactory.Instance.CreateMediumReinforcementAction(fromPlayer, onNation, card);
            } else if (messageType.Equals(OnlineMessage.HEAVY_REINFORCEMENTS_MESSAGE)) {
                Nation onNation = game.map.GetNationWithId((int)(double)actionData["NationId"]);
                Card card = game.GetCardWithId((int)(double)actionData["CardId"]);
                action = ActionFactory.Instance.CreateBigReinforcementAction(fromPlayer, onNation, card);
            } else if (messageType.Equals(OnlineMessage.STEAL_CARD_MESSAGE)) {
                // Card targets are found by color id, not by player id.
                Player target = game.GetPlayerWithColorId((int)(double)actionData["StolenFromId"]);
                Card cardToSteal = game.GetCardWithId((int)(double)actionData["StolenCardId"]);
                Card card = game.GetCardWithId((int)(double)actionData["CardId"]);
                action = ActionFactory.Instance.CreateStealCardAction(fromPlayer, target, card, cardToSteal);
            } else if (messageType.Equals(OnlineMessage.FORCED_ALLIANCE_MESSAGE)) {
                Player target = game.GetPlayerWithColorId((int)(double)actionData["TargetId"]);
                Card card = game.GetCardWithId((int)(double)actionData["CardId"]);
                action = ActionFactory.Instance.CreateForceAllianceAction(fromPlayer, target, card);
            } else if (messageType.Equals(OnlineMessage.SABOTAGE_MESSAGE)) {
                Player target = game.GetPlayerWithColorId((int)(double)actionData["TargetId"]);
                Debug.Log(target);
                Card card = game.GetCardWithId((int)(double)actionData["CardId"]);
                action = ActionFactory.Instance.CreateSabotageAction(fromPlayer, target, card);
            } else if (messageType.Equals(OnlineMessage.KILL_THE_GENERAL_MESSAGE)) {
                Nation nation = game.map.GetNationWithId((int)(double)actionData["NationId"]);
                Card card = game.GetCardWithId((int)(double)actionData["CardId"]);
                action = ActionFactory.Instance.CreateKillTheGeneralAction(fromPlayer, nation, card);
            } else if (messageType.Equals(OnlineMessage.SET_PLAYER_PHASE_MESSAGE)) {
                // For card consumption timing
                Debug.Log("receiving set phase for " + fromPlayer.name);
                int phase = (int)(double)(actionData["Phase"]);
                
                action = ActionFactory.Instance.CreateSetPlayerPhaseAction(fromPlayer, (PlayerPhase)phase);
            }
            return action;
        }
        
        return null;
    }
    
    void HandlePlayerOnPlayerDidStartTurnEvent (Player player) {
        // Check if player is holding the command center, kill 
        // them otherwise
        if (IsPlayerLocal(player) && game.WithCommandCenter) {
            // Only in attack and reinforcement rounds. The loss is reported as a queued message to
            // that player, so UpdatePlayerTool below opens MESSAGE_TOOL instead of a play tool.
            if (game.RoundType == RoundType.ATTACK_ROUND ||
                game.RoundType == RoundType.FIRST_ATTACK_ROUND ||
                game.RoundType == RoundType.REINFORCEMENT_ROUND) {
                if (player.CommandCenterLocation.Owner != player) {    
                    SendMessageToPlayer(LocalMessageFactory.CreateLostCommandCenterMessage(), player.playerId);
                }
            }
        }

        // Refreshed in this order because UpdateUserInterface reads the tool that UpdatePlayerTool
        // has just activated.
        UpdatePlayerTool();
        UpdatePlayersTurnLabel();
        UpdateUserInterface();
    }
    
    /// <summary>
    /// First, a local target of a card played against it gets a queued message. Then, if the acting
    /// player is local, that player's tool is moved on.
    /// </summary>
    void HandlePlayerOnActionDidExecuteEvent (PlayerAction action) {
        if (action.ActionType == PlayerActionType.KILL_THE_GENERAL_ACTION) {
            KillTheGeneralAction act = action as KillTheGeneralAction;
            // For kill-the-general, the owner of the targeted nation is notified. For the other
            // three cards, the target is itself a player.
            if (IsPlayerLocal(act.Target.Owner)) {
                SendMessageToPlayer(LocalMessageFactory.CreateKilledTheGeneralMessage(act.Target, act.ActionOrigin), act.Target.Owner.playerId);        
            }
        } else if (action.ActionType == PlayerActionType.FORCED_ALLIANCE_ACTION) {
            ForceAllianceAction act = action as ForceAllianceAction;
            if (IsPlayerLocal(act.Target)) {
                SendMessageToPlayer(LocalMessageFactory.CreateForcedAllianceMessage(act.ActionOrigin), act.Target.playerId);        
            }
        } else if (action.ActionType == PlayerActionType.STEAL_CARD_ACTION) {
            StealCardAction act = action as StealCardAction;
            if (IsPlayerLocal(act.Target)) {
                SendMessageToPlayer(LocalMessageFactory.CreateCardStolenByMessage(act.ActionOrigin), act.Target.playerId);
            }
        } else if (action.ActionType == PlayerActionType.SABOTAGE_ACTION) {
            SabotageAction act = action as SabotageAction;
            if (IsPlayerLocal(act.Target)) {
                SendMessageToPlayer(LocalMessageFactory.CreateSabotagedByMessage(act.ActionOrigin), act.Target.playerId);
            }
        }

        if (IsPlayerLocal(action.ActionOrigin)) {
            switch (action.ActionType) {
            case PlayerActionType.ATTACK_ACTION:
                AttackActionExecuted(action as AttackAction);
                break;

            case PlayerActionType.MOVE_TROOPS_ACTION:
                MoveTroopActionExecuted(action as MoveTroopAction);
                break;

            // Setting a command center ends the local turn at once, as does selecting a nation
            // below.
            case PlayerActionType.SET_COMMAND_CENTER_ACTION:
                EndLocalPlayerTurn();
                break;

            case PlayerActionType.ADD_REINFORCEMENT_ACTION:                                 
                AddReinforcementsActionExecuted(action as PlaceTroopAction);
                break;
                
            case PlayerActionType.END_TURN_ACTION:
                break;

            // After any card effect, the local player goes back to the attack tool.
            case PlayerActionType.SMALL_AIR_RAID_ACTION:
            case PlayerActionType.MEDIUM_AIR_RAID_ACTION:
            case PlayerActionType.NUCLEAR_AIR_RAID_ACTION:
            case PlayerActionType.SMALL_REINFORCEMENTS_ACTION:
            case PlayerActionType.MEDIUM_REINFORCEMENTS_ACTION:
            case PlayerActionType.BIG_REINFORCEMENTS_ACTION:
            case PlayerActionType.KILL_THE_GENERAL_ACTION:
            case PlayerActionType.FORCED_ALLIANCE_ACTION:
            case PlayerActionType.SABOTAGE_ACTION:
            case PlayerActionType.STEAL_CARD_ACTION:
            case PlayerActionType.MORALE_BOOST_ACTION:
            case PlayerActionType.MILITIA_SUPPORT_ACTION:
                ActivatePlayerTool(GetPlayerTool(PlayerTools.ATTACK_NATION_TOOL));
                break;
                
            case PlayerActionType.SELECT_NATION_ACTION:
                EndLocalPlayerTurn();
                break;

            // A phase change can call for a different tool, so the tool is chosen again.
            case PlayerActionType.SET_PLAYER_PHASE_ACTION:
                UpdatePlayerTool();
                break;
                
            }
        }
    }
    
    /// <summary>
    /// After a conquest the player may move troops in: the attacking nation's troops minus one,
    /// capped at 3 in strategic games. Example: 6 troops allow 3 in a strategic game and 5
    /// otherwise. With 1 troop none can move, and the attack tool just drops its selection. After a
    /// failed attack, the source stays selected while it still has more than one troop. Both
    /// non-move paths treat playerTool as an AttackNationTool.
    /// </summary>
    void AttackActionExecuted(AttackAction action) {
        if (action.ConqueredNation) {
            int movableTroops = 0;
            if (game.GameType == GameType.STRATEGIC_GAME_TYPE) {
                movableTroops = Mathf.Max(0, Mathf.Min(action.AttackingNation.Troops - 1, 3));   
            } else {
                movableTroops = Mathf.Max(0, action.AttackingNation.Troops - 1);
            }
            if (movableTroops > 0) {
                MoveTroopTool moveTroopTool = GetPlayerTool(PlayerTools.MOVE_TROOP_TOOL) as MoveTroopTool;
                moveTroopTool.Init(action.AttackingNation, action.DefendingNation, movableTroops);
                ActivatePlayerTool(moveTroopTool);
            } else {
                AttackNationTool attackTroopTool = playerTool as AttackNationTool;
                attackTroopTool.SelectedNation = null;
                attackTroopTool.nationToAttack = null;
                
                attackTroopTool.UpdateUserInterface();
            }
        } else {
            AttackNationTool attackTroopTool = playerTool as AttackNationTool;
            if (action.AttackingNation.Troops > 1) {
                attackTroopTool.nationToAttack = null;
            } else {
                attackTroopTool.SelectedNation = null;
                attackTroopTool.nationToAttack = null;
            }
        }
    }

    /// <summary>
    /// When reinforcements run out, the two reinforcement rounds end the turn. In any other round
    /// the player moves to the attack phase, which is sent to the server first and then queued
    /// locally. While troops remain, only the tool display is refreshed.
    /// </summary>
    void AddReinforcementsActionExecuted(PlaceTroopAction action) {
        Player activePlayer = game.GetActivePlayer();
        if (activePlayer.Reinforcements == 0) {
            if (game.RoundType == RoundType.FIRST_REINFORCEMENTS_ROUND) {
                EndLocalPlayerTurn();
            } else if (game.RoundType == RoundType.REINFORCEMENT_ROUND) {
                EndLocalPlayerTurn();
            } else {
                
                // switch to next phase                
                SetPlayerPhaseAction attackPhaseAction = ActionFactory.Instance.CreateSetPlayerPhaseAction(activePlayer, PlayerPhase.ATTACK);
                
                // Check if game is online and send the action
                if (online) {
                    PlayerActionMessage pactionMessage = new PlayerActionMessage(OnlineMessage.SET_PLAYER_PHASE_MESSAGE, activePlayer, attackPhaseAction.ActionId);
                    pactionMessage.ActionData.Add("Phase", (int)PlayerPhase.ATTACK);
                    pactionMessage.Send();                    
                }
                
                activePlayer.AddActionToQueue(attackPhaseAction);

            }
        } else {
            // Update the tool to reflect the new troop situation
            playerTool.UpdateUserInterface();
        }
        
    }

    /// <summary>
    /// Exact type comparison is used, so a subclass of either tool would not match. In the fortify
    /// phase, the selection is cleared once the chosen nation has nothing left to move. After a
    /// conquest, each executed move lowers the allowance by one; starting from 3, the third move
    /// returns to the attack tool.
    /// </summary>
    void MoveTroopActionExecuted(MoveTroopAction action) {
        Player activePlayer = game.GetActivePlayer();
        if (activePlayer.PlayerPhase == PlayerPhase.FORTIFY) {
            // Fortifying phase
            if (playerTool.GetType() == typeof(FortifyTroopTool)) {
                FortifyTroopTool fortifyTroopTool = playerTool as FortifyTroopTool;
                if (fortifyTroopTool.SelectedNation.NumberOfTroopsAvailableForMovement == 0) {
                    fortifyTroopTool.SelectedNation = null;
                }
            }
        } else {
            // Must be attacking phase
            if (playerTool.GetType() == typeof(MoveTroopTool)) {
                MoveTroopTool moveTroopTool = playerTool as MoveTroopTool;
                moveTroopTool.MaxNumberOfTroopsToMove--;
                if (moveTroopTool.MaxNumberOfTroopsToMove == 0) {
                    ActivatePlayerTool(GetPlayerTool(PlayerTools.ATTACK_NATION_TOOL));
                }
            }
        }
    }

    /// <summary>
    /// Deactivates the tool first so no more input is taken, then builds the end-turn action. A
    /// card is drawn only if the player conquered at least one nation this turn. Online, the card's
    /// id and type travel in the message so other clients rebuild the same card in ParseAction. The
    /// message is sent before the action is queued locally.
    /// </summary>
    void EndLocalPlayerTurn() {
        ActivatePlayerTool(null);
        Card card = null;
        if (game.GetActivePlayer().NumberOfConqueredNationsInTurn > 0) {
            card = CardFactory.Instance.PickCard();	
        }
        EndTurnAction endTurnAction = ActionFactory.Instance.CreateEndTurnAction(game.GetActivePlayer(), game, card);
        if (online) {
            PlayerActionMessage pactionMessage = new PlayerActionMessage(OnlineMessage.END_TURN_MESSAGE, game.GetActivePlayer(), endTurnAction.ActionId);
            if (card != null) {
                pactionMessage.ActionData.Add("CardId", card.CardId);
                pactionMessage.ActionData.Add("CardType", (int)card.CardType);
            }
            pactionMessage.Send();
        }
        game.GetActivePlayer().AddActionToQueue(endTurnAction);
    }
    
    /// <summary>
    /// Throws KeyNotFoundException for a playerId that no init method registered.
    /// </summary>
    void SendMessageToPlayer(string message, int playerId) {
        messages[playerId].Add(message);
    }
    
    /// <summary>
    /// Chooses the active player's tool in priority order: pending messages first, then the round
    /// type, then invasion reinforcements, then the player's phase. A non-local active player gets
    /// no tool. If no condition matches, the current tool is kept.
    /// </summary>
    public void UpdatePlayerTool() {
        if (IsCurrentPlayerLocal()) {
            Player player = game.GetActivePlayer();
            List<string> playerMessages = messages[player.playerId];
            if (playerMessages.Count == 0) {
                if (game.RoundType == RoundType.SELECT_NATIONS_ROUND) {
                    ActivatePlayerTool(GetPlayerTool(PlayerTools.SELECT_NATION_TOOL));
                } else if (game.RoundType == RoundType.COMMAND_CENTER_SELECTION_ROUND) {
                    ActivatePlayerTool(GetPlayerTool(PlayerTools.SET_COMMAND_CENTER_TOOL));
                } else if (game.RoundType == RoundType.FIRST_REINFORCEMENTS_ROUND) {
                    ActivatePlayerTool(GetPlayerTool(PlayerTools.PLACE_TROOP_TOOL));
                } else if (game.RoundType == RoundType.REINFORCEMENT_ROUND) {
                    ActivatePlayerTool(GetPlayerTool(PlayerTools.PLACE_TROOP_TOOL));
                } else if (game.GameType == GameType.INVASION_GAME_TYPE && player.Reinforcements > 0) {
                    ActivatePlayerTool(GetPlayerTool(PlayerTools.PLACE_TROOP_TOOL));
                } else if (player.PlayerPhase == PlayerPhase.ATTACK) {
                    ActivatePlayerTool(GetPlayerTool(PlayerTools.ATTACK_NATION_TOOL));
                } else if (player.PlayerPhase == PlayerPhase.FORTIFY) {
                    ActivatePlayerTool(GetPlayerTool(PlayerTools.FORTIFY_TROOP_TOOL));
                }
            } else {
                ActivatePlayerTool(GetPlayerTool(PlayerTools.MESSAGE_TOOL));
            }
        } else {
            ActivatePlayerTool(null);
        }
    }

    void UpdatePlayersTurnLabel() {
        Player player = game.GetActivePlayer();
        if (player != null) {
            playerTurnLabel.text = player.playerName;
            // Sprite names use colorId plus one, so colorId 0 uses barraplayer1.
            playerTurnSprite.spriteName = "barraplayer" + (1+player.colorId);
        }
    }
    
    /// <summary>
    /// On a remote turn, the status names who is playing and the action buttons are locked, with
    /// the cards button kept visible but disabled. On a local turn, the active tool updates the
    /// controls.
    /// </summary>
    void UpdateUserInterface() {
        if (!IsCurrentPlayerLocal()) {
            Player player = game.GetActivePlayer();
            statusLabel.text = string.Format(Localization.Localize("IsPlaying"), player.playerName);
            // Update other user interface elements: Card button, card button cancel, done button,
            // fortify button
            cardsButton.isEnabled = false;
            NGUITools.SetActive(cardsButton.gameObject, true);
            NGUITools.SetActive(cancelCardButton.gameObject, false);
            doneButton.isEnabled = false;
            fortifyButton.isEnabled = false;
        } else {
            if (playerTool != null) {
                playerTool.UpdateUserInterface();
            }
        }
    }
    
    /// <summary>
    /// Finds the tool by component type. FindObjectOfType returns an active instance from the
    /// loaded scenes, or null if there is none. An unlisted tool type, or a tool whose object is
    /// inactive, gives null, and ActivatePlayerTool then just clears the current tool.
    /// </summary>
    public LocalPlayerTool GetPlayerTool(PlayerTools toolType) {
        LocalPlayerTool findTool = null;
        switch (toolType) {
            case PlayerTools.SET_COMMAND_CENTER_TOOL:
                findTool = GameObject.FindObjectOfType(typeof(SetCommandCenterTool)) as SetCommandCenterTool; 
                break;
            case PlayerTools.PLACE_TROOP_TOOL:
                findTool = GameObject.FindObjectOfType(typeof(PlaceTroopTool)) as PlaceTroopTool; 
                break;
            case PlayerTools.ATTACK_NATION_TOOL:
                findTool = GameObject.FindObjectOfType(typeof(AttackNationTool)) as AttackNationTool; 
                break;
            case PlayerTools.MOVE_TROOP_TOOL:
                findTool = GameObject.FindObjectOfType(typeof(MoveTroopTool)) as MoveTroopTool; 
                break;
            case PlayerTools.FORTIFY_TROOP_TOOL:
                findTool = GameObject.FindObjectOfType(typeof(FortifyTroopTool)) as FortifyTroopTool; 
                break;
            case PlayerTools.AIR_RAID_TOOL:
                findTool = GameObject.FindObjectOfType(typeof(AirRaidTool)) as AirRaidTool; 
                break;
            case PlayerTools.NUCLEAR_TOOL:
                findTool = GameObject.FindObjectOfType(typeof(NuclearTool)) as NuclearTool; 
                break;
            case PlayerTools.KILL_THE_GENERAL_TOOL:
                findTool = GameObject.FindObjectOfType(typeof(KillTheGeneralTool)) as KillTheGeneralTool; 
                break;
            case PlayerTools.REINFORCEMENTS_TOOL:
                findTool = GameObject.FindObjectOfType(typeof(ReinforceTool)) as ReinforceTool; 
                break;
            case PlayerTools.SABOTAGE_TOOL:
                findTool = GameObject.FindObjectOfType(typeof(SabotageTool)) as SabotageTool; 
                break;
            case PlayerTools.FORCE_ALLIANCE_TOOL:
                findTool = GameObject.FindObjectOfType(typeof(ForceAllianceTool)) as ForceAllianceTool; 
                break;
            case PlayerTools.STEAL_CARD_TOOL:
                findTool = GameObject.FindObjectOfType(typeof(StealCardTool)) as StealCardTool; 
                break;
            case PlayerTools.MESSAGE_TOOL:
                findTool = GameObject.FindObjectOfType(typeof(MessageTool)) as MessageTool; 
                break;
            case PlayerTools.SELECT_NATION_TOOL:
                findTool = GameObject.FindObjectOfType(typeof(SelectNationTool)) as SelectNationTool; 
                break;
        }
        return findTool;
    }

    /// <summary>
    /// The old tool is disabled and closed before the new one is enabled, so passing the current
    /// tool again closes and reopens it. Passing null leaves no active tool.
    /// </summary>
    public void ActivatePlayerTool(LocalPlayerTool tool) {
        if (playerTool != null) {
            playerTool.enabled = false;
            playerTool.OnClose();
        }
        
        if (tool != null) {
            tool.enabled = true;
        }
        
        playerTool = tool;
        
        if (playerTool != null) {
            playerTool.UpdateUserInterface();
        }
    }
    
    /// <summary>
    /// Cards are shown only during a local player's turn, and only that player's cards.
    /// </summary>
    public void ShowCards() {
        Player player = game.GetActivePlayer();
        if (IsPlayerLocal(player)) {
            cardsViewController.ShowCardsForPlayer(player);
        }
    }
    
    public void ShowInfo() {
        infoPanelViewController.Show();
    }
    
    public void ShowSettings() {
        settingsViewController.Show();
    }
    
    /// <summary>
    /// Moves the local active player into the fortify phase. Online, the phase change is sent
    /// before it is queued locally, the same order every phase change here follows.
    /// </summary>
    public void Fortify() {
        Player player = game.GetActivePlayer();
        if (IsPlayerLocal(player)) {
            SetPlayerPhaseAction phaseAction = ActionFactory.Instance.CreateSetPlayerPhaseAction(player, PlayerPhase.FORTIFY);
            // Check if game is online and send the action
            if (online) {
                PlayerActionMessage pactionMessage = new PlayerActionMessage(OnlineMessage.SET_PLAYER_PHASE_MESSAGE, player, phaseAction.ActionId);
                pactionMessage.ActionData.Add("Phase", (int)PlayerPhase.FORTIFY);
                pactionMessage.Send();
            }
            
            player.AddActionToQueue(phaseAction);
        }
    }
    
    /// <summary>
    /// Done advances by phase. During the reinforcement round it clears the tool, sets phase
    /// NOTHING and ends the turn. In other reinforcement phases it starts the attack phase. In the
    /// fortify phase it sets NOTHING and ends the turn. Any other phase, including ATTACK, does
    /// nothing here.
    /// </summary>
    public void Done() {
        Player player = game.GetActivePlayer();
        if (IsPlayerLocal(player)) {
            // depending of the phase, switch to the next
            switch(player.PlayerPhase) {
                case PlayerPhase.REINFORCEMENTS:
                    if (game.RoundType == RoundType.REINFORCEMENT_ROUND) {
                        ActivatePlayerTool(null);
                        SetPlayerPhaseAction nonePhaseAction = ActionFactory.Instance.CreateSetPlayerPhaseAction(player, PlayerPhase.NOTHING);
                        // Check if game is online and send the action
                        if (online) {
                            PlayerActionMessage pactionMessage = new PlayerActionMessage(OnlineMessage.SET_PLAYER_PHASE_MESSAGE, player, nonePhaseAction.ActionId);
                            pactionMessage.ActionData.Add("Phase", (int)PlayerPhase.NOTHING);
                            pactionMessage.Send();
                        }
                        player.AddActionToQueue(nonePhaseAction);
                        EndLocalPlayerTurn();
                    } else {
                        // switch to next phase
                        SetPlayerPhaseAction attackPhaseAction = ActionFactory.Instance.CreateSetPlayerPhaseAction(player, PlayerPhase.ATTACK);
                        
                        // Check if game is online and send the action
                        if (online) {
                            PlayerActionMessage pactionMessage = new PlayerActionMessage(OnlineMessage.SET_PLAYER_PHASE_MESSAGE, player, attackPhaseAction.ActionId);
                            pactionMessage.ActionData.Add("Phase", (int)PlayerPhase.ATTACK);
                            pactionMessage.Send();                    
                        }
                        
                        player.AddActionToQueue(attackPhaseAction);
                    }
                    break;
                case PlayerPhase.FORTIFY:
                    SetPlayerPhaseAction phaseAction = ActionFactory.Instance.CreateSetPlayerPhaseAction(player, PlayerPhase.NOTHING);
                    // Check if game is online and send the action
                    if (online) {
                        PlayerActionMessage pactionMessage = new PlayerActionMessage(OnlineMessage.SET_PLAYER_PHASE_MESSAGE, player, phaseAction.ActionId);
                        pactionMessage.ActionData.Add("Phase", (int)PlayerPhase.NOTHING);
                        pactionMessage.Send();
                    }
                    
                    player.AddActionToQueue(phaseAction);
                    ActivatePlayerTool(null);
                    EndLocalPlayerTurn();
                    break;
            }
        }
    }
    
    /// <summary>
    /// Offline, quitting saves the game and then loads the menu. Online, only the leave and join
    /// requests are sent; the scene changes when JoinedLobby arrives.
    /// </summary>
    public void Quit() {
        AdController.ShowInterstitial();
        if (!online) {
            // Save offline game status in case user comes back
            SaveGame();
            Application.LoadLevel("Menu");
        } else {
            QuitGameToLobby();
        }
    }
    
    void GoToOnlineLobby() {
        Application.LoadLevel("OnlineLobby");
    }
    
    /// <summary>
    /// LeaveRoom is sent before JoinLobby.
    /// </summary>
    void QuitGameToLobby() {
        SendQuitGame();
        SendJoinLobby();
    }
    
    void SendQuitGame() {
        Hashtable ht = new Hashtable();
        ht.Add("Command", "LeaveRoom");
        ht.Add("RoomId", game.GameId);
        Online.Send(ht);
    }
    
    void SendJoinLobby() {
        Hashtable ht = new Hashtable();
        ht.Add("Command", "JoinLobby");
        ht.Add("Alias", Online.localUserAlias);
        Online.Send(ht);
    }
    
    /// <summary>
    /// Offline games are saved each time the application is paused.
    /// </summary>
    void OnApplicationPause(bool pause) {
        if (!online) {
            if (pause) {
                SaveGame();
            }
        }
    }
    
    /// <summary>
    /// Game state is written into a hashtable, serialised to JSON and passed to SaveContents.
    /// </summary>
    void SaveGame() {
        Hashtable ht = new Hashtable();
        game.SaveState(ht);
        string json = MiniJsonExtensions.toJson(ht);
        SaveContents(json);
    }
    
    /// <summary>
    /// Writes to one fixed file under persistentDataPath. append is false, so any earlier content
    /// is replaced.
    /// </summary>
    void SaveContents(string text) {

        Debug.Log(Application.persistentDataPath + "/bhsavegame.bh");

        using (TextWriter tw = new StreamWriter(Application.persistentDataPath + "/bhsavegame.bh", false)) {
            tw.Write(text);
            tw.Flush();
            tw.Close();
        }
    }

    /// <summary>
    /// Only the three targeted card types set the status text; any other type leaves it unchanged.
    /// </summary>
    public void cardPlayedStatusMessage(CardType type, Player user, Player target)
    {
		if (type == CardType.FORCED_ALIANCE) {
			statusLabel.text = string.Format(Localization.Localize("IsAllyingWith"),user.playerName,target.playerName);
		} else if (type == CardType.SABOTAGE) {
			statusLabel.text = string.Format(Localization.Localize("IsSabotaging"),user.playerName,target.playerName);
		} else if (type == CardType.STEAL_CARD) {
			statusLabel.text = string.Format(Localization.Localize("IsStealingFrom"),user.playerName,target.playerName);
		}
    }
    
    /// <summary>
    /// Online, the rounded seconds are shown as minutes and two-digit seconds; for example, 125.3
    /// becomes 125 and shows as 2:05. Offline there is no turn limit, shown as the infinity sign.
    /// </summary>
    void UpdateTurnTimer() {
        if (online) {
            int time = (int)Mathf.Round(onlineTurnTimer);
            timerLabel.text = string.Format("{0}:{1:00}", time/60, time%60);
        } else {
            timerLabel.text = "∞";
        }
    }
    
    /// <summary>
    /// Answers a server Ping for this room.
    /// </summary>
    private void SendPong() {
        Hashtable ht = new Hashtable();
        ht.Add("Command", "Pong");
        ht.Add("RoomId", game.GameId);
        
        Online.Send(ht);
    }
    
    /// <summary>
    /// Pings only while CONNECTED, while the game is unfinished and while the local player is still
    /// in it. The counter is checked before it is raised: successive calls see 0, 1, 2, and then 3
    /// on the fourth ping in a row with no incoming message, which disconnects and starts reconnect
    /// attempt 1. Once RECONNECTING, later calls return early.
    /// </summary>
    private void SendPing() {
        Player localPlayer = game.GetPlayerWithId((int)(double)Online.localUserId);
        if (connectionState != ConnectionState.CONNECTED ||
               game.Finished || localPlayer.Lost) {
            return;
        }
            
        Hashtable ht = new Hashtable();
        ht.Add("Command", "Ping");
        ht.Add("RoomId", game.GameId);
        
        Online.Send(ht);
        
        Debug.Log("unansweredPings=" + unansweredPings);
        if (unansweredPings >= 3) {
            Online.Disconnect();
            reconnectAttempts = 1;
            Reconnect();
        }
        
        unansweredPings++;
    }
    
    /// <summary>
    /// Starts a connection and shows the reconnecting alert with the attempt count and a cancel
    /// option. It then sets RECONNECTING, so UpdateOnline watches the socket and the reconnecting
    /// handler waits for Connected.
    /// </summary>
    private void Reconnect() {
        Online.Connect();
        
        AlertViewController.Instance.ShowReconnecting(CancelReconnect, reconnectAttempts);
        connectionState = ConnectionState.RECONNECTING;
    }
    
    /// <summary>
    /// Cancelling abandons the match: it disconnects and returns to the menu.
    /// </summary>
    private void CancelReconnect() {
        Online.Disconnect();
        
        Application.LoadLevel("Menu");
    }
    
    private void GoToMenu() {
        Application.LoadLevel("Menu");
    }
}
