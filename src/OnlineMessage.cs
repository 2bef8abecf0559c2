/*
 * Defines the message type names used in online play and the base envelope that outgoing game
 * messages start from. A message keeps its type name and sender. ToJson builds a Hashtable that
 * tags it as a game message and adds the sender's id and the current match id. Subclasses extend
 * this table with their own keys.
 */
using UnityEngine;
using System.Collections;

public class OnlineMessage
{

	/// <summary>
	/// ToJson copies each of these names verbatim into the MessageType field.
	/// </summary>
	public static string PLACE_TROOP_MESSAGE = "PlaceTroop";
	public static string END_TURN_MESSAGE = "EndTurn";
	public static string SELECT_NATION_MESSAGE = "SelectNation";
	public static string SET_COMMAND_CENTER_MESSAGE = "SetCommandCenter";
	public static string ATTACK_MESSAGE = "Attack";
	public static string MOVE_TROOP_MESSAGE = "MoveTroop";
	public static string LIGHT_BOMB_MESSAGE = "LightBomb";
	public static string MEDIUM_BOMB_MESSAGE = "MediumBomb";
	public static string NUCLEAR_BOMB_MESSAGE = "NuclearBomb";
	public static string HEAVY_REINFORCEMENTS_MESSAGE = "HeavyReinforcements";
	public static string MEDIUM_REINFORCEMENTS_MESSAGE = "MediumReinforcements";
	public static string LIGHT_REINFORCEMENTS_MESSAGE = "LightReinforcements";
	public static string MORALE_MESSAGE = "Morale";
	public static string MILITIA_SUPPORT_MESSAGE = "MilitiaSupport";
	public static string STEAL_CARD_MESSAGE = "StealCard";
	public static string FORCED_ALLIANCE_MESSAGE = "ForcedAlliance";
	public static string SABOTAGE_MESSAGE = "Sabotage";
	public static string KILL_THE_GENERAL_MESSAGE = "KillTheGeneral";
	public static string SET_PLAYER_PHASE_MESSAGE = "SetPlayerPhase";

	private string messageType;
	private Player fromPlayer;

	public OnlineMessage(string messageType, Player fromPlayer)
	{
		this.messageType = messageType;
		this.fromPlayer = fromPlayer;
	}
	
	//Construct a json structure to send as a message.
	public virtual Hashtable ToJson()
	{
		// Keys are added with Hashtable.Add, so a subclass that adds any of these four keys again
		// gets an ArgumentException.
		Hashtable message = new Hashtable();

		message.Add("Command", "GameMessage");
		message.Add("MessageType", messageType.ToString());
		message.Add("FromUserId", fromPlayer.playerId.ToString());
		// The match id is read from the Game singleton when ToJson runs, not when the message is
		// constructed.
		message.Add("MatchId", Game.Instance.GameId);
		return message;
	}

}
