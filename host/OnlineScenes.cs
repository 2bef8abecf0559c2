// The "OnlineLobby" scene: the lobby that asks the server for a match.
using UnityEngine;

public static partial class Scenes
{
	static void OnlineLobby()
	{
		Root("Online Lobby").AddComponent<OnlineLobbyViewController>();
		Activate();
	}
}
