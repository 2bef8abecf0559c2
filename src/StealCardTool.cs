/*
 * Handles the steal-card effect. When enabled, it rebuilds a grid with one button per opponent who
 * owns nations, holds cards and is not in the local player's unavailable-for-attack list, then
 * slides the panel in. Choosing a button picks a random card from that player, queues a steal
 * action (sending it online when applicable) and slides the panel out. Init must run before
 * enabling so that the card and game are set.
 */
using UnityEngine;
using System.Collections.Generic;

public class StealCardTool : LocalPlayerTool
{
	/// <summary>
	/// Null until a player is chosen. SelectPlayer uses it to ignore further presses, and
	/// UpdateUserInterface uses it to pick which buttons to show. Only Init clears it.
	/// </summary>
	private Player selectedPlayer;
	
	public Object playerButtonPrefab;
	public UIGrid buttonGrid;
	
	private Card card;
	private Game game;
	
	/// <summary>
	/// Parallel lists: the button at index i belongs to the player at index i. SelectPlayer relies
	/// on this to map a pressed button back to its player.
	/// </summary>
	private List<GameObject> playerButtons;
	private List<Player> players;
	
	public TweenPosition playerSelectTweener;
	
	public void Init(Card card, Game game)
	{
		this.card = card;
		this.game = game;
		this.selectedPlayer = null;
	}
	
	public override void OnEnable()
	{
		base.OnEnable();
		
		//Clear out buttons already present.
		if(buttonGrid.transform.childCount > 0)
		{
			// The children are copied out first because the loop below reparents each transform,
			// which would disturb iteration over buttonGrid.transform itself.
			List<Transform> tempList = new List<Transform>();
			foreach(Transform t in buttonGrid.transform) tempList.Add(t);
			
			foreach(Transform t in tempList)
			{
				Destroy(t.gameObject);
				// Destroy only takes effect at the end of the frame, so detaching now keeps the
				// old buttons out of the Reposition below.
				t.parent = null;
			}
		}
		
		if(playerButtons == null)
		{
			playerButtons = new List<GameObject>();
			players = new List<Player>();
		}
		else
		{
			playerButtons.Clear();
			players.Clear();
		}
		
		//Create buttons for each player.
		
		foreach(Player player in game.Players)
		{
			if(player == localPlayer) continue;
			if(player.NationsOwned.Count == 0) continue;
			if(player.Cards.Count == 0) continue;
			if(localPlayer.PlayersUnavailableForAttack.Contains(player)) continue;
			
			//Create a button for them.
			GameObject buttonGO = Instantiate(playerButtonPrefab) as GameObject;
			buttonGO.name = "Steal Card Player Button";
			
			UISprite sprite = buttonGO.GetComponentInChildren<UISprite>();
			// colorId starts at zero while the sprite numbers start at 1, so colorId 0 gives
			// player_select_player1@2x.
			sprite.spriteName = "player_select_player" + (player.colorId+1) + "@2x";
			
			UILabel label = buttonGO.GetComponentInChildren<UILabel>();
			label.text = player.playerName;
			
			UIButtonMessage buttonMessage = buttonGO.GetComponent<UIButtonMessage>();
			// NGUI's UIButtonMessage calls SelectPlayer on this tool's GameObject and passes the
			// pressed button as the argument.
			buttonMessage.functionName = "SelectPlayer";
			buttonMessage.target = this.gameObject;
			
			buttonGO.transform.parent = buttonGrid.transform;
			buttonGO.transform.localScale = Vector3.one;
			
			playerButtons.Add(buttonGO);
			players.Add(player);
		}
		
		buttonGrid.Reposition();
		
		playerSelectTweener.Play(true);
	}
	
	public override void OnDisable()
	{
		base.OnDisable();
	}
	
	public void SelectPlayer(GameObject playerButtonGO)
	{
		// A press after a player has been chosen is ignored, so only one steal is queued per Init.
		if(this.selectedPlayer != null) return;
		
		this.playerSelectTweener.Play(false);
		
		int playerButtonIndex = playerButtons.IndexOf(playerButtonGO);

		this.selectedPlayer = players[playerButtonIndex];
		
		// The integer Random.Range excludes its upper bound, so with 3 cards the index is 0, 1 or
		// 2.
		Card cardToSteal = selectedPlayer.Cards[Random.Range(0, selectedPlayer.Cards.Count)];
		
		//Then play stealing it.
		
		StealCardAction action = ActionFactory.Instance.CreateStealCardAction(localPlayer,
		                                                                      selectedPlayer,
		                                                                      this.card,
		                                                                      cardToSteal);
		
		if(this.gameViewController.OnlineGame)
		{
			PlayerActionMessage actionMessage = new PlayerActionMessage(OnlineMessage.STEAL_CARD_MESSAGE, this.localPlayer, action.ActionId);
			actionMessage.ActionData.Add("StolenFromId", this.selectedPlayer.colorId);
			actionMessage.ActionData.Add("StolenCardId", cardToSteal.CardId);
			actionMessage.ActionData.Add("CardId", this.card.CardId);
			actionMessage.Send();
		}
		
		localPlayer.AddActionToQueue(action);
		
		// The refresh now takes the chosen-player branch, which hides Cancel and shows a disabled
		// Cards button.
		UpdateUserInterface();
	}
	
	public override void OnTap(Nation nation)
	{
		//Do nothing.
	}
	
	public override void OnLongPress(Nation nation)
	{
		//Do nothing.
	}
	
	public override void UpdateUserInterface()
	{
		if(this.selectedPlayer == null)
		{
			NGUITools.SetActive(this.gameViewController.cancelCardButton.gameObject, true);
			NGUITools.SetActive(this.gameViewController.cardsButton.gameObject, false);
			this.gameViewController.cancelCardButton.isEnabled = true;
		}
		else
		{
			NGUITools.SetActive(this.gameViewController.cancelCardButton.gameObject, false);
			this.gameViewController.cancelCardButton.isEnabled = false;
		
			NGUITools.SetActive(this.gameViewController.cardsButton.gameObject, true);
			this.gameViewController.cardsButton.isEnabled = false;
		}
		
		this.gameViewController.doneButton.isEnabled = false;

		this.gameViewController.fortifyButton.isEnabled = false;

		this.gameViewController.statusLabel.text = Localization.Localize("SelectToSabotage");
	}
	
	public override void OnClose()
	{
		// Closing slides the panel out but leaves selectedPlayer and the button lists as they are.
		this.playerSelectTweener.Play(false);
	}
}
