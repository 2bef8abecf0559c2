/*
 * Shows the local player's queued messages one at a time, first entry first, with the other game
 * buttons disabled. Close drops the shown message and re-renders; once the list is empty the panel
 * is hidden and the controller is asked to update the player tool.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MessageTool : LocalPlayerTool
{
	public UIPanel messagePanel;
	public UILabel messageLabel;
	public override void UpdateUserInterface()
	{
		List<String> messages = gameViewController.Messages[localPlayer.playerId];
		if(messages.Count > 0) {
			string message = messages[0];
			messageLabel.text = message;
			NGUITools.SetActive(messagePanel.gameObject, true);
			
			gameViewController.cardsButton.isEnabled = false;
			NGUITools.SetActive(gameViewController.cancelCardButton.gameObject, false);
			gameViewController.infoButton.isEnabled = false;
			gameViewController.doneButton.isEnabled = false;
			gameViewController.menuButton.isEnabled = false;
			NGUITools.SetActive(gameViewController.fortifyButton.gameObject, false);
			gameViewController.statusLabel.text = string.Empty;
		} else {
			NGUITools.SetActive(messagePanel.gameObject, false);
			gameViewController.UpdatePlayerTool();
		}
	}
	
	private void Close() {
		List<String> messages = gameViewController.Messages[localPlayer.playerId];
		messages.RemoveAt(0);
		UpdateUserInterface();
	}
}
