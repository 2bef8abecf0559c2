 /*
  * Places reinforcements one troop per tap on the local player's own nations, queuing each
  * placement and sending it online when needed; UpdateUserInterface shows how many remain.
  */
 using UnityEngine;

public class PlaceTroopTool : LocalPlayerTool {
	public AudioClip errorAudioClip;
	
	public override void OnTap (Nation nation)
	{
		if(nation != null && nation.Owner == localPlayer) {
			// With no reinforcements left, a tap on an own nation does nothing, not even the error
			// sound.
			if(localPlayer.Reinforcements > 0) {
				PlaceTroopAction action = ActionFactory.Instance.CreatePlaceTroopAction(localPlayer, nation, 1);
				if(gameViewController.OnlineGame){
					PlayerActionMessage message = new PlayerActionMessage(OnlineMessage.PLACE_TROOP_MESSAGE, localPlayer, action.ActionId);
					message.ActionData.Add("NationId", nation.nationId);
					message.ActionData.Add("Troops", 1);
					message.Send();	
				}
				localPlayer.AddActionToQueue(action);
			}
		} else {
			NGUITools.PlaySound(errorAudioClip);
		}
	}
	
	public override void OnLongPress (Nation nation)
	{
		OnTap(nation);
	}
	
	public override void UpdateUserInterface ()
	{
		gameViewController.cardsButton.isEnabled = (localPlayer.Cards.Count > 0);
		gameViewController.infoButton.isEnabled = true;
		NGUITools.SetActive(gameViewController.cancelCardButton.gameObject, false);
		// While troops remain, the done button stays disabled; at zero, the done, fortify and
		// status settings below are left as they were.
		if(localPlayer.Reinforcements > 0) {

			gameViewController.doneButton.isEnabled = false;
			NGUITools.SetActive(gameViewController.doneButton.gameObject, true);
			NGUITools.SetActive(gameViewController.fortifyButton.gameObject, false);
			gameViewController.statusLabel.text = string.Format(Localization.Localize("TroopsLeft"), localPlayer.Reinforcements);
		}
	}
}
