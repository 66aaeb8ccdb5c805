using System;
using System.Linq;
using GameServerStandIn;
using Xunit;
using Xunit.Abstractions;

// The pet jobs (stables, marketplace, level up, stats, name, release, favourite, health, abilities, gym,
// won pets, slots, book), each run from the start as a player would, through the device commands.
[Collection("game")]
public class PetTests
{
	readonly ServerFixture fixture;
	readonly ITestOutputHelper output;

	public PetTests(ServerFixture fixture, ITestOutputHelper output)
	{
		this.fixture = fixture;
		this.output = output;
	}

	// A player who signed up, with built stables, marketplace and gym on spots 5, 4 and 1 and the
	// setup's changes, back in the game with the saved token.
	GameClient Player(string name, Action<Player> setup = null)
	{
		string data;
		using (GameClient game = new GameClient())
		{
			LoginTests.SignUp(game, name);
			data = game.DataDir;
		}
		lock (fixture.Server.Lock)
		{
			Player player = fixture.Server.FindPlayer(p => p.Name == name);
			foreach (int id in new[] { 5, 4, 1 })
				player.Buildings.Add(new GameServerStandIn.Building { SpotId = id, Id = id, Level = 1 });
			if (setup != null)
				setup(player);
		}
		GameClient again = new GameClient(data);
		again.WaitFor("username \"" + name + "\"");
		return again;
	}

	[Fact]
	public void Explore()
	{
		using (GameClient game = Player("Eve"))
		{
			game.WaitFor("levelText \"Level1\"");
			output.WriteLine(game.Do("press StablesBuilding.OpenMenu"));
			output.WriteLine(game.WaitFor("StablesPanel"));
			output.WriteLine(game.Do("press PetItemStables.OnClick"));
			game.WaitFor("ZZZ", 1);
		}
	}
}
