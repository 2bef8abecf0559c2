/*
 * Tests online play end to end: the server assembly runs as a child process on a port the system
 * picks, and its URL, read from its log, goes into PlayerPrefs before the menu signs in. Child
 * output reaches lock-guarded StringBuilders from reader threads, so reads go through Text; Poll
 * waits on the wall clock, while Until and Await run engine frames. Meet or MeetRaw must complete
 * before a test touches Game.Instance, and AssertSameGame then compares both hosts' show dumps.
 * Dispose kills the child processes before the base teardown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Xunit;

// Online play against the server stand-in (started here on a free loopback port). Player "a" is this test's host;
// player "b" is a second host process fed with console lines, or (where b only has to be there) a raw websocket client.
public class OnlineTests : SceneTest
{
	/// <summary>
	/// For a test assembly in &lt;dir&gt;/tests/bin/Debug/net10.0/, root is &lt;dir&gt; and
	/// serverDir is &lt;dir&gt;/stubs/GameServer/bin/Debug/net10.0: the configuration folder name
	/// comes from the test build's own path.
	/// </summary>
	static readonly string root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", ".."));
	static readonly string serverDir = Path.Combine(root, "stubs", "GameServer", "bin", Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd('/', '\\'))), "net10.0");
	/// <summary>
	/// These are appended from the processes' reader threads, so every access locks the builder, as
	/// Text does.
	/// </summary>
	readonly StringBuilder serverLog = new StringBuilder(), remoteLog = new StringBuilder(), remoteErrors = new StringBuilder();
	Process server, remote;
	string url;

	/// <summary>
	/// The second host is killed before the server; Kill(true) takes the whole process tree, and
	/// WaitForExit lets it end before the base teardown.
	/// </summary>
	public override void Dispose()
	{
		foreach (Process p in new[] { remote, server }) {
			if (p != null && !p.HasExited) {
				p.Kill(true);
				p.WaitForExit();
			}
		}
		base.Dispose();
	}

	Process Start(string dll, string args, StringBuilder log, StringBuilder errors)
	{
		// Runs the assembly with the dotnet host, using DOTNET_HOST_PATH when it is set; all three
		// streams are redirected so Tell can write and the logs can read.
		ProcessStartInfo info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet", "\"" + dll + "\" " + args) {
			RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false
		};
		// Each assembly gets its own data directory under the test's data path, named after the
		// assembly.
		info.Environment["BH_DATA_PATH"] = Directory.CreateDirectory(Path.Combine(dataPath, Path.GetFileNameWithoutExtension(dll))).FullName;
		Process p = Process.Start(info);
		p.OutputDataReceived += (s, e) => { lock (log) log.Append(e.Data).Append('\n'); };
		p.ErrorDataReceived += (s, e) => { lock (errors) errors.Append(e.Data).Append('\n'); };
		p.BeginOutputReadLine();
		p.BeginErrorReadLine();
		return p;
	}

	static string Text(StringBuilder log)
	{
		lock (log) return log.ToString();
	}

	/// <summary>
	/// Waits on the wall clock, not the engine: up to 100 checks 100 ms apart, about 10 s; the
	/// final check's result is returned for the caller to assert.
	/// </summary>
	static bool Poll(Func<bool> done)
	{
		for (int i = 0; i < 100 && !done(); i++) Thread.Sleep(100);
		return done();
	}

	void StartServer(string match = "")
	{
		// Port 0 lets the system choose; users a and b share the password pw, and a match argument
		// arrives with its leading space.
		server = Start(Path.Combine(serverDir, "GameServer.dll"), "--port 0 --user a:pw --user b:pw" + match, serverLog, new StringBuilder());
		Assert.True(Poll(() => Text(serverLog).Contains("listening on")));
		// The chosen port is read back from the listening line, and the local host is pointed at
		// it.
		url = Regex.Match(Text(serverLog), @"http://127\.0\.0\.1:\d+").Value;
		PlayerPrefs.SetString(Online.SERVER_URL_KEY, url);
	}

	// Runs frames (on the clock) until the condition holds, 10 s at most; returns what was printed.
	string Until(Func<bool> done, params string[] lines)
	{
		// The offset taken before running the lines keeps earlier output out of the result; each
		// check advances the engine 0.1 s, so the limit is 10 s of engine time.
		int start = output.GetStringBuilder().Length;
		Run(lines);
		for (int i = 0; i < 100 && !done(); i++) Run("wait 0.1");
		Assert.True(done());
		return output.ToString().Substring(start);
	}

	string Await(string text, params string[] lines)
	{
		int start = output.GetStringBuilder().Length;
		// Only text printed after this call counts, so an earlier match of the same words cannot
		// end the wait.
		return Until(() => output.ToString().Substring(start).Contains(text), lines);
	}

	void SignIn(string user)
	{
		Scenes.Boot("Menu");
		// Typing the password submits the sign-in; it is complete once the server logs this user's
		// FindMatch.
		Until(() => Text(serverLog).Contains(user + ": FindMatch"), "click Play Online", "type AuthenticateViewController.usernameField " + user, "type AuthenticateViewController.passwordField pw");
	}

	// a signs in here, b in a second host; they meet in a match where a moves first.
	void Meet(string match = "")
	{
		StartServer(match);
		remote = Start(Path.Combine(AppContext.BaseDirectory, "Host.dll"), "", remoteLog, remoteErrors);
		SignIn("a");
		Tell("call PlayerPrefs.SetString ServerURL " + url, "click Play Online", "type AuthenticateViewController.usernameField b", "type AuthenticateViewController.passwordField pw");
		// Each check also lets the second host run 0.1 s, so both clocks move while the local host
		// waits for its game.
		Until(() => {
			Tell("wait 0.1");
			return Game.Instance != null;
		});
	}

	// b as a raw websocket client: signs in over HTTP and asks for a match, as the game does.
	HTTP.WebSocket MeetRaw()
	{
		StartServer();
		SignIn("a");
		HTTP.WebSocket b = OtherDevice("b");
		b.Send("{\"Command\":\"FindMatch\"}");
		Until(() => Game.Instance != null);
		return b;
	}

	HTTP.WebSocket OtherDevice(string user)
	{
		using (HttpClient http = new HttpClient()) {
			HttpResponseMessage response = http.PostAsync(url + "/authenticate", new FormUrlEncodedContent(new Dictionary<string, string> { { "username", user }, { "password", "pw" } })).Result;
			HTTP.WebSocket socket = new HTTP.WebSocket();
			socket.Connect("ws" + url.Substring(4) + "/websocket", response.Headers.GetValues("Set-Cookie").First().Split(';')[0]);
			return socket;
		}
	}

	void Tell(params string[] lines)
	{
		foreach (string line in lines) remote.StandardInput.WriteLine(line);
		remote.StandardInput.Flush();
	}

	// Both hosts run until their "show" agrees (each one's moves have reached the other).
	void AssertSameGame()
	{
		string mine = "", theirs = null;
		// Repeats up to 30 times while the dumps differ, since moves still in transit make one
		// host lag the other.
		for (int i = 0; i < 30 && mine != theirs; i++) {
			// Only the second host's output after mark is searched; its dump starts at the scene
			// line and, in the Game scene, is complete once both player lines have arrived.
			int mark = Text(remoteLog).Length;
			Tell("wait 0.4", "show");
			Run("wait 0.4");
			mine = Run("show");
			Assert.True(Poll(() => {
				string text = Text(remoteLog).Substring(mark);
				theirs = text.Substring(Math.Max(0, text.IndexOf("scene ")));
				return theirs.StartsWith("scene ") && (!theirs.StartsWith("scene Game") || Regex.Matches(theirs, "^player ", RegexOptions.Multiline).Count == 2);
			}));
		}
		Assert.Equal(mine, theirs);
	}

	static void Signal(Process p, string signal)
	{
		// Sends a POSIX signal through the kill command: STOP freezes the server with its sockets
		// open, and CONT resumes it.
		Process.Start("kill", "-" + signal + " " + p.Id).WaitForExit();
	}

	[Fact]
	public void RegisterChecksItsFieldsAndShowsTheServersAnswer()
	{
		StartServer();
		Scenes.Boot("Menu");
		Run("click Play Online", "click Register");
		Assert.Contains("Register Status: Type your username", Run("click Create Account"));
		Assert.Contains("Register Status: Type your e-mail", Run("type RegisterViewController.usernameField new"));
		// A 256-character e-mail and a 31-character username are refused on the client.
		Assert.Contains("E-mail too long", Run("type RegisterViewController.emailField " + new string('e', 256)));
		Assert.Contains("Username too long", Run("type RegisterViewController.usernameField " + new string('n', 31)));
		Run("type RegisterViewController.usernameField new");
		// A fresh username and e-mail complete the registration, and the server logs a mail to
		// that address.
		Await("Alert: Registration complete | Your password has been sent to your e-mail.", "type RegisterViewController.emailField new@example.com");
		Assert.Contains("Mail to new@example.com", Text(serverLog));
		Run("click OK");
		Assert.False(Find<RegisterViewController>().panel.gameObject.activeSelf);
		Assert.True(Find<AuthenticateViewController>().panel.gameObject.activeSelf);
		// A, differing from the existing a only in case, is refused as taken.
		Await("Alert: This username is already taken.", "click Register", "type RegisterViewController.usernameField A");
		// A new username with the e-mail already used is refused for the e-mail.
		Await("Alert: This e-mail is already registered.", "click OK", "type RegisterViewController.usernameField other");
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void SignInKeepsTheLoginAndJoinsTheLobby()
	{
		StartServer();
		Scenes.Boot("Menu");
		Run("click Play Online");
		Assert.Contains("Sign In Status: Type your username", Run("click Sign In"));
		Assert.Contains("Sign In Status: Type your password", Run("type AuthenticateViewController.usernameField a"));
		Assert.Contains("Password too long", Run("type AuthenticateViewController.passwordField " + new string('p', 31)));
		Assert.Contains("Username too long", Run("type AuthenticateViewController.usernameField " + new string('a', 31)));
		Run("type AuthenticateViewController.usernameField a");
		Await("Sign In Status: Invalid username or password", "type AuthenticateViewController.passwordField wrong");
		Assert.Equal("", PlayerPrefs.GetString("COOKIE", ""));
		Until(() => Application.loadedLevelName == "OnlineLobby", "type AuthenticateViewController.passwordField pw");
		Assert.StartsWith("session=", PlayerPrefs.GetString("COOKIE"));
		Assert.Equal("a", PlayerPrefs.GetString("Username"));
		Assert.Equal("", PlayerPrefs.GetString("Password")); // the password is not kept
		// a is the first user, so its id is 1.
		Assert.Equal(1, Online.localUserId);
		Until(() => Text(serverLog).Contains("a: FindMatch"));
		Assert.Matches("a signed in.*\na: CloseOtherSession\na: JoinLobby\na: FindMatch", Text(serverLog));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void SignInWithGooglePlayGamesJoinsTheLobby()
	{
		StartServer();
		Scenes.Boot("Menu");
		// An empty alias fails and leaves the sign-in panel up with the failure message; a named
		// one signs in as the third user.
		Until(() => Find<AuthenticateViewController>().panel.gameObject.activeSelf, "call AuthenticateViewController.SendAuthWithGPGS gee@example.com \"\"");
		Assert.Equal("Sign-in failed. Please try again.", Find<AuthenticateViewController>().statusLabel.text);
		Until(() => Application.loadedLevelName == "OnlineLobby", "call AuthenticateViewController.SendAuthWithGPGS gee@example.com Gee");
		Assert.Equal("Gee", Online.localUserAlias);
		Assert.Equal("gee@example.com", PlayerPrefs.GetString("GPGSEmail"));
		Assert.Contains("Gee signed in (userId 3)", Text(serverLog));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void TwoHostsPlayAMatchAndTheirMapsStayEqual()
	{
		// From the nation selection on: nations 40 and 41 are free.
		JsonObject match = JsonNode.Parse(File.ReadAllText(Path.Combine(serverDir, "classic-2p.json"))).AsObject();
		match["selectNations"] = true;
		match["withCommandCenter"] = true;
		match["roundType"] = (int)RoundType.SELECT_NATIONS_ROUND;
		// Dropping the entry at index 20 takes one nation from each player's list, and no
		// reinforcements are left to place.
		foreach (JsonNode player in match["players"].AsArray()) {
			player["nationsOwnedIds"].AsArray().RemoveAt(20);
			player["numberOfReinforcementsAvailable"] = 0;
		}
		match["map"]["nations"][40]["troops"] = 0;
		match["map"]["nations"][41]["troops"] = 0;
		string file = Path.Combine(dataPath, "match.json");
		File.WriteAllText(file, match.ToJsonString());
		Meet(" --match \"" + file + "\"");
		Until(() => output.ToString().Contains("Timer: 2:00"));
		AssertSameGame();
		Run("tap 40");
		AssertSameGame();
		Tell("tap 41");
		AssertSameGame();
		Assert.Equal(RoundType.COMMAND_CENTER_SELECTION_ROUND, Game.Instance.RoundType);
		Run("tap Alaska");
		AssertSameGame();
		Tell("tap 1");
		AssertSameGame();
		for (int i = 0; i < 10; i++) Run("tap 40");
		AssertSameGame();
		for (int i = 0; i < 10; i++) Tell("tap 41");
		AssertSameGame();
		for (int i = 0; i < 10; i++) Run("tap 40");
		Game game = Game.Instance;
		Player a = PlayerNamed(game, "a");
		Assert.Equal(RoundType.ATTACK_ROUND, game.RoundType);
		Assert.Equal(PlayerPhase.ATTACK, a.PlayerPhase);
		Nation guinea = game.map.GetNationWithId(39);
		Run("tap 40");
		// a attacks nation 39 from 40 until it is taken, at most 20 times, then moves troops,
		// fortifies 38 from 40 and ends the turn.
		for (int i = 0; i < 20 && guinea.Owner != a; i++) Run("tap 39");
		Run("tap 39", "tap 40", "click Fortify", "tap 40", "tap 38", "wait 1");
		string turnEnd = Await("Timer: 2:00", "click Done");
		Assert.Contains("Player Turn: b", turnEnd);
		Assert.Single(a.Cards);
		AssertSameGame();
		Tell("tap 41", "tap 41", "tap 41", "tap 41", "tap 41", "tap 41", "tap 41", "tap 41", "tap 41", "tap 41", "click Fortify", "click Done");
		AssertSameGame();
		Assert.Equal(PlayerPhase.REINFORCEMENTS, a.PlayerPhase);
		Assert.Equal(2, game.map.GetNationWithId(38).Troops);
		// Both hosts must print the same attack lines, dice and losses included, so the results
		// travel with the actions.
		string attacks = string.Join("\n", Regex.Matches(output.ToString(), "^attack .*$", RegexOptions.Multiline));
		Assert.Contains("conquered", attacks);
		Assert.Equal(attacks, string.Join("\n", Regex.Matches(Text(remoteLog), "^attack .*$", RegexOptions.Multiline)));
		Assert.Empty(Engine.errors);
		Assert.Equal("", Text(remoteErrors).Trim());
	}

	[Fact]
	public void AnOutOfStepActionAsksForResynchAndForceKickGoesToTheMenu()
	{
		HTTP.WebSocket b = MeetRaw();
		Game game = Game.Instance;
		game.map.nations[0].Troops = 9;
		// b's message says 5 actions were made; a has seen none.
		b.Send("{\"Command\":\"GameMessage\",\"MessageType\":\"PlaceTroop\",\"FromUserId\":\"2\",\"MatchId\":1,\"ActionData\":{\"NationId\":1,\"Troops\":1},\"ActionId\":5}");
		Until(() => ActionFactory.Instance.lastActionId == 6);
		Assert.Contains("a: Resynch", Text(serverLog));
		Assert.Equal(1, game.map.nations[0].Troops);
		Assert.Equal(1, game.map.nations[1].Troops);
		// A second session of user a closing other sessions kicks this host back to the menu.
		OtherDevice("a").Send("{\"Command\":\"CloseOtherSession\"}");
		Await("Alert: Connection lost: your account signed in on another device.");
		Until(() => Application.loadedLevelName == "Menu", "click OK");
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void UnansweredPingsMakeTheClientReconnectAndResynch()
	{
		MeetRaw();
		// Five pings in 15 s, each answered before the next.
		for (int i = 0; i < 5; i++) {
			Engine.Run(3);
			Thread.Sleep(100);
			Run("wait 0.1");
		}
		Assert.DoesNotContain("Reconnecting", output.ToString());
		Signal(server, "STOP");
		// With the server stopped, 13 s bring four unanswered pings and the first reconnect
		// attempt.
		Engine.Run(13); // four pings, none answered
		Assert.Contains("Alert: Connection lost. Reconnecting (attempt 1)...", output.ToString());
		// An edit that the resynch after reconnecting must undo.
		Game.Instance.map.nations[0].Troops = 9;
		Signal(server, "CONT");
		Until(() => !AlertViewController.Instance.alertPanel.gameObject.activeSelf);
		Assert.Contains("a: Resynch", Text(serverLog));
		Assert.Equal(1, Game.Instance.map.nations[0].Troops);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void QuittingLeavesTheRoomAndTheOtherPlayerWins()
	{
		Meet();
		// b quits from its menu; a is told that b left and wins, and the server closes the match
		// and returns b to the lobby.
		Tell("wait 1", "click Menu", "click Quit", "wait 1");
		Await("Alert: b has left the war." + Environment.NewLine + "Alert: Victory! b has left the war.");
		Assert.True(Poll(() => Text(serverLog).Contains("b: LeaveRoom\nmatch 1 over\nb: JoinLobby\nb: FindMatch")));
		Player b = PlayerNamed(Game.Instance, "b");
		Assert.True(b.Lost);
		Assert.Equal(LostReason.LOST_REASON_DISCONNECT, b.LostReason);
		string shown = Run("click OK");
		Assert.Contains("Player: a", shown);
		Assert.Contains("Player: b", shown);
		Until(() => Application.loadedLevelName == "OnlineLobby", "click Close Game Over");
		Assert.Contains("a: LeaveRoom\na: JoinLobby", Text(serverLog));
		Assert.Empty(Engine.errors);
		Assert.Equal("", Text(remoteErrors).Trim());
	}

	[Fact]
	public void ChatReachesAllOrTheSelectedPlayer()
	{
		Meet();
		// Clicking b selects it for a private message, and clicking it again returns to sending to
		// all.
		Run("click Chat", "type ChatViewController.sendMessageInput hello all", "click b", "type ChatViewController.sendMessageInput psst", "click b");
		Assert.Contains("Chat Messages: a: hello all | PM to b: psst |", Run("type ChatViewController.sendMessageInput bye all"));
		Tell("wait 1", "click Chat", "click a", "type ChatViewController.sendMessageInput hi a", "wait 0.5");
		Await("Chat Messages: a: hello all | PM to b: psst | a: bye all | PM from b: hi a |");
		// b's host shows the same messages from its side, with to and from swapped.
		Assert.True(Poll(() => Text(remoteLog).Contains("Chat Messages: a: hello all | PM from a: psst | a: bye all | PM to a: hi a |")));
		// A third click selects b again; braces in a message are shown as typed.
		Run("click b", "type ChatViewController.sendMessageInput {tag}", "click b");
		Assert.Contains("PM to b: {tag} | a: done |", Run("type ChatViewController.sendMessageInput done"));
		Assert.Empty(Engine.errors);
		Assert.Equal("", Text(remoteErrors).Trim());
	}
}
