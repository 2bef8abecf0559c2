/*
 * Loads the lobby, offline setup or Game scene. ResumeGame hands the saved game to Game through a
 * Data object kept across the load.
 */
using UnityEngine;
using System.Collections;
using System.IO;

public class MainMenuViewController : MonoBehaviour
{
	public void GoToOnlineLobby()
	{
		Application.LoadLevel("OnlineLobby");
	}

	public void CreateOfflineGame()
	{
		Application.LoadLevel("CreateOfflineGame");
	}

	public void ResumeGame()
	{
		string path = Application.persistentDataPath + "/bhsavegame.bh";
		// Without a save file, Resume does nothing. Otherwise the JSON is wrapped under the
		// "SaveGame" key.
		if (!File.Exists(path)) {
			return;
		}
		Hashtable hash = new Hashtable();
		hash.Add("SaveGame", MiniJsonExtensions.hashtableFromJson(File.ReadAllText(path)));

		GameObject data = new GameObject("Data");
		Data dataObject = data.AddComponent<Data>();
		dataObject.ht = hash;
		DontDestroyOnLoad(data);

		Application.LoadLevel("Game");
	}
}
