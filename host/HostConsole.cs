// The host's console: one command a line (tap, hold, call, click, type, set, key, wait, show, pause), prints label changes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;

public class HostConsole : IDisposable
{
	/// <summary>
	/// DeclaredOnly makes each lookup see only members declared on that exact type, so Call and
	/// Field climb BaseType themselves to reach inherited members, public or not, static or
	/// instance.
	/// </summary>
	const BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;

	/// <summary>
	/// Thrown for expected command errors: Execute prints only its message after "? ", while any
	/// other exception also gets its type name.
	/// </summary>
	class Refusal : Exception
	{
		public Refusal(string message) : base(message) {}
	}

	readonly TextWriter output;
	/// <summary>
	/// Attacks already printed, compared by reference, so each AttackAction is printed once however
	/// many frames it stays FullyExecuted.
	/// </summary>
	HashSet<AttackAction> attacks = new HashSet<AttackAction>(ReferenceEqualityComparer.Instance);
	/// <summary>
	/// The last text seen for each label, so that Reveal can tell which labels show something not
	/// yet printed.
	/// </summary>
	Dictionary<UILabel, string> shown = new Dictionary<UILabel, string>(ReferenceEqualityComparer.Instance);

	public HostConsole(TextWriter output)
	{
		this.output = output;
		// The event is static, so Dispose must run to unsubscribe; until then this console keeps
		// receiving and printing changes.
		UILabel.TextChanged += OnTextChanged;
	}

	public void Dispose()
	{
		UILabel.TextChanged -= OnTextChanged;
	}

	/// <summary>
	/// The text is stored before printing so Reveal will not print it again; line breaks become " |
	/// " so each change stays on one output line, and text over 240 characters is cut to 240 plus
	/// "...", e.g. "Your turn\r\nAttack" prints as "Your turn | Attack".
	/// </summary>
	void OnTextChanged(UILabel label)
	{
		shown[label] = label.text;
		string text = label.text.Replace("\r", "").Replace("\n", " | ");
		if (text.Length > 240) {
			text = text.Substring(0, 240) + "...";
		}
		output.WriteLine(label.gameObject.name + ": " + text);
	}

	// Labels that came into view (their object activated) are printed too, once, as they show.
	void Reveal()
	{
		// A fresh map replaces the old one, so labels not found this pass drop out and are printed
		// again if they show later, even with unchanged text.
		Dictionary<UILabel, string> before = shown;
		shown = new Dictionary<UILabel, string>(ReferenceEqualityComparer.Instance);
		foreach (UILabel label in UnityEngine.Object.FindObjectsOfType(typeof(UILabel))) {
			string text;
			// Empty labels are never printed; a label is printed when it was missing from the
			// previous pass or its text has changed since.
			if (label.text.Length > 0 && (!before.TryGetValue(label, out text) || text != label.text)) {
				OnTextChanged(label);
			}
			// Recorded even when empty, so a later non-empty text counts as a change;
			// OnTextChanged has already written into the new map.
			shown[label] = label.text;
		}
	}

	public void Execute(string line)
	{
		// Blank lines, lines starting with "#" and "quit" do nothing; otherwise the first word is
		// the command and everything after the first space, trimmed, is its argument.
		line = line.Trim();
		if (line.Length == 0 || line.StartsWith("#") || line == "quit") {
			return;
		}
		int space = line.IndexOf(' ');
		string command = space < 0 ? line : line.Substring(0, space);
		string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
		try {
			switch (command) {
			case "tap": Touch(rest, false); break;
			case "hold": Touch(rest, true); break;
			case "call": Call(rest); break;
			case "click": Click(rest); break;
			case "type": TypeText(rest); break;
			case "set": Set(rest); break;
			case "key":
				if (rest != "escape") throw new Refusal("unknown key: " + rest);
				Input.PressKey(KeyCode.Escape);
				break;
			// Seconds are parsed in the invariant culture, e.g. "wait 0.5"; wait skips Settle
			// because Run has already run its frames.
			case "wait": Run(float.Parse(rest, CultureInfo.InvariantCulture)); break;
			// Returns before Settle and Reveal, so show runs no frame and changes nothing.
			case "show": Show(); return;
			case "pause": Pause(); break;
			default: throw new Refusal("unknown command: " + command);
			}
			if (command != "wait") {
				// Every command but wait and show runs at least one frame afterwards so its
				// effects happen before the next line, and Reveal then prints labels that have
				// come into view.
				Settle();
			}
			Reveal();
		} catch (Exception e) {
			// Methods invoked by reflection throw wrapped in TargetInvocationException; unwrapping
			// reports the real error. Every failure is caught here, so one bad line does not stop
			// the console.
			while (e is TargetInvocationException && e.InnerException != null) {
				e = e.InnerException;
			}
			output.WriteLine("? " + (e is Refusal ? e.Message : e.GetType().Name + ": " + e.Message));
		}
	}

