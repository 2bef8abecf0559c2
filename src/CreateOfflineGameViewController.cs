/*
 * Sets up an offline game with six player slots, each cycling between human, CPU and empty, plus a
 * map picker that shows a purchase prompt for maps in an unowned pack. Slot types, human names and
 * the chosen map are kept in PlayerPrefs, so the screen restores them on return. UpdateUI
 * recomputes every label and the play button from those settings. Play and GoToMenu play all panel
 * tweens in reverse, and the first tween's finish callback loads the next scene. LoadGame packs
 * the settings into a Hashtable on a Data object that survives the scene change.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using com.soomla.unity;


public class CreateOfflineGameViewController : MonoBehaviour, IFocusable
{
	public UITweener[] panelTweeners;
	
	public UIInput[] playerNameLabels;
	public UILabel mapLabel;
	public UISprite mapSprite;
	public UILabel mapPackLabel;
	public GameObject mapPack;
	public UIImageButton playButton;
	
	private int playerCount;
	private float playerNamesLastSave;

	private static string PLAYER_NAME = "PlayerName";
	public static string MAP_OPTION = "MapOption";
	public static string GAME_MODE_OPTION = "GameModeOption";
	public static string COMMAND_CENTER_OPTION = "CommandCenterOption";
	public static string SELECT_NATIONS_OPTION = "SelectNationsOption";
	public static string DIFFICULTY_OPTION = "DifficultyOption";
	public static string DEFENSIVE_DICE_ROLL_OPTION = "DefensiveDiceRollOption";
	public static string INITIAL_TROOPS_OPTION = "InitialTroopsOption";
	public static string PLAYER_TYPE_PREFIX_OPTION = "PlayerTypeOption";
	
	/// <summary>
	/// Holds one entry per slot, indices 0 to 5. Start fills all six, and UpdateUI and
	/// SaveHumanPlayerNames index all six.
	/// </summary>
	private ArrayList playerTypes = new ArrayList(6);


	void Start ()
	{
		// Defaults used when nothing is saved: slot 0 human, slots 1 to 3 CPU, and slots 4 and 5
		// empty.
		playerTypes.Add((PlayerType)PlayerPrefs.GetInt(PLAYER_TYPE_PREFIX_OPTION+0, (int)PlayerType.HUMAN_PLAYER_TYPE));
		playerTypes.Add((PlayerType)PlayerPrefs.GetInt(PLAYER_TYPE_PREFIX_OPTION+1, (int)PlayerType.CPU_PLAYER_TYPE));
		playerTypes.Add((PlayerType)PlayerPrefs.GetInt(PLAYER_TYPE_PREFIX_OPTION+2, (int)PlayerType.CPU_PLAYER_TYPE));
		playerTypes.Add((PlayerType)PlayerPrefs.GetInt(PLAYER_TYPE_PREFIX_OPTION+3, (int)PlayerType.CPU_PLAYER_TYPE));
		playerTypes.Add((PlayerType)PlayerPrefs.GetInt(PLAYER_TYPE_PREFIX_OPTION+4, (int)PlayerType.NONE_PLAYER_TYPE));
		playerTypes.Add((PlayerType)PlayerPrefs.GetInt(PLAYER_TYPE_PREFIX_OPTION+5, (int)PlayerType.NONE_PLAYER_TYPE));

		UpdateUI();
		FocusController.Instance.Push (this);
		Events.OnItemPurchased += OnItemPurchased;
	}
	
	/// <summary>
	/// Saves human names at most about once a second, so typed names are written even while still
	/// being edited.
	/// </summary>
	void Update()
	{
		if (Time.time - playerNamesLastSave > 1)
		{
			playerNamesLastSave = Time.time;
			SaveHumanPlayerNames();
		}
	}

	void OnDestroy() {
		Events.OnItemPurchased -= OnItemPurchased;
		FocusController.Instance.Remove (this);
	}

	/// <summary>
	/// Each slot has a fixed CPU name; ids outside 0 to 5 fall back to the name for slot 0.
	/// </summary>
	private string AINameForPlayerId(int id)
	{
		switch (id)
		{
		case 0:
			return "Stalin";
		case 1:
			return "Mussolini";
		case 2:
			return "Patton";
		case 3:
			return "Churchill";
		case 4:
			return "de Gaulle";
		case 5:
			return "Tojo";
		default:
			return "Stalin";
		}
	}

	/// <summary>
	/// playerCount counts human and CPU slots. Human slots are editable and show the saved name or
	/// a localized default, while CPU and empty slots are locked.
	/// </summary>
	private void UpdateUI()
	{
		this.playerCount = 0;
		for (int i = 0; i < 6; i++)
		{
			switch ((PlayerType)this.playerTypes[i])
			{
			case PlayerType.CPU_PLAYER_TYPE:
				this.playerNameLabels[i].text = this.AINameForPlayerId(i);
				this.playerNameLabels[i].enabled=false;
				this.playerCount++;
				break;
			case PlayerType.HUMAN_PLAYER_TYPE:
				if (PlayerPrefs.HasKey(PLAYER_NAME+i))
				{
					this.playerNameLabels[i].text = PlayerPrefs.GetString(PLAYER_NAME+i);
				}
				else
				{
					
					this.playerNameLabels[i].text = Localization.Localize("Human");
				}
				this.playerNameLabels[i].enabled=true;
				this.playerCount++;
				break;
			case PlayerType.NONE_PLAYER_TYPE:
				
				this.playerNameLabels[i].text = Localization.Localize("None");
				this.playerNameLabels[i].enabled=false;
				break;
			}
		}
		
		int mapId = PlayerPrefs.GetInt(MAP_OPTION, 0);
		mapLabel.text = Localization.Localize(Map.NameForMapId(mapId));
		mapSprite.spriteName = Map.MapPreviewSpriteNameForMapId(mapId);
		// A null pack means the map needs no purchase.
		NonConsumableItem mapPack = Map.MapPackForMapId(mapId);
		if(mapPack != null) {
			bool owned = false;
			if(mapPack is NonConsumableItem) {
				owned = StoreInventory.NonConsumableItemExists(mapPack.ItemId);
			} else {
				owned = StoreInventory.GetItemBalance(mapPack.ItemId) != 0;
			}
			// An unowned pack shows its name and market price and disables Play.
			if(owned) {
				NGUITools.SetActive (this.mapPack, false);
				this.playButton.isEnabled = true;
			} else {
				mapPackLabel.text = mapPack.Name + "\n" + ((PurchaseWithMarket)mapPack.PurchaseType).MarketItem.Price;
				NGUITools.SetActive (this.mapPack, true);
				this.playButton.isEnabled = false;
			}
		} else {
			NGUITools.SetActive (this.mapPack, false);
			this.playButton.isEnabled = true;
		}

		// Play also needs at least two occupied slots. For example, the default one human and
		// three CPUs gives a count of 4 and keeps it enabled, while one human and five empty slots
		// gives 1 and disables it.
		this.playButton.isEnabled = this.playButton.isEnabled && playerCount > 1;
	}
	
	/// <summary>
	/// The scene loads only when the first tweener finishes, because it calls LoadGame by name on
	/// this object.
	/// </summary>
	private void Play ()
	{
		this.panelTweeners[0].callWhenFinished = "LoadGame";
		this.panelTweeners[0].eventReceiver = this.gameObject;
		
		AnimateUIOut();
	}
	
	void OnPlayerNameChanged()
	{
		SaveHumanPlayerNames();
	}
	
	void SaveHumanPlayerNames()
	{
		for (int i = 0; i < 6; i++)
		{
			if ((int)this.playerTypes[i] == (int)PlayerType.HUMAN_PLAYER_TYPE)
			{
				PlayerPrefs.SetString(PLAYER_NAME+i, this.playerNameLabels[i].text);
			}
		}
	}
	
	private void LoadGame()
	{
		Hashtable hash = new Hashtable();
		hash.Add("Offline", true);
		
		hash.Add("PlayerTypes", this.playerTypes);
		ArrayList playerNames = new ArrayList(6);
		foreach (UIInput playerNameLabel in this.playerNameLabels)
		{
			playerNames.Add(playerNameLabel.text);
		}
		hash.Add("PlayerNames", playerNames);
		// Mode option 0 maps to the strategic type and any other value to invasion. The
		// select-nations and command-center options count as on only when they equal exactly 1.
		hash.Add("GameType", PlayerPrefs.GetInt(GAME_MODE_OPTION, 0) == 0 ? GameType.STRATEGIC_GAME_TYPE : GameType.INVASION_GAME_TYPE);
		hash.Add("SelectNations", PlayerPrefs.GetInt(SELECT_NATIONS_OPTION, 0) == 1);
		hash.Add("WithCommandCenter", PlayerPrefs.GetInt(COMMAND_CENTER_OPTION, 0) == 1);
		hash.Add("InitialTroopCount", PlayerPrefs.GetInt(INITIAL_TROOPS_OPTION, 1));
		hash.Add("MaxDefendingDice", PlayerPrefs.GetInt(DEFENSIVE_DICE_ROLL_OPTION, 2));
		hash.Add("Map", PlayerPrefs.GetInt(MAP_OPTION, 0));
		hash.Add("Difficulty", PlayerPrefs.GetInt(DIFFICULTY_OPTION, 1));

		
		// Mark the data as DontDestroyOnLoad
		GameObject data = new GameObject("Data");
		Data dataObject = data.AddComponent<Data>();
		dataObject.ht = hash;
		DontDestroyOnLoad(data);
		
		// Load main screen
		Application.LoadLevel("Game");
	}
	
	public void Back ()
	{
		GoToMenu();
	}
	
	private void AnimateUIOut()
	{
		for (int i = 0; i < this.panelTweeners.Length; i++)
		{
			this.panelTweeners[i].Play(false);
		}
	}
	
	private void LoadMenu()
	{
		Application.LoadLevel("Menu");
	}
	
	public void GoToMenu ()
	{
		this.panelTweeners[0].callWhenFinished = "LoadMenu";	
		this.panelTweeners[0].eventReceiver = this.gameObject;
		
		AnimateUIOut();
	}

	public void ChangePlayer1()
	{
		this.ChangePlayer(0);
	}

	public void ChangePlayer2()
	{
		this.ChangePlayer(1);
	}

	public void ChangePlayer3()
	{
		this.ChangePlayer(2);
	}
	
	public void ChangePlayer4()
	{
		this.ChangePlayer(3);
	}
	
	public void ChangePlayer5()
	{
		this.ChangePlayer(4);
	}
	
	public void ChangePlayer6()
	{
		this.ChangePlayer(5);
	}

	/// <summary>
	/// Adds one to the slot's value modulo 3, so it wraps from 2 back to 0. UpdateUI runs before
	/// the save, so the labels and play button reflect the change at once.
	/// </summary>
	private void ChangePlayer(int idx)
	{
		this.playerTypes[idx] = ((int)this.playerTypes[idx] + 1) % 3;
		this.UpdateUI();
		
		PlayerPrefs.SetInt(PLAYER_TYPE_PREFIX_OPTION+idx, (int)this.playerTypes[idx]);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Wraps from map 0 to the last map, Map.TOTAL_MAPS - 1.
	/// </summary>
	public void PreviousMap()
	{
		int mapId = PlayerPrefs.GetInt(MAP_OPTION, 0);
		mapId--;
		
		if (mapId < 0)
		{
			mapId = Map.TOTAL_MAPS - 1;
		}
		
		PlayerPrefs.SetInt(MAP_OPTION, mapId);
		PlayerPrefs.Save();
		
		this.UpdateUI();
	}
	
	/// <summary>
	/// The modulo wraps from the last map back to 0.
	/// </summary>
	public void NextMap()
	{
		int mapId = PlayerPrefs.GetInt(MAP_OPTION, 0);
		mapId = (mapId + 1) % Map.TOTAL_MAPS;
		
		PlayerPrefs.SetInt(MAP_OPTION, mapId);
		PlayerPrefs.Save();
		
		this.UpdateUI();
	}

	public void Close ()
	{
		Back ();
	}

	public void BuyMapPack()
	{
		int mapId = PlayerPrefs.GetInt(MAP_OPTION, 0);
		NonConsumableItem mapPack = Map.MapPackForMapId(mapId);
		if (mapPack != null) {
			Debug.Log ("type=" + ((PurchaseWithMarket)mapPack.PurchaseType).MarketItem.consumable);
			StoreInventory.BuyItem(mapPack.ItemId);
		}
	}

	/// <summary>
	/// Removes both map packs from the local inventory and refreshes, so the purchase prompt
	/// appears again.
	/// </summary>
	public void RemoveItems ()
	{
		StoreInventory.RemoveNonConsumableItem ("com.selnodex.bloodhonor.mappack1");
		StoreInventory.RemoveNonConsumableItem ("com.selnodex.bloodhonor.mappack2");
		UpdateUI ();
	}

	/// <summary>
	/// Subscribed in Start and removed in OnDestroy; any purchase refreshes the ownership state and
	/// the play button.
	/// </summary>
	public void OnItemPurchased(PurchasableVirtualItem pvi) {
		UpdateUI ();
	}
}
