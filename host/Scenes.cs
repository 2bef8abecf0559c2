// The scenes and resources, built in code as Unity deserialises them: objects inactive, fields wired, then activated.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

public static partial class Scenes
{
	/// <summary>
	/// Root puts each root here, inactive, and Activate switches them all on and empties the list.
	/// Every scene builder ends with Activate, so no root from one build carries over into the
	/// next.
	/// </summary>
	static readonly List<GameObject> roots = new List<GameObject>();

	/// <summary>
	/// Scene builders run later, when their scene loads. The two language texts and the map,
	/// however, are read and built here, once, so a missing file throws at start-up rather than on
	/// first use.
	/// </summary>
	public static void Register()
	{
		Engine.RegisterScene("Loading", Loading);
		Engine.RegisterScene("Menu", Menu);
		Engine.RegisterScene("CreateOfflineGame", CreateOfflineGame);
		Engine.RegisterScene("Game", Game);
		Engine.RegisterScene("OnlineLobby", OnlineLobby);
		Engine.RegisterResource("English", Text("English.txt"));
		Engine.RegisterResource("Italian", Text("Italian.txt"));
		Engine.RegisterResource("Classic World Map", ClassicWorldMap());
	}

	// Boots through "Loading" (what every start keeps: music, language, store...), then opens the named scene.
	public static void Boot(string scene)
	{
		Application.LoadLevel("Loading");
		Engine.Frame();
		// With --scene Loading or Menu, no further level is requested here, and Menu is left to
		// the Loading scene's LoadLevel object, whose level is "Menu". Any other name is loaded
		// only after one Engine.Frame has run with the Loading scene.
		if (scene != "Loading" && scene != "Menu") {
			Application.LoadLevel(scene);
		}
		// One more frame runs so the chosen scene has had a frame before the first console command
		// is read.
		Engine.Frame();
	}

	// The screen point that the camera maps onto this world point (the engine's camera: world = screen + camera position).
	public static Vector2 WorldToScreen(Camera camera, Vector3 world)
	{
		// Only x and y count. With the camera at (100, 50, -10), the world point (130, 70, 0)
		// gives the screen point (30, 20).
		Vector3 p = camera.transform.position;
		return new Vector2(world.x - p.x, world.y - p.y);
	}

	static TextAsset Text(string file)
	{
		// The file is looked for first in Resources beside the built program, then in
		// src/Resources relative to the working directory. If neither path exists,
		// File.ReadAllText throws FileNotFoundException.
		string path = Path.Combine(AppContext.BaseDirectory, "Resources", file);
		if (!File.Exists(path)) {
			path = Path.Combine("src", "Resources", file);
		}
		return new TextAsset(File.ReadAllText(path));
	}

	// ---- helpers ----

	static GameObject Root(string name)
	{
		// Every root starts inactive and is queued for Activate. Children added under it with Obj
		// keep their own active flag, but they stay inactive in the hierarchy until the root is
		// switched on.
		GameObject go = new GameObject(name);
		go.SetActive(false);
		roots.Add(go);
		return go;
	}

	static void Activate()
	{
		// Roots are switched on in the order they were created; in Loading, for example,
		// StoreLoader goes before MusicManager.
		foreach (GameObject go in roots) {
			go.SetActive(true);
		}
		roots.Clear();
	}

	static GameObject Obj(string name, GameObject parent)
	{
		// Unlike Root, the child is neither made inactive nor queued, so it is active exactly when
		// its parent is.
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go;
	}

	static T Make<T>(string name, GameObject parent) where T : Component
	{
		// Makes a named child holding one component and returns that component rather than the
		// GameObject, so callers can set its fields at once.
		return Obj(name, parent).AddComponent<T>();
	}

	static GameObject Hidden(GameObject go)
	{
		// Returns the same object so hiding can wrap a creation in one expression, as CardsView
		// does. The object stays hidden after Activate, because Activate switches only roots.
		go.SetActive(false);
		return go;
	}

	static UILabel Label(string name, GameObject parent, string text = "")
	{
		UILabel label = Make<UILabel>(name, parent);
		label.text = text;
		return label;
	}

	static UIImageButton Button(string name, GameObject parent, Component target, string function)
	{
		// The message is sent to the target component's GameObject, so any script there with a
		// method of that name gets it. In the stub, a click is dropped while this object's
		// UIImageButton has isEnabled false.
		GameObject go = Obj(name, parent);
		UIButtonMessage message = go.AddComponent<UIButtonMessage>();
		message.target = target.gameObject;
		message.functionName = function;
		return go.AddComponent<UIImageButton>();
	}

