/*
 * Holds the single websocket to the game server behind static methods and a lazily created object
 * that survives scene loads. Connect replaces any open socket, while Send and GetMessage do
 * nothing or return null until it has run. The server base URL comes from PlayerPrefs, with a
 * local default.
 */
using UnityEngine;
using System.Collections;

public class Online : MonoBehaviour
{
	public const string SERVER_URL_KEY = "ServerURL";

	public static long localUserId;
	public static string localUserAlias;

	private static Online instance;

	public HTTP.WebSocket websocket;

	public static Online Instance
	{
		get {
			if (instance == null) {
				GameObject go = new GameObject("Online");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<Online>();
			}
			return instance;
		}
	}

	public static string GetURL(string path)
	{
		return PlayerPrefs.GetString(SERVER_URL_KEY, "http://127.0.0.1:8080/").TrimEnd('/') + "/" + path;
	}

	// Opens the websocket (ws:// at the server's /websocket) with the login cookie.
	public static void Connect()
	{
		Disconnect();
		// Only the part of the stored cookie before the first ';' is sent, its name=value pair.
		string cookie = PlayerPrefs.GetString("COOKIE", string.Empty).Split(';')[0];
		Instance.websocket = new HTTP.WebSocket();
		Instance.websocket.Connect("ws" + GetURL("websocket").Substring(4), cookie);
	}

	public static void Disconnect()
	{
		if (instance != null && instance.websocket != null) {
			instance.websocket.Close();
			instance.websocket = null;
		}
	}

	public static void Send(Hashtable data)
	{
		if (instance != null && instance.websocket != null) {
			instance.websocket.Send(MiniJSON.jsonEncode(data));
		}
	}

	public static string GetMessage()
	{
		if (instance == null || instance.websocket == null) {
			return null;
		}
		return instance.websocket.Receive();
	}

	void OnDestroy()
	{
		if (websocket != null) {
			websocket.Close();
			websocket = null;
		}
	}
}
