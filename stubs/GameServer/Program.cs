// Stand-in for the game's online server: sign-in and registration over HTTP; lobby, match relay and chat over a websocket.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Channels;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

public static class Program
{
	const int TurnSeconds = 120;
	const int LostReasonDisconnect = 4;

	class User
	{
		public int id;
		public string name, password, email, gpgsEmail;
		public List<Session> sessions = new List<Session>();
		public Room room;
	}

	class Room
	{
		public int id, lastActionId;
		public JsonObject state;
		public List<User> users;
		public bool over;
	}

	class Session
	{
		public User user;
		public WebSocket socket;
		public Channel<string> outbox = Channel.CreateUnbounded<string>();

		public void Send(JsonObject message) { outbox.Writer.TryWrite(message.ToJsonString()); }
	}

	static readonly object gate = new object();
	static readonly List<User> users = new List<User>();
	static readonly Dictionary<string, User> tokens = new Dictionary<string, User>();
	static readonly List<User> waiting = new List<User>();
	static JsonObject template;
	static int playerCount, nextRoomId = 1;

	public static int Main(string[] args)
	{
		int port = 8080;
		string match = Path.Combine(AppContext.BaseDirectory, "classic-2p.json");
		for (int i = 0; i < args.Length; i += 2) {
			string value = i + 1 < args.Length ? args[i + 1] : null;
			if (args[i] == "--port" && value != null) {
				port = int.Parse(value);
			} else if (args[i] == "--match" && value != null) {
				match = value;
			} else if (args[i] == "--user" && value != null && value.Contains(':')) {
				string[] pair = value.Split(':', 2);
				AddUser(pair[0], pair[1], null, null);
			} else {
				Console.Error.WriteLine("usage: GameServer [--port N] [--match FILE] [--user name:password]...");
				return 2;
			}
		}
		template = JsonNode.Parse(File.ReadAllText(match)).AsObject();
		playerCount = template["players"].AsArray().Count;

		WebApplicationBuilder builder = WebApplication.CreateBuilder();
		builder.Logging.ClearProviders();
		builder.WebHost.UseUrls("http://127.0.0.1:" + port);
		WebApplication app = builder.Build();
		app.UseWebSockets();
		app.MapPost("/authenticate", Authenticate);
		app.MapPost("/registerWithEmail", Register);
		app.MapPost("/authenticateGPGS", AuthenticateGPGS);
		app.Map("/websocket", Connect);
		app.Start();
		string address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
		Console.WriteLine("GameServer listening on " + address + ", match " + match + " for " + playerCount + " players");
		app.WaitForShutdown();
		return 0;
	}

	static User AddUser(string name, string password, string email, string gpgsEmail)
	{
		User user = new User { id = users.Count + 1, name = name, password = password, email = email, gpgsEmail = gpgsEmail };
		users.Add(user);
		return user;
	}

	static async Task Authenticate(HttpContext context)
	{
		IFormCollection form = await context.Request.ReadFormAsync();
		string username = form["username"], password = form["password"];
		User user;
		lock (gate) {
			user = users.Find(u => string.Equals(u.name, username, StringComparison.OrdinalIgnoreCase) && u.password != null && u.password == password);
		}
		if (user == null) {
			context.Response.StatusCode = 401;
			await context.Response.WriteAsync("InvalidUP");
			return;
		}
		await SignIn(context, user);
	}

	static async Task AuthenticateGPGS(HttpContext context)
	{
		IFormCollection form = await context.Request.ReadFormAsync();
		string gpgsEmail = form["gpgsEmail"], alias = form["alias"];
		if (string.IsNullOrEmpty(gpgsEmail) || string.IsNullOrEmpty(alias)) {
			context.Response.StatusCode = 400;
			return;
		}
		User user;
		lock (gate) {
			user = users.Find(u => u.gpgsEmail == gpgsEmail) ?? AddUser(alias, null, null, gpgsEmail);
		}
		await SignIn(context, user);
	}

