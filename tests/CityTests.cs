using System;
using System.Linq;
using System.Text.RegularExpressions;
using GameServerStandIn;
using SBuilding = GameServerStandIn.Building;
using Xunit;

// The city jobs, each run from the start as a player would: a building tapped through the camera and the
// InputController, its panel's buttons tapped by their icon, the panels' handlers pressed.
[Collection("game")]
public class CityTests
{
	readonly ServerFixture fixture;

	public CityTests(ServerFixture fixture)
	{
		this.fixture = fixture;
	}

	// A new player whose city the server then holds as setUp leaves it, signed in again on the same device.
	GameClient Launch(string name, Action<Player> setUp)
	{
		string data;
		using (GameClient first = new GameClient())
		{
			LoginTests.SignUp(first, name);
			data = first.DataDir;
		}
		lock (fixture.Server.Lock)
		{
			setUp(Find(name));
		}
		GameClient game = new GameClient(data);
		game.WaitFor("titleText \"City Hall\"");
		return game;
	}

	Player Find(string name)
	{
		return fixture.Server.Players.Last(p => p.Name == name);
	}

	static SBuilding Add(Player p, int id, int level, double secondsLeft = -1)
	{
		SBuilding b = new SBuilding { Id = id, SpotId = id, Level = level, CompletedAt = DateTime.UtcNow.AddSeconds(secondsLeft) };
		p.Buildings.Add(b);
		return b;
	}

	// Taps a building on its spot, then the button of that icon on the round of buttons over it.
	static void TapButton(GameClient game, int spot, string icon)
	{
		game.Do("tap Spot" + spot);
		game.WaitFor(icon);
		Assert.StartsWith("tapped", game.Do("tap " + icon));
	}

	// The line of a spot's title and level on the screen, e.g. "Vault Level1".
	static string SpotLine(string screen, int spot)
	{
		Match m = Regex.Match(screen, "Spot" + spot + " <Spot#\\d+>\n\\s+titleText \"([^\"]*)\"\n\\s+levelText \"([^\"]*)\"");
		return m.Groups[1].Value + " " + m.Groups[2].Value;
	}

	// The index of the BuildingItem labelled with that building's name in the select panel.
	static int Item(string screen, string label)
	{
		MatchCollection items = Regex.Matches(screen, "<BuildingItem#(\\d+)>\n\\s+label \"([^\"]*)\"");
		return int.Parse(items.Cast<Match>().First(m => m.Groups[2].Value == label).Groups[1].Value);
	}

	[Fact]
	public void BuildAVaultOnAnEmptySpot()
	{
		using (GameClient game = Launch("Builder", p => { }))
		{
			TapButton(game, 7, "HUD_IconBuild");
			string screen = game.WaitFor("SelectBuildingPanel");
			game.Do("press BuildingItem#" + Item(screen, "Vault") + ".OnBuildUpgradeClicked");
			screen = game.WaitFor("goldCountMax \"400/1000\"");
			Assert.Matches("titleText \"Vault\"\\s+timeText \"\\d+s\"", screen);
			lock (fixture.Server.Lock)
			{
				SBuilding vault = Find("Builder").Buildings.Single(b => b.Id == 7);
				Assert.Equal(7, vault.SpotId);
				Assert.InRange((vault.CompletedAt - DateTime.UtcNow).TotalSeconds, 20, 30);
			}
		}
	}
}