	// At least one frame, then frames until the active player's actions have run (at most 5 s).
	void Settle()
	{
		// Counts simulated time from Engine.frameTime, not the wall clock: with 0.02 s frames the
		// 5 s cap is 250 frames.
		float elapsed = 0;
		do {
			Frame();
			elapsed += Engine.frameTime;
			Player player = ActivePlayer();
			// Tested after the frame, so at least one frame always runs; also stops at once when
			// there is no game with players.
			if (player == null || player.ActionQueue.Count == 0) {
				break;
			}
		} while (elapsed < 5f);
	}

	// Frames for that many seconds; outside an offline game they keep to the clock, so that the network can answer.
	void Run(float seconds)
	{
		Stopwatch clock = Stopwatch.StartNew();
		// t is simulated time; the 1e-6 keeps rounding in the sum from adding a frame, e.g. 0.1 s
		// at 0.05 s frames runs exactly 2 frames.
		for (double t = 0; t + 1e-6 < seconds; t += Engine.frameTime) {
			Frame();
			GameViewController game = UnityEngine.Object.FindObjectOfType(typeof(GameViewController)) as GameViewController;
			// Milliseconds by which simulated time is ahead of the stopwatch: after the first 0.05
			// s frame with 10 ms elapsed, ahead is 40 and the loop sleeps 40 ms.
			int ahead = (int)((t + Engine.frameTime) * 1000 - clock.ElapsedMilliseconds);
			// Sleeps only when there is no GameViewController or its game is online; an offline
			// game runs its frames as fast as they compute.
			if ((game == null || game.OnlineGame) && ahead > 0) {
				Thread.Sleep(ahead);
			}
		}
	}

	// One frame; an attack that has just been carried out is printed with its dice, as the dice deck shows it.
	void Frame()
	{
		Engine.Frame();
		foreach (AttackAction attack in UnityEngine.Object.FindObjectsOfType(typeof(AttackAction))) {
			// Add returns false for an attack already printed, so each one is written once, on the
			// first frame it is found fully executed.
			if (attack.FullyExecuted && attacks.Add(attack)) {
				output.WriteLine("attack " + attack.AttackingNation.name + " -> " + attack.DefendingNation.name
					+ (attack.AttackingDice != null && PlayerPrefs.GetInt(SettingsViewController.DICE_DECK_OPTION, 1) == 1 ? ": " + string.Join(" ", attack.AttackingDice) + " against " + string.Join(" ", attack.DefendingDice) : "")
					+ ", losses " + attack.AttackingLosses + " and " + attack.DefendingLosses + (attack.ConqueredNation ? ", conquered" : ""));
			}
		}
		// Destroyed attacks compare equal to null under Unity's equality and are dropped so the
		// set does not keep them.
		attacks.RemoveWhere(a => a == null);
	}

	static Game CurrentGame()
	{
		Game game = Game.Instance;
		// A game without players yet counts as no game, so Settle, Show and Player arguments treat
		// it as absent.
		return game != null && game.Players != null && game.Players.Count > 0 ? game : null;
	}

	static Player ActivePlayer()
	{
		Game game = CurrentGame();
		return game == null ? null : game.GetActivePlayer();
	}

	void Touch(string which, bool hold)
	{
		// The nation is looked up first, so an unknown nation is refused even when there is no
		// map.
		Nation nation = FindNation(which);
		GameInputViewController input = UnityEngine.Object.FindObjectOfType(typeof(GameInputViewController)) as GameInputViewController;
		if (input == null) {
			throw new Refusal("no map to touch");
		}
		Collider box = nation.GetComponent<Collider>();
		// Presses at the screen point of the nation's position plus its collider's centre, or its
		// bare position when it has no collider; tap releases in the same frame, while hold runs
		// 1.2 s of frames between press and release.
		UICamera.currentTouch.pos = Scenes.WorldToScreen(input.camera2d, nation.transform.position + (box != null ? box.center : Vector3.zero));
		input.gameObject.SendMessage("OnPress", true);
		if (hold) {
			Run(1.2f);
		}
		input.gameObject.SendMessage("OnPress", false);
	}