	static UIInput Input(string name, GameObject parent, Component receiver, string function)
	{
		// The input is named with " Input" added and holds a child label with the bare name, for
		// example "Username Input" over "Username". The stub's UIInput copies its text into that
		// label, and Submit sends the function to the receiver with the text.
		UIInput input = Make<UIInput>(name + " Input", parent);
		input.label = Label(name, input.gameObject);
		input.eventReceiver = receiver.gameObject;
		input.functionName = function;
		return input;
	}

	// A panel that slides in: a stopped TweenPosition, with the Collider that the controllers switch.
	static TweenPosition Slider(string name, GameObject parent, bool collider)
	{
		// The tween starts disabled, so the panel stays put until something calls Play. Its from
		// and to stay at the zero vector here. The optional Collider is added disabled; Help and
		// the dice deck pass false and get none.
		TweenPosition tween = Make<TweenPosition>(name, parent);
		tween.enabled = false;
		tween.duration = 0.3f;
		if (collider) {
			tween.gameObject.AddComponent<Collider>().enabled = false;
		}
		return tween;
	}

	static GameObject Prefab(string name)
	{
		return Engine.NewPrefab(name);
	}

	static T Prefab<T>(string name) where T : Component
	{
		return Prefab(name).AddComponent<T>();
	}

	static T Tool<T>(GameObject parent, GameViewController gvc) where T : LocalPlayerTool
	{
		// Each tool is named after its type, for example "AttackNationTool", holds the game view
		// controller, and starts disabled.
		T tool = Make<T>(typeof(T).Name, parent);
		tool.gameViewController = gvc;
		tool.enabled = false;
		return tool;
	}

	// ---- Loading ----

	static void Loading()
	{
		// Loading holds the objects every start needs. Only FlurryInitializer and FocusController
		// also get a DontDestroyOnLoad component.
		Root("StoreLoader").AddComponent<StoreLoader>();
		GameObject music = Root("MusicManager");
		music.AddComponent<AudioSource>();
		music.AddComponent<MusicManager>();
		GameObject language = Root("LanguageDetection");
		// The Localization component sits on the LanguageDetection object itself and is handed to
		// it before activation.
		language.AddComponent<LanguageDetection>().localization = language.AddComponent<Localization>();
		GameObject flurry = Root("FlurryInitializer");
		flurry.AddComponent<FlurryInitializer>();
		flurry.AddComponent<DontDestroyOnLoad>();
		Root("GameServices").AddComponent<GameServices>();
		GameObject focus = Root("FocusController");
		focus.AddComponent<FocusController>();
		focus.AddComponent<DontDestroyOnLoad>();
		// The level is set before Activate, so it already reads "Menu" when the object is first
		// switched on.
		Root("LoadLevel").AddComponent<LoadLevel>().level = "Menu";
		Activate();
	}

	// ---- Menu ----

