/*
 * Lets the local player choose a command center. Tapping or long-pressing a nation they own queues
 * one set-command-center action, and it is sent online first when applicable. Any other nation
 * produces an error sound. A flag blocks further choices until OnClose resets it.
 */
using UnityEngine;

public class SetCommandCenterTool : LocalPlayerTool
{
	public AudioClip errorAudioClip;
	
	/// <summary>
	/// Stops repeated taps from queuing a second action while the tool stays open. It is set before
	/// queuing and cleared only in OnClose.
	/// </summary>
	private bool commandCenterAlreadySet = false;
	
	public override void OnTap(Nation nation)
	{
		//Set command center for the local player.
		
		if(nation == null || commandCenterAlreadySet) return;
		
		// Owner is compared by reference, so unowned and enemy nations both take the error branch.
		if(nation.Owner == localPlayer)
		{
			SetCommandCenterAction action = ActionFactory.Instance.CreateSetCommandCenterAction(this.localPlayer, nation);
			if(this.gameViewController.OnlineGame)
			{
				PlayerActionMessage actionMessage = new PlayerActionMessage(OnlineMessage.SET_COMMAND_CENTER_MESSAGE, this.localPlayer, action.ActionId);
				actionMessage.ActionData.Add("NationId", nation.nationId);
				actionMessage.Send();
			}
			this.commandCenterAlreadySet = true;
			this.localPlayer.AddActionToQueue(action);
		}
		else
		{
			NGUITools.PlaySound(errorAudioClip);
		}
	}

	public override void OnLongPress(Nation nation)
	{
		OnTap(nation);
	}

	public override void OnClose()
	{
		commandCenterAlreadySet = false;
	}
	
	public override void UpdateUserInterface()
	{
		this.gameViewController.cardsButton.isEnabled = false;
		
		this.gameViewController.doneButton.isEnabled = false;
		NGUITools.SetActive(this.gameViewController.doneButton.gameObject, true);
		NGUITools.SetActive(this.gameViewController.fortifyButton.gameObject, false);
		NGUITools.SetActive(this.gameViewController.cancelCardButton.gameObject, false);
		this.gameViewController.statusLabel.text = Localization.Localize("SelectCommandCenter");
	}
}
