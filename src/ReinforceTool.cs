/*
 * Lets the local player spend a reinforcement card on one of their own nations. The first tap on
 * an own nation after Init fixes the target, builds the action that matches the card's size and
 * queues it. In online games a message of the matching kind carries the nation and card ids. Later
 * taps do nothing until Init runs again.
 */
using UnityEngine;

public class ReinforceTool : LocalPlayerTool {
	public AudioClip errorAudioClip;
	private Nation selectedNation;
	private Card card;
	
	public void Init(Card card) {
		this.card = card;
		this.selectedNation = null;
	}
		
	public override void OnTap (Nation nation)
	{
		// Logs the factory's last action id on every tap, including taps that are ignored.
		Debug.Log("last="+ActionFactory.Instance.lastActionId);
		if(nation == null) return;
		if(selectedNation != null) return;
		
		if(nation.Owner == localPlayer) {
			selectedNation = nation;
			PlayerAction action = null;
			// The card type picks the factory method here and the message name below; the two
			// switches must cover the same card types.
			switch(card.CardType) {
			case CardType.SMALL_REINFORCEMENTS:
				action = ActionFactory.Instance.CreateSmallReinforcementAction(localPlayer, selectedNation, card);
				break;
				
			case CardType.MEDIUM_REINFORCEMENTS:
				action = ActionFactory.Instance.CreateMediumReinforcementAction(localPlayer, selectedNation, card);
				break;
				
			case CardType.BIG_REINFORCEMENTS:
				action = ActionFactory.Instance.CreateBigReinforcementAction(localPlayer, selectedNation, card);
				break;
			}
			if(gameViewController.OnlineGame){
				string message = string.Empty;
				switch(card.CardType) {
					case CardType.SMALL_REINFORCEMENTS :
						message = OnlineMessage.LIGHT_REINFORCEMENTS_MESSAGE;
						break;
					case CardType.MEDIUM_REINFORCEMENTS :
						message = OnlineMessage.MEDIUM_REINFORCEMENTS_MESSAGE;
						break;
					case CardType.BIG_REINFORCEMENTS :
						message = OnlineMessage.HEAVY_REINFORCEMENTS_MESSAGE;
						break;
				}
				PlayerActionMessage pAction = new PlayerActionMessage(message, localPlayer, action.ActionId);
				pAction.ActionData.Add("NationId", selectedNation.nationId);
				pAction.ActionData.Add("CardId", card.CardId);
				pAction.Send();	
			}
			localPlayer.AddActionToQueue(action);
			
		} else {
			NGUITools.PlaySound(errorAudioClip);
		}
		
		// Runs after both success and rejection, so the prompt comes back after an error sound.
		UpdateUserInterface();
	}
	
	public override void OnLongPress (Nation nation)
	{
		OnTap(nation);
	}
	
	public override void UpdateUserInterface ()
	{
		if(selectedNation == null) {
			
			NGUITools.SetActive(gameViewController.cancelCardButton.gameObject, true);
			gameViewController.cancelCardButton.isEnabled = true;
			NGUITools.SetActive(gameViewController.cardsButton.gameObject, false);
			gameViewController.cardsButton.isEnabled = false;
		} else {
			NGUITools.SetActive(gameViewController.cancelCardButton.gameObject, false);
			gameViewController.cancelCardButton.isEnabled = false;
			
			NGUITools.SetActive(gameViewController.cardsButton.gameObject, true);
		}
		gameViewController.doneButton.isEnabled = false;
		gameViewController.fortifyButton.isEnabled = false;
		gameViewController.statusLabel.text = Localization.Localize("SelectToReinforce");
	}
}