	static void Menu()
	{
		GameObject ui = Root("UI Root");
		AlertViewController alert = AlertView(ui);
		MainMenuViewController main = Make<MainMenuViewController>("Main Menu", ui);
		OverlayViewController overlay = Make<OverlayViewController>("Overlay", ui);
		// The overlay starts hidden. Its Spinner child has a rotation duration of one second.
		Hidden(overlay.gameObject);
		Make<RotateSelf>("Spinner", overlay.gameObject).rotationDurationInSeconds = 1;
		AuthenticateViewController auth = Make<AuthenticateViewController>("Authenticate", ui);
		RegisterViewController register = Make<RegisterViewController>("Register", ui);
		SettingsViewController settings = SettingsView(ui);
		HelpViewController help = Make<HelpViewController>("Help", ui);

		// The menu buttons send to different controllers: Play Offline and Resume to the main menu
		// itself, Play Online to the sign-in view's Open, and Settings and Help to their own
		// views.
		Button("Play Offline", main.gameObject, main, "CreateOfflineGame");
		Button("Resume", main.gameObject, main, "ResumeGame");
		Button("Play Online", main.gameObject, auth, "Open");
		Button("Settings", main.gameObject, settings, "ShowWithAccount");
		Button("Help", main.gameObject, help, "Show");

		auth.panel = Make<UIPanel>("Sign In Panel", auth.gameObject);
		GameObject panel = auth.panel.gameObject;
		auth.usernameField = Input("Username", panel, auth, "SignIn");
		// The password field is built by hand instead of through Input. It gets the same name
		// pattern, receiver and function but no label child, so its text is not copied into any
		// label.
		auth.passwordField = Make<UIInput>("Password Input", panel);
		auth.passwordField.eventReceiver = auth.gameObject;
		auth.passwordField.functionName = "SignIn";
		auth.statusLabel = Label("Sign In Status", panel);
		Button("Sign In", panel, auth, "SignIn");
		Button("Register", panel, auth, "Register");
		Button("Close", panel, auth, "Close");
		// The sign-in view holds every controller it works with: main menu, register, login mode
		// and overlay. The register view holds the sign-in view in return, so each can reach the
		// other.
		auth.mainViewController = main;
		auth.registerViewController = register;
		auth.loginModeViewController = Make<LoginModeViewController>("Login Mode", ui);
		auth.overlayViewController = overlay;

		register.panel = Make<UIPanel>("Register Panel", register.gameObject);
		panel = register.panel.gameObject;
		register.usernameField = Input("New Username", panel, register, "Register");
		register.emailField = Input("Email", panel, register, "Register");
		register.statusLabel = Label("Register Status", panel);
		Button("Create Account", panel, register, "Register");
		Button("Back", panel, register, "Back");
		register.authenticateViewController = auth;
		register.overlayViewController = overlay;

		// Help slides in on a panel with no collider. Its text label sits inside a scroll panel,
		// and the Close Help button sits on the sliding panel.
		help.tweenPosition = Slider("Help Panel", help.gameObject, false);
		help.scrollViewContentsPanel = Make<UIPanel>("Help Scroll", help.tweenPosition.gameObject);
		help.helpLabel = Label("Help Text", help.scrollViewContentsPanel.gameObject);
		// Both help texts are read from disk every time Menu is built, unlike the language files,
		// which Register reads once.
		help.englishHelp = Text("Help English.txt");
		help.italianHelp = Text("Help Italian.txt");
		Button("Close Help", help.tweenPosition.gameObject, help, "Close");
		Activate();
	}

	/// <summary>
	/// Menu and Game both use this alert. It has a plain panel whose OK and Home buttons both send
	/// Close, and a "metal" panel whose button label is stored separately. Both panels start
	/// hidden.
	/// </summary>
	static AlertViewController AlertView(GameObject parent)
	{
		AlertViewController alert = Make<AlertViewController>("Alert", parent);
		alert.alertPanel = Make<UIPanel>("Alert Panel", alert.gameObject);
		Hidden(alert.alertPanel.gameObject);
		alert.label = Label("Alert", alert.alertPanel.gameObject);
		alert.okButton = Button("OK", alert.alertPanel.gameObject, alert, "Close");
		alert.homeButton = Button("Home", alert.alertPanel.gameObject, alert, "Close");
		alert.metalPanel = Make<UIPanel>("Metal Panel", alert.gameObject);
		Hidden(alert.metalPanel.gameObject);
		alert.metalLabel = Label("Metal Alert", alert.metalPanel.gameObject);
		UIImageButton metalButton = Button("Metal Button", alert.metalPanel.gameObject, alert, "Close");
		alert.metalButtonLabel = Label("Metal Button Label", metalButton.gameObject);
		return alert;
	}

	/// <summary>
	/// Each control reports to the settings controller through its own handler name. In the stubs,
	/// the slider and checkbox send only when their value changes, while the segmented button sends
	/// on every set. Game reuses this view and adds a Quit button.
	/// </summary>
	static SettingsViewController SettingsView(GameObject parent)
	{
		SettingsViewController settings = Make<SettingsViewController>("Settings", parent);
		settings.tweenPosition = Slider("Settings Panel", settings.gameObject, true);
		GameObject panel = settings.tweenPosition.gameObject;
		settings.diceDeckSegmentedButton = Make<UISegmentedButton>("Dice Deck", panel);
		settings.diceDeckSegmentedButton.eventReceiver = settings.gameObject;
		settings.diceDeckSegmentedButton.functionName = "OnDiceDeckValueChanged";
		settings.musicSlider = Make<UISlider>("Music", panel);
		settings.musicSlider.eventReceiver = settings.gameObject;
		settings.musicSlider.functionName = "OnMusicSliderChange";
		settings.animatedGraphicsCheckbox = Make<UICheckbox>("Army Graphics", panel);
		settings.animatedGraphicsCheckbox.eventReceiver = settings.gameObject;
		settings.animatedGraphicsCheckbox.functionName = "OnArmyGraphicsActivate";
		settings.logoutButton = Button("Logout", panel, settings, "Logout");
		settings.logoutFrame = Make<UISprite>("Logout Frame", panel);
		settings.logoutLabel = Label("Logout Label", panel, "Logout");
		Button("Close Settings", panel, settings, "Close");
		return settings;
	}

