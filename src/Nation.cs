/*
 * Models a map territory: its id, links to neighbouring nations, continent, owner and troop
 * counts. Its sprite is recoloured whenever the owner changes. The query methods walk the
 * connections list to answer ownership and adjacency questions used by the CPU logic. UpdateState
 * and SaveState move troop counts in and out of a Hashtable snapshot.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class Nation : MonoBehaviour {

	public int nationId;
	public List<Nation> connections;
	public Continent continent;
	protected tk2dSprite sprite;
	tk2dSprite tankSprite;
	Player owner; 
	int troops;
	int numberOfTroopsReceivedThisRound;
	
	public Player Owner {
		get {
			return owner;
		}
		set {
			owner = value;
			// The setter recolours the cached sprite, so Awake must have run first; a null owner
			// shows white.
			sprite.color = ColorForPlayer (owner);
		}
	}
	
	public int Troops {
		get {
			return troops;
		} 
		set {
			troops = value;
		}
	}
	
	public int NumberOfTroopsReceivedThisRound {
		get {
			return numberOfTroopsReceivedThisRound;
		}
		set {
			numberOfTroopsReceivedThisRound = value;
		}
	}
	
	public int NumberOfTroopsAvailableForMovement {
		get {
			//ie 2 troops could become 0 troops but you've to always have 1 troops somewhere
			if( numberOfTroopsReceivedThisRound > 0) {
				 return (troops - numberOfTroopsReceivedThisRound );
			} else {
				return troops - 1;
			}
		}
	}
	
	void Awake()
	{
		sprite = GetComponent<tk2dSprite>();
		// The tank sprite is the first child's tk2dSprite, and TankPosition reads its world
		// position.
		tankSprite = transform.GetChild(0).GetComponent<tk2dSprite>();
	}
	
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
	
	public Vector3 TankPosition() {
		return tankSprite.transform.position;
	}
	
	public bool HasEnemyConnection() {
		foreach(Nation nat in connections) {
			// A neighbour counts as an enemy only if someone else owns it and that owner is not in
			// this owner's PlayersUnavailableForAttack list.
			if(nat.Owner != owner && !owner.PlayersUnavailableForAttack.Contains(nat.owner)) {
				return true;
			}
		}
		return false;
	}
	
	public bool IsConnectedTo(Nation nation) {
		return connections.Contains(nation);
	}

	public bool IsConnectedToNationOwnedBy(Player player) {
		foreach(Nation nat in connections) {
			if(nat.Owner == player) {
				return true;
			}
		}
		return false;
	}
	
	public bool HasFriendlyConnection() {
		foreach(Nation nat in connections) {
			if(nat.Owner == owner) {
				return true;
			}
		}
		return false;
	}
	
	public static bool IsConnectionIntercontinental(Nation a, Nation b) {
		return a.continent != b.continent;
	}
	
	public bool HasIntercontinentalConnection () {
		foreach (Nation nat in connections) {
			if(Nation.IsConnectionIntercontinental(this, nat)) {
				return true;
			}
		}
		return false;
	}
	
	public int GetEnemyControlledNationConnectionsCount (Player player) {
		int count = 0;
		foreach (Nation nat in connections) {
			if (nat.Owner != player && !player.PlayersUnavailableForAttack.Contains(nat.owner)) {
				count++;
			}
		}
		return count;
	}
	
	public Color ColorForPlayer(Player player) {
		if (player == null) {
			return Color.white;
		}
		// Maps colorId 0 to 5 to fixed tints; any other id shows white, as a null player does.
		switch (player.colorId) {
		case 0:
			return new Color(0.9f,0.5f,0.5f);
		case 1:
			return new Color(0.5f,0.9f,0.5f);
		case 2:
			return new Color(0.3f,0.5f,0.8f);
		case 3:
			return new Color(0.9f,0.9f,0.5f);
		case 4:
			return new Color(0.7f,0.1f,0.5f);
		case 5:
			//gray
			return new Color(0.5f,0.5f,0.5f);
		default:
			return Color.white;
		}
	}
	
	
	public void UpdateState(Hashtable nationHt) {
		// Numbers arrive as boxed doubles, so they are unboxed to double before the int cast;
		// unboxing straight to int would throw.
		troops = (int) (double)nationHt["troops"];
		numberOfTroopsReceivedThisRound = (int) (double)nationHt["troopsReceivedThisRound"];
	}
	
	public void SaveState(Hashtable nationHt) {
		// Values go in as boxed ints, unlike the doubles UpdateState reads.
		nationHt["troops"] = troops;
		nationHt["troopsReceivedThisRound"] = numberOfTroopsReceivedThisRound;
	}
	
}
