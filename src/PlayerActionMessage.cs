/*
 * A game message carrying one player action: an action id plus a Hashtable that callers fill
 * through ActionData. Send serializes the base envelope with both added and hands it to Online.
 */
using UnityEngine;
using System.Collections;

public class PlayerActionMessage : OnlineMessage
{
	private int actionId;
	private Hashtable actionData;
	
	public Hashtable ActionData
	{
		get { return this.actionData; }
	}
	
	public PlayerActionMessage(string messageType, Player fromPlayer, int actionId) : base(messageType, fromPlayer)
	{
		this.actionId = actionId;
		actionData = new Hashtable();
	}
	
	public void Send()
	{
		Hashtable json = ToJson();
		Online.Send(json);
	}
	
	//Construct a json structure to send as a message.
	public override Hashtable ToJson()
	{
		Hashtable message = base.ToJson();
		message.Add("ActionData", actionData);
		message.Add("ActionId", actionId);
		return message;
	}
}
