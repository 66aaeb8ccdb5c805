using System.Linq;
using System.Text.Json.Nodes;
using GameServerStandIn;
using Xunit;
using Xunit.Abstractions;

// The arena, raid and battle pack jobs, each run from the start as a player would, through the device commands.
[Collection("game")]
public class ArenaTests
{
	readonly ServerFixture fixture;
	readonly ITestOutputHelper output;

	public ArenaTests(ServerFixture fixture, ITestOutputHelper output)
	{
		this.fixture = fixture;
		this.output = output;
	}

	// A player past the tutorial with arena and raid open, the first pet at the arena's level, one battle pack
	// bought and equipped; signed in again so that the game has this account.
	GameClient Fighter(string name, int petLevel = 2, bool pack = true)
	{
		string data;
		using (GameClient game = new GameClient())
		{
			LoginTests.SignUp(game, name);
			// The first pet comes after the city.
			for (int i = 0; i < 100 && !fixture.Server.Players.Any(x => x.Name == name && x.Pets.Count > 0); i++)
				game.Do("frames 5");
			data = game.DataDir;
		}
		lock (fixture.Server.Lock)
		{
			Player p = fixture.Server.Players.First(x => x.Name == name);
			p.ClientData["TutorialState"] = -100;
			p.ClientData["ArenaUnlocked"] = true;
			p.ClientData["RaidUnlocked"] = true;
			p.Pets[0]["level"] = petLevel;
			if (pack)
			{
				var owned = fixture.Server.Settings.Data["battlePacks"][0].DeepClone().AsObject();
				owned["id"] = name + "pack";
				p.Battlepacks.Add(owned);
				p.EquippedBattlepack = (int)owned["bid"];
			}
		}
		GameClient again = new GameClient(data);
		again.WaitFor("username \"" + name + "\"");
		return again;
	}

	static void Search(GameClient game)
	{
		game.Do("press HUDPanel.OnBattleClick");
		game.WaitFor("SelectBattleTypePanel");
		game.Do("press SelectBattleTypePanel.OnArenaClick");
		game.WaitFor("PetItemStables");
		System.Console.WriteLine("PRESS: " + game.Do("press PetItemStables.OnClick"));
		game.WaitFor("ArenaSearchPanel");
		game.Do("press ArenaSearchPanel.OnSearchButtonPressed");
		game.WaitFor("SearchOpponentPopup");
	}

	[Fact]
	public void Scratch()
	{
		using (GameClient a = Fighter("Ari"))
		using (GameClient b = Fighter("Bea"))
		{
			Search(a);
			output.WriteLine(a.Do("screen"));
			Search(b);
			b.Do("frames 20");
			a.Do("frames 20");
			b.Do("frames 20");
			a.Do("frames 20");
			output.WriteLine(a.Do("screen"));
			output.WriteLine(b.Do("screen"));
		}
	}
}