	// ---- CreateOfflineGame ----

	static void CreateOfflineGame()
	{
		GameObject ui = Root("UI Root");
		CreateOfflineGameViewController create = Make<CreateOfflineGameViewController>("Create Offline Game", ui);
		// These two tweens are made enabled and directly, not through Slider, so they carry no
		// collider. They share the 0.3-second duration and are the controller's panelTweeners, top
		// first.
		TweenPosition top = Make<TweenPosition>("Top Panel", create.gameObject);
		TweenPosition bottom = Make<TweenPosition>("Bottom Panel", create.gameObject);
		top.duration = bottom.duration = 0.3f;
		create.panelTweeners = new UITweener[] { top, bottom };
		create.playerNameLabels = new UIInput[6];
		// There are six player rows. Each has an input that sends OnPlayerNameChanged and a button
		// whose function name carries the row number, from "ChangePlayer1" to "ChangePlayer6".
		for (int i = 0; i < 6; i++) {
			create.playerNameLabels[i] = Input("Player " + (i + 1), bottom.gameObject, create, "OnPlayerNameChanged");
			Button("Change Player " + (i + 1), bottom.gameObject, create, "ChangePlayer" + (i + 1));
		}
		create.mapLabel = Label("Map", top.gameObject);
		create.mapSprite = Make<UISprite>("Map Preview", top.gameObject);
		Button("Previous Map", top.gameObject, create, "PreviousMap");
		Button("Next Map", top.gameObject, create, "NextMap");
		// The map pack is a plain object holding the price label and the Buy button, stored so the
		// controller can reach it as a whole.
		create.mapPack = Obj("Map Pack", top.gameObject);
		create.mapPackLabel = Label("Map Pack Price", create.mapPack);
		Button("Buy", create.mapPack, create, "BuyMapPack");
		create.playButton = Button("Play", bottom.gameObject, create, "Play");
		Button("Back", top.gameObject, create, "Back");
		Activate();
	}

	// ---- Game ----

	static void Game()
	{
		// Camera and Map Parent are roots of their own, outside UI Root. Map Parent's transform is
		// handed to the game view controller, and the camera to the input controller.
		GameObject cameraGo = Root("Camera");
		Camera camera = cameraGo.AddComponent<Camera>();
		cameraGo.AddComponent<tk2dCamera>();
		GameObject mapParent = Root("Map Parent");

		GameObject ui = Root("UI Root");
		AlertViewController alert = AlertView(ui);
		GameViewController gvc = Make<GameViewController>("Game View Controller", ui);
		gvc.mapParent = mapParent.transform;
		gvc.alertViewController = alert;

		GameInputViewController input = Make<GameInputViewController>("Game Input", ui);
		input.camera2d = camera;
		input.gameViewController = gvc;

		GameObject hud = Obj("HUD", ui);
		gvc.playerTurnSprite = Make<UISprite>("Player Turn Sprite", hud);
		gvc.playerTurnLabel = Label("Player Turn", hud);
		gvc.statusLabel = Label("Status", hud);
		gvc.timerLabel = Label("Timer", hud);
		gvc.menuButton = Button("Menu", hud, gvc, "ShowSettings");
		gvc.cardsButton = Button("Cards", hud, gvc, "ShowCards");
		gvc.infoButton = Button("Info", hud, gvc, "ShowInfo");
		gvc.doneButton = Button("Done", hud, gvc, "Done");
		gvc.fortifyButton = Button("Fortify", hud, gvc, "Fortify");

		gvc.cardsViewController = CardsView(ui, gvc);
		// The Cancel Card button sits in the HUD, but it sends CancelCard to the cards controller,
		// not to the game view controller.
		gvc.cancelCardButton = Button("Cancel Card", hud, gvc.cardsViewController, "CancelCard");
		Label("Cancel Card Label", gvc.cancelCardButton.gameObject, "Cancel Card").gameObject.AddComponent<SplitLines>();
		UILabel debug = Label("Debug", hud);
		// The debug label is given a reference to its own UILabel.
		debug.gameObject.AddComponent<DebugLabel>().label = debug;
		gvc.infoPanelViewController = InfoPanelView(ui, gvc);
		gvc.settingsViewController = SettingsView(ui);
		// The game's settings are the same SettingsView as in Menu, plus a Quit button on its
		// sliding panel that sends Quit to the game view controller.
		Button("Quit", gvc.settingsViewController.tweenPosition.gameObject, gvc, "Quit");
		gvc.gameOverViewController = GameOverView(ui, gvc);
		gvc.chatViewController = ChatView(ui);
		// The Chat button in the HUD sends Open to the chat controller. A background sprite is
		// added on the button.
		gvc.chatButton = Button("Chat", hud, gvc.chatViewController, "Open");
		gvc.chatButtonBackground = Make<UISprite>("Chat Background", gvc.chatButton.gameObject);
		// The dice deck is built under UI Root but is not stored in any of the game view
		// controller's fields here.
		DiceDeck(ui);

		// A single Factories root carries the action, card and icon factories. Each of the five
		// icons is a prefab holding only a UISprite.
		GameObject factories = Root("Factories");
		ActionFactory(factories.AddComponent<ActionFactory>());
		factories.AddComponent<CardFactory>();
		IconFactory icons = factories.AddComponent<IconFactory>();
		icons.moraleIconPrefab = Icon("Morale Icon");
		icons.militiaIconPrefab = Icon("Militia Icon");
		icons.deadGeneralIconPrefab = Icon("Dead General Icon");
		icons.sabotagedIconPrefab = Icon("Sabotaged Icon");
		icons.forcedAllianceIconPrefab = Icon("Forced Alliance Icon");

		Tools(ui, gvc);
		Activate();
	}

