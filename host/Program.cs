// The start: plays Unity's part on the console (scenes, frames, typed commands, printed UI).
using System;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		string scene = "Loading";
		int seed = -1;
		// Each flag takes the next argument as its value. Any other argument, or a flag with no
		// value after it, prints the usage line and exits with 2.
		for (int i = 0; i < args.Length; i++) {
			if (args[i] == "--seed" && i + 1 < args.Length) {
				seed = int.Parse(args[++i]);
			} else if (args[i] == "--scene" && i + 1 < args.Length) {
				scene = args[++i];
			} else {
				Console.Error.WriteLine("usage: Host [--seed N] [--scene NAME]");
				return 2;
			}
		}
		Engine.Reset();
		// A negative seed, such as the default -1, leaves Random.seed as Engine.Reset left it.
		if (seed >= 0) {
			UnityEngine.Random.seed = seed;
		}
		Scenes.Register();
		using (HostConsole console = new HostConsole(Console.Out)) {
			Scenes.Boot(scene);
			string line;
			// The loop ends at end of input or at a line that reads "quit" once surrounding spaces
			// are trimmed.
			while ((line = Console.ReadLine()) != null && line.Trim() != "quit") {
				console.Execute(line);
			}
		}
		return 0;
	}
}
