using System;
using System.Linq;
using System.Text.Json.Nodes;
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
			// The city comes after the first pet on the login path.
			game.WaitFor("levelText \"Level1\"");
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

	Player Server(string name)
	{
		return fixture.Server.FindPlayer(p => p.Name == name);
	}

	// A pet of that settings id and level added to the player's stables; its server record.
	JsonObject AddPet(Player player, int settingsId, int level = 1, int xp = 0)
	{
		JsonObject pet = PetHandlers.NewPet(PetHandlers.SettingsPet(fixture.Server, settingsId));
		pet["level"] = level;
		pet["xp"] = xp;
		player.Pets.Add(pet);
		return pet;
	}

	JsonObject FirstPet(Player player)
	{
		return player.Pets[0].AsObject();
	}

	// The first pet's card, from the stables building's menu.
	static void OpenCard(GameClient game, int index = 0)
	{
		game.Do("press StablesBuilding.OpenMenu");
		game.WaitFor("StablesPanel");
		game.Do("press PetItemStables#" + index + ".OnClick");
		game.WaitFor("PetDetailsPanel");
	}

	[Fact]
	public void StablesListThePetsAndOpenACard()
	{
		using (GameClient game = Player("Ann"))
		{
			game.Do("press StablesBuilding.OpenMenu");
			string stables = game.WaitFor("StablesPanel");
			Assert.Contains("petName \"Fox\"", stables);
			Assert.Contains("extraPriceText \"50<sprite=2> \"", stables);
			game.Do("press PetItemStables#0.OnClick");
			string card = game.WaitFor("PetDetailsPanel");
			Assert.Contains("levelValue \"1\"", card);
			Assert.Contains("petHealthLabel \"100/100\"", card);
			Assert.Contains("healthValue \"100 (1.2)\"", card);
		}
	}

	[Fact]
	public void MarketplaceSellsAPetForItsGoldAndRefusesOneTooDear()
	{
		using (GameClient game = Player("Ben"))
		{
			game.Do("press MarketplaceBuilding.OpenMenu");
			game.WaitFor("petCount \"1 / 4\"");
			// Lynx costs 800 gold, the player has 500: the shop offers the cash shop instead.
			game.Do("press PetItem#1.OnBuyClick");
			game.WaitFor("Buy this pet for Lynx?");
			game.Do("press ConfirmPopupPanel.OnOk");
			game.WaitFor("Not enough resources");
			game.Do("press ConfirmPopupPanel.OnCancel");
			game.Do("press PetItem#0.OnBuyClick");
			game.WaitFor("Buy this pet for Wolf?");
			game.Do("press ConfirmPopupPanel.OnOk");
			game.WaitFor("petCount \"2 / 4\"");
			game.WaitFor("goldCountMax \"200/1000\"");
			lock (fixture.Server.Lock)
				Assert.Equal(new[] { 1, 4 }, Server("Ben").Pets.Select(p => (int)p["pid"]));
		}
	}

	[Fact]
	public void LevelUpForGoldGivesTheLevelAndSkillPoints()
	{
		using (GameClient game = Player("Cat", p => FirstPet(p)["xp"] = 3))
		{
			OpenCard(game);
			game.Do("press PetDetailsPanel.OnLevelUp");
			game.WaitFor("ConfirmPopupPanel");
			game.Do("press ConfirmPopupPanel.OnOk");
			string card = game.WaitFor("levelValue \"2\"");
			Assert.Contains("\"Points left: 5\"", card);
			game.WaitFor("goldCountMax \"497/1000\"");
		}
	}

	[Fact]
	public void Explore()
	{
		using (GameClient game = Player("Eve"))
		{
			game.WaitFor("levelText \"Level1\"");
			game.WaitFor("ZZZ", 1);
		}
	}
}
