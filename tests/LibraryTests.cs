using System;
using System.Linq;
using GameServerStandIn;
using Xunit;

// The library jobs, each run from the start as a player would, through the device commands.
[Collection("game")]
public class LibraryTests
{
	readonly ServerFixture fixture;

	public LibraryTests(ServerFixture fixture)
	{
		this.fixture = fixture;
	}

	// A new player whose city has a library of the given level; the game is launched again to load it, and the
	// library opened through its building in the city.
	GameClient OpenLibrary(string name, int libraryLevel = 1)
	{
		string data;
		using (GameClient game = new GameClient())
		{
			LoginTests.SignUp(game, name);
			data = game.DataDir;
		}
		lock (fixture.Server.Lock)
			fixture.Server.Players.Last(p => p.Name == name).Buildings.Add(new GameServerStandIn.Building { SpotId = 8, Id = 8, Level = libraryLevel });
		GameClient again = new GameClient(data);
		again.WaitFor("username \"" + name + "\"");
		again.Do("tap Spot8");
		again.WaitFor("title \"Library\"");
		again.Do("tap HUD_IconLibrary");
		again.WaitFor("LibraryAbilityCard");
		return again;
	}

	// The pager shows the selected ability's ranks, the last one first: card #1 is rank 1 of Bite (100 gold, a minute).
	static void LearnBite(GameClient game)
	{
		game.Do("press LibraryAbilityCard#1.LearnAbility");
		game.WaitFor("state \"Learning\"");
	}

	[Fact]
	public void PlayerLearnsAnAbility()
	{
		using (GameClient game = OpenLibrary("Lea"))
		{
			string screen = game.WaitFor("state \"Can be learned\"");
			Assert.Contains("learningButtonLabel \"100<sprite=0> \"", screen);
			LearnBite(game);
			game.WaitFor("goldCountMax \"400/1000\"");
			Assert.True(fixture.Find("Lea").Abilities[11] > DateTime.UtcNow.AddSeconds(50));
		}
	}

	[Fact]
	public void PlayerSpeedsUpAResearchForADiamond()
	{
		using (GameClient game = OpenLibrary("Sid"))
		{
			LearnBite(game);
			game.Do("press LibraryAbilityCard#1.SpeedUpAbility");
			game.WaitFor("Library speedup researching ability");
			game.Do("press ConfirmPopupPanel.OnOk");
			game.WaitFor("state \"Learned\"");
			game.WaitFor("diamondsCount \"9\"");
			Assert.True(fixture.Find("Sid").Abilities[11] <= DateTime.UtcNow);
		}
	}

	[Fact]
	public void PlayerCancelsAResearchAndGetsTheGoldBack()
	{
		using (GameClient game = OpenLibrary("Cal"))
		{
			LearnBite(game);
			game.Do("press LibraryAbilityCard#1.CancelAbility");
			game.WaitFor("Stop learning Bite?");
			game.Do("press ConfirmPopupPanel.OnOk");
			game.WaitFor("state \"Can be learned\"");
			game.WaitFor("goldCountMax \"500/1000\"");
			Assert.Empty(fixture.Find("Cal").Abilities);
		}
	}

	[Fact]
	public void PlayerBrowsesAbilitiesAndTheirRanks()
	{
		using (GameClient game = OpenLibrary("Bro"))
		{
			string screen = game.WaitFor("levelText \"Library rank1\"");
			Assert.Contains("label \"Library tier3\"", screen);
			game.Do("press LibraryPanel.OnSelectNextLevel");
			game.WaitFor("levelText \"Library rank2\"");
			game.Do("press LibraryItem#3.OnClick");
			screen = game.WaitFor("abilityName \"Guard\"");
			Assert.Contains("levelText \"Library rank1\"", screen);
			Assert.Contains("nextButton [button*]", screen);
		}
	}

	// The second rank needs a library of level 2, and a second research waits for the first: the game says so
	// and sends nothing.
	[Fact]
	public void LockedRankAndSecondResearchAreRefused()
	{
		using (GameClient game = OpenLibrary("Dup"))
		{
			game.Do("press LibraryAbilityCard#0.LearnAbility");
			game.WaitFor("Library level 2 is needed.");
			game.Do("press ConfirmPopupPanel.OnOk");
			LearnBite(game);
			game.Do("press LibraryItem#1.OnClick");
			game.WaitFor("abilityName \"Lick Wounds\"");
			game.Do("press LibraryAbilityCard#0.LearnAbility");
			game.WaitFor("Library speedup ability in process");
			Assert.Equal(new[] { 11 }, fixture.Find("Dup").Abilities.Keys);
		}
	}
}
