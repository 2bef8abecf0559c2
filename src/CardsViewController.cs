/*
 * Shows the current player's hand one card at a time and plays the chosen card. ShowCardsForPlayer
 * stores the player, clamps the player's own cardIdx, refreshes the view and pushes this panel
 * onto FocusController. The index lives on Player, not here, so it persists between openings.
 * NextCard and PrevCard move it and redraw. UseCard closes the panel, then either sets up and
 * activates a targeting tool on GameViewController, or queues a bonus action (sending it as a
 * message in online games). UpdateButtons enables the use button only in the ATTACK phase and, for
 * targeted cards, only when some other player is a legal target.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CardsViewController : MonoBehaviour, IFocusable
{
	public GameViewController gameViewController;
	public GameObject cardsPanel;
	public UISprite cardSprite;
	public UILabel cardTitle;
	public UILabel cardDescription;
	public UIImageButton nextButton;
	public UIImageButton prevButton;
	public UIImageButton useCardButton;
	
	/// <summary>
	/// Set by ShowCardsForPlayer; every other method reads it, so that call must come first.
	/// </summary>
	private Player player;
	
	public void ShowCardsForPlayer(Player player)
	{
		this.player = player;

		NGUITools.SetActive(cardsPanel, true);
		// Clamps the stored index into the hand, e.g. 5 cards and index 7 gives 4, and -1 gives 0.
		// An empty hand gives -1, which UpdateCardPlaceholder would then index, so the panel must
		// only be shown for a player holding at least one card.
		player.cardIdx = player.cardIdx < 0 ? 0 : player.cardIdx >= player.Cards.Count ? player.Cards.Count - 1 : player.cardIdx;
		// Runs after the clamp because both refresh methods index Cards with cardIdx.
		this.UpdateButtons();
		this.UpdateCardPlaceholder();
		// Pushed last so the panel takes focus only once it shows valid content; Close and
		// OnDestroy take it back off.
		FocusController.Instance.Push(this);
	}
	
	public void HideCards()
	{
		Close();
	}

	private void OnDestroy()
	{
		// Keeps a destroyed panel from staying registered with FocusController.
		FocusController.Instance.Remove(this);
	}

	public void Close()
	{
		NGUITools.SetActive(cardsPanel, false);
		FocusController.Instance.Remove(this);
	}
	
	public void UseCard() 
	{	
		// The panel is closed and focus released before any tool is activated. The card is still
		// read from the unchanged index.
		this.HideCards();
		Card currentCard = player.Cards[player.cardIdx];
		
		switch (currentCard.CardType) 
		{
		case CardType.SMALL_AIR_RAID:
		case CardType.MEDIUM_AIR_RAID:
			// Targeted cards share one pattern: fetch the tool registered for the card, give it
			// the card with Init, then make it the active tool. The player then picks the target
			// on the map.
			AirRaidTool ars = gameViewController.GetPlayerTool(PlayerTools.AIR_RAID_TOOL) as AirRaidTool;
			ars.Init(currentCard);
			gameViewController.ActivatePlayerTool(ars);
			break;
		case CardType.BIG_AIR_RAID:
			NuclearTool nt = gameViewController.GetPlayerTool(PlayerTools.NUCLEAR_TOOL) as NuclearTool;
			nt.Init(currentCard);
			gameViewController.ActivatePlayerTool(nt);
			break;
		case CardType.KILL_THE_GENERAL:
			KillTheGeneralTool ktg = gameViewController.GetPlayerTool(PlayerTools.KILL_THE_GENERAL_TOOL) as KillTheGeneralTool;
			ktg.Init(currentCard);
			gameViewController.ActivatePlayerTool(ktg);
			break;
		case CardType.SMALL_REINFORCEMENTS:
		case CardType.MEDIUM_REINFORCEMENTS:
		case CardType.BIG_REINFORCEMENTS:
			ReinforceTool reinforceTool = gameViewController.GetPlayerTool(PlayerTools.REINFORCEMENTS_TOOL) as ReinforceTool;
			reinforceTool.Init(currentCard);
			gameViewController.ActivatePlayerTool(reinforceTool);
			break;
		case CardType.ATTACK_BONUS:
			// Bonus cards need no target, so the action is built and queued at once, and the cards
			// button is turned off.
			MoraleAction morale = ActionFactory.Instance.CreateMoraleAction(player, currentCard);
			if (gameViewController.OnlineGame)
			{
				// Online games also broadcast the action with its ActionId and the card's CardId
				// before it is queued locally.
				PlayerActionMessage message = new PlayerActionMessage(OnlineMessage.MORALE_MESSAGE, player, morale.ActionId);
				message.ActionData.Add("CardId", currentCard.CardId);
				message.Send();
			}
			player.AddActionToQueue(morale);
			gameViewController.cardsButton.isEnabled = false;
			break;
		case CardType.DEFENSE_BONUS:
			MilitiaSupportAction militia = ActionFactory.Instance.CreateMilitiaAction(player, currentCard);
			if (gameViewController.OnlineGame)
			{
				PlayerActionMessage message = new PlayerActionMessage(OnlineMessage.MILITIA_SUPPORT_MESSAGE, player, militia.ActionId);
				message.ActionData.Add("CardId", currentCard.CardId);
				message.Send();
			}
			player.AddActionToQueue(militia);
            gameViewController.cardsButton.isEnabled = false; 
			break;
		case CardType.SABOTAGE:
			SabotageTool sabotageTool = gameViewController.GetPlayerTool(PlayerTools.SABOTAGE_TOOL) as SabotageTool;
			// These three tools also take the Game, since their checks look at other players.
			sabotageTool.Init(currentCard, gameViewController.Game);
			gameViewController.ActivatePlayerTool(sabotageTool);
			break;
		case CardType.STEAL_CARD:
			StealCardTool scTool = gameViewController.GetPlayerTool(PlayerTools.STEAL_CARD_TOOL) as StealCardTool;
			scTool.Init(currentCard, gameViewController.Game);
			gameViewController.ActivatePlayerTool(scTool);
			break;
		case CardType.FORCED_ALIANCE:
			ForceAllianceTool faTool = gameViewController.GetPlayerTool(PlayerTools.FORCE_ALLIANCE_TOOL) as ForceAllianceTool;
			faTool.Init(currentCard, gameViewController.Game);
			gameViewController.ActivatePlayerTool(faTool);
			break;
		}
	}
	
	public void CancelCard()
	{
		// Only a local active player is put back on the attack-nation tool. For a remote active
		// player nothing changes.
		Player activePlayer = gameViewController.Game.GetActivePlayer();
		if (gameViewController.IsPlayerLocal(activePlayer))
		{
			gameViewController.ActivatePlayerTool(gameViewController.GetPlayerTool(PlayerTools.ATTACK_NATION_TOOL));
		}
	}
	
	public void NextCard() 
	{
		if (player.Cards.Count > player.cardIdx - 1) 
		{
			player.cardIdx++;
			this.UpdateCardPlaceholder();
			this.UpdateButtons();
		}
	}
	
	public void PrevCard() 
	{
		// UpdateButtons turns the prev button off once the index reaches 0.
		player.cardIdx--;
		this.UpdateCardPlaceholder();
		this.UpdateButtons();
	}
	
	private void UpdateCardPlaceholder() 
	{
		// Maps the current card's type to two localization keys and a sprite name. A type without
		// a case leaves the previous card's text and sprite in place.
		Card currentCard = player.Cards[player.cardIdx];
		
		switch (currentCard.CardType) 
		{
		case CardType.SMALL_AIR_RAID:
			this.cardDescription.text = Localization.Localize("SmallAirRaidCard");
			this.cardTitle.text = Localization.Localize("SmallAirRaidCardTitle");
			this.cardSprite.spriteName = "smallAirRaidCard@2x";
			break;
		case CardType.MEDIUM_AIR_RAID: 
			this.cardDescription.text = Localization.Localize("MediumAirRaidCard");
			this.cardTitle.text = Localization.Localize("MediumAirRaidCardTitle");
			this.cardSprite.spriteName = "mediumAirRaidCard@2x";
			break;
		case CardType.BIG_AIR_RAID:
			this.cardDescription.text = Localization.Localize("NuclearAirRaidCard");
			this.cardTitle.text = Localization.Localize("NuclearAirRaidCardTitle");
			this.cardSprite.spriteName = "nuclearAirRaidCard@2x";
			break;
		case CardType.SMALL_REINFORCEMENTS: 
			this.cardDescription.text = Localization.Localize("SmallReinforcementsCard");
			this.cardTitle.text = Localization.Localize("SmallReinforcementsCardTitle");
			this.cardSprite.spriteName = "smallReinforcementsCard@2x";
			break;
		case CardType.MEDIUM_REINFORCEMENTS: 
			this.cardDescription.text = Localization.Localize("MediumReinforcementsCard");
			this.cardTitle.text = Localization.Localize("MediumReinforcementsCardTitle");
			this.cardSprite.spriteName = "mediumReinforcementsCard@2x";
			break;
		case CardType.BIG_REINFORCEMENTS: 
			this.cardDescription.text = Localization.Localize("BigReinforcementsCard");
			this.cardTitle.text = Localization.Localize("BigReinforcementsCardTitle");
			this.cardSprite.spriteName = "bigReinforcementsCard@2x";
			break;
		case CardType.ATTACK_BONUS:
			this.cardDescription.text = Localization.Localize("AttackBonusCard");
			this.cardTitle.text = Localization.Localize("AttackBonusCardTitle");
			this.cardSprite.spriteName = "moraleCard@2x";
			break;
		case CardType.DEFENSE_BONUS:
			this.cardDescription.text = Localization.Localize("DefenseBonusCard");
			this.cardTitle.text = Localization.Localize("DefenseBonusCardTitle");
			this.cardSprite.spriteName = "militiaSupportCard@2x";
			break;
        case CardType.STEAL_CARD:
			this.cardDescription.text = Localization.Localize("StealCard");
			this.cardTitle.text = Localization.Localize("StealCardTitle");
			this.cardSprite.spriteName = "stealCard@2x";
			break;
		case CardType.FORCED_ALIANCE:
			this.cardDescription.text = Localization.Localize("ForcedAllianceCard");
			this.cardTitle.text = Localization.Localize("ForcedAllianceCardTitle");
			this.cardSprite.spriteName = "forcedAllianceCard@2x";
			break;
		case CardType.KILL_THE_GENERAL: 
			this.cardDescription.text = Localization.Localize("KillTheGeneralCard");
			this.cardTitle.text = Localization.Localize("KillTheGeneralCardTitle");
			this.cardSprite.spriteName = "killTheGeneralCard@2x";
			break;
		case CardType.SABOTAGE:
			this.cardDescription.text = Localization.Localize("SabotageCard");
			this.cardTitle.text = Localization.Localize("SabotageCardTitle");
			this.cardSprite.spriteName = "sabotageCard@2x";
			break;
		}
	}
	
	void UpdateButtons()
	{
		// With 3 cards at index 2, prev is on and next is off; with 1 card both are off.
		this.prevButton.isEnabled = player.cardIdx > 0;
		this.nextButton.isEnabled = player.cardIdx < player.Cards.Count - 1;

		// Outside the ATTACK phase no card can be used, whatever its type.
		if (player.PlayerPhase != PlayerPhase.ATTACK)
		{
			this.useCardButton.isEnabled = false;
			return;
		}

		Card currentCard = player.Cards[player.cardIdx];
		
		Game game = gameViewController.Game;
		switch (currentCard.CardType) 
		{
		case CardType.STEAL_CARD:
			// Steal needs another player who holds cards and is not in this player's
			// PlayersUnavailableForAttack list.
			foreach (Player p in game.Players) 
			{
				if (player != p && p.Cards.Count > 0 && !player.PlayersUnavailableForAttack.Contains(p)) 
				{
					this.useCardButton.isEnabled = true;
					return;
				}
			}
			this.useCardButton.isEnabled = false;
			break;
		case CardType.FORCED_ALIANCE:
			this.useCardButton.isEnabled = false;
			// Stays true unless some other player with nations does not list this player in their
			// own PlayersUnavailableForAttack.
			bool allDefeated = true;
			foreach (Player p in game.Players) 
			{
				if (player != p && p.NationsOwned.Count > 0 && !p.PlayersUnavailableForAttack.Contains(player)) 
				{
					allDefeated = false;
				}
				// Enabling needs a second, separate test as well: some other player with nations
				// whom this player may attack. The use button ends up on only if both tests pass.
				if (player != p && p.NationsOwned.Count > 0 && !player.PlayersUnavailableForAttack.Contains(p)) 
				{
					this.useCardButton.isEnabled = true;
				}
			}
			if (!this.useCardButton.isEnabled || allDefeated) 
			{
				this.useCardButton.isEnabled = false;
			}
			break;
		case CardType.SABOTAGE:
			// Sabotage and the air raids need another player who owns at least one nation and is
			// attackable by this player.
			foreach (Player p in game.Players) 
			{
				if (player != p && p.NationsOwned.Count > 0 && !player.PlayersUnavailableForAttack.Contains(p)) 
				{
					this.useCardButton.isEnabled = true;
					return;
				}
			}
			this.useCardButton.isEnabled = false;
			break;
		case CardType.SMALL_AIR_RAID:
		case CardType.MEDIUM_AIR_RAID:
		case CardType.BIG_AIR_RAID:
			foreach (Player p in game.Players) 
			{
				if (player != p && p.NationsOwned.Count > 0 && !player.PlayersUnavailableForAttack.Contains(p)) 
				{
					this.useCardButton.isEnabled = true;
					return;
				}
			}
			this.useCardButton.isEnabled = false;
			break;
		case CardType.KILL_THE_GENERAL:
			foreach (Player p in game.Players) 
			{
				// Counts a player only if some nation remains attackable. For example, 3 owned
				// with 3 unavailable does not count, but 3 owned with 2 unavailable does.
				if (player != p && p.NationsOwned.Count > p.NationsUnavailableForAttack.Count && !player.PlayersUnavailableForAttack.Contains(p)) 
				{
					this.useCardButton.isEnabled = true;
					return;
				}
			}
			this.useCardButton.isEnabled = false;
			break;
		default:
			// Reinforcement and bonus cards have no target, so they are always usable in the
			// ATTACK phase.
			this.useCardButton.isEnabled = true;
			break;
		}
	}
}
