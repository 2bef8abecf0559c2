// Cards, messages, game over, save and resume, and the menu's screens, played through the host's console.
using System;
using System.IO;
using System.Linq;
using com.soomla.unity;
using UnityEngine;
using Xunit;

/// <summary>
/// Every test builds its scene with the SceneTest helpers and drives it through Run, whose returned
/// text the asserts search. Each test ends by checking that Engine.errors is empty, so an error the
/// engine recorded at any step fails the test.
/// </summary>
public class CardsAndMenusTests : SceneTest
{
	// A hotseat game in its attack round, the active player attacking.
	Game AttackRound(int humans, bool withCommandCenter = false)
	{
		Game game = OfflineGame(GameType.STRATEGIC_GAME_TYPE, false, withCommandCenter, 1, new PlayerType[humans]);
		// The round and phase are set directly rather than reached through play, so
		// UpdatePlayerTool is run afterwards to make the view's tool follow the new phase.
		game.RoundType = RoundType.ATTACK_ROUND;
		game.GetActivePlayer().PlayerPhase = PlayerPhase.ATTACK;
		Run("call GameViewController.UpdatePlayerTool");
		return game;
	}

	/// <summary>
	/// Players other than `than` are sorted by playerName, so skip 0 and skip 1 name the same two
	/// players on every run. With three players, a skip of 2 reaches past the two that remain and
	/// ElementAt throws.
	/// </summary>
	static Player Other(Game game, Player than, int skip = 0)
	{
		return game.Players.Where(p => p != than).OrderBy(p => p.playerName).ElementAt(skip);
	}

	/// <summary>
	/// Each requested type draws one card from CardFactory and appends it to the hand. Repeated
	/// types give repeated cards, in the order given.
	/// </summary>
	static void Give(Player player, params CardType[] types)
	{
		foreach (CardType type in types) player.Cards.Add(CardFactory.Instance.PickCard(type));
	}

	/// <summary>
	/// Pages through a two-card hand and checks that Use Card follows the phase and each card's
	/// rule. It also checks that cancelling a card at its target step keeps the card in the hand.
	/// </summary>
	[Fact]
	public void CardsScreenPagesAndUsesTheLocalPlayersCards()
	{
		Game game = OfflineGame(GameType.STRATEGIC_GAME_TYPE, false, false, 1, new PlayerType[2]);
		Player me = game.GetActivePlayer();
		Give(me, CardType.SMALL_AIR_RAID, CardType.STEAL_CARD);
		Run("call GameViewController.UpdatePlayerTool");
		CardsViewController cards = Find<GameViewController>().cardsViewController;
		// The screen opens on the first card given; with two cards in the hand, Next is on and
		// Previous is off.
		Assert.Contains("Card Title: Small Air Raid", Run("click Cards"));
		Assert.False(cards.useCardButton.isEnabled); // reinforcing: no cards yet
		Assert.False(cards.prevButton.isEnabled);
		Assert.True(cards.nextButton.isEnabled);
		Run("click Close Cards");
		Assert.False(cards.cardsPanel.activeSelf);

		// The attack phase is set by hand and the tool is refreshed again, so the screen is
		// reopened under the attack rules.
		me.PlayerPhase = PlayerPhase.ATTACK;
		game.RoundType = RoundType.ATTACK_ROUND;
		Run("call GameViewController.UpdatePlayerTool");
		// One Next reaches Steal Card, the second and last card, so Next turns off.
		Assert.Contains("Card Title: Steal Card", Run("click Cards", "click Next Card"));
		Assert.False(cards.nextButton.isEnabled);
		Assert.Contains("? Use Card is disabled", Run("click Use Card")); // nobody has a card to steal
		Assert.Contains("Card Title: Small Air Raid", Run("click Previous Card"));
		// Using the air raid closes the panel and asks for a target. Cancelling goes back to the
		// attack tool without spending the card, so both cards are still held.
		Assert.Contains("Status: Select an enemy nation to bombard", Run("click Use Card"));
		Assert.False(cards.cardsPanel.activeSelf);
		Assert.Contains("Status: Select a nation to attack from", Run("click Cancel Card"));
		Assert.IsType<AttackNationTool>(Find<GameViewController>().playerTool);
		Assert.Equal(2, me.Cards.Count);
		Assert.Empty(Engine.errors);
	}

