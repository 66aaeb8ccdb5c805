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
			setUp(fixture.Find(name));
		}
		GameClient game = new GameClient(data);
		game.WaitFor("titleText \"City Hall\"");
		return game;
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

	static void WaitForSpot(GameClient game, int spot, string line)
	{
		game.WaitUntil(screen => SpotLine(screen, spot) == line, "Spot" + spot + " as \"" + line + "\"");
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
			int items = Regex.Matches(screen, "<BuildingItem#").Count;
			game.Do("press BuildingItem#" + Item(screen, "Vault") + ".OnBuildUpgradeClicked");
			game.WaitFor("goldCountMax \"400/1000\"");
			game.WaitForMatch("titleText \"Vault\"\\s+levelText \"Level0\"\\s+timeText \"\\d+s\"");
			// The panel is reused: its second opening lists each building once.
			TapButton(game, 6, "HUD_IconBuild");
			Assert.Equal(items, Regex.Matches(game.WaitFor("SelectBuildingPanel"), "<BuildingItem#").Count);
			lock (fixture.Server.Lock)
			{
				SBuilding vault = fixture.Find("Builder").Buildings.Single(b => b.Id == 7);
				Assert.Equal(7, vault.SpotId);
				Assert.InRange((vault.CompletedAt - DateTime.UtcNow).TotalSeconds, 20, 30);
			}
		}
	}

	[Fact]
	public void UpgradeTheCityHall()
	{
		using (GameClient game = Launch("Mayor", p => { p.Coins = 1000; Add(p, 7, 1); }))
		{
			TapButton(game, 2, "HUD_IconUpgrade");
			game.WaitFor("Upgrade City Hall to level 2");
			game.Do("press BuildingUpgradePanel.OnUpgrade");
			game.WaitFor("goldCountMax \"0/1000\"");
			game.WaitForMatch("titleText \"City Hall\"\\s+levelText \"Level1\"\\s+timeText \"(9m|10m)");
			lock (fixture.Server.Lock)
			{
				Assert.Equal(2, fixture.Find("Mayor").Buildings.Single(b => b.Id == 2).Level);
			}
		}
	}

	// A level the city hall does not allow yet: the server refuses it and the building stays as it was. Too
	// little gold: the shop is offered and nothing is sent.
	[Fact]
	public void AnUpgradeWithoutTheCityLevelOrTheGoldIsRefused()
	{
		using (GameClient game = Launch("Poor", p => { p.Coins = 900; Add(p, 7, 1); }))
		{
			TapButton(game, 7, "HUD_IconUpgrade");
			game.WaitFor("Upgrade Vault to level 2");
			game.Do("press BuildingUpgradePanel.OnUpgrade");
			game.WaitFor("needs building 2 at level 2");
			game.Do("press ConfirmPopupPanel.OnOk");
			TapButton(game, 2, "HUD_IconUpgrade");
			game.WaitFor("Upgrade City Hall to level 2");
			game.Do("press BuildingUpgradePanel.OnUpgrade");
			game.WaitFor("You need 100");
			lock (fixture.Server.Lock)
			{
				Assert.Equal(1, fixture.Find("Poor").Buildings.Single(b => b.Id == 7).Level);
				Assert.Equal(1, fixture.Find("Poor").Buildings.Single(b => b.Id == 2).Level);
				Assert.Equal(900, fixture.Find("Poor").Coins);
			}
		}
	}

	[Fact]
	public void SpeedUpAVaultWithDiamonds()
	{
		using (GameClient game = Launch("Hasty", p => Add(p, 7, 1, 250)))
		{
			TapButton(game, 7, "HUD_IconBoostUpgrade");
			game.WaitFor("okButtonTitle \"1<sprite=2> \"");
			game.Do("press ConfirmPopupPanel.OnOk");
			game.WaitFor("diamondsCount \"9\"");
			WaitForSpot(game, 7, "Vault Level1");
			lock (fixture.Server.Lock)
			{
				Assert.True(fixture.Find("Hasty").Buildings.Single(b => b.Id == 7).CompletedAt <= DateTime.UtcNow);
			}
		}
	}

	[Fact]
	public void CancelAVaultBeingBuilt()
	{
		using (GameClient game = Launch("Quitter", p => { p.Coins = 400; Add(p, 7, 1, 25); }))
		{
			TapButton(game, 7, "HUD_IconAbort");
			game.WaitFor("Building abort");
			game.Do("press ConfirmPopupPanel.OnOk");
			string screen = game.WaitFor("goldCountMax \"450/1000\"");
			Assert.Equal(" Level0", SpotLine(screen, 7));
			lock (fixture.Server.Lock)
			{
				Assert.DoesNotContain(fixture.Find("Quitter").Buildings, b => b.Id == 7);
			}
		}
	}

	// The city hall's level 2 has two builders, both busy; the third slot names the level that gives a third. A build
	// that ends while the panel is open leaves its slot.
	[Fact]
	public void AllBuildersBusyOffersTheRunningBuild()
	{
		using (GameClient game = Launch("Busy", p => { p.Buildings.Single(b => b.Id == 2).Level = 2; Add(p, 20, 1, 250); Add(p, 8, 1, 10); }))
		{
			TapButton(game, 6, "HUD_IconBuild");
			string screen = game.WaitFor("SelectBuildingPanel");
			game.Do("press BuildingItem#" + Item(screen, "Gym") + ".OnBuildUpgradeClicked");
			screen = game.WaitFor("BuildingSpeedUpSelectPanel");
			Assert.Contains("description \"Builders at work: 2. Finish a build now to free one.\"", screen);
			Assert.Matches("title \"Gold Mine\"\\s+timeText \"4m \\d+s\"\\s+unlockValue \"1<sprite=2> \"", screen);
			Assert.Matches("title \"Library\"\\s+timeText \"\\d+s\"", screen);
			Assert.Matches("<SelectionItem#2>\\s+title \"\"\\s+timeText \"\"\\s+unlockValue \"\"\\s+description \"[^\"]*\\b3\\b[^\"]*\"", screen);
			game.WaitGone("title \"Library\"");
			screen = game.Do("screen");
			Assert.Contains("BuildingSpeedUpSelectPanel", screen);
			Assert.Matches("title \"Gold Mine\"\\s+timeText \"\\dm \\d+s\"", screen);
			Assert.Single(Regex.Matches(screen, "unlockButton"));
			// A first build cancelled there ends as on its spot: the spot is free again.
			game.Do("press SelectionItem#0.CloseClicked");
			game.WaitFor("Building abort");
			game.Do("press ConfirmPopupPanel.OnOk");
			WaitForSpot(game, 20, " Level0");
			lock (fixture.Server.Lock)
			{
				Assert.DoesNotContain(fixture.Find("Busy").Buildings, b => b.Id == 1 || b.Id == 20);
			}
			// The build list offers the cancelled building again, at its price.
			TapButton(game, 20, "HUD_IconBuild");
			game.WaitForMatch("label \"Gold Mine\"\\s+buildTime \"30s\"\\s+amount \"0/3\"\\s+requireListLabel \"\"\\s+price \"50<sprite=0> \"");
		}
	}

	// A building moves onto a free spot; the city hall's spot keeps its building: that move is refused before
	// anything is sent.
	[Fact]
	public void MoveABuildingToAFreeSpotButNotOntoTheCityHalls()
	{
		using (GameClient game = Launch("Mover", p => { }))
		{
			TapButton(game, 4, "HUD_IconMove");
			game.Do("tap Spot2");
			game.WaitFor("Not allowed move building");
			Assert.Equal("Marketplace Level1", SpotLine(game.Do("screen"), 4));
			lock (fixture.Server.Lock)
			{
				Assert.Equal(4, fixture.Find("Mover").Buildings.Single(b => b.Id == 4).SpotId);
			}
			game.Do("press ConfirmPopupPanel.OnOk");
			TapButton(game, 4, "HUD_IconMove");
			game.Do("tap Spot7");
			WaitForSpot(game, 7, "Marketplace Level1");
			Assert.Equal(" Level0", SpotLine(game.Do("screen"), 4));
			lock (fixture.Server.Lock)
			{
				Assert.Equal(7, fixture.Find("Mover").Buildings.Single(b => b.Id == 4).SpotId);
			}
		}
	}

	[Fact]
	public void ViewTheCityHallsInfo()
	{
		using (GameClient game = Launch("Reader", p => { }))
		{
			TapButton(game, 2, "HUD_IconInfo");
			game.WaitFor("info \"Builds at once 1\\nGuard pets 1\\n\"");
		}
	}

	[Fact]
	public void CollectGoldFromAGoldMine()
	{
		using (GameClient game = Launch("Miner", p => Add(p, 20, 1).MinedSince = DateTime.UtcNow.AddHours(-1)))
		{
			TapButton(game, 20, "HUD_IconGold");
			game.WaitFor("goldCountMax \"560/1000\"");
			// Coins fly from the mine to the HUD's gold and land there.
			Assert.True(game.HasObject("coinMesh(Clone)"));
			game.Do("wait 3");
			Assert.False(game.HasObject("coinMesh(Clone)"));
			lock (fixture.Server.Lock)
			{
				Assert.Equal(560, fixture.Find("Miner").Coins);
			}
		}
	}

	// Gold goes in up to the vault's room; a full vault takes none and says so.
	[Fact]
	public void AFullVaultTakesNoMoreGold()
	{
		using (GameClient game = Launch("Rich", p => { p.Coins = 980; Add(p, 20, 1).MinedSince = DateTime.UtcNow.AddHours(-1); }))
		{
			TapButton(game, 20, "HUD_IconGold");
			game.WaitFor("goldCountMax \"1000/1000\"");
			lock (fixture.Server.Lock)
			{
				Assert.Equal(1000, fixture.Find("Rich").Coins);
				fixture.Find("Rich").Buildings.Single(b => b.Id == 20).MinedSince = DateTime.UtcNow.AddHours(-1);
			}
			game.Do("tap HUD_IconGold");
			game.WaitFor("Your vault is full");
		}
	}

	[Fact]
	public void SetAGoldMinesGuardPet()
	{
		using (GameClient game = Launch("Keeper", p => Add(p, 20, 1)))
		{
			TapButton(game, 20, "HUD_IconGuard");
			game.WaitFor("GuardingBuilding");
			game.Do("press PetStateItem.OnClick");
			game.Do("press GuardingBuilding.OnSetGuard");
			game.WaitFor("stateText \"Guarding gold\"");
			lock (fixture.Server.Lock)
			{
				Assert.Equal(20, (int)fixture.Find("Keeper").Pets[0]["guardian"]["buildingId"]);
			}
			// Saved, the panel closes without asking; its second opening lists the pet once, as the guard. A change
			// left unsaved ("no") is not asked about again at the next opening.
			game.Do("press GuardingBuilding.Close");
			Assert.DoesNotMatch("GuardingBuilding|ConfirmPopupPanel", game.Do("screen"));
			TapButton(game, 20, "HUD_IconGuard");
			string screen = game.WaitFor("GuardingBuilding");
			Assert.Single(Regex.Matches(screen, "<PetStateItem[#>]"));
			Assert.Contains("stateText \"Guarding gold\"", screen);
			game.Do("press PetStateItem.OnClick");
			game.Do("press GuardingBuilding.Close");
			Assert.Contains("descriptionField \"Save the changes?\"", game.WaitFor("ConfirmPopupPanel"));
			game.Do("press ConfirmPopupPanel.OnCancel");
			TapButton(game, 20, "HUD_IconGuard");
			game.WaitFor("GuardingBuilding");
			game.Do("press GuardingBuilding.Close");
			Assert.DoesNotMatch("GuardingBuilding|ConfirmPopupPanel", game.Do("screen"));
		}
	}

	[Fact]
	public void SetTheCityHallsGuardPets()
	{
		using (GameClient game = Launch("Warden", p => { }))
		{
			TapButton(game, 2, "HUD_IconGuard");
			game.WaitFor("CityGuardPanel");
			// A pick left unsaved ("no") is gone at the next opening, which starts from the account and asks nothing.
			game.Do("press PetStateItem.OnClick");
			game.Do("press CityGuardPanel.Close");
			Assert.Contains("descriptionField \"Save the changes?\"", game.WaitFor("ConfirmPopupPanel"));
			game.Do("press ConfirmPopupPanel.OnCancel");
			game.Do("tap HUD_IconGuard");
			Assert.DoesNotMatch("<PetCityGuardItem#\\d>\\s+nameText \"[^\"]+\"", game.WaitFor("CityGuardPanel"));
			game.Do("press PetStateItem.OnClick");
			game.Do("press CityGuardPanel.OnAssignGuardsPressed");
			game.WaitFor("petGuards \"1/1\"");
			string screen = game.WaitFor("stateText \"Guarding the city\"");
			lock (fixture.Server.Lock)
			{
				Assert.Equal(2, (int)fixture.Find("Warden").Pets[0]["guardian"]["buildingId"]);
			}
			// A guard slot shows the pet; saved, the panel closes without asking, and its second opening shows the
			// same, the pet listed once.
			Assert.Single(Regex.Matches(screen, "<PetCityGuardItem#\\d>\\s+nameText \"[^\"]+\""));
			game.Do("press CityGuardPanel.Close");
			Assert.DoesNotMatch("CityGuardPanel|ConfirmPopupPanel", game.Do("screen"));
			game.Do("tap HUD_IconGuard");
			screen = game.WaitFor("CityGuardPanel");
			Assert.Single(Regex.Matches(screen, "<PetCityGuardItem#\\d>\\s+nameText \"[^\"]+\""));
			Assert.Single(Regex.Matches(screen, "<PetStateItem[#>]"));
			game.Do("press CityGuardPanel.Close");
			Assert.DoesNotMatch("CityGuardPanel|ConfirmPopupPanel", game.Do("screen"));
		}
	}

	[Fact]
	public void PanAndZoomTheCity()
	{
		using (GameClient game = Launch("Tourist", p => { }))
		{
			string before = game.Do("objects");
			game.Do("drag 900 500 700 500");
			string panned = game.Do("objects");
			Assert.NotEqual(before, panned);
			game.Do("pinch 5");
			game.Do("frames 10");
			Assert.NotEqual(panned, game.Do("objects"));
		}
	}

	[Fact]
	public void OpenTheMarketplacesShop()
	{
		using (GameClient game = Launch("Shopper", p => { }))
		{
			TapButton(game, 4, "HUD_IconStables");
			game.WaitFor("PetShopPanel");
		}
	}
}