	static Nation FindNation(string which)
	{
		Nation[] nations = UnityEngine.Object.FindObjectsOfType(typeof(Nation)) as Nation[];
		int id;
		// An argument that parses as an integer matches nationId only, anything else matches the
		// name case-insensitively; the first match wins, e.g. "tap 7" picks nationId 7.
		bool byId = int.TryParse(which, out id);
		foreach (Nation nation in nations) {
			if (byId ? nation.nationId == id : string.Equals(nation.name, which, StringComparison.OrdinalIgnoreCase)) {
				return nation;
			}
		}
		throw new Refusal("no nation " + which);
	}

	void Call(string rest)
	{
		List<string> args = Tokens(rest);
		if (args.Count == 0) {
			throw new Refusal("call Type.Method [args]");
		}
		// Split at the last dot, so "Ns.Type.Method" gives type "Ns.Type" and method "Method".
		int dot = args[0].LastIndexOf('.');
		if (dot < 0) {
			throw new Refusal("call Type.Method [args]");
		}
		Type type = FindType(args[0].Substring(0, dot));
		string name = args[0].Substring(dot + 1);
		args.RemoveAt(0);
		for (Type t = type; t != null; t = t.BaseType) {
			foreach (MethodInfo method in t.GetMethods(Members)) {
				ParameterInfo[] parameters = method.GetParameters();
				// Takes the first method, searching the named type and then its bases, with that
				// name whose parameter count is at least the number of arguments and whose first
				// parameter beyond them is optional; a conversion error is not retried with
				// another overload.
				if (method.Name != name || parameters.Length < args.Count || (parameters.Length > args.Count && !parameters[args.Count].IsOptional)) {
					continue;
				}
				object[] values = new object[parameters.Length];
				for (int i = 0; i < values.Length; i++) {
					// Missing trailing arguments take their defaults: for Foo(int a, bool b =
					// false), "call T.Foo 3" passes 3 and false.
					values[i] = i < args.Count ? Convert(args[i], parameters[i].ParameterType) : parameters[i].DefaultValue;
				}
				// An instance method runs on the first scene object of the named type, even when
				// it is declared on a base type.
				object target = method.IsStatic ? null : Find(type);
				object result = method.Invoke(target, values);
				// Returned coroutines are started on the target so their steps run in the
				// following frames; a static method's enumerator has no target and is not started.
				if (result is IEnumerator && target is MonoBehaviour) {
					((MonoBehaviour)target).StartCoroutine((IEnumerator)result);
				}
				if (method.ReturnType != typeof(void) && !(result is IEnumerator)) {
					output.WriteLine("= " + Describe(result));
				}
				return;
			}
		}
		throw new Refusal("no method " + type.Name + "." + name + " taking " + args.Count + " argument(s)");
	}

	void Click(string text)
	{
		GameObject byName = null;
		GameObject byLabel = null;
		// Only active objects with a UIButtonMessage count; a match by name wins over a match by
		// label, and among several matches of one kind the last one seen is used.
		foreach (GameObject go in Engine.SceneObjects()) {
			if (!go.activeInHierarchy || !Clickable(go)) {
				continue;
			}
			// Spaces and case are ignored, so "click Play Online" matches an object named
			// "PlayOnline".
			if (string.Equals(go.name.Replace(" ", ""), text.Replace(" ", ""), StringComparison.OrdinalIgnoreCase)) {
				byName = go;
			} else if (ShowsText(go.transform, text)) {
				byLabel = go;
			}
		}
		GameObject button = byName != null ? byName : byLabel;
		if (button == null) {
			throw new Refusal("nothing to click shows " + text);
		}
		UIImageButton image = button.GetComponent<UIImageButton>();
		if (image != null && !image.isEnabled) {
			throw new Refusal(button.name + " is disabled");
		}
		button.SendMessage("OnClick");
	}

	static bool Clickable(GameObject go)
	{
		return go.GetComponent<UIButtonMessage>() != null;
	}