	// Done when: a saved game holding a human with one card of every type is resumed from the menu and each card played.
	[Fact]
	public void EveryCardPlaysFromAResumedSave()
	{
		Game game = AttackRound(3);
		Player me = game.GetActivePlayer(), a = Other(game, me), b = Other(game, me, 1);
		// Later Own calls overwrite earlier ones: me first holds every nation at 2 troops, then a
		// takes Ukraine and Japan, and b takes a whole continent plus Ontario at 6.
		foreach (Nation n in game.map.nations) Own(me, n, 2);
		Own(a, N(game, "Ukraine"), 5);
		Own(a, N(game, "Japan"), 4);
		foreach (Nation n in game.map.continents[0].nations) Own(b, n, 3);
		Own(b, N(game, "Ontario"), 6);
		// This is a's only card, which the steal takes, leaving a's hand empty.
		Give(a, CardType.ATTACK_BONUS);
		// One card of each CardType value, which gives the 12 checked after the resume.
		foreach (CardType type in Enum.GetValues(typeof(CardType))) Give(me, type);
		// Quitting from the in-game menu saves the game and returns to the Menu scene; Resume then
		// loads that save.
		Run("click Menu", "click Quit");
		Assert.Equal("Menu", Application.loadedLevelName);

		Run("click Resume");
		// The resumed game is read from Game.Instance and its players are looked up again by name,
		// since the earlier references belong to the game that was quit.
		game = Game.Instance;
		me = PlayerNamed(game, me.playerName);
		a = PlayerNamed(game, a.playerName);
		b = PlayerNamed(game, b.playerName);
		Assert.Equal(12, me.Cards.Count);
		// Each group opens the cards screen and uses the card it shows, tapping a nation or
		// clicking a player where that card needs a target. The 12 cards of me's own plus the 1
		// stolen from a, less the 12 used, leave the single card checked below.
		string o = Run("click Cards", "click Use Card", "tap Ukraine",
			"click Cards", "click Use Card", "tap Ukraine",
			"click Cards", "click Use Card", "tap Ontario", "wait 1",
			"click Cards", "click Use Card",
			"click Cards", "click Use Card", "tap Egypt",
			"click Cards", "click Use Card", "tap Egypt",
			"click Cards", "click Use Card", "tap Egypt",
			"click Cards", "click Use Card",
			"click Cards", "click Use Card", "click " + a.playerName,
			"click Cards", "click Use Card", "tap Japan",
			"click Cards", "click Use Card", "click " + b.playerName,
			"click Cards", "click Use Card", "click " + a.playerName);
		// Prefixing a newline also catches a line starting with "? " at the very start of the
		// output; such lines are the replies to refused commands, like "? Use Card is disabled"
		// elsewhere.
		Assert.DoesNotContain("\n? ", "\n" + o);
		Assert.Null(N(game, "Ukraine").Owner); // 5 - 2 - 3: taken out
		Assert.Equal(2, N(game, "Ontario").Troops);
		// Sums how far each neighbour of Ontario, which fell from 6 to 2, is below 3 troops. For
		// example, neighbours left at 2, 3 and 2 give 1 + 0 + 1 = 2.
		int indirect = N(game, "Ontario").connections.Sum(n => 3 - n.Troops);
		Assert.InRange(indirect, 1, 6);
		Assert.All(N(game, "Ontario").connections, n => Assert.InRange(n.Troops, 2, 3));
		Assert.Equal(1, me.MoraleBoost);
		Assert.Equal(1, me.MilitiaSupport);
		Assert.Equal(8, N(game, "Egypt").Troops);
		Assert.Contains("Status: " + me.playerName + " is stealing a card from " + a.playerName, o);
		Assert.Empty(a.Cards);
		// me ends with one ATTACK_BONUS while a's hand is empty, the steal having moved a's card
		// across.
		Assert.Equal(CardType.ATTACK_BONUS, me.Cards.Single().CardType);
		Assert.Contains(N(game, "Japan"), a.NationsUnavailableForAttack);
		Assert.Contains(me, b.PlayersUnavailableForAttack);
		Assert.Equal(1, a.Sabotaged);
		Assert.Empty(Engine.errors);
	}

