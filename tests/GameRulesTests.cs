using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class GameRulesTests : SceneTest
{
	[Fact]
	public void RoundsOfAnInvasionGameSkipPlayersWhoLost()
	{
		Game game = OfflineGame(GameType.INVASION_GAME_TYPE, false, false, 1, PlayerType.HUMAN_PLAYER_TYPE, PlayerType.HUMAN_PLAYER_TYPE, PlayerType.HUMAN_PLAYER_TYPE);
		Assert.Equal(RoundType.FIRST_REINFORCEMENTS_ROUND, game.RoundType);
		Player first = game.GetActivePlayer();
		game.EndTurn();
		game.EndTurn();
		Assert.Equal(RoundType.FIRST_REINFORCEMENTS_ROUND, game.RoundType);
		game.EndTurn();
		Assert.Equal(RoundType.ATTACK_ROUND, game.RoundType);
		Assert.Same(first, game.GetActivePlayer());
		game.Players[(game.Players.IndexOf(first) + 1) % 3].Lost = true;
		game.EndTurn();
		Assert.Same(game.Players[(game.Players.IndexOf(first) + 2) % 3], game.GetActivePlayer());
		game.EndTurn();
		Assert.Equal(RoundType.ATTACK_ROUND, game.RoundType);
		Assert.Equal(1, game.RoundNumber);
		Assert.Same(first, game.GetActivePlayer());
		Assert.Empty(Engine.errors);
	}
}
