/*
 * Fills one row of the game-over table from its player. Both player and gvc must be set before
 * UpdateUI runs.
 */
using UnityEngine;

public class GameOverCell : MonoBehaviour {
	
	public Player player;
	public GameViewController gvc;
	public UISprite playerMedalSprite;
	public UISprite playerIconSprite;
	public UILabel playerNameLabel;
	public UILabel playerNationsConqueredLabel;
	public UILabel playerNationsLostLabel;
	public UILabel playerTroopsKilledLabel;
	public UILabel playerTroopsLostLabel;
	public UILabel playerSuccessRateLabel;
	public UILabel playerRankedPointsLabel;

	public void UpdateUI() 
	{
		if (gvc.OnlineGame)
		{
			playerMedalSprite.spriteName = "medal_" + player.level + "@2x";
			playerMedalSprite.MakePixelPerfect();
		}
		else
		{
			NGUITools.SetActive(playerMedalSprite.gameObject, false);
			// Offline rows drop the medal and shift the icon and name left by the medal's width
			// plus 15, which closes the gap.
			Vector3 offset = new Vector3( -playerMedalSprite.cachedTransform.localScale.x - 15, 0, 0);
			playerIconSprite.transform.localPosition += offset;
			playerNameLabel.transform.localPosition += offset;
		}
		
		// Sprite suffixes start at 1, so colorId 0 uses "player_select_player1@2x".
		playerIconSprite.spriteName = "player_select_player" + (player.colorId + 1) + "@2x";
		playerNameLabel.text = player.playerName;
		playerNationsConqueredLabel.text = player.NumberOfConqueredNationsInGame.ToString();
		playerNationsLostLabel.text = player.NumberOfNationsLostInGame.ToString();
		playerTroopsKilledLabel.text = player.NumberOfTroopsKilledInGame.ToString();
		playerTroopsLostLabel.text = player.NumberOfTroopsLostInGame.ToString();

		int successRate = 100;
		if (player.NumberOfTroopsLostInGame > 0) 
		{
			// Integer percentage of troops killed out of all troops killed and lost, e.g. 3 killed
			// and 1 lost gives 300/4 = 75. With no losses it shows 100, even with no kills.
			successRate = player.NumberOfTroopsKilledInGame * 100 / (player.NumberOfTroopsLostInGame + player.NumberOfTroopsKilledInGame);
		} 
		playerSuccessRateLabel.text = successRate.ToString();
		
		if (player.game.ranked)
		{
			// Points are shown once the player's result is settled, by losing or winning; until
			// then "?" is shown.
			if (player.Lost || player.game.winner == player)
			{
				playerRankedPointsLabel.text = player.RankedPoints.ToString();
			}
			else
			{
				playerRankedPointsLabel.text = "?";
			}
		}
		else
		{
			playerRankedPointsLabel.text = "-";
		}
	}
}