	static GameObject Icon(string name)
	{
		GameObject icon = Prefab(name);
		icon.AddComponent<UISprite>();
		return icon;
	}

	static CardsViewController CardsView(GameObject parent, GameViewController gvc)
	{
		// The cards panel is hidden from the start. Every card button sends to the cards
		// controller, which also holds the game view controller.
		CardsViewController cards = Make<CardsViewController>("Cards View", parent);
		cards.gameViewController = gvc;
		cards.cardsPanel = Hidden(Obj("Cards Panel", cards.gameObject));
		cards.cardSprite = Make<UISprite>("Card", cards.cardsPanel);
		cards.cardTitle = Label("Card Title", cards.cardsPanel);
		cards.cardDescription = Label("Card Description", cards.cardsPanel);
		cards.nextButton = Button("Next Card", cards.cardsPanel, cards, "NextCard");
		cards.prevButton = Button("Previous Card", cards.cardsPanel, cards, "PrevCard");
		cards.useCardButton = Button("Use Card", cards.cardsPanel, cards, "UseCard");
		Button("Close Cards", cards.cardsPanel, cards, "HideCards");
		return cards;
	}

	static InfoPanelViewController InfoPanelView(GameObject parent, GameViewController gvc)
	{
		// The info panel starts hidden. The Continent Cell prefab built here, with its name and
		// bonus labels, is what InfoPanelViewController.Show copies once per continent into the
		// Continents grid.
		InfoPanelViewController info = Make<InfoPanelViewController>("Info View", parent);
		info.gameViewController = gvc;
		info.infoPanel = Hidden(Obj("Info Panel", info.gameObject));
		info.grid = Make<UIGrid>("Continents", info.infoPanel);
		Button("Close Info", info.infoPanel, info, "Close");
		ContinentCell cell = Prefab<ContinentCell>("Continent Cell");
		cell.continentNameLabel = Label("Continent", cell.gameObject);
		cell.continentBonusLabel = Label("Bonus", cell.gameObject);
		info.cellPrefab = cell.gameObject;
		return info;
	}

	static GameOverViewController GameOverView(GameObject parent, GameViewController gvc)
	{
		// This follows the info view's pattern: a sliding panel with a collider holds a scrolling
		// grid. The Game Over Cell prefab has a medal sprite, an icon sprite and seven stat labels
		// and becomes the controller's cellPrefab.
		GameOverViewController over = Make<GameOverViewController>("Game Over", parent);
		over.gvc = gvc;
		over.tweenPosition = Slider("Game Over Panel", over.gameObject, true);
		over.scrollViewContentsPanel = Make<UIPanel>("Game Over Scroll", over.tweenPosition.gameObject);
		over.grid = Make<UIGrid>("Stats", over.scrollViewContentsPanel.gameObject);
		Button("Close Game Over", over.tweenPosition.gameObject, over, "Close");
		GameOverCell cell = Prefab<GameOverCell>("Game Over Cell");
		GameObject go = cell.gameObject;
		cell.playerMedalSprite = Make<UISprite>("Medal", go);
		cell.playerIconSprite = Make<UISprite>("Icon", go);
		cell.playerNameLabel = Label("Player", go);
		cell.playerNationsConqueredLabel = Label("Nations Conquered", go);
		cell.playerNationsLostLabel = Label("Nations Lost", go);
		cell.playerTroopsKilledLabel = Label("Troops Killed", go);
		cell.playerTroopsLostLabel = Label("Troops Lost", go);
		cell.playerSuccessRateLabel = Label("Success Rate", go);
		cell.playerRankedPointsLabel = Label("Ranked Points", go);
		over.cellPrefab = go;
		return over;
	}

