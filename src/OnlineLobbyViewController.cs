/*
 * Asks the server for a match once at start, then reads one message per frame. On MatchStarted it
 * passes the game, flagged as online, to the Game scene through a Data object kept across the
 * load, and other commands are ignored.
 */
using UnityEngine;
using System.Collections;

public class OnlineLobbyViewController : MonoBehaviour
{
	void Start()
	{
		Hashtable data = new Hashtable();
		data.Add("Command", "FindMatch");
		Online.Send(data);
	}

	void Update()
	{
		string message = Online.GetMessage();
		if (message == null) {
			return;
		}
		Hashtable ht = MiniJsonExtensions.hashtableFromJson(message);
		if (ht["Command"].Equals("MatchStarted")) {
			Hashtable hash = new Hashtable();
			hash.Add("Online", true);
			hash.Add("Game", ht["Game"]);

			GameObject data = new GameObject("Data");
			Data dataObject = data.AddComponent<Data>();
			dataObject.ht = hash;
			DontDestroyOnLoad(data);

			Application.LoadLevel("Game");
		}
	}
}
