/*
 * Lets the local player pick one enemy nation to bomb with an air-raid card. Init stores the card
 * and clears the selection. The first valid tap fixes the target and builds a small or medium
 * air-raid action according to the card type. In online games it sends that action to the other
 * players, then queues it on the local player. Until Init runs again every later tap is ignored,
 * and UpdateUserInterface swaps the cancel button for the cards button once a target is set.
 */
using UnityEngine;

public class AirRaidTool : LocalPlayerTool {
    public AudioClip errorAudioClip;

    //Selected Nation
    private Nation selectedNation;

    // Card Used
    private Card card;

    /// <summary>
    /// Must run before each use of the tool, because a non-null selectedNation makes OnTap return
    /// at once.
    /// </summary>
    public void Init(Card card) {
        this.card = card;
        this.selectedNation = null;
    }

    #region implemented from Tool
    public override void OnTap(Nation nation) {
        if (nation == null) {
            return;
        }

        if (selectedNation != null) {
            return;
        }

        // A target must have an owner other than the local player, and that owner must not be one
        // the local player may not attack; the loop below also requires at least one neighbour
        // owned by the local player.
        if (nation.Owner != localPlayer && nation.Owner != null && !localPlayer.PlayersUnavailableForAttack.Contains(nation.Owner)) {
            bool hasEnemyConnection = false;
            foreach (Nation connectedNation in nation.connections) {
                if (connectedNation.Owner == localPlayer) {
                    hasEnemyConnection = true;
                    break;
                }
            }

            if (hasEnemyConnection) {
                selectedNation = nation;
				
				PlayerAction action = null;
				if (card.CardType == CardType.SMALL_AIR_RAID) {
					action = ActionFactory.Instance.CreateSmallAirRaidAction(localPlayer, selectedNation, card);
				} else if (card.CardType == CardType.MEDIUM_AIR_RAID) {
					action = ActionFactory.Instance.CreateMediumAirRaidAction(localPlayer, selectedNation, card);
				}

				// Online Play: Send Action to other players
				if (gameViewController.OnlineGame) {
					string message = string.Empty;
					if (card.CardType == CardType.SMALL_AIR_RAID) {
						message = OnlineMessage.LIGHT_BOMB_MESSAGE;
					} else if (card.CardType == CardType.MEDIUM_AIR_RAID) {
						message = OnlineMessage.MEDIUM_BOMB_MESSAGE;
					}
					
					// The message reuses the queued action's id and carries the target nation id
					// and the card id.
					PlayerActionMessage playerAction = new PlayerActionMessage(message, localPlayer, action.ActionId);
					playerAction.ActionData.Add("NationId", nation.nationId);
					playerAction.ActionData.Add("CardId", card.CardId);
					playerAction.Send();
				}
				localPlayer.AddActionToQueue(action);
            } else {
                NGUITools.PlaySound(errorAudioClip);
                gameViewController.statusLabel.text = Localization.Localize("SelectNeighborToBombard");
                return;
            }
        } else {
            // Error
            NGUITools.PlaySound(errorAudioClip);
            // An unowned nation or one of the local player's own only plays the error sound and
            // then falls through to the interface refresh below; only an ally's nation also sets a
            // status message and returns early.
            if (localPlayer.PlayersUnavailableForAttack.Contains(nation.Owner)) {
                gameViewController.statusLabel.text = Localization.Localize("CannotBombardAlly");
                return;
            }
        }
        UpdateUserInterface();
    }

    public override void OnLongPress(Nation nation) {
        OnTap(nation);
    }

    public override void UpdateUserInterface() {
        if (selectedNation == null) {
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
        gameViewController.statusLabel.text = Localization.Localize("SelectToBombard");
    }
    #endregion
}