	static ChatViewController ChatView(GameObject parent)
	{
		// Chat slides in on a panel with a collider. Typing submits through the same Send function
		// as the Send button. Each Player Cell prefab carries a UIButtonMessage, a name label and
		// a background sprite.
		ChatViewController chat = Make<ChatViewController>("Chat", parent);
		chat.tweenPos = Slider("Chat Panel", chat.gameObject, true);
		GameObject panel = chat.tweenPos.gameObject;
		chat.playerCellList = Make<UIGrid>("Chat Players", panel);
		chat.chatMessagesLabel = Label("Chat Messages", panel);
		chat.sendMessageInput = Input("Chat Message", panel, chat, "Send");
		Button("Send", panel, chat, "Send");
		Button("Close Chat", panel, chat, "Close");
		PlayerCell cell = Prefab<PlayerCell>("Player Cell");
		cell.gameObject.AddComponent<UIButtonMessage>();
		cell.playerNameLabel = Label("Chat Player", cell.gameObject);
		cell.backgroundSprite = Make<UISprite>("Background", cell.gameObject);
		chat.playerCellPrefab = cell.gameObject;
		return chat;
	}

	static void DiceDeck(GameObject parent)
	{
		// The deck holds four attack and four defend die sprites, "Attack Die 1" to "Attack Die 4"
		// and likewise for defend. Each has a UISpriteAnimation, and all sit on one sliding panel
		// without a collider.
		DiceDeckViewController deck = Make<DiceDeckViewController>("Dice Deck", parent);
		deck.deckTweener = Slider("Dice Deck Panel", deck.gameObject, false);
		deck.attackDiceSprites = new UISprite[4];
		deck.defendDiceSprites = new UISprite[4];
		for (int i = 0; i < 4; i++) {
			deck.attackDiceSprites[i] = Make<UISprite>("Attack Die " + (i + 1), deck.deckTweener.gameObject);
			deck.attackDiceSprites[i].gameObject.AddComponent<UISpriteAnimation>();
			deck.defendDiceSprites[i] = Make<UISprite>("Defend Die " + (i + 1), deck.deckTweener.gameObject);
			deck.defendDiceSprites[i].gameObject.AddComponent<UISpriteAnimation>();
		}
	}

	static void Tools(GameObject ui, GameViewController gvc)
	{
		// Every tool is a disabled child of one Tools root. The Arrow prefab, a single tk2dSprite,
		// is shared by the attack, move and fortify tools.
		GameObject tools = Root("Tools");
		GameObject arrow = Prefab("Arrow");
		arrow.AddComponent<tk2dSprite>();
		Tool<SelectNationTool>(tools, gvc);
		Tool<SetCommandCenterTool>(tools, gvc);
		Tool<PlaceTroopTool>(tools, gvc);
		Tool<AttackNationTool>(tools, gvc).arrowPrefab = arrow;
		Tool<MoveTroopTool>(tools, gvc).arrowPrefab = arrow;
		Tool<FortifyTroopTool>(tools, gvc).arrowPrefab = arrow;
		Tool<AirRaidTool>(tools, gvc);
		Tool<NuclearTool>(tools, gvc);
		Tool<KillTheGeneralTool>(tools, gvc);
		Tool<ReinforceTool>(tools, gvc);

		MessageTool message = Tool<MessageTool>(tools, gvc);
		// The message panel hangs under UI Root, not under the tool, and starts hidden. Its Close
		// button sends to the MessageTool.
		message.messagePanel = Make<UIPanel>("Message Panel", ui);
		Hidden(message.messagePanel.gameObject);
		message.messageLabel = Label("Message", message.messagePanel.gameObject);
		Button("Close Message", message.messagePanel.gameObject, message, "Close");

		// One player-picking panel serves the three player cards.
		TweenPosition select = Slider("Player Select", ui, false);
		UIGrid grid = Make<UIGrid>("Player Buttons", select.gameObject);
		// The Player Button prefab carries a UIButtonMessage with no target or function set here,
		// plus a Player Color sprite and a Player Name label. All three tools below get this same
		// prefab, grid and tweener.
		GameObject button = Prefab("Player Button");
		button.AddComponent<UIButtonMessage>();
		Make<UISprite>("Player Color", button);
		Label("Player Name", button);
		SabotageTool sabotage = Tool<SabotageTool>(tools, gvc);
		sabotage.playerButtonPrefab = button;
		sabotage.buttonGrid = grid;
		sabotage.playerSelectTweener = select;
		ForceAllianceTool alliance = Tool<ForceAllianceTool>(tools, gvc);
		alliance.playerButtonPrefab = button;
		alliance.buttonGrid = grid;
		alliance.playerSelectTweener = select;
		StealCardTool steal = Tool<StealCardTool>(tools, gvc);
		steal.playerButtonPrefab = button;
		steal.buttonGrid = grid;
		steal.playerSelectTweener = select;
	}

