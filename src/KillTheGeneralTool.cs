/*
 * Lets the local player spend a card on one enemy nation. The first valid tap after Init locks in
 * the target and queues the action built from the card. In online games it also sends the nation
 * and card ids. Later taps are ignored until Init is called again.
 */
using UnityEngine;
using System;

public class KillTheGeneralTool : LocalPlayerTool {
	public AudioClip errorAudioClip;
	private Nation selectedNation;
	private Card card;
	
	public void Init(Card card) {
		this.card = card;
		this.selectedNation = null;
	}
		
	public override void OnTap (Nation nation)
	{
		if(nation == null) return;
		if(selectedNation != null) return;
		
		// A valid target is owned by another player who is not in the local player's
		// PlayersUnavailableForAttack, and the owner's NationsUnavailableForAttack must not
		// contain this nation.
		if(nation.Owner != null && nation.Owner != localPlayer && !localPlayer.PlayersUnavailableForAttack.Contains(nation.Owner) && !nation.Owner.NationsUnavailableForAttack.Contains(nation)) {
			selectedNation = nation;
			
			KillTheGeneralAction action = ActionFactory.Instance.CreateKillTheGeneralAction(localPlayer, selectedNation, card);
			if(gameViewController.OnlineGame){
				PlayerActionMessage message = new PlayerActionMessage(OnlineMessage.KILL_THE_GENERAL_MESSAGE, localPlayer, action.ActionId);
				message.ActionData.Add("NationId", selectedNation.nationId);
				message.ActionData.Add("CardId", card.CardId);
				message.Send();
			}
			localPlayer.AddActionToQueue(action);
			
		} else {
			NGUITools.PlaySound(errorAudioClip);
			// These two cases return early so their specific status text survives; other rejected
			// taps fall through, and UpdateUserInterface restores the prompt.
			if(localPlayer.PlayersUnavailableForAttack.Contains(nation.Owner)){
				gameViewController.statusLabel.text = Localization.Localize("CannotKillAlly");
				return;
			}else if(nation.Owner != null && nation.Owner.NationsUnavailableForAttack.Contains(nation)){
				gameViewController.statusLabel.text = Localization.Localize("GeneralDead");
				return;
			}
		}
		UpdateUserInterface();
	}
	
	public override void OnLongPress (Nation nation)
	{
		// The base method is empty, so long presses have no effect in this tool.
		base.OnLongPress (nation);
	}
	
	public override void UpdateUserInterface ()
	{
		// Before a target is picked, the cancel button replaces the cards button; afterwards the
		// cards button shows again but disabled.
		if(selectedNation == null) {
			
			NGUITools.SetActive(gameViewController.cancelCardButton.gameObject, true);
			NGUITools.SetActive(gameViewController.cardsButton.gameObject, false);
			gameViewController.cancelCardButton.isEnabled = true;
		} else {
			NGUITools.SetActive(gameViewController.cancelCardButton.gameObject, false);
			gameViewController.cancelCardButton.isEnabled = false;
			
			NGUITools.SetActive(gameViewController.cardsButton.gameObject, true);
			gameViewController.cardsButton.isEnabled = false;
		}
		gameViewController.doneButton.isEnabled = false;
		gameViewController.fortifyButton.isEnabled = false;
		gameViewController.statusLabel.text = Localization.Localize("SelectToKill");
	}
}