	/// <summary>
	/// Depth-first through the object and its descendants, skipping inactive subtrees; a label
	/// matches when its trimmed text equals the argument, ignoring case.
	/// </summary>
	static bool ShowsText(Transform t, string text)
	{
		if (!t.gameObject.activeInHierarchy) {
			return false;
		}
		UILabel label = t.GetComponent<UILabel>();
		if (label != null && string.Equals(label.text.Trim(), text, StringComparison.OrdinalIgnoreCase)) {
			return true;
		}
		for (int i = 0; i < t.childCount; i++) {
			if (ShowsText(t.GetChild(i), text)) {
				return true;
			}
		}
		return false;
	}

	void TypeText(string rest)
	{
		int space = rest.IndexOf(' ');
		// The first word is a Type.field path and the rest, inner spaces kept, is the text; with
		// no space the text is empty.
		string text = space < 0 ? "" : rest.Substring(space + 1);
		UIInput input = Field(space < 0 ? rest : rest.Substring(0, space)) as UIInput;
		if (input == null) {
			throw new Refusal("not a UIInput: " + rest);
		}
		if (!input.enabled || !input.gameObject.activeInHierarchy) {
			throw new Refusal(input.name + " is disabled");
		}
		input.text = text;
		// Submit runs after the text is set, as if the user had confirmed the input.
		input.Submit();
	}

	void Set(string rest)
	{
		int space = rest.IndexOf(' ');
		if (space < 0) {
			throw new Refusal("set Type.field VALUE");
		}
		string path = rest.Substring(0, space);
		string value = rest.Substring(space + 1).Trim();
		// The value is converted to the widget's own type: float for a slider, bool for a checkbox
		// (true, 1, on or yes, anything else false), int for a segmented button's index.
		object widget = Field(path);
		if (widget is UISlider) {
			((UISlider)widget).sliderValue = (float)Convert(value, typeof(float));
		} else if (widget is UICheckbox) {
			((UICheckbox)widget).isChecked = (bool)Convert(value, typeof(bool));
		} else if (widget is UISegmentedButton) {
			((UISegmentedButton)widget).SelectedSegmentIdx = (int)Convert(value, typeof(int));
		} else {
			throw new Refusal("not a slider, checkbox or segmented button: " + path);
		}
	}

	// "Type.field" or "Type.field[i]" of the scene's object of that type.
	static object Field(string path)
	{
		int index = -1;
		int bracket = path.IndexOf('[');
		if (bracket >= 0) {
			// "Menu.buttons[2]" gives index 2 and path "Menu.buttons"; the list element is
			// returned instead of the field.
			index = int.Parse(path.Substring(bracket + 1).TrimEnd(']'));
			path = path.Substring(0, bracket);
		}
		int dot = path.LastIndexOf('.');
		if (dot < 0) {
			throw new Refusal("Type.field expected: " + path);
		}
		Type type = FindType(path.Substring(0, dot));
		string name = path.Substring(dot + 1);
		for (Type t = type; t != null; t = t.BaseType) {
			FieldInfo field = t.GetField(name, Members);
			if (field != null) {
				// Instance fields are read from the first scene object of the named type; the
				// search climbs base types until a field with that name is found.
				object value = field.GetValue(field.IsStatic ? null : Find(type));
				if (index < 0) {
					return value;
				}
				IList list = value as IList;
				if (list == null || index >= list.Count) {
					throw new Refusal("no element " + index + " in " + path);
				}
				return list[index];
			}
		}
		throw new Refusal("no field " + path);
	}

