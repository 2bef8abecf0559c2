// Each test starts from a cleared scene with its own PlayerPrefs/persistentDataPath folder, boots the host's scenes
// and drives them through the host's console, as a player does.
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class SceneTest : IDisposable
{
	protected readonly StringWriter output = new StringWriter();
	protected readonly HostConsole console;
	protected readonly string dataPath;

	protected SceneTest()
	{
		dataPath = Path.Combine(Path.GetTempPath(), "bh-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dataPath);
		Environment.SetEnvironmentVariable("BH_DATA_PATH", dataPath);
		Engine.Reset();
		// A fixed seed makes random outcomes repeat from run to run.
		UnityEngine.Random.seed = 1;
		Scenes.Register();
		console = new HostConsole(output);
	}

	public virtual void Dispose()
	{
		console.Dispose();
		Engine.Reset();
		Directory.Delete(dataPath, true);
	}

	// Runs console lines; returns what they printed.
	protected string Run(params string[] lines)
	{
		// The writer keeps everything printed since the test began, so only the text after this
		// offset belongs to these lines.
		int start = output.GetStringBuilder().Length;
		foreach (string line in lines) {
			console.Execute(line);
		}
		return output.ToString().Substring(start);
	}

	protected static T Find<T>() where T : UnityEngine.Object
	{
		return UnityEngine.Object.FindObjectOfType(typeof(T)) as T;
	}

	// An offline game loaded as CreateOfflineGameViewController.LoadGame hands it over (seats: PlayerType per seat).
	protected Game OfflineGame(GameType gameType, bool selectNations, bool withCommandCenter, int difficulty, params PlayerType[] seats)
	{
		Scenes.Boot("Menu");
		ArrayList types = new ArrayList();
		ArrayList names = new ArrayList();
		for (int i = 0; i < seats.Length; i++) {
			types.Add((int)seats[i]);
			names.Add("P" + i);
		}
		Hashtable ht = new Hashtable();
		ht["Offline"] = true;
		ht["PlayerTypes"] = types;
		ht["PlayerNames"] = names;
		ht["GameType"] = gameType;
		ht["SelectNations"] = selectNations;
		ht["WithCommandCenter"] = withCommandCenter;
		ht["InitialTroopCount"] = 1;
		ht["MaxDefendingDice"] = 2;
		ht["Map"] = 0;
		ht["Difficulty"] = difficulty;
		GameObject data = new GameObject("Data");
		data.AddComponent<Data>().ht = ht;
		Application.LoadLevel("Game");
		// LoadLevel takes effect at the end of a frame, so one frame runs before Game.Instance is
		// read.
		Engine.Frame();
		return Game.Instance;
	}

	protected static Nation N(Game game, string name)
	{
		// Null when no nation has that name.
		return System.Array.Find(game.map.nations, n => n.name == name);
	}

	// Hands the nation over to the player with that many troops.
	protected static void Own(Player player, Nation nation, int troops)
	{
		// Drops the nation from its previous owner first, so it never sits in two players'
		// NationsOwned lists.
		if (nation.Owner != null) nation.Owner.NationsOwned.Remove(nation);
		nation.Owner = player;
		player.NationsOwned.Add(nation);
		nation.Troops = troops;
	}

	protected static Player PlayerNamed(Game game, string name)
	{
		// Null when no player has that name.
		return game.Players.Find(p => p.playerName == name);
	}
}
