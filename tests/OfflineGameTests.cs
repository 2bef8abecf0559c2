// The offline game as a player plays it from the host: boot, set-up screen, game start, a human's turn, CPU games, the dice deck.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class OfflineGameTests : SceneTest
{
	const PlayerType H = PlayerType.HUMAN_PLAYER_TYPE;

	// A hotseat strategic game of humans in its attack round: the active player owns every nation with 1 troop but those given to the others.
	Game AttackRound(int humans, out Player me, out Player foe)
	{
		// Round and phase are set directly rather than reached by play, and UpdatePlayerTool
		// refreshes the tool for them.
		Game game = OfflineGame(GameType.STRATEGIC_GAME_TYPE, false, false, 1, new PlayerType[humans]);
		game.RoundType = RoundType.ATTACK_ROUND;
		me = game.GetActivePlayer();
		// An out parameter cannot be used inside a lambda, so me is copied to active for the
		// predicate and the loop below.
		Player active = me;
		foe = game.Players.First(p => p != active);
		me.PlayerPhase = PlayerPhase.ATTACK;
		// Every nation goes to the active player with 1 troop; callers then hand single nations to
		// others with Own.
		foreach (Nation n in game.map.nations) Own(active, n, 1);
		Run("call GameViewController.UpdatePlayerTool");
		return game;
	}

	[Fact]
	public void BootSetsUpTheServicesKeptAcrossLevelsAndOpensTheMenu()
	{
		// The Loading scene holds a LoadLevel object aimed at Menu, which is the loaded level one
		// frame later.
		Application.LoadLevel("Loading");
		Assert.Equal("Menu", Find<LoadLevel>().level);
		Engine.Frame();
		Assert.Equal("Menu", Application.loadedLevelName);
		Assert.Contains("Player 1: Human", Run("click Play Offline"));
		// Playing with the default seats loads Game; the objects checked below are still there,
		// while the Loading scene's LoadLevel is gone.
		Run("click Play", "wait 1");
		Assert.Equal("Game", Application.loadedLevelName);
		Assert.NotNull(Find<StoreLoader>());
		Assert.NotNull(Find<MusicManager>());
		Assert.Equal("English", Find<LanguageDetection>().CurrentLanguage());
		Assert.NotNull(Find<FlurryInitializer>());
		Assert.Same(GameServices.Instance, Find<GameServices>());
		Assert.Null(Find<LoadLevel>());
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void SetUpScreenChoosesPlayersNamesAndMapThenPlayLoadsTheGameSoSet()
	{
		Scenes.Boot("Menu");
		string o = Run("click Play Offline");
		Assert.Contains("Player 1: Human\nPlayer 2: Mussolini\nPlayer 3: Patton\nPlayer 4: Churchill\nPlayer 5: None\nPlayer 6: None\nMap: Classic World", o.Replace("\r", ""));
		// Seat 1 cycles Human, Stalin, None and back to Human; the three spellings show that a
		// button name matches regardless of case and spaces.
		Assert.Contains("Player 1: Stalin", Run("click ChangePlayer1"));
		Assert.Contains("Player 1: None", Run("click Change Player 1"));
		Assert.Contains("Player 1: Human", Run("click changeplayer1"));
		// The typed name is stored under a zero-based key, PlayerName0 for seat 1.
		Run("type CreateOfflineGameViewController.playerNameLabels[0] Alice");
		Assert.Equal("Alice", PlayerPrefs.GetString("PlayerName0"));
		// One click turns each CPU seat to None; with seat 4 also None only seat 1 is left and
		// Play is refused, until one more click makes seat 3 Human.
		Run("click ChangePlayer2", "click ChangePlayer3");
		Assert.Contains("? Play is disabled", Run("click ChangePlayer4", "click Play"));
		Assert.Contains("Player 3: Human", Run("click ChangePlayer3"));
		Run("type CreateOfflineGameViewController.playerNameLabels[2] Bob");

		// The next map needs a paid pack, so Play is refused; two steps back reach Eastern Front,
		// so the list wraps, and one step forward returns to Classic World.
		o = Run("click NextMap", "click Play");
		Assert.Contains("Map: World Domination\nMap Pack Price: Map pack 1 | 0.99\n? Play is disabled", o.Replace("\r", ""));
		Assert.Contains("Map: Eastern Front", Run("click PreviousMap", "click PreviousMap"));
		Run("click NextMap");

		// Reopening the screen restores names and seat types; a seat set to None has its label
		// disabled.
		Run("click Back", "wait 1", "click Play Offline");
		CreateOfflineGameViewController create = Find<CreateOfflineGameViewController>();
		Assert.Equal(new[] { "Alice", "None", "Bob", "None" }, create.playerNameLabels.Take(4).Select(l => l.text));
		Assert.True(create.playerNameLabels[2].enabled);
		Assert.False(create.playerNameLabels[1].enabled);

		// Options are written straight to PlayerPrefs before Play: mode 1 gives an invasion game,
		// and 3 sets both the troops per nation and the defending dice cap.
		PlayerPrefs.SetInt(CreateOfflineGameViewController.GAME_MODE_OPTION, 1);
		PlayerPrefs.SetInt(CreateOfflineGameViewController.INITIAL_TROOPS_OPTION, 3);
		PlayerPrefs.SetInt(CreateOfflineGameViewController.DEFENSIVE_DICE_ROLL_OPTION, 3);
		Run("click Play", "wait 0.5");
		Game game = Game.Instance;
		Assert.Equal("Game", Application.loadedLevelName);
		Assert.Equal(new[] { "Alice", "Bob" }, game.Players.Select(p => p.playerName).OrderBy(s => s));
		Assert.Equal(GameType.INVASION_GAME_TYPE, game.GameType);
		Assert.Equal(3, game.MaxDefendingDice);
		Assert.All(game.map.nations, n => Assert.Equal(3, n.Troops));
		Assert.Equal(RoundType.FIRST_REINFORCEMENTS_ROUND, game.RoundType);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void OfflineGameStartsInRandomSeatOrderWithNationsDealtOrTheChosenFirstRound()
	{
		Scenes.Boot("Menu");
		// Two clicks take seats 2 and 3 through None to Human, and one click sets seat 4 to None,
		// giving three humans with 14 nations each.
		Run("click Play Offline", "click ChangePlayer2", "click ChangePlayer2", "click ChangePlayer3", "click ChangePlayer3", "click ChangePlayer4", "click Back", "wait 1");
		HashSet<string> orders = new HashSet<string>();
		// Eight games record their seat order by playerId, and more than one distinct order is
		// expected; each game is left through the menu's Quit.
		for (int i = 0; i < 8; i++) {
			Run("click Play Offline", "click Play", "wait 0.5");
			Game game = Game.Instance;
			orders.Add(string.Join(" ", game.Players.Select(p => p.playerId)));
			Assert.All(game.Players, p => Assert.Equal(14, p.NationsOwned.Count));
			Assert.All(game.map.nations, n => Assert.True(n.Owner.NationsOwned.Contains(n) && n.Troops == 1));
			Assert.Equal(RoundType.FIRST_REINFORCEMENTS_ROUND, game.RoundType);
			Assert.Equal(PlayerPhase.REINFORCEMENTS, game.GetActivePlayer().PlayerPhase);
			Run("click Menu", "click Quit");
		}
		Assert.True(orders.Count > 1);

		PlayerPrefs.SetInt(CreateOfflineGameViewController.SELECT_NATIONS_OPTION, 1);
		PlayerPrefs.SetInt(CreateOfflineGameViewController.COMMAND_CENTER_OPTION, 1);
		// With selection on, no nation has an owner or troops yet.
		Assert.Contains("Status: Select a free nation", Run("click Play Offline", "click Play", "wait 0.5"));
		Assert.All(Game.Instance.map.nations, n => Assert.True(n.Owner == null && n.Troops == 0));
		Assert.Equal(RoundType.SELECT_NATIONS_ROUND, Game.Instance.RoundType);

		PlayerPrefs.SetInt(CreateOfflineGameViewController.SELECT_NATIONS_OPTION, 0);
		// With selection off and centres on, nations are dealt and then each seat picks its
		// centre.
		Assert.Contains("Status: Select a nation for your command centre", Run("click Menu", "click Quit", "click Play Offline", "click Play", "wait 0.5"));
		Assert.Equal(RoundType.COMMAND_CENTER_SELECTION_ROUND, Game.Instance.RoundType);
		Assert.All(Game.Instance.Players, p => Assert.Equal(14, p.NationsOwned.Count));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void HumanPlacesAttacksMovesFortifiesAndEndsTheTurnByTaps()
	{
		Game game = OfflineGame(GameType.STRATEGIC_GAME_TYPE, false, false, 1, H, H);
		Player me = game.GetActivePlayer(), foe = game.Players.First(p => p != game.GetActivePlayer());
		Nation home = me.NationsOwned[0];
		// left counts the troops to place; a tap places one and a hold several, and all of them
		// end on home: 1 + left.
		int left = me.Reinforcements;
		Assert.Contains("Status: Place your troops: " + (left - 1) + " left", Run("tap " + home.nationId));
		Run("hold " + home.nationId);
		Assert.InRange(home.Troops, 4, 1 + left);
		// Holds repeat until the turn passes to foe, at most 9; foe then does the same, and the
		// strategic game returns to me for its first attack round.
		for (int i = 0; i < 9 && game.GetActivePlayer() == me; i++) Run("hold " + home.nationId);
		Assert.Equal(1 + left, home.Troops);
		for (int i = 0; i < 9 && game.GetActivePlayer() == foe; i++) Run("hold " + foe.NationsOwned[0].nationId);
		Assert.Equal(RoundType.FIRST_ATTACK_ROUND, game.RoundType);
		Assert.Same(me, game.GetActivePlayer());

		// Continent 3 goes to foe and everything else to me, all at 1 troop, before Brazil gets
		// 30.
		foreach (Nation n in game.map.nations) Own(n.continent == game.map.continents[3] ? foe : me, n, 1);
		Nation brazil = N(game, "Brazil"), africa = N(game, "North Africa");
		brazil.Troops = 30;
		Assert.Contains("Status: Select a nation to attack\n", Run("tap Brazil").Replace("\r", ""));
		string o = "";
		// Taps repeat the attack until North Africa falls, at most 20; the last printed result is
		// the conquering one.
		for (int i = 0; i < 20 && africa.Owner != me; i++) o += Run("tap North Africa");
		Assert.Same(me, africa.Owner);
		Assert.Matches("attack Brazil -> North Africa: [1-6 ]+ against [1-6], losses 0 and 1, conquered", o);
		Assert.Contains("Status: Move troops into the conquered nation", o);
		int before = brazil.Troops;
		// Each tap on the conquered nation moves one troop in: three taps after the one moved by
		// the conquest leave 4 there and 3 fewer in Brazil.
		Assert.Contains("Status: Select a nation to attack from", Run("tap North Africa", "tap North Africa", "tap North Africa"));
		Assert.Equal(new[] { before - 3, 4 }, new[] { brazil.Troops, africa.Troops });

		Assert.Contains("Status: Select a nation to move troops to", Run("click Fortify", "tap Brazil"));
		// Two taps fortify Venezuela by two, from 1 to 3, so Brazil is down 5 in all.
		Run("tap Venezuela", "tap Venezuela");
		Assert.Equal(new[] { before - 5, 3 }, new[] { brazil.Troops, N(game, "Venezuela").Troops });
		Assert.Empty(me.Cards);
		Assert.Contains("Player Turn: " + foe.playerName, Run("click Done"));
		Assert.Single(me.Cards);
		Assert.Same(foe, game.GetActivePlayer());
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void AttackAndFortifyToolsSayWhyATapIsRefused()
	{
		Player me, foe;
		Game game = AttackRound(3, out me, out foe);
		// The third seat is made an ally by listing it in PlayersUnavailableForAttack.
		Player ally = game.Players.First(p => p != me && p != foe);
		Own(foe, N(game, "Peru"), 1);
		Own(foe, N(game, "Japan"), 1);
		Own(ally, N(game, "North Africa"), 1);
		me.PlayersUnavailableForAttack.Add(ally);
		N(game, "Brazil").Troops = 3;
		N(game, "Madagascar").Troops = 3;
		// Each refusal has its cause: Argentina has 1 troop, Madagascar has no enemy neighbour,
		// Japan is not next to Brazil, and North Africa is the ally's; troop counts stay
		// unchanged.
		Assert.Contains("Status: You need more than one troop to attack", Run("tap Argentina"));
		Assert.Contains("Status: No enemy nation nearby to attack", Run("tap Madagascar"));
		Assert.Contains("Status: That nation is out of reach", Run("tap Brazil", "tap Japan"));
		Assert.Contains("Status: You cannot attack an ally", Run("tap North Africa"));
		Assert.Equal(new[] { 3, 1, 1 }, new[] { N(game, "Brazil").Troops, N(game, "Japan").Troops, N(game, "North Africa").Troops });

		// Alaska's neighbours go to foe, so Alaska has troops but nowhere to move them.
		foreach (string name in new[] { "Northwest Territory", "Alberta", "Kamchatka" }) Own(foe, N(game, name), 1);
		N(game, "Alaska").Troops = 3;
		Assert.Contains("Status: No troops available to move", Run("click Fortify", "tap Argentina"));
		Assert.Contains("Status: No friendly nation nearby to move to", Run("tap Alaska"));
		Assert.Equal(3, N(game, "Alaska").Troops);
		Assert.Empty(Engine.errors);
	}

	[Theory]
	[InlineData(0, "Easy")]
	[InlineData(1, "Medium")]
	[InlineData(2, "Hard")]
	public void GameOfCpusRunsToItsEndAtEachDifficulty(int difficulty, string kind)
	{
		Scenes.Boot("Menu");
		PlayerPrefs.SetInt(CreateOfflineGameViewController.DIFFICULTY_OPTION, difficulty);
		// Two clicks set seat 1 to None, leaving the three CPU seats; the difficulty stored in
		// PlayerPrefs decides each controller's class.
		Run("click Play Offline", "click ChangePlayer1", "click ChangePlayer1", "click Play", "wait 0.5");
		Game game = Game.Instance;
		Assert.Equal(3, game.Players.Count);
		Assert.All(game.Players, p => Assert.Equal(kind + "CPUPlayerController", p.GetComponent<CPUPlayerController>().GetType().Name));
		string o = "";
		// Up to 200 waits of 10 s of game clock for the CPUs to finish.
		for (int i = 0; i < 200 && !game.Finished; i++) o += Run("wait 10");
		Assert.True(game.Finished);
		Assert.Matches("Alert: .+\\. " + game.winner.playerName + " wins the war!", o);
		Assert.All(game.Players, p => Assert.True(p.Lost == (p != game.winner)));
		o = Run("wait 1", "click OK");
		foreach (Player p in game.Players) {
			Assert.Contains("Player: " + p.playerName + "\nNations Conquered: " + p.NumberOfConqueredNationsInGame, o.Replace("\r", ""));
		}
		Run("click Close Game Over");
		Assert.Equal("Menu", Application.loadedLevelName);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void CpuWhoseCommandCentreWasTakenAttacksAlongTheCheapestPathBack()
	{
		Game game = OfflineGame(GameType.INVASION_GAME_TYPE, false, true, 2, H, PlayerType.CPU_PLAYER_TYPE);
		Player me = game.Players.First(p => p.GetComponent<CPUPlayerController>() == null), cpu = game.Players.First(p => p != me);
		// Waits out any CPU turn so the human is active, then forces the attack phase.
		for (int i = 0; i < 20 && game.GetActivePlayer() != me; i++) Run("wait 1");
		game.RoundType = RoundType.ATTACK_ROUND;
		me.PlayerPhase = PlayerPhase.ATTACK;
		// Every nation goes to me with 50 troops, the CPU's centre Venezuela included; the CPU
		// then gets two nations of 2 troops.
		foreach (Nation n in game.map.nations) Own(me, n, 50);
		me.CommandCenterLocation = N(game, "Alaska");
		cpu.CommandCenterLocation = N(game, "Venezuela");
		// Venezuela is reached through Central America (10 troops) or, cheaper, through Peru (1 troop).
		Own(cpu, N(game, "Western United States"), 2);
		Own(cpu, N(game, "Argentina"), 2);
		N(game, "Central America").Troops = 10;
		N(game, "Peru").Troops = 1;
		Run("call GameViewController.UpdatePlayerTool");
		// After Fortify and Done end my turn, the CPU's first printed attack must take the cheaper
		// route through Peru.
		Assert.Matches("^attack Argentina -> Peru", Run("click Fortify", "click Done", "wait 10").Split('\n').First(l => l.StartsWith("attack ")));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void CallStartsACoroutineAsASceneButtonDoes()
	{
		Scenes.Boot("Menu");
		// Tick is private and yields before setting done, so the call command must start it as a
		// coroutine and let a frame pass.
		Countdown countdown = new GameObject("Countdown").AddComponent<Countdown>();
		Run("call Countdown.Tick");
		Assert.True(countdown.done);
	}

	[Fact]
	public void DiceDeckShowsEachAttacksDiceUnlessTurnedOff()
	{
		Player me, foe;
		Game game = AttackRound(2, out me, out foe);
		Own(foe, N(game, "North Africa"), 40);
		Own(foe, N(game, "Peru"), 1);
		N(game, "Brazil").Troops = 40;
		DiceDeckViewController deck = Find<DiceDeckViewController>();
		Run("click Menu", "set SettingsViewController.diceDeckSegmentedButton 1", "click Close Settings");
		Match dice = Regex.Match(Run("tap Brazil", "tap North Africa"), "attack Brazil -> North Africa: ([1-6 ]+) against ([1-6 ]+),");
		Assert.True(dice.Success);
		string[] attacking = dice.Groups[1].Value.Split(' '), defending = dice.Groups[2].Value.Split(' ');
		// 40 troops on each side give 3 attacking and 2 defending dice.
		Assert.Equal(3, attacking.Length);
		Assert.Equal(2, defending.Length);
		for (int i = 0; i < 4; i++) {
			// Only as many sprites as dice are active, and each shows the rolled value.
			Assert.Equal(i < 3, deck.attackDiceSprites[i].gameObject.activeSelf);
			Assert.Equal(i < 2, deck.defendDiceSprites[i].gameObject.activeSelf);
			if (i < 3) Assert.Equal("dice" + attacking[i] + "_win@2x", deck.attackDiceSprites[i].spriteName);
			if (i < 2) Assert.Equal("dice" + defending[i] + "_win@2x", deck.defendDiceSprites[i].spriteName);
		}

		Run("wait 2", "click Menu", "set SettingsViewController.diceDeckSegmentedButton 0", "click Close Settings");
		// Clearing the sprite names shows whether a roll still writes to them once the deck is
		// off.
		foreach (UISprite die in deck.attackDiceSprites.Concat(deck.defendDiceSprites)) die.spriteName = "";
		Assert.Matches("attack Brazil -> North Africa, losses", Run("tap North Africa", "wait 2"));
		Assert.All(deck.attackDiceSprites.Concat(deck.defendDiceSprites), die => Assert.Equal("", die.spriteName));
		Assert.Empty(Engine.errors);
	}
}

/// <summary>
/// Behaviour for the call test: done is set only after Tick has yielded one frame.
/// </summary>
public class Countdown : MonoBehaviour
{
	public bool done;

	System.Collections.IEnumerator Tick()
	{
		// Calling an iterator method only creates its enumerator, so done is set only if something
		// steps it past this yield.
		yield return null;
		done = true;
	}
}
