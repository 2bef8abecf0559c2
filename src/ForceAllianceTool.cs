/*
 * Lets the local player pick another player for a forced-alliance card from a grid of buttons.
 * Init stores the card and game and clears the choice. OnEnable then rebuilds one button per
 * eligible player and slides the panel in. A button press reaches SelectPlayer by message, which
 * finds the player by the button's position, builds the action, sends it in online games and
 * queues it. Nation taps do nothing in this tool.
 */
using UnityEngine;
using System.Collections.Generic;

public class ForceAllianceTool : LocalPlayerTool {

    //Selected Player
    private Player selectedPlayer;

    // Card Used
    private Card card;

    // Game
    private Game game;

    public Object playerButtonPrefab;
    public UIGrid buttonGrid;
    
    // player buttons
    private List<GameObject> playerButtons;
    private List<Player> players;
    public TweenPosition playerSelectTweener;

    /// <summary>
    /// Must run before the tool is enabled, because OnEnable reads game.Players.
    /// </summary>
    public void Init(Card card, Game game) {
        this.card = card;
        this.game = game;
        this.selectedPlayer = null;
    }

    #region implemented from Monobehaviour

    public override void OnEnable() {
        base.OnEnable();

        // Remove buttons from grid if already made
        if (buttonGrid.transform.childCount > 0) {
            // Children are copied to a list first so the grid is not changed while it is being
            // walked. Each is unparented right away because Destroy takes effect only at the end
            // of the frame, and Reposition below would otherwise still count the old buttons.
            List<Transform> children = new List<Transform>();
            foreach (Transform child in buttonGrid.transform) {
                children.Add(child);
            }
            foreach (Transform child in children) {
                Destroy(child.gameObject);
                child.parent = null;
            }
        }

        if (playerButtons == null) {
            playerButtons = new List<GameObject>();
            players = new List<Player>();
        } else {
            playerButtons.Clear();
            players.Clear();
        }

        // A player gets a button only if it is not the local player, owns at least one nation, and
        // neither side has marked the other as unavailable for attack.
        foreach (Player player in game.Players) {
            if (player != localPlayer && player.NationsOwned.Count > 0 &&
            !localPlayer.PlayersUnavailableForAttack.Contains(player) &&
            !player.PlayersUnavailableForAttack.Contains(localPlayer)) {
                GameObject playerButton = Instantiate(playerButtonPrefab) as GameObject;
                UISprite playerColor = playerButton.GetComponentInChildren<UISprite>();
                // Sprite names count colours from 1, so colorId 0 gives player_select_player1@2x.
                playerColor.spriteName = "player_select_player" + (player.colorId + 1) + "@2x";
                UILabel playerName = playerButton.GetComponentInChildren<UILabel>();
                playerName.text = player.playerName;
                UIButtonMessage buttonMessage = playerButton.GetComponent<UIButtonMessage>();
                buttonMessage.functionName = "SelectPlayer";
                buttonMessage.target = gameObject;
                playerButton.transform.parent = buttonGrid.transform;
                playerButton.transform.localScale = Vector3.one;
                // playerButtons and players are filled in step, so a button's index in one list is
                // its player's index in the other.
                playerButtons.Add(playerButton);
                players.Add(player);
            }
        }
        buttonGrid.Reposition();
        playerSelectTweener.Play(true);
    }

    public override void OnDisable() {
        base.OnDisable();
    }

    #endregion

    // Select button handler
    public void SelectPlayer(GameObject playerButtonGO) {
        // The first selection wins; later presses are ignored until Init clears selectedPlayer.
        if (selectedPlayer != null) {
            return;
        }

        this.playerSelectTweener.Play(false);

        int index = playerButtons.IndexOf(playerButtonGO);

        selectedPlayer = players[index];
        ForceAllianceAction forceAction = ActionFactory.Instance.CreateForceAllianceAction(localPlayer, selectedPlayer, card);

        // Online Play: Send Action to other players
		if (gameViewController.OnlineGame) {
			PlayerActionMessage playerAction = new PlayerActionMessage(OnlineMessage.FORCED_ALLIANCE_MESSAGE, localPlayer, forceAction.ActionId);
			// The target player is identified by its colorId in the online message.
			playerAction.ActionData.Add("TargetId", selectedPlayer.colorId);
			playerAction.ActionData.Add("CardId", card.CardId);
			playerAction.Send();
		}
		localPlayer.AddActionToQueue(forceAction);

        UpdateUserInterface();
    }

    #region implemented from Tool
    public override void OnTap(Nation nation) {

    }

    public override void OnLongPress(Nation nation) {
    }
    #endregion

    #region IGameViewController implemented members

    public override void UpdateUserInterface() {
        if (selectedPlayer == null) {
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
        gameViewController.statusLabel.text = Localization.Localize("SelectForAlliance");
    }

    public override void OnClose() {
        playerSelectTweener.Play(false);
    }

    #endregion
}