	static Type FindType(string name)
	{
		foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) {
			foreach (Type type in assembly.GetTypes()) {
				// A full name matches any type, a short name only a top-level type; the first
				// match across the loaded assemblies wins.
				if (type.FullName == name || (type.Name == name && !type.IsNested)) {
					return type;
				}
			}
		}
		throw new Refusal("no type " + name);
	}

	static UnityEngine.Object Find(Type type)
	{
		UnityEngine.Object found = UnityEngine.Object.FindObjectOfType(type);
		if (found == null) {
			throw new Refusal("no " + type.Name + " in the scene");
		}
		return found;
	}

	/// <summary>
	/// Only these argument types can be passed: strings as they are, loose booleans, enum names
	/// ignoring case, primitives in the invariant culture (e.g. "1.5"), nations by id or name,
	/// players by name ignoring case, and scene objects by exact name; any other type is refused.
	/// </summary>
	static object Convert(string text, Type type)
	{
		if (type == typeof(string)) {
			return text;
		}
		if (type == typeof(bool)) {
			string t = text.ToLowerInvariant();
			return t == "true" || t == "1" || t == "on" || t == "yes";
		}
		if (type.IsEnum) {
			return Enum.Parse(type, text, true);
		}
		if (type.IsPrimitive) {
			return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
		}
		if (type == typeof(Nation)) {
			return FindNation(text);
		}
		if (type == typeof(Player)) {
			Game game = CurrentGame();
			if (game != null) {
				foreach (Player player in game.Players) {
					if (string.Equals(player.playerName, text, StringComparison.OrdinalIgnoreCase)) {
						return player;
					}
				}
			}
			throw new Refusal("no player " + text);
		}
		if (type == typeof(GameObject)) {
			foreach (GameObject go in Engine.SceneObjects()) {
				if (go.name == text) {
					return go;
				}
			}
			throw new Refusal("no object " + text);
		}
		throw new Refusal("cannot pass " + text + " as " + type.Name);
	}

	static List<string> Tokens(string text)
	{
		List<string> tokens = new List<string>();
		StringBuilder token = null;
		bool quoted = false;
		foreach (char c in text) {
			// Quotes toggle quoting, are dropped, and start a token, so a "b c" "" gives the
			// tokens a, b c and an empty one.
			if (c == '"') {
				quoted = !quoted;
				if (token == null) token = new StringBuilder();
			} else if (char.IsWhiteSpace(c) && !quoted) {
				if (token != null) tokens.Add(token.ToString());
				token = null;
			} else {
				if (token == null) token = new StringBuilder();
				token.Append(c);
			}
		}
		if (token != null) tokens.Add(token.ToString());
		return tokens;
	}

	static string Describe(object value)
	{
		if (value == null) {
			return "null";
		}
		// Unity objects print as their names, null as "null", other values in the invariant
		// culture.
		UnityEngine.Object unityObject = value as UnityEngine.Object;
		if (unityObject != null) {
			return unityObject.name;
		}
		return System.Convert.ToString(value, CultureInfo.InvariantCulture);
	}

	void Show()
	{
		output.WriteLine("scene " + Application.loadedLevelName);
		Game game = CurrentGame();
		if (game == null) {
			return;
		}
		Player active = game.GetActivePlayer();
		output.WriteLine("round " + game.RoundType + " " + game.RoundNumber + ", " + game.GameType + ", active " + active.playerName + (game.Finished ? ", finished, winner " + (game.winner != null ? game.winner.playerName : "none") : ""));
		foreach (Nation nation in game.map.nations) {
			string centre = "";
			foreach (Player player in game.Players) {
				if (player.CommandCenterLocation == nation) {
					centre += " [command centre of " + player.playerName + "]";
				}
			}
			output.WriteLine("nation " + nation.nationId + " " + nation.name + ": " + (nation.Owner != null ? nation.Owner.playerName : "-") + ", " + nation.Troops + centre);
		}
		foreach (Player player in game.Players) {
			CPUPlayerController cpu = player.GetComponent<CPUPlayerController>();
			// CPU players are labelled by their controller class name without
			// "CPUPlayerController", e.g. EasyCPUPlayerController prints "CPU Easy".
			string type = cpu == null ? "Human" : "CPU " + cpu.GetType().Name.Replace("CPUPlayerController", "");
			List<string> cards = new List<string>();
			foreach (Card card in player.Cards) {
				cards.Add(card.CardType.ToString());
			}
			// A player who has lost shows the reason; the others show their phase and, only when
			// above zero, their reinforcements.
			string state = player.Lost ? "lost " + player.LostReason : player.PlayerPhase + (player.Reinforcements > 0 ? ", reinforcements " + player.Reinforcements : "");
			output.WriteLine("player " + player.playerName + " (" + type + "): nations " + player.NationsOwned.Count + ", troops " + player.GetTotalNumberOfTroops() + ", cards [" + string.Join(", ", cards) + "], " + state);
		}
	}

	void Pause()
	{
		foreach (GameObject go in Engine.SceneObjects()) {
			// Sends OnApplicationPause(true) to every scene object, as Unity does when the
			// application is paused.
			go.SendMessage("OnApplicationPause", true);
		}
	}
}