	/// <summary>
	/// Plays four cards against the foe, ends the turn, and checks that the foe is told of each
	/// one, in the order played, one per closed message. The command-centre warning follows the
	/// four messages.
	/// </summary>
	[Fact]
	public void CardsPlayedOnAPlayerAreToldAtTheStartOfTheirTurn()
	{
		Game game = AttackRound(2, true);
		Player me = game.GetActivePlayer(), foe = Other(game, me);
		// Both command centres sit in nations me owns, so the foe begins the turn with theirs
		// lost. That raises the last message and, unless the centre is retaken, loses the game.
		me.CommandCenterLocation = me.NationsOwned[0];
		foe.CommandCenterLocation = me.NationsOwned[1];
		Give(me, CardType.KILL_THE_GENERAL, CardType.FORCED_ALIANCE, CardType.STEAL_CARD, CardType.SABOTAGE);
		Give(foe, CardType.SMALL_AIR_RAID);
		Run("call GameViewController.UpdatePlayerTool");
		Nation target = foe.NationsOwned[0];
		// Fortify then Done end me's turn; the first message already shows in this output, and
		// each Close Message reveals the next one.
		string o = Run("click Cards", "click Use Card", "tap " + target.nationId,
			"click Cards", "click Use Card", "click " + foe.playerName,
			"click Cards", "click Use Card", "click " + foe.playerName,
			"click Cards", "click Use Card", "click " + foe.playerName,
			"click Fortify", "click Done");
		Assert.Contains("Message: " + me.playerName + " killed your general in " + target.name + ": its troops cannot attack this turn.", o);
		Assert.Same(foe, game.GetActivePlayer());
		Assert.Contains("Message: " + me.playerName + " forced you into an alliance: you cannot attack them this turn.", Run("click Close Message"));
		Assert.Contains("Message: " + me.playerName + " stole one of your cards.", Run("click Close Message"));
		Assert.Contains("Message: " + me.playerName + " sabotaged your supplies: you get fewer reinforcements.", Run("click Close Message"));
		Assert.Contains("Message: Your command centre has fallen! Take it back this turn or you lose.", Run("click Close Message"));
		Assert.Contains("Status: Select a nation to attack from", Run("click Close Message"));
		Assert.IsType<AttackNationTool>(Find<GameViewController>().playerTool);
		// The menu button is on once the last message is closed.
		Assert.True(Find<GameViewController>().menuButton.isEnabled);
		// Not retaken by the end of the turn: out, and the other wins.
		Assert.Contains("Alert: Victory! " + foe.playerName + " lost the command centre.", Run("click Fortify", "click Done"));
		Assert.Equal(LostReason.LOST_REASON_COMMAND_CENTER, foe.LostReason);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void TheLastNationBombedWinsTheWarAndTheStatsLeadBackToTheMenu()
	{
		Game game = AttackRound(2);
		Player me = game.GetActivePlayer(), foe = Other(game, me);
		// me holds every nation but Peru, which the foe keeps with a single troop. So one small
		// air raid on Peru takes the foe's last nation and ends the war.
		foreach (Nation n in game.map.nations) Own(me, n, 2);
		Own(foe, N(game, "Peru"), 1);
		Give(me, CardType.SMALL_AIR_RAID);
		Run("call GameViewController.UpdatePlayerTool");
		Assert.Contains("Alert: Victory! All your enemies have been crushed.", Run("click Cards", "click Use Card", "tap Peru"));
		Assert.Equal(LostReason.LOST_REASON_KILLED, foe.LostReason);
		// OK on the victory alert opens the game-over stats, which hold timeScale at 0 until they
		// are closed and the menu loads, when it is back at 1.
		string o = Run("click OK");
		Assert.Equal(0f, Time.timeScale);
		// One GameOverCell per player, so two here.
		Assert.Equal(2, UnityEngine.Object.FindObjectsOfType(typeof(GameOverCell)).Length);
		// The foe's one troop in Peru accounts for Nations Lost 1, Troops Lost 1 and Troops Killed
		// 1. Each line is only checked to appear somewhere in the output, not in a given cell.
		foreach (string line in new[] { "Player: " + foe.playerName, "Nations Lost: 1", "Troops Lost: 1", "Success Rate: 0", "Troops Killed: 1", "Success Rate: 100", "Ranked Points: -" }) {
			Assert.Contains(line, o);
		}
		Run("click Close Game Over");
		Assert.Equal("Menu", Application.loadedLevelName);
		Assert.Equal(1f, Time.timeScale);
		Assert.Empty(Engine.errors);
	}

	/// <summary>
	/// For each of the first five LostReason values, checks the alert in four cases. These are a
	/// CPU losing, a human losing with two players left, and a human's loss handing the win to the
	/// other human or to the CPU.
	/// </summary>
	[Fact]
	public void EachLostReasonHasItsAlert()
	{
		Game game = OfflineGame(GameType.STRATEGIC_GAME_TYPE, false, false, 1, PlayerType.HUMAN_PLAYER_TYPE, PlayerType.HUMAN_PLAYER_TYPE, PlayerType.CPU_PLAYER_TYPE);
		Player p0 = PlayerNamed(game, "P0"), p1 = PlayerNamed(game, "P1"), cpu = PlayerNamed(game, "P2");
		// Needed for the command-centre row, whose CPU message names Peru.
		cpu.CommandCenterLocation = N(game, "Peru");
		UILabel alert = Find<AlertViewController>().label;
		// Clears Finished and the loser's Lost flag so each call counts as a fresh loss, then
		// returns the text that SetPlayerLost put on the alert.
		Func<Player, LostReason, string> lose = (player, reason) => {
			game.Finished = false;
			player.Lost = false;
			player.SetPlayerLost(reason, true);
			return alert.text;
		};
		// Rows follow the LostReason value r. The columns are: the CPU out with both humans left;
		// P1 out with P0 and the CPU left; P1 out with the CPU already out, so P0 wins; and P1 out
		// with P0 already out, so the CPU wins.
		string[,] expected = {
			{ "P2 has left the war.", "P1, your armies have been crushed!", "Victory! All your enemies have been crushed.", "P1's armies have been crushed. P2 wins the war!" },
			{ "P2's armies have been crushed!", "P1, your armies have been crushed!", "Victory! All your enemies have been crushed.", "P1's armies have been crushed. P2 wins the war!" },
			{ "P2 failed to retake the command centre in Peru and is out!", "P1, you failed to retake your command centre. You lose!", "Victory! P1 lost the command centre.", "P1 failed to retake the command centre. P2 wins the war!" },
			{ "P2 was removed for inactivity.", "P1, you were removed from the match for inactivity.", "Victory! P1 was removed for inactivity.", "P1 was removed for inactivity. P2 wins the war!" },
			{ "P2 has left the war.", "P1, you were removed from the match after losing the connection.", "Victory! P1 has left the war.", "P1's armies have been crushed. P2 wins the war!" },
		};
		// (LostReason)r walks the enum values 0 to 4, one per table row.
		for (int r = 0; r < 5; r++) {
			LostReason reason = (LostReason)r;
			// Everyone is back in before each row, so the losses from the previous row don't carry
			// over.
			p0.Lost = p1.Lost = cpu.Lost = false;
			Assert.Equal(expected[r, 0], lose(cpu, reason));
			cpu.Lost = false;
			Assert.Equal(expected[r, 1], lose(p1, reason));
			cpu.Lost = true;
			Assert.Equal(expected[r, 2], lose(p1, reason));
			Assert.Same(p0, game.winner);
			cpu.Lost = false;
			p0.Lost = true;
			Assert.Equal(expected[r, 3], lose(p1, reason));
			Assert.Same(cpu, game.winner);
		}
		Assert.Empty(Engine.errors);
	}

	/// <summary>
	/// Pausing and quitting both write the save file. Resuming restores each CPU player's
	/// controller and ratio, and saving again reproduces the file exactly.
	/// </summary>
	[Fact]
	public void QuitAndPauseSaveTheGameThatTheMenuResumes()
	{
		Game game = OfflineGame(GameType.STRATEGIC_GAME_TYPE, false, false, 2, PlayerType.HUMAN_PLAYER_TYPE, PlayerType.CPU_PLAYER_TYPE, PlayerType.CPU_PLAYER_TYPE);
		string file = Path.Combine(dataPath, "bhsavegame.bh");
		// Pausing alone writes the save; the file is then deleted so that the quit below has to
		// write it again.
		Run("pause");
		Assert.True(File.Exists(file));
		File.Delete(file);
		Run("click Menu", "click Quit");
		Assert.Equal("Menu", Application.loadedLevelName);
		string saved = File.ReadAllText(file);

		Run("click Resume");
		Assert.Equal("Game", Application.loadedLevelName);
		game = Game.Instance;
		// The human gets no CPU controller, while the two CPU players come back as
		// HardCPUPlayerController with different ratios, 0.85 and 0.9.
		Assert.Null(PlayerNamed(game, "P0").GetComponent<CPUPlayerController>());
		Assert.Equal(0.85, Assert.IsType<HardCPUPlayerController>(PlayerNamed(game, "P1").GetComponent<CPUPlayerController>()).safeOwnEnemyTroopsRatio);
		Assert.Equal(0.9, Assert.IsType<HardCPUPlayerController>(PlayerNamed(game, "P2").GetComponent<CPUPlayerController>()).safeOwnEnemyTroopsRatio);
		// Saving the resumed game at once must give the same text as the save it was loaded from.
		Run("call GameViewController.SaveGame");
		Assert.Equal(saved, File.ReadAllText(file));

		// With no save file left, Resume keeps the Menu scene loaded.
		Run("click Menu", "click Quit");
		File.Delete(file);
		Run("click Resume");
		Assert.Equal("Menu", Application.loadedLevelName);
		Assert.Empty(Engine.errors);
	}

	/// <summary>
	/// Opens the info panel and checks for one cell per continent. Then it checks that escape
	/// closes the topmost screen, settings before info, and opens the settings when only the game
	/// is left.
	/// </summary>
	[Fact]
	public void InfoPanelListsEachContinentWithItsBonusAndTheBackKeyClosesTheTopScreen()
	{
		OfflineGame(GameType.STRATEGIC_GAME_TYPE, false, false, 1, new PlayerType[2]);
		InfoPanelViewController info = Find<InfoPanelViewController>();
		Run("click Info", "click Close Info", "click Info");
		// FindObjectsOfType creates its array with the requested element type, so the as cast
		// gives a ContinentCell[] rather than null.
		ContinentCell[] cells = UnityEngine.Object.FindObjectsOfType(typeof(ContinentCell)) as ContinentCell[];
		// Sorting the text keeps the check independent of the order in which the cells are found.
		Assert.Equal("Africa 3, Asia 6, Australia 2, Europe 3, North America 4, South America 2",
			string.Join(", ", cells.Select(c => c.continentNameLabel.text + " " + c.continentBonusLabel.text).OrderBy(s => s)));

		// The settings screen counts as open while this collider is enabled.
		Collider settings = Find<SettingsViewController>().tweenPosition.GetComponent<Collider>();
		Run("click Menu");
		Assert.True(settings.enabled);
		Run("key escape");
		Assert.False(settings.enabled);
		Assert.True(info.infoPanel.activeSelf);
		Run("key escape");
		Assert.False(info.infoPanel.activeSelf);
		Run("key escape"); // the game itself is the last screen: it opens the settings
		Assert.True(settings.enabled);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void SettingsStoreTheirOptionsAndLogoutForgetsTheLogin()
	{
		// Only the menu is booted. The stored login is set by hand, so Logout has one to clear and
		// its button starts enabled.
		Scenes.Boot("Menu");
		PlayerPrefs.SetString("Username", "ann");
		PlayerPrefs.SetString("Password", "pw");
		SettingsViewController settings = Find<SettingsViewController>();
		Run("click Settings");
		Assert.True(settings.logoutButton.isEnabled);
		// Segment 0 stores dice deck 0, segment 1 stores dice deck 1 with animated dice 0, and
		// segment 2 stores animated dice 1. Each read's default is the opposite of the expected
		// value, so a key that was never written fails the check.
		Run("set SettingsViewController.diceDeckSegmentedButton 0");
		Assert.Equal(0, PlayerPrefs.GetInt(SettingsViewController.DICE_DECK_OPTION, 1));
		Run("set SettingsViewController.diceDeckSegmentedButton 1");
		Assert.Equal(1, PlayerPrefs.GetInt(SettingsViewController.DICE_DECK_OPTION, 0));
		Assert.Equal(0, PlayerPrefs.GetInt(SettingsViewController.ANIMATED_DICE_OPTION, 1));
		Run("set SettingsViewController.diceDeckSegmentedButton 2");
		Assert.Equal(1, PlayerPrefs.GetInt(SettingsViewController.ANIMATED_DICE_OPTION, 0));
		// The music slider also moves NGUITools.soundVolume, a static, so the finally puts it back
		// to 1 for the tests that follow, even if an assert fails.
		try {
			Run("set SettingsViewController.musicSlider 0.25");
			Assert.Equal(0.25f, PlayerPrefs.GetFloat(SettingsViewController.MUSIC_OPTION, 1));
			Assert.Equal(0.25f, NGUITools.soundVolume);
			Assert.Equal(0.25f, Find<MusicManager>().GetComponent<AudioSource>().volume);
		} finally {
			NGUITools.soundVolume = 1f;
		}
		Run("set SettingsViewController.animatedGraphicsCheckbox false");
		Assert.Equal(0, PlayerPrefs.GetInt(SettingsViewController.ARMY_GRAPHICS_OPTION, 1));
		Assert.Contains("Alert: You have been signed out.", Run("click Logout"));
		Assert.False(PlayerPrefs.HasKey("Username") || PlayerPrefs.HasKey("Password"));
		Assert.False(settings.logoutButton.isEnabled);
		// Reopening settings shows the stored choices: segment 2, the checkbox off and the slider
		// at 0.25.
		Run("click OK", "click Close Settings", "click Settings");
		Assert.Equal(2, settings.diceDeckSegmentedButton.SelectedSegmentIdx);
		Assert.False(settings.animatedGraphicsCheckbox.isChecked);
		Assert.Equal(0.25f, settings.musicSlider.sliderValue);
		Assert.Empty(Engine.errors);
	}

	/// <summary>
	/// Boots the menu under the machine's LANG and then under an Italian LANG, checking that the
	/// help text and the offline screen switch language.
	/// </summary>
	[Fact]
	public void HelpIsInEnglishOrInItalianAfterTheSystemLanguage()
	{
		Scenes.Boot("Menu");
		Run("click Help");
		Assert.StartsWith("BLOOD & HONOR - HOW TO PLAY", Find<HelpViewController>().helpLabel.text);
		// LANG is saved here and restored in the finally, so later tests keep the machine's
		// language.
		string lang = Environment.GetEnvironmentVariable("LANG");
		try {
			Environment.SetEnvironmentVariable("LANG", "it_IT.UTF-8");
			// The engine is reset and the scenes registered again before the second boot, so the
			// menu starts afresh under the new LANG.
			Engine.Reset();
			Scenes.Register();
			Scenes.Boot("Menu");
			Run("click Help");
			Assert.StartsWith("BLOOD & HONOR - COME SI GIOCA", Find<HelpViewController>().helpLabel.text);
			Assert.Contains("Player 1: Umano", Run("click Play Offline"));
		} finally {
			Environment.SetEnvironmentVariable("LANG", lang);
		}
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void AlertsShowTheirMessageAndCallBackWhenClosed()
	{
		Scenes.Boot("Menu");
		AlertViewController alert = Find<AlertViewController>();
		// Counts how many close callbacks have run across the alerts below.
		int closed = 0;
		alert.Show("Hello", () => closed++);
		// A plain alert hides the Home button.
		Assert.False(alert.homeButton.gameObject.activeSelf);
		alert.SetMessage("Changed");
		Assert.Equal("Changed", alert.label.text);
		Run("click OK");
		Assert.Equal(1, closed);
		Assert.False(alert.alertPanel.gameObject.activeSelf);

		// The reconnecting alert shows attempt 2 and has no OK to click, only Home, which runs the
		// callback.
		alert.ShowReconnecting(() => closed++, 2);
		Assert.Equal("Connection lost. Reconnecting (attempt 2)...", alert.label.text);
		Assert.Contains("? nothing to click shows OK", Run("click OK"));
		Run("click Home");
		Assert.Equal(2, closed);

		// While the metal alert shows, SetMessage writes to its own label.
		alert.ShowMetal("Metal news", "Carry on", () => closed++);
		alert.SetMessage("Other news");
		Assert.Equal("Other news", alert.metalLabel.text);
		Run("click Carry on");
		Assert.Equal(3, closed);
		Assert.False(alert.metalPanel.gameObject.activeSelf);

		// After Hide, SetMessage no longer changes the label and the callback is not run, so
		// closed stays at 3.
		alert.Show("Bye", () => closed++);
		alert.Hide();
		alert.SetMessage("Gone");
		Assert.False(alert.alertPanel.gameObject.activeSelf);
		Assert.Equal("Bye", alert.label.text);
		Assert.Equal(3, closed);

		// The overlay's spinner turns while the overlay shows.
		OverlayViewController overlay = Find<AuthenticateViewController>().overlayViewController;
		NGUITools.SetActive(overlay.gameObject, true);
		Run("wait 0.5");
		Run("call OverlayViewController.Hide", "wait 0.5");
		Assert.False(overlay.gameObject.activeSelf);
		// Two half-second waits leave the spinner at 180 degrees; the third argument compares to
		// one decimal place.
		Assert.Equal(180f, overlay.GetComponentInChildren<RotateSelf>().transform.localEulerAngles.z, 1);
		Assert.Empty(Engine.errors);
	}

	/// <summary>
	/// Checks that a map from a pack keeps Play off until the pack is owned, and that removing the
	/// items locks it again.
	/// </summary>
	[Fact]
	public void MapPacksStayLockedUntilBought()
	{
		Scenes.Boot("Menu");
		try {
			// Next Map moves to World Domination, which belongs to the first map pack, so its
			// price shows.
			string o = Run("click Play Offline", "click Next Map");
			CreateOfflineGameViewController create = Find<CreateOfflineGameViewController>();
			Assert.Contains("Map: World Domination", o);
			Assert.Contains("Map Pack Price: " + BloodStoreAssets.MAPPACK1_ITEM.Name, o);
			// Buy does not grant the pack here, so Play stays off and the inventory has no such
			// item.
			Assert.Contains("? Play is disabled", Run("click Buy", "click Play"));
			Assert.False(StoreInventory.NonConsumableItemExists(BloodStoreAssets.MAPPACK1_ITEM_ID));
			// Granting the pack enables Play and hides the pack overlay without any further
			// command.
			StoreInventory.GiveForTest(BloodStoreAssets.MAPPACK1_ITEM);
			Assert.True(create.playButton.isEnabled);
			Assert.False(create.mapPack.activeSelf);
			Run("click Next Map");
			Assert.False(create.playButton.isEnabled); // European Theater: the other pack
			Run("click Previous Map");
			Assert.True(create.playButton.isEnabled);
			// Removing the store items locks the map again and brings the pack overlay back.
			Run("call CreateOfflineGameViewController.RemoveItems");
			Assert.False(create.playButton.isEnabled);
			Assert.True(create.mapPack.activeSelf);
		} finally {
			// The pack is removed in the finally so that no other test starts out owning it.
			StoreInventory.RemoveNonConsumableItem(BloodStoreAssets.MAPPACK1_ITEM_ID);
		}
		Assert.Empty(Engine.errors);
	}

	/// <summary>
	/// Creates each status icon through its IconFactory method and prints a debug line. It then
	/// checks that the cancel-card button's label allows two lines.
	/// </summary>
	[Fact]
	public void StatusIconsSplitLinesAndDebugLabel()
	{
		Game game = AttackRound(2);
		foreach (string icon in new[] { "Morale", "Militia", "Dead General", "Sabotaged", "Forced Alliance" }) {
			// The method name is the icon name with its spaces removed, so "Dead General" gives
			// IconFactory.CreateDeadGeneralIcon; the reply names the clone it made.
			Assert.Contains("= " + icon + " Icon(Clone)", Run("call IconFactory.Create" + icon.Replace(" ", "") + "Icon"));
		}
		// Exactly the five icons just made have names ending in Icon(Clone).
		Assert.Equal(5, UnityEngine.Object.FindObjectsOfType(typeof(UISprite)).Count(s => ((UISprite)s).name.EndsWith("Icon(Clone)")));
		Assert.Contains("Debug: All quiet", Run("call DebugLabel.Print \"All quiet\""));
		Give(game.GetActivePlayer(), CardType.BIG_AIR_RAID);
		Run("call GameViewController.UpdatePlayerTool", "click Cards", "click Use Card");
		// A card waiting for a target shows the Cancel Card button, whose label allows two lines.
		Assert.Equal(2, Find<GameViewController>().cancelCardButton.GetComponentInChildren<UILabel>().maxLineCount);
		Assert.Empty(Engine.errors);
	}

	/// <summary>
	/// Checks when Use Card is enabled for each card type, against the players' unavailable lists
	/// and the phase.
	/// </summary>
	[Fact]
	public void UseCardFollowsTheCardsRules()
	{
		Game game = AttackRound(3);
		Player me = game.GetActivePlayer(), a = Other(game, me), b = Other(game, me, 1);
		UIImageButton use = Find<GameViewController>().cardsViewController.useCardButton;
		// Replaces the hand with one card of the type, opens and closes the cards screen, and
		// reads the Use Card button, which keeps its state after the screen closes.
		Func<CardType, bool> usable = type => {
			me.Cards.Clear();
			Give(me, type);
			Run("call GameViewController.ShowCards", "click Close Cards");
			return use.isEnabled;
		};
		// Steal Card is off while nobody else holds a card, on once a holds one, and off again
		// once a is listed as unavailable to me.
		Assert.False(usable(CardType.STEAL_CARD));
		Give(a, CardType.SABOTAGE);
		Assert.True(usable(CardType.STEAL_CARD));
		me.PlayersUnavailableForAttack.Add(a);
		Assert.False(usable(CardType.STEAL_CARD));
		// Sabotage is on while b is still open to attack; with a and b both listed it is off, as
		// is a medium air raid.
		Assert.True(usable(CardType.SABOTAGE));
		me.PlayersUnavailableForAttack.Add(b);
		Assert.False(usable(CardType.SABOTAGE));
		Assert.False(usable(CardType.MEDIUM_AIR_RAID));
		me.PlayersUnavailableForAttack.Clear();

		// Kill the General is off while all of a's and b's nations are listed, and on once one of
		// b's nations is freed.
		a.NationsUnavailableForAttack.AddRange(a.NationsOwned);
		b.NationsUnavailableForAttack.AddRange(b.NationsOwned);
		Assert.False(usable(CardType.KILL_THE_GENERAL));
		b.NationsUnavailableForAttack.RemoveAt(0);
		Assert.True(usable(CardType.KILL_THE_GENERAL));

		// Forced Alliance is off while both opponents already list me, and on once b no longer
		// does.
		a.PlayersUnavailableForAttack.Add(me);
		b.PlayersUnavailableForAttack.Add(me);
		Assert.False(usable(CardType.FORCED_ALIANCE));
		b.PlayersUnavailableForAttack.Clear();
		Assert.True(usable(CardType.FORCED_ALIANCE));

		// Defense Bonus is usable in the attack phase but not in fortify.
		Assert.True(usable(CardType.DEFENSE_BONUS));
		me.PlayersUnavailableForAttack.AddRange(new[] { a, b });
		Assert.False(usable(CardType.FORCED_ALIANCE)); // a and b already allies of mine
		me.PlayerPhase = PlayerPhase.FORTIFY;
		Assert.False(usable(CardType.DEFENSE_BONUS));
		Assert.Empty(Engine.errors);
	}

	/// <summary>
	/// Checks the targeting tools' refusals, and that a nation emptied by a card is taken like any
	/// attack. It also checks that a dead general can't be killed twice and that cards played on
	/// the foe still hold in the foe's turn.
	/// </summary>
	[Fact]
	public void CardToolsRefuseWrongTargetsAndTheirEffectsLastIntoTheTargetsTurn()
	{
		Game game = AttackRound(2);
		Player me = game.GetActivePlayer(), foe = Other(game, me);
		// me holds every nation at 3 troops, then the foe takes one continent at 3 and Ukraine at
		// 2, the nation the air raid will empty.
		foreach (Nation n in game.map.nations) Own(me, n, 3);
		foreach (Nation n in game.map.continents[1].nations) Own(foe, n, 3);
		Own(foe, N(game, "Ukraine"), 2);
		Give(me, CardType.SMALL_AIR_RAID, CardType.KILL_THE_GENERAL, CardType.KILL_THE_GENERAL, CardType.SMALL_REINFORCEMENTS, CardType.FORCED_ALIANCE);
		Run("call GameViewController.UpdatePlayerTool");

		UILabel status = Find<GameViewController>().statusLabel;
		// Peru is refused because it doesn't border me's nations, and Ukraine is refused while the
		// foe is listed as an ally.
		Run("click Cards", "click Use Card", "tap Peru");
		Assert.Equal("You can only bombard a nation next to yours", status.text);
		me.PlayersUnavailableForAttack.Add(foe);
		Run("tap Ukraine");
		Assert.Equal("You cannot bombard an ally", status.text);
		me.PlayersUnavailableForAttack.Clear();
		// With the ally listing cleared, the raid lands on Ukraine, removing its 2 troops and
		// leaving it without an owner.
		Run("tap Egypt", "tap Ukraine");
		Assert.Null(N(game, "Ukraine").Owner);
		// A nation that a card emptied is taken as by an attack.
		Assert.Contains("attack Scandinavia -> Ukraine, losses 0 and 0, conquered", Run("tap Scandinavia", "tap Ukraine"));
		Assert.Same(me, N(game, "Ukraine").Owner);

		// The first Kill the General is played on Peru, so the second one is refused there.
		Run("tap Scandinavia", "click Cards", "click Use Card", "tap Peru");
		Assert.Contains("Status: That general is already dead", Run("click Cards", "click Use Card", "tap Peru"));
		// The refused card is cancelled, and the next card is tried on Peru and cancelled too.
		// Peru keeps its 3 troops, and 3 of the 5 cards remain, since only the air raid and one
		// Kill the General were spent.
		Run("click Cancel Card", "click Cards", "click Next Card", "click Use Card", "tap Peru", "click Cancel Card");
		Assert.Equal(3, N(game, "Peru").Troops);
		Assert.Equal(3, me.Cards.Count);
		// One more card is played on the foe by name before Fortify and Done pass the turn.
		Run("click Cards", "click Next Card", "click Use Card", "click " + foe.playerName, "click Fortify", "click Done");

		Assert.Same(foe, game.GetActivePlayer());
		// The two messages closed here are for the two cards aimed at the foe.
		Run("click Close Message", "click Close Message");
		// In the foe's own turn the dead general still stops Peru from attacking, and Venezuela
		// finds no enemy next to it to attack.
		Assert.Contains("Status: The general was killed: these troops cannot attack this turn", Run("tap Peru"));
		Assert.Contains("Status: No enemy nation nearby to attack", Run("tap Venezuela"));
		Assert.Empty(Engine.errors);
	}
}
