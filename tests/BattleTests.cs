using System;
using System.Linq;
using System.Text.Json.Nodes;
using GameServerStandIn;
using Xunit;

// The battle jobs (beast fights, turns, abilities, give up, results, attempts, resuming), each run from the start as a
// player would, through the device commands.
[Collection("game")]
public class BattleTests
{
	readonly ServerFixture fixture;

	public BattleTests(ServerFixture fixture)
	{
		this.fixture = fixture;
	}

	Player Player(string name)
	{
		lock (fixture.Server.Lock)
			return fixture.Server.Players.Last(p => p.Name == name);
	}

	// A new player, then the HUD's battle button, the forest, the first chapter and its beast's card.
	static void OpenBeast(GameClient game, string name, int beast = 0)
	{
		LoginTests.SignUp(game, name);
		game.Do("press EnterReferralIdPopup.CloseByInputButton");
		game.Do("press ConfirmPopupPanel.OnOk");
		game.Do("press HUDPanel.OnBattleClick");
		game.WaitFor("SelectBattleTypePanel");
		game.Do("press SelectBattleTypePanel.OnForestClick");
		game.WaitFor("ChapterSelectPanel");
		game.Do("press ChapterItem#0.OnClick");
		game.WaitFor("BeastSelectPanel");
		game.Do("press BeastItem#" + beast + ".OnClick");
		game.WaitFor("PetDetailsPanel");
	}

	// The beast card's battle button and the player's pet; after the intro, the player's first turn.
	static void StartFight(GameClient game)
	{
		game.Do("press PetDetailsPanel.OnBattleClick");
		game.WaitFor("PetItemStables");
		game.Do("press PetItemStables#0.OnClick");
		FirstTurn(game);
	}

	static void FirstTurn(GameClient game)
	{
		game.WaitFor("round \"Round 1\"");
		game.WaitFor("skipTurnButton [button]");
	}

	[Fact]
	public void BeastFightTurnsChangeTheBarsAndAWinPaysTheBeastsReward()
	{
		using (GameClient game = new GameClient())
		{
			OpenBeast(game, "Hunter");
			StartFight(game);
			// Bite: 12 × (1 + (10 ferocity − 6 stamina) / 20) = 14 off the rat's 60; its bite: 10 off the fox's 100.
			game.Do("press BattleAbilityButton#2.OnClick");
			game.WaitFor("healthLabelValue \"46\"");
			game.WaitFor("healthLabelValue \"90\"");
			game.WaitFor("skipTurnButton [button]");
			lock (fixture.Server.Lock)
				Player("Hunter").Fight.Sides[1].Health = 1;
			game.Do("press BattleAbilityButton#2.OnClick");
			game.WaitFor("victoryResultLabel \"Victory!\"");
			game.WaitFor("gainedLabel \"50");
			game.WaitFor("buttonHome [button]");
			game.Do("press BattleEndPopup.ReturnHome");
			game.WaitFor("goldCountMax \"550/1000\"");
			Player player = Player("Hunter");
			lock (fixture.Server.Lock)
			{
				Assert.Equal("Victory", (string)player.FightLogs[0]["resultType"]);
				Assert.Equal(10, (int)player.Pets[0]["xp"]);
				Assert.Equal(2, player.LastBeastOpenned);
				Assert.Equal(string.Empty, player.FightId);
			}
		}
	}

	[Fact]
	public void GivingUpLosesAnAttemptAndTheNextFightShowsItsOwnResultAfterASkippedTurn()
	{
		using (GameClient game = new GameClient())
		{
			OpenBeast(game, "Quitter");
			StartFight(game);
			game.Do("press BattlePanel.OnSettingsClick");
			game.Do("press BattleSettingsPopup.OnGiveUp");
			game.WaitFor("defeatResultLabel \"Defeat\"");
			game.WaitFor("battleResultDescription \"You gave up.\"");
			game.WaitFor("buttonHome [button]");
			game.Do("press BattleEndPopup.ReturnHome");
			Player player = Player("Quitter");
			lock (fixture.Server.Lock)
				Assert.Equal(4, FightHandlers.BeastFightsLeft(fixture.Server, player));

			// The same beast again from its card: a skipped turn, the beast's bite, then a win.
			game.WaitFor("PetDetailsPanel");
			game.Do("press PetDetailsPanel.OnBattleClick");
			FirstTurn(game);
			game.Do("press BattlePanel.SkipTurnClick");
			game.WaitFor("healthLabelValue \"90\"");
			game.WaitFor("skipTurnButton [button]");
			lock (fixture.Server.Lock)
				player.Fight.Sides[1].Health = 1;
			game.Do("press BattleAbilityButton#2.OnClick");
			game.WaitFor("victoryResultLabel \"Victory!\"");
		}
	}
}
