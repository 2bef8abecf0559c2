// The game's rules on the host's "Game" scene: rounds, reinforcements, attacks, the action queue, saving and resuming.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

public class GameRulesTests : SceneTest
{
	/// <summary>
	/// Shorthand for a human seat, so the player lists passed to OfflineGame read as one H per
	/// player.
	/// </summary>
	const PlayerType H = PlayerType.HUMAN_PLAYER_TYPE;

	/// <summary>
	/// Returns the seat step places after p, wrapping past the last seat: with three players and p
	/// at index 2, step 1 and step 4 both give index 0.
	/// </summary>
	static Player Next(Game game, Player p, int step = 1)
	{
		return game.Players[(game.Players.IndexOf(p) + step) % game.Players.Count];
	}

	/// <summary>
	/// Both ends are included: Ids(13, 17) yields the five ids 13 to 17.
	/// </summary>
	static int[] Ids(int from, int to)
	{
		return Enumerable.Range(from, to - from + 1).ToArray();
	}

	// p gets the nations ids, rest all the others.
	static void Deal(Game game, Player p, Player rest, params int[] ids)
	{
		// Emptying every list first keeps a nation out of its old owner's list; players other than
		// p and rest end with none.
		foreach (Player q in game.Players) {
			q.NationsOwned.Clear();
		}
		foreach (Nation n in game.map.nations) {
			Player to = ids.Contains(n.nationId) ? p : rest;
			n.Owner = to;
			to.NationsOwned.Add(n);
		}
	}

	/// <summary>
	/// The bonus these tests expect: for each continent the map reports for p, half its nation
	/// count rounded down, so a 9-nation continent adds 4.
	/// </summary>
	static int Bonus(Game game, Player p)
	{
		return game.map.GetContinentsOwnedByPlayer(p).Sum(c => c.nations.Count / 2);
	}

	[Fact]
	public void NationsThenCommandCentresAreTappedInTurnsThenFirstReinforcementsSkippingWhoLost()
	{
		Game game = OfflineGame(GameType.INVASION_GAME_TYPE, true, true, 1, H, H, H);
		Assert.Equal(RoundType.SELECT_NATIONS_ROUND, game.RoundType);
		Assert.Contains("Status: Select a free nation", output.ToString());
		Player first = game.GetActivePlayer();
		// The turn passes one seat per tap, so the active player is always id seats after first;
		// 42 taps over three seats leave 14 nations each.
		for (int id = 0; id < 42; id++) {
			Player active = game.GetActivePlayer();
			Assert.Same(Next(game, first, id), active);
			Run("tap " + id);
			// A second tap on nation 0, now owned, is refused: its owner, its troop count and the
			// turn stay unchanged.
			if (id == 0) {
				Run("tap 0");
			}
			Assert.Same(active, game.map.nations[id].Owner);
			Assert.Equal(1, game.map.nations[id].Troops);
		}
		Assert.Equal(RoundType.COMMAND_CENTER_SELECTION_ROUND, game.RoundType);
		Assert.Equal(0, game.RoundNumber);
		Assert.Same(first, game.GetActivePlayer());
		Assert.All(game.Players, p => Assert.Equal(14, p.NationsOwned.Count));

		Player second = Next(game, first), third = Next(game, first, 2);
		// Second loses mid-round, so its command-centre and reinforcement turns must be skipped.
		second.Lost = true;
		Nation centre = first.NationsOwned[3];
		Assert.Contains("Status: Select a nation for your command centre", output.ToString());
		// A nation of second's is refused as first's centre; one of first's own is taken.
		Run("tap " + second.NationsOwned[0].nationId, "tap " + centre.nationId);
		Assert.Same(centre, first.CommandCenterLocation);
		Assert.Same(third, game.GetActivePlayer());
		Run("tap " + third.NationsOwned[0].nationId);
		Assert.Null(second.CommandCenterLocation);
		Assert.Equal(RoundType.FIRST_REINFORCEMENTS_ROUND, game.RoundType);
		Assert.Same(first, game.GetActivePlayer());
		int placed = 10 + Bonus(game, first);
		Assert.Equal(placed, first.Reinforcements);
		Assert.Contains("Status: Place your troops: " + placed + " left", output.ToString());

		// Each tap places one troop; the 40-tap cap only stops a round that never ends.
		for (int taps = 0; game.RoundType == RoundType.FIRST_REINFORCEMENTS_ROUND && taps < 40; taps++) {
			Run("tap " + game.GetActivePlayer().NationsOwned[0].nationId);
		}
		Assert.Equal(1 + placed, first.NationsOwned[0].Troops);
		Assert.Equal(1 + 10 + Bonus(game, third), third.NationsOwned[0].Troops);
		Assert.Equal(1, second.NationsOwned[0].Troops);
		Assert.Equal(RoundType.ATTACK_ROUND, game.RoundType);
		Assert.Equal(0, game.RoundNumber);
		Assert.Same(first, game.GetActivePlayer());
		Assert.Equal(PlayerPhase.REINFORCEMENTS, first.PlayerPhase);
		// Attack round 0 opens in the reinforcements phase: 14 nations at the default ratio of 2
		// give 7, plus the bonus.
		Assert.Equal(7 + Bonus(game, first), first.Reinforcements);
		Assert.Empty(Engine.errors);
	}

