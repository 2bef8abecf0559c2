/*
 * Keeps one map's nations and continents and answers questions about them. Awake gathers every
 * Nation in the scene, sorts them by nationId and points each continent's nations back at that
 * continent. Ownership queries scan these arrays. Static helpers turn a map id into a display
 * name, a preview sprite name or a store pack. SaveState and UpdateState write and read nations
 * purely by array position, so they need the same sorted order on both sides.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Map : MonoBehaviour {
	/// <summary>
	/// Matches the seven id constants below, 0 through 6.
	/// </summary>
	public static int TOTAL_MAPS = 7;
	public const int CLASSIC_WORLD_MAP_ID = 0;
	public const int WORLD_DOMINATION_MAP_ID = 1;
	public const int EUROPEAN_THEATER_MAP_ID = 2;
	public const int OPERATION_OVERLORD_MAP_ID = 3;
	public const int PACIFIC_THEATER_MAP_ID = 4;
	public const int HOME_FRONT_MAP_ID = 5;
	public const int EASTERN_FRONT_MAP_ID = 6;
	
	[HideInInspector]
	public int mapId;
	
	public Nation[] nations;
	
	public Continent[] continents;
	
	public int initialReinforcementCount;
	
	public int minimumReinforcementCount;
	
	void Awake() {
		Nation[] _nations = FindObjectsOfType(typeof(Nation)) as Nation[];
		int[] ids = new int[_nations.Length];
		for (int i = 0; i < ids.Length; i++) {
			ids[i] = _nations[i].nationId;
		}
		
		// Sort nations by ids for optimization in searches:
		Array.Sort(ids, _nations);
		
		nations = _nations;
		
		// Gives each nation a back-reference to its continent, which later code reads as
		// nation.continent.
		foreach (Continent continent in continents) {
			foreach (Nation nation in continent.nations) {
				nation.continent = continent;
			}
		}
	}
	
	/// <summary>
	/// An empty nations array gives true.
	/// </summary>
	public bool AllNationsHaveOwner() {
		foreach(Nation nation in nations) {
			if (nation.Owner == null) {
				return false;
			}
		}
		return true;
	}
	
	public List<Continent> GetContinentsOwnedByPlayer(Player player) {
		List<Continent> listOfOwnedContinents = new List<Continent>();
		foreach (Continent continent in this.continents) {
			// A continent is owned only if every one of its nations has this owner. A continent
			// with no nations passes, because isOwned starts as true.
			bool isOwned = true;
			foreach (Nation nation in continent.nations) {
				if (nation.Owner != player) {
					isOwned = false;
					break;
				}
			}
			
			if (isOwned) {
				listOfOwnedContinents.Add(continent);
			}
		}
		return listOfOwnedContinents;
	}
	
	/// <summary>
	/// Scans in order and returns the first match, or null if no nation has the id.
	/// </summary>
	public Nation GetNationWithId(int nationId) {
		foreach (Nation nation in this.nations) {
			if (nation.nationId == nationId) {
				return nation;
			}
		}
		return null;
	}
	
	public static string NameForMapId(int mapId) {
		switch(mapId) {
		case CLASSIC_WORLD_MAP_ID:
			return "Classic World";
		case WORLD_DOMINATION_MAP_ID:
			return "World Domination";
		case EUROPEAN_THEATER_MAP_ID:
			return "European Theater";
		case OPERATION_OVERLORD_MAP_ID:
			return "Operation Overlord";
		case PACIFIC_THEATER_MAP_ID:
			return "Pacific Theater";
		case HOME_FRONT_MAP_ID:
			return "Home Front";
		case EASTERN_FRONT_MAP_ID:
			return "Eastern Front";
		default:
			// Any id outside 0 to 6 gives an empty string.
			return String.Empty;
		}
	}
	
	public static string MapPreviewSpriteNameForMapId(int mapId) {
		switch(mapId) {
		case CLASSIC_WORLD_MAP_ID:
			return "classicmap";
		case WORLD_DOMINATION_MAP_ID:
			return "worldmap";
		case EUROPEAN_THEATER_MAP_ID:
			return "europemap";
		case OPERATION_OVERLORD_MAP_ID:
			return "normandymap";
		case PACIFIC_THEATER_MAP_ID:
			return "pacificmap";
		case HOME_FRONT_MAP_ID:
			return "usmap";
		case EASTERN_FRONT_MAP_ID:
			return "easternmap";
		default:
			return String.Empty;
		}
	}
	
	/// <summary>
	/// The classic map (0) needs no pack and returns null. Each other id maps to one of two packs.
	/// </summary>
	public static com.soomla.unity.NonConsumableItem MapPackForMapId(int mapId) {
		switch(mapId) {
		case 0: // classic
			return null;
		case 1: // world
			return BloodStoreAssets.MAPPACK1_ITEM;
		case 2: // europe
			return BloodStoreAssets.MAPPACK2_ITEM;
		case 3: // normandy
			return BloodStoreAssets.MAPPACK2_ITEM;
		case 4: // pacific
			return BloodStoreAssets.MAPPACK1_ITEM;
		case 5: // united states
			return BloodStoreAssets.MAPPACK2_ITEM;
		case 6: // eastern
			return BloodStoreAssets.MAPPACK1_ITEM;
		default:
			return null;
		}
	}
	
	public void UpdateState(Hashtable mapHt) {
		// The stored value is unboxed as a double and then truncated to int, so 4.0 becomes 4.
		this.mapId = (int)((double)mapHt["mapId"]);
		
		ArrayList nationsHt = mapHt["nations"] as ArrayList;
		
		// Entry i goes to nations[i], so the saved list must follow the same nationId order that
		// Awake sets.
		for (int i = 0; i < nations.Length; i++) {
			Nation nation = nations[i];
			
			Hashtable nationHt = (nationsHt[i] as Hashtable);
			
			nation.UpdateState(nationHt);			
		}
	}
	
	public void SaveState(Hashtable mapHt) {
		mapHt["mapId"] = this.mapId;
		
		ArrayList nationsHt = new ArrayList();
		
		for (int i = 0; i < nations.Length; i++) {
			Nation nation = nations[i];
			
			Hashtable nationHt = new Hashtable();
			nation.SaveState(nationHt);
			
			nationsHt.Add(nationHt);
		}
		
		mapHt["nations"] = nationsHt;
	}
	
	private void CheckConnections() {
		bool allConnectionsValid = true;
		foreach (Nation nation in nations) {
			foreach (Nation connection in nation.connections) {
				// Links must go both ways. Each one-way link is logged, and the check goes on so
				// that every broken pair gets reported.
				if (!connection.connections.Contains(nation)) {
					Debug.Log(connection.name + " is not linked to " + nation.name);
					allConnectionsValid = false;
				}
			}
		}
		if (allConnectionsValid) {
			Debug.Log(gameObject.name + ": connections are valid");
		} else {
			Debug.Log(gameObject.name + ": connections INVALID");
		}
	}
}