	static Task SignIn(HttpContext context, User user)
	{
		string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
		lock (gate) {
			tokens[token] = user;
		}
		Console.WriteLine(user.name + " signed in (userId " + user.id + ")");
		context.Response.Cookies.Append("session", token);
		return context.Response.WriteAsync(new JsonObject { ["userId"] = user.id, ["alias"] = user.name }.ToJsonString());
	}

	static async Task Register(HttpContext context)
	{
		IFormCollection form = await context.Request.ReadFormAsync();
		string username = form["username"], email = form["email"], error = null;
		lock (gate) {
			if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(email)) {
				error = "ErrorRegistering";
			} else if (users.Exists(u => string.Equals(u.name, username, StringComparison.OrdinalIgnoreCase))) {
				error = "UsernameInUse";
			} else if (users.Exists(u => string.Equals(u.email, email, StringComparison.OrdinalIgnoreCase))) {
				error = "EmailInUse";
			} else {
				string password = Convert.ToHexString(RandomNumberGenerator.GetBytes(4)).ToLowerInvariant();
				AddUser(username, password, email, null);
				Console.WriteLine("Mail to " + email + ": Welcome to Blood & Honor, " + username + "! Your password is " + password);
			}
		}
		context.Response.StatusCode = error == null ? 200 : 400;
		await context.Response.WriteAsync(error ?? "OK");
	}

	static async Task Connect(HttpContext context)
	{
		User user = null;
		string token = context.Request.Cookies["session"];
		lock (gate) {
			if (token != null) tokens.TryGetValue(token, out user);
		}
		if (!context.WebSockets.IsWebSocketRequest || user == null) {
			context.Response.StatusCode = user == null ? 401 : 400;
			return;
		}
		Session session = new Session { user = user, socket = await context.WebSockets.AcceptWebSocketAsync() };
		lock (gate) {
			user.sessions.Add(session);
			session.Send(Message("Connected"));
		}
		Task writer = Write(session);
		try {
			byte[] buffer = new byte[8192];
			MemoryStream text = new MemoryStream();
			while (true) {
				WebSocketReceiveResult result = await session.socket.ReceiveAsync(buffer, context.RequestAborted);
				if (result.MessageType == WebSocketMessageType.Close) break;
				text.Write(buffer, 0, result.Count);
				if (!result.EndOfMessage) continue;
				JsonObject message = null;
				try {
					message = JsonNode.Parse(text.ToArray()) as JsonObject;
				} catch (JsonException) {
				}
				text.SetLength(0);
				if (message != null) {
					lock (gate) Handle(session, message);
				}
			}
		} catch (Exception e) when (e is WebSocketException || e is OperationCanceledException) {
		}
		lock (gate) {
			user.sessions.Remove(session);
			if (user.sessions.Count == 0) waiting.Remove(user);
		}
		session.outbox.Writer.TryComplete();
		await writer;
	}

	static async Task Write(Session session)
	{
		try {
			await foreach (string text in session.outbox.Reader.ReadAllAsync()) {
				await session.socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, default);
			}
			if (session.socket.State == WebSocketState.Open || session.socket.State == WebSocketState.CloseReceived) {
				await session.socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, default);
			}
		} catch (WebSocketException) {
		}
	}

	static JsonObject Message(string command)
	{
		return new JsonObject { ["Command"] = command };
	}

	static double Number(JsonNode node)
	{
		return node == null ? 0 : double.Parse(node.ToJsonString().Trim('"'), CultureInfo.InvariantCulture);
	}

	static void Deliver(User user, JsonObject message)
	{
		if (user.sessions.Count > 0) user.sessions[user.sessions.Count - 1].Send(message);
	}

	static void Relay(Room room, User from, JsonObject message, long to)
	{
		foreach (User user in room.users) {
			if (user != from && (to == 0 || user.id == to)) Deliver(user, message);
		}
	}

	static JsonObject TimerTick()
	{
		return new JsonObject { ["Command"] = "TimerTick", ["Seconds"] = TurnSeconds };
	}

	static void Handle(Session session, JsonObject message)
	{
		User user = session.user;
		string command = message["Command"]?.GetValueKind() == JsonValueKind.String ? (string)message["Command"] : null;
		if (!user.sessions.Contains(session) || command == null) return;
		if (command != "Ping") Console.WriteLine(user.name + ": " + command);
		Room room = user.room;
		switch (command) {
		case "CloseOtherSession":
			foreach (Session old in user.sessions.Where(s => s != session).ToList()) {
				old.Send(Message("ForceKick"));
				old.outbox.Writer.TryComplete();
				user.sessions.Remove(old);
			}
			session.Send(Message("CanJoinLobby"));
			break;
		case "JoinLobby":
			session.Send(Message("JoinedLobby"));
			break;
		case "FindMatch":
			Leave(user, LostReasonDisconnect);
			if (!waiting.Contains(user)) waiting.Add(user);
			if (waiting.Count >= playerCount) {
				StartMatch(waiting.GetRange(0, playerCount));
				waiting.RemoveRange(0, playerCount);
			}
			break;
		case "GameMessage":
			if (room == null || room.over) break;
			if (message["ActionId"] != null) room.lastActionId = (int)Number(message["ActionId"]) + 1;
			Relay(room, user, message, 0);
			if ((string)message["MessageType"] == "EndTurn") {
				foreach (User player in room.users) Deliver(player, TimerTick());
			}
			break;
		case "ChatMessage":
			if (room != null) Relay(room, user, message, (long)Number(message["To"]));
			break;
		case "Ping":
			session.Send(new JsonObject { ["Command"] = "Pong", ["RoomId"] = message["RoomId"]?.DeepClone() });
			break;
		case "Resynch":
			if (room == null || room.over) {
				session.Send(Message("MatchClosed"));
			} else {
				room.state["lastActionId"] = room.lastActionId;
				session.Send(new JsonObject { ["Command"] = "Resynch", ["Game"] = room.state.DeepClone() });
			}
			break;
		case "LeaveRoom":
			Leave(user, LostReasonDisconnect);
			break;
		}
	}

	// The match's state is the match file's with the joined users; the server keeps its lastActionId and who lost, not the moves.
	static void StartMatch(List<User> players)
	{
		Room room = new Room { id = nextRoomId++, state = template.DeepClone().AsObject(), users = new List<User>(players) };
		room.state["matchId"] = room.id;
		room.lastActionId = (int)Number(room.state["lastActionId"]);
		JsonArray statePlayers = room.state["players"].AsArray();
		for (int i = 0; i < players.Count; i++) {
			statePlayers[i]["userId"] = players[i].id;
			statePlayers[i]["name"] = players[i].name;
			players[i].room = room;
		}
		Console.WriteLine("match " + room.id + " started: " + string.Join(", ", players.Select(p => p.name)));
		JsonObject started = new JsonObject { ["Command"] = "MatchStarted", ["Game"] = room.state.DeepClone() };
		foreach (User player in players) {
			Deliver(player, started);
			Deliver(player, TimerTick());
		}
	}

	static void Leave(User user, int reason)
	{
		Room room = user.room;
		user.room = null;
		if (room == null) return;
		room.users.Remove(user);
		if (room.over) return;
		List<JsonNode> players = room.state["players"].AsArray().ToList();
		JsonNode loser = players.First(p => (int)Number(p["userId"]) == user.id);
		loser["lost"] = true;
		loser["lostReason"] = reason;
		room.state["lastPlayerThatLost"] = user.id;
		JsonObject lost = new JsonObject { ["Command"] = "PlayerLost", ["Player"] = user.id.ToString(), ["Reason"] = reason };
		foreach (User other in room.users) Deliver(other, lost);
		List<JsonNode> alive = players.Where(p => !(bool)p["lost"]).ToList();
		if (alive.Count == 1) {
			room.over = true;
			room.state["finished"] = true;
			JsonObject gameOver = new JsonObject {
				["Command"] = "GameOver", ["Winner"] = ((int)Number(alive[0]["userId"])).ToString(),
				["Loser"] = (int)Number(loser["colorId"]), ["LoserReason"] = reason,
				["WinnerRankedPoints"] = 0, ["LoserRankedPoints"] = 0
			};
			foreach (User other in room.users) Deliver(other, gameOver);
			Console.WriteLine("match " + room.id + " over");
		}
	}
}