	// Rounds after the first reinforcements; the player who starts them loses midway: rounds still turn at their seat.
	[Theory]
	[InlineData(GameType.INVASION_GAME_TYPE, "ATTACK_ROUND 0 REINFORCEMENTS 0, ATTACK_ROUND 1 REINFORCEMENTS 0, ATTACK_ROUND 2 REINFORCEMENTS 1, ATTACK_ROUND 3 REINFORCEMENTS 1")]
	[InlineData(GameType.STRATEGIC_GAME_TYPE, "FIRST_ATTACK_ROUND 0 ATTACK 0, ATTACK_ROUND 1 ATTACK 0, REINFORCEMENT_ROUND 2 REINFORCEMENTS 1, ATTACK_ROUND 3 ATTACK 1")]
	public void RoundsFollowTheGameTypeAndSkipPlayersWhoLost(GameType type, string rounds)
	{
		Game game = OfflineGame(type, false, false, 1, H, H, H);
		Assert.Equal(RoundType.FIRST_REINFORCEMENTS_ROUND, game.RoundType);
		Player first = game.GetActivePlayer();
		List<string> seen = new List<string>();
		for (int round = 0; round < 4; round++) {
			// Three turn ends close a round while all seats play; once first has lost, two
			// suffice.
			for (int turn = 0; turn < (round < 3 ? 3 : 2); turn++) {
				game.EndTurn();
				// First loses just after ending its own turn in the round numbered 1, so round 2
				// opens at the next seat, offset 1, yet still counts as a new round.
				if (round == 2 && turn == 0) {
					first.Lost = true;
				}
			}
			Player active = game.GetActivePlayer();
			// Adding 3 keeps the seat offset non-negative: active at index 0 and first at index 2
			// give (0 - 2 + 3) % 3 = 1.
			seen.Add(game.RoundType + " " + game.RoundNumber + " " + active.PlayerPhase + " " + (game.Players.IndexOf(active) - game.Players.IndexOf(first) + 3) % 3);
		}
		Assert.Equal(rounds, string.Join(", ", seen));
		Assert.Empty(Engine.errors);
	}

	/// <summary>
	/// Zeroing Reinforcements first makes the result exactly what StartTurn grants for this round
	/// and sabotage level, not earlier leftovers.
	/// </summary>
	int Reinforce(Game game, Player p, RoundType round, int sabotaged)
	{
		game.RoundType = round;
		p.Reinforcements = 0;
		p.Sabotaged = sabotaged;
		p.StartTurn();
		return p.Reinforcements;
	}