	// The 16 action prefabs, with the animators, tweens and children the actions' scripts use.
	static void ActionFactory(ActionFactory factory)
	{
		SetCommandCenterAction centre = Prefab<SetCommandCenterAction>("Set Command Center Action");
		// Where an action's script needs an animator, sprite or tween, that component sits on a
		// named child, such as the command-centre animator on "Command Center".
		centre.animator = Make<tk2dSpriteAnimator>("Command Center", centre.gameObject);
		factory.setCommandCenterActionPrefab = centre.gameObject;
		factory.placeTroopActionPrefab = Prefab<PlaceTroopAction>("Place Troop Action").gameObject;
		AttackAction attack = Prefab<AttackAction>("Attack Action");
		attack.attackingNationExplosion = Make<tk2dSpriteAnimator>("Attacking Explosion", attack.gameObject);
		attack.defendingNationExplosion = Make<tk2dSpriteAnimator>("Defending Explosion", attack.gameObject);
		// The array has one slot, left null.
		attack.audioClips = new AudioClip[1];
		factory.attackActionPrefab = attack.gameObject;
		factory.moveTroopActionPrefab = Prefab<MoveTroopAction>("Move Troop Action").gameObject;
		factory.smallAirRaidActionPrefab = AirRaid("Small Air Raid Action");
		factory.mediumAirRaidActionPrefab = AirRaid("Medium Air Raid Action");
		NuclearAction nuclear = Prefab<NuclearAction>("Nuclear Action");
		nuclear.flashSprite = Make<tk2dSlicedSprite>("Flash", nuclear.gameObject);
		nuclear.flashSprite.gameObject.AddComponent<Animation>();
		nuclear.animator = Make<tk2dSpriteAnimator>("Mushroom", nuclear.gameObject);
		factory.nuclearActionPrefab = nuclear.gameObject;
		KillTheGeneralAction kill = Prefab<KillTheGeneralAction>("Kill The General Action");
		kill.tweenComponent = Make<HOTweenComponent>("Sniper", kill.gameObject);
		factory.killTheGeneralActionPrefab = kill.gameObject;
		// The count sets how many troop tweens the action gets: Small 1, Medium 2, Big 3.
		factory.smallReinforcementsActionPrefab = Reinforcements("Small Reinforcements Action", 1);
		factory.mediumReinforcementsActionPrefab = Reinforcements("Medium Reinforcements Action", 2);
		factory.bigReinforcementsActionPrefab = Reinforcements("Big Reinforcements Action", 3);
		// Sabotage and Steal Card each get two named sprite children, while Forced Alliance,
		// Militia Support and Morale get none.
		factory.sabotageActionPrefab = Faded<SabotageAction>("Sabotage Action", "handle up", "handle down");
		factory.forcedAllianceActionPrefab = Faded<ForceAllianceAction>("Forced Alliance Action");
		factory.stealCardActionPrefab = Faded<StealCardAction>("Steal Card Action", "door closed", "door opened");
		factory.militiaSupportActionPrefab = Faded<MilitiaSupportAction>("Militia Support Action");
		factory.moraleActionPrefab = Faded<MoraleAction>("Morale Action");
	}

	static GameObject AirRaid(string name)
	{
		// Both air raid sizes share this shape: an Explosion animator and a Plane sprite whose own
		// TweenPosition starts disabled.
		AirRaidAction raid = Prefab<AirRaidAction>(name);
		raid.animator = Make<tk2dSpriteAnimator>("Explosion", raid.gameObject);
		raid.plane = Make<tk2dSprite>("Plane", raid.gameObject);
		raid.plane.gameObject.AddComponent<TweenPosition>().enabled = false;
		return raid.gameObject;
	}

