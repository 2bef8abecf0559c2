/*
 * Lets the local player aim a card at another player rather than a nation. OnEnable rebuilds a
 * grid of buttons, one per opponent who still owns nations and is not an ally, and slides the
 * selection panel in. A button press calls SelectPlayer, which queues the action once and, online,
 * sends the target's colour id and the card id. Init must supply the card and game before
 * enabling, because OnEnable reads game.Players.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SabotageTool : LocalPlayerTool {
	
	private Player selectedPlayer;
	public UnityEngine.Object playerButtonPrefab;
	
	public UIGrid buttonGrid;
	private Card card;
	private Game game;
	/// <summary>
	/// playerButtons and players are parallel lists: the button at index i stands for the player at
	/// index i.
	/// </summary>
	private List<GameObject> playerButtons;
	private List<Player> players;
	
	public TweenPosition playerSelectTweener;
	
	public void Init(Card card, Game game) {
		this.card = card;
		this.game = game;
		this.selectedPlayer = null;
	}
	
	public override void OnEnable ()
	{
		base.OnEnable ();

        if (buttonGrid.transform.childCount > 0)
        {
            // Children are copied to a list first so detaching them does not change the transform
            // being enumerated. Destroy only takes effect at the end of the frame, so each child
            // is also unparented at once to keep it out of Reposition below.
            List<Transform> buttonsToDestroy = new List<Transform>();
            foreach (Transform child in buttonGrid.transform)
            {
                buttonsToDestroy.Add(child);
            }

            foreach (Transform child in buttonsToDestroy)
            {
                Destroy(child.gameObject);
                child.parent = null;
            }
        }

        if (playerButtons == null)
        {
            playerButtons = new List<GameObject>();
            players = new List<Player>();
        }
        else
        {
            playerButtons.Clear();
            players.Clear();
        }

        foreach (Player player in game.Players)
        {
            if (player != localPlayer && player.NationsOwned.Count > 0 && !localPlayer.PlayersUnavailableForAttack.Contains(player))
            {
                GameObject playerButton = Instantiate(playerButtonPrefab) as GameObject;
                UISprite playerSprite = playerButton.GetComponentInChildren<UISprite>();
                // Sprite names use colorId plus one, e.g. colorId 0 gives
                // player_select_player1@2x.
                playerSprite.spriteName = "player_select_player" + (player.colorId + 1) + "@2x";
                UILabel label = playerButton.GetComponentInChildren<UILabel>();
                label.text = player.playerName;
                // NGUI's UIButtonMessage calls SelectPlayer on this object and passes the button's
                // own GameObject.
                UIButtonMessage buttonMessage = playerButton.GetComponent<UIButtonMessage>();
                buttonMessage.functionName = "SelectPlayer";
                buttonMessage.target = gameObject;
                playerButton.transform.parent = buttonGrid.transform;
                // Reparenting keeps world scale, so local scale is reset to one under the grid.
                playerButton.transform.localScale = Vector3.one;
                playerButtons.Add(playerButton);
                players.Add(player);
            }
        }

        buttonGrid.Reposition();
		
		playerSelectTweener.Play(true);
	}
	
	public override void OnDisable ()
	{
		base.OnDisable ();
	}
	
	public void SelectPlayer(GameObject playerButtonGO) {
		// Only the first pick after Init counts.
		if(selectedPlayer != null) {
			return;
		}
		 
		playerSelectTweener.Play(false);
		int btnIndex = playerButtons.IndexOf(playerButtonGO);
		
		selectedPlayer = players[btnIndex];
		SabotageAction action = ActionFactory.Instance.CreateSabotageAction(localPlayer, selectedPlayer, card);
		if(gameViewController.OnlineGame) {
			PlayerActionMessage message = new PlayerActionMessage(OnlineMessage.SABOTAGE_MESSAGE, localPlayer, action.ActionId);
			// The target is identified online by its colorId.
			message.ActionData.Add("TargetId", selectedPlayer.colorId);
			message.ActionData.Add("CardId", card.CardId);
			message.Send();
		}
		localPlayer.AddActionToQueue(action);
		UpdateUserInterface();
	}
	
	/// <summary>
	/// Map taps and long presses are ignored; targets are chosen only through the buttons.
	/// </summary>
	public override void OnTap (Nation nation)
	{
		
	}
	
	public override void OnLongPress (Nation nation)
	{
		
	}
	
	public override void UpdateUserInterface ()
	{
		if(selectedPlayer == null) {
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
		gameViewController.statusLabel.text = Localization.Localize("SelectToSabotage");
	}
	
	public override void OnClose ()
	{
		// Slides the selection panel back out when the tool is closed.
		playerSelectTweener.Play(false);
	}
}
