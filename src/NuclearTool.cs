/*
 * Lets the local player spend a card on one nation of a non-allied opponent. The first valid tap
 * after Init fixes the target and queues the action. Online games also send the target id, the
 * card id and the ids of the nations the action reports as indirectly hit. Later taps are ignored
 * until Init runs again.
 */
using UnityEngine;
using System;

public class NuclearTool : LocalPlayerTool {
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
				
		// Only own, unowned and allied nations are refused; the owner's
		// NationsUnavailableForAttack is not consulted here.
		if(nation.Owner != localPlayer && nation.Owner != null && !localPlayer.PlayersUnavailableForAttack.Contains(nation.Owner)) {
			selectedNation = nation;
			
			NuclearAction action = ActionFactory.Instance.CreateNuclearAction(localPlayer, selectedNation, card);
			if(gameViewController.OnlineGame){
				PlayerActionMessage message = new PlayerActionMessage(OnlineMessage.NUCLEAR_BOMB_MESSAGE, localPlayer, action.ActionId);
				message.ActionData.Add("NationId", selectedNation.nationId);
				// Copies the action's IndirectNationsHit into a plain array of nation ids for the
				// message, keeping the list order.
				int[] indirectNationHits = new int[action.IndirectNationsHit.Count];
				for(int i = 0; i < action.IndirectNationsHit.Count; ++i){
					indirectNationHits[i] = action.IndirectNationsHit[i].nationId;
				}
				message.ActionData.Add("IndirectNationIdHits", indirectNationHits);
				message.ActionData.Add("CardId", card.CardId);
				message.Send();	
			}
			localPlayer.AddActionToQueue(action);
	
		} else {
			NGUITools.PlaySound(errorAudioClip);
			// Returns early so the ally message stays; other rejections fall through, and
			// UpdateUserInterface restores the prompt.
			if(localPlayer.PlayersUnavailableForAttack.Contains(nation.Owner)){
				gameViewController.statusLabel.text = Localization.Localize("CannotBombardAlly");
				return;
			}
		}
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
		gameViewController.statusLabel.text = Localization.Localize("SelectToNuke");
	}
}