	[Fact]
	public void ReinforcementsCountNationsContinentsAndSabotage()
	{
		Game game = OfflineGame(GameType.INVASION_GAME_TYPE, false, false, 1, H, H);
		Player p = game.Players[0], rest = game.Players[1];
		// Fourteen nations: 14 / 2 = 7, plus a continent bonus of 4.
		Deal(game, p, rest, Ids(0, 8).Concat(Ids(13, 17)).ToArray());
		Assert.Equal(7 + 4, Reinforce(game, p, RoundType.ATTACK_ROUND, 0));
		Assert.Equal(PlayerPhase.REINFORCEMENTS, p.PlayerPhase);
		// Each sabotage level takes 2, so 7 becomes 5, then 3 at level 2, and the sabotage is used
		// up.
		Assert.Equal(5 + 4, Reinforce(game, p, RoundType.ATTACK_ROUND, 1));
		Assert.Equal(0, p.Sabotaged);
		Assert.Equal(3 + 4, Reinforce(game, p, RoundType.ATTACK_ROUND, 2));
		// The first reinforcements round pays 10 in place of the nation share; a ratio of 3 gives
		// 14 / 3 = 4.
		Assert.Equal(10 + 4, Reinforce(game, p, RoundType.FIRST_REINFORCEMENTS_ROUND, 0));
		game.nationsPerReinforcementRatio = 3;
		Assert.Equal(4 + 4, Reinforce(game, p, RoundType.ATTACK_ROUND, 0));
		game.nationsPerReinforcementRatio = 2;

		// Four nations give 4 / 2 = 2, but 3 is expected: the share has a floor of 3.
		Deal(game, p, rest, Ids(38, 41));
		Assert.Equal(3 + 2, Reinforce(game, p, RoundType.ATTACK_ROUND, 0));
		// 3 minus 4 × 2 would be negative; the total is held at 1.
		Deal(game, p, rest, 0, 20);
		Assert.Equal(1, Reinforce(game, p, RoundType.ATTACK_ROUND, 4));

		// Strategic attack rounds pay nothing, stay in ATTACK and keep the sabotage pending until
		// a reinforcement round uses it up.
		game.GameType = GameType.STRATEGIC_GAME_TYPE;
		Assert.Equal(0, Reinforce(game, p, RoundType.ATTACK_ROUND, 1));
		Assert.Equal(PlayerPhase.ATTACK, p.PlayerPhase);
		Assert.Equal(1, p.Sabotaged);
		Assert.Equal(2, Reinforce(game, p, RoundType.REINFORCEMENT_ROUND, 1));
		Assert.Equal(0, p.Sabotaged);
		Assert.Equal(PlayerPhase.REINFORCEMENTS, p.PlayerPhase);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void AttackDiceFollowTroopsMaxDefendingDiceAndCards()
	{
		Game game = OfflineGame(GameType.STRATEGIC_GAME_TYPE, false, false, 1, H, H);
		Player p = game.Players[0], rest = game.Players[1];
		Deal(game, p, rest, Ids(0, 20));
		Nation from = game.map.nations[20], to = game.map.nations[21];
		// attacking troops, defending troops, maxDefendingDice, morale, militia -> attacking dice, defending dice, dice compared
		int[][] cases = {
			new[] { 2, 1, 2, 0, 0, 1, 1, 1 },
			new[] { 3, 5, 2, 0, 0, 2, 2, 2 },
			new[] { 9, 5, 3, 0, 0, 3, 3, 3 },
			new[] { 9, 1, 3, 0, 0, 3, 1, 1 },
			new[] { 2, 5, 2, 1, 0, 2, 2, 1 },
			new[] { 2, 5, 2, 0, 1, 1, 3, 1 },
			new[] { 9, 5, 3, 1, 1, 4, 4, 4 },
		};
		// Row two: 3 troops roll 2 dice against 2 and compare 2. Row five: morale lets 2 troops
		// roll 2 dice, yet only one pair is compared; row six: militia gives 3 defending dice
		// above the cap of 2.
		foreach (int[] c in cases) {
			from.Troops = c[0];
			to.Troops = c[1];
			game.MaxDefendingDice = c[2];
			p.MoraleBoost = c[3];
			rest.MilitiaSupport = c[4];
			// Dice are random, so each row is rolled 30 times and checked only for properties
			// every roll keeps; a tie counts for the defender, as only a strictly higher attacking
			// die is a defending loss.
			for (int i = 0; i < 30; i++) {
				AttackAction a = ActionFactory.Instance.CreateAttackAction(p, from, to);
				Assert.Equal(c[5], a.AttackingDice.Count);
				Assert.Equal(c[6], a.DefendingDice.Count);
				Assert.Equal(a.AttackingDice.OrderByDescending(d => d), a.AttackingDice);
				Assert.Equal(a.DefendingDice.OrderByDescending(d => d), a.DefendingDice);
				Assert.All(a.AttackingDice.Concat(a.DefendingDice), d => Assert.InRange(d, 1, 6));
				int won = Enumerable.Range(0, c[7]).Count(k => a.AttackingDice[k] > a.DefendingDice[k]);
				Assert.Equal(won, a.DefendingLosses);
				Assert.Equal(c[7] - won, a.AttackingLosses);
				// Unity destroys the object at the end of the frame, which the Frame call below
				// runs.
				Object.Destroy(a.gameObject);
			}
		}
		Engine.Frame();
		Assert.Empty(Engine.errors);
	}

	// A strategic game of two humans at its first attack round; returns the attacker.
	Game AttackRound(out Player attacker, out Player defender)
	{
		// Each EndTurn finishes one seat's first reinforcements; two reach the first attack round.
		Game game = OfflineGame(GameType.STRATEGIC_GAME_TYPE, false, false, 1, H, H);
		game.EndTurn();
		game.EndTurn();
		Assert.Equal(RoundType.FIRST_ATTACK_ROUND, game.RoundType);
		attacker = game.GetActivePlayer();
		defender = Next(game, attacker);
		return game;
	}

	[Fact]
	public void QueuedAttackIsRunByFramesWaitsForTheDiceExecutesAndIsDestroyed()
	{
		Player a, b;
		Game game = AttackRound(out a, out b);
		Deal(game, a, b, Ids(0, 20));
		Nation from = game.map.nations[20], to = game.map.nations[21];
		from.Troops = 5;
		to.Troops = 3;
		// 6 beats 5 and 3 loses to 4: one loss each, so 5 and 3 troops become 4 and 2 and b keeps
		// the nation.
		AttackAction attack = ActionFactory.Instance.CreateAttackActionWithOutcome(a, from, to, 1, 1, new List<int> { 6, 3 }, new List<int> { 5, 4 });
		PlayerAction done = null;
		a.OnActionDidExecuteEvent += x => done = x;
		a.AddActionToQueue(attack);
		// The result is applied only after the dice have been shown: not within 0.4 s of clock,
		// but within 0.7 s.
		Engine.Frame();
		Assert.True(attack.Started);
		Engine.Run(0.4f);
		Assert.False(attack.FullyExecuted);
		Assert.Equal(5, from.Troops);
		Assert.Null(done);
		Engine.Run(0.3f);
		Assert.Same(attack, done);
		// Unity's equality reports a destroyed object as null, so this shows the executed action
		// was destroyed.
		Assert.True(attack == null);
		Assert.Empty(a.ActionQueue);
		Assert.Equal(new[] { 4, 2 }, new[] { from.Troops, to.Troops });
		Assert.Same(b, to.Owner);
		Assert.Equal(new[] { 1, 1, 1, 1 }, new[] { a.NumberOfTroopsKilledInGame, a.NumberOfTroopsLostInGame, b.NumberOfTroopsKilledInGame, b.NumberOfTroopsLostInGame });
		Assert.Empty(Engine.errors);
	}

	static int ContinentGlows()
	{
		// FindObjectsOfType returns only active objects; those with pulse set are counted.
		return Object.FindObjectsOfType(typeof(Glow)).Count(g => ((Glow)g).pulse);
	}

	[Fact]
	public void ConquestTakesTheNationThenItsContinentAndTheLastNationEndsTheGame()
	{
		Player a, b;
		Game game = AttackRound(out a, out b);
		Deal(game, a, b, Ids(1, 40));
		Nation n40 = game.map.nations[40], n41 = game.map.nations[41];
		n40.Troops = 4;
		// 6 against 2 kills nation 41's single troop; a takes it and moves one troop in, leaving 3
		// and 1.
		a.AddActionToQueue(ActionFactory.Instance.CreateAttackActionWithOutcome(a, n40, n41, 0, 1, new List<int> { 6 }, new List<int> { 2 }));
		Engine.Run(0.7f);
		Assert.Same(a, n41.Owner);
		Assert.Equal(new[] { 3, 1 }, new[] { n40.Troops, n41.Troops });
		Assert.Contains(n41, a.NationsOwned);
		Assert.DoesNotContain(n41, b.NationsOwned);
		Assert.Equal(new[] { 1, 1, 1 }, new[] { a.NumberOfConqueredNationsInTurn, a.NumberOfConqueredNationsInGame, b.NumberOfNationsLostInGame });
		// Four continent glows pulse while one action stays queued; 1.5 s later both are gone, and
		// b, still holding nation 0, plays on.
		Assert.Equal(4, ContinentGlows());
		Assert.Single(a.ActionQueue);
		Engine.Run(1.5f);
		Assert.Empty(a.ActionQueue);
		Assert.Equal(0, ContinentGlows());
		Assert.False(game.Finished);

		Nation n0 = game.map.nations[0], n1 = game.map.nations[1];
		n0.Troops = 2;
		n1.Troops = 3;
		// 6 and 5 against 2 and 1 kill both defenders; nation 0 was b's last, so b is killed and a
		// wins.
		a.AddActionToQueue(ActionFactory.Instance.CreateAttackActionWithOutcome(a, n1, n0, 0, 2, new List<int> { 6, 5 }, new List<int> { 2, 1 }));
		string shown = Run("wait 3");
		Assert.Same(a, n0.Owner);
		Assert.Equal(new[] { 2, 1 }, new[] { n1.Troops, n0.Troops });
		Assert.True(b.Lost);
		Assert.Equal(LostReason.LOST_REASON_KILLED, b.LostReason);
		Assert.True(game.Finished);
		Assert.Same(a, game.winner);
		Assert.Same(b, game.lastPlayerThatLost);
		Assert.Contains("Alert: Victory! All your enemies have been crushed.", shown);
		Assert.Empty(Engine.errors);
	}

	/// <summary>
	/// One string of all the state save and resume must keep; it reads lastPlayerThatLost and each
	/// CommandCenterLocation, so both must be set first.
	/// </summary>
	static string State(Game g)
	{
		StringBuilder s = new StringBuilder();
		s.Append(g.GameType + " " + g.RoundType + " " + g.RoundNumber + " " + g.GetActivePlayer().playerName + " " + g.MaxDefendingDice + " " + g.SelectNations + " "
			+ g.WithCommandCenter + " " + g.InitialTroopCountPerNation + " " + g.lastPlayerThatLost.playerName + " " + ActionFactory.Instance.lastActionId);
		foreach (Nation n in g.map.nations) {
			s.Append(" " + n.nationId + ":" + n.Owner.playerName + ":" + n.Troops + ":" + n.NumberOfTroopsReceivedThisRound);
		}
		foreach (Player p in g.Players) {
			s.Append("\n" + p.playerName + " " + p.playerId + " " + p.colorId + " " + p.PlayerPhase + " " + p.Reinforcements + " " + p.Sabotaged + " " + p.MoraleBoost + " "
				+ p.MilitiaSupport + " " + p.Lost + " " + p.LostReason + " " + p.CommandCenterLocation.name + " " + p.NumberOfConqueredNationsInGame + " " + p.NationsOwned.Count);
			foreach (Card c in p.Cards) s.Append(" " + c.CardType + "#" + c.CardId);
			foreach (Nation n in p.NationsUnavailableForAttack) s.Append(" -" + n.name);
			foreach (Player q in p.PlayersUnavailableForAttack) s.Append(" -" + q.playerName);
		}
		return s.ToString();
	}

	[Fact]
	public void QuitSavesTheGameAndResumeGivesBackTheSameMapPlayersCardsAndRound()
	{
		Game game = OfflineGame(GameType.STRATEGIC_GAME_TYPE, false, true, 1, H, H, H);
		foreach (Player p in game.Players) {
			p.CommandCenterLocation = p.NationsOwned[1];
		}
		for (int i = 0; i < 5; i++) {
			game.EndTurn();
		}
		Assert.Equal(RoundType.FIRST_ATTACK_ROUND, game.RoundType);
		Player first = game.Players[0], second = game.Players[1], third = game.Players[2];
		third.SetPlayerLost(LostReason.LOST_REASON_COMMAND_CENTER, true);
		first.Cards.Add(CardFactory.Instance.PickCard(CardType.SABOTAGE));
		second.Cards.Add(CardFactory.Instance.PickCard(CardType.BIG_AIR_RAID));
		second.Cards.Add(CardFactory.Instance.PickCard(CardType.STEAL_CARD));
		first.Sabotaged = 2;
		first.MilitiaSupport = 1;
		first.NumberOfConqueredNationsInGame = 5;
		second.MoraleBoost = 1;
		second.Reinforcements = 4;
		second.NationsUnavailableForAttack.Add(first.NationsOwned[0]);
		second.PlayersUnavailableForAttack.Add(first);
		foreach (Nation n in game.map.nations) {
			// Counts differ from nation to nation, so swapped or dropped nations would change the
			// string.
			n.Troops = 1 + n.nationId % 7;
			n.NumberOfTroopsReceivedThisRound = n.nationId % 2;
		}
		ActionFactory.Instance.lastActionId = 17;
		string before = State(game);

		// Quit saves and leaves; Resume loads the save into a new Game, so the old one reads as
		// destroyed.
		Run("call GameViewController.Quit", "click Resume");
		Assert.True(game == null);
		Assert.Equal(before, State(Game.Instance));
		Assert.Empty(Engine.errors);
	}
}