	static GameObject Reinforcements(string name, int count)
	{
		// With count 3, the children are "Troop 1", "Troop 2" and "Troop 3", stored at indices 0
		// to 2 in that order.
		ReinforcementsAction action = Prefab<ReinforcementsAction>(name);
		action.tweenComponents = new HOTweenComponent[count];
		for (int i = 0; i < count; i++) {
			action.tweenComponents[i] = Make<HOTweenComponent>("Troop " + (i + 1), action.gameObject);
		}
		return action.gameObject;
	}

	// A card action shown as a picture that fades out through its TweenScale; children named as the scripts find them.
	static GameObject Faded<T>(string name, params string[] children) where T : PlayerAction
	{
		T action = Prefab<T>(name);
		// The TweenScale starts disabled. With the stub's defaults, from and to are both one, so
		// running it unchanged would leave the scale as it is.
		action.gameObject.AddComponent<TweenScale>().enabled = false;
		foreach (string child in children) {
			Obj(child, action.gameObject).AddComponent<UISprite>();
		}
		return action.gameObject;
	}

	// ---- the "Classic World Map" prefab, from src/Resources/Classic World Map.txt ----

	static GameObject ClassicWorldMap()
	{
		// The map is read from tab-separated lines, and blank lines and lines starting with # are
		// skipped. Lines whose first field is not one of the four keys are ignored, and a short
		// line or a non-number where a number is parsed throws.
		GameObject root = Prefab("Classic World Map");
		Map map = root.AddComponent<Map>();
		List<Continent> continents = new List<Continent>();
		List<Nation> nations = new List<Nation>();
		Dictionary<Nation, string> links = new Dictionary<Nation, string>();
		foreach (string raw in Text("Classic World Map.txt").text.Split('\n')) {
			// Trimming the trailing carriage return lets the same parse read files saved with
			// Windows line endings.
			string line = raw.TrimEnd('\r');
			if (line.Length == 0 || line.StartsWith("#")) {
				continue;
			}
			// For example, the fields nation, 3, A, 0, 120.5, -40, "1,2" make nation 3, named A,
			// in the first continent, placed at (120.5, -40, 0) and linked to ids 1 and 2.
			string[] f = line.Split('\t');
			switch (f[0]) {
			case "initialReinforcementCount":
				map.initialReinforcementCount = int.Parse(f[1]);
				break;
			case "minimumReinforcementCount":
				map.minimumReinforcementCount = int.Parse(f[1]);
				break;
			case "continent":
				// A continent's index is its position among continent lines, counting from 0, and
				// nations refer to it by that index. The object's name comes from the third field.
				Continent continent = Make<Continent>(f[2], root);
				continent.nations = new List<Nation>();
				continents.Add(continent);
				break;
			case "nation":
				Nation nation = Make<Nation>(f[2], root);
				GameObject go = nation.gameObject;
				nation.nationId = int.Parse(f[1]);
				nation.connections = new List<Nation>();
				// Parsing with the invariant culture reads "120.5" the same way even where the
				// local decimal separator is a comma.
				go.transform.position = new Vector3(float.Parse(f[4], CultureInfo.InvariantCulture), float.Parse(f[5], CultureInfo.InvariantCulture), 0);
				go.AddComponent<tk2dSprite>();
				Make<tk2dSprite>("Tank", go);
				// Each nation gets a 60 by 60 collider and the layer named "Map". A child "Tank"
				// sprite sits under the nation's own sprite.
				go.AddComponent<Collider>().size = new Vector3(60, 60, 0);
				go.layer = LayerMask.NameToLayer("Map");
				// The continent line must come earlier in the file, or the index is past the
				// list's end and the list throws ArgumentOutOfRangeException.
				continents[int.Parse(f[3])].nations.Add(nation);
				nations.Add(nation);
				// Link text is kept raw until every nation exists, so a link can name a nation
				// defined further down. A line with no seventh field gets no links.
				links[nation] = f.Length > 6 ? f[6] : "";
				break;
			}
		}
		foreach (Nation nation in nations) {
			// RemoveEmptyEntries means empty link text or stray commas give no ids.
			foreach (string id in links[nation].Split(',', StringSplitOptions.RemoveEmptyEntries)) {
				// Links are one-way: A listing B does not add A to B's connections. An id that
				// matches no nation makes Find return null, and that null is added.
				nation.connections.Add(nations.Find(n => n.nationId == int.Parse(id)));
			}
		}
		// Nations and continents keep their order from the file.
		map.nations = nations.ToArray();
		map.continents = continents.ToArray();
		return root;
	}
}
