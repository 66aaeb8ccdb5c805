using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Text.Json.Nodes;
using GameServerStandIn;
using Xunit;

// The pet jobs (stables, marketplace, level up, stats, name, release, favourite, health, abilities, gym,
// won pets, slots, book), each run from the start as a player would, through the device commands.
[Collection("game")]
public class PetTests
{
	readonly ServerFixture fixture;
	public PetTests(ServerFixture fixture)
	{
		this.fixture = fixture;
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
			Player player = fixture.Server.Players.Last(p => p.Name == name);
			foreach (int id in new[] { 5, 4, 1 })
				player.Buildings.Add(new GameServerStandIn.Building { SpotId = id, Id = id, Level = 1 });
			if (setup != null)
				setup(player);
		}
		GameClient again = new GameClient(data);
		again.WaitFor("username \"" + name + "\"");
		return again;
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

	// Runs frames until the server's state meets the condition; fails after a few seconds.
	void Until(GameClient game, Func<bool> condition)
	{
		for (int i = 0; i < 500; i++)
		{
			lock (fixture.Server.Lock)
				if (condition())
				{
					game.Do("frames 5");
					return;
				}
			game.Do("frames 2");
		}
		Assert.Fail("the server never reached the state");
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
		using (GameClient game = Player("Abe", p => AddPet(p, 2)))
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
			// One pet walks in the town for each pet; a touch where one stands, through the camera, opens that pet's
			// card: each pet's own, in turn.
			game.Do("back");
			game.Do("back");
			game.WaitGone("StablesPanel");
			string start = game.Do("objects");
			Assert.Equal(2, start.Split("WSceneWalkingAI").Length - 1);
			DateTime end = DateTime.UtcNow.AddSeconds(20);
			while (game.Do("objects") == start)
			{
				Assert.True(DateTime.UtcNow < end, "the pets never walked");
				game.Do("frames 5");
			}
			HashSet<string> opened = new HashSet<string>();
			for (int i = 0; opened.Count < 2; i++)
			{
				Assert.True(i < 10, "only these pets' cards opened: " + string.Join(", ", opened));
				Match pet = Regex.Matches(game.Do("objects"), "WSceneWalkingAI\\(Clone\\) at (\\S+ \\S+)")[i % 2];
				game.Do("drag " + pet.Groups[1].Value + " " + pet.Groups[1].Value);
				card = game.WaitFor("PetDetailsPanel");
				Assert.DoesNotContain("HUD_IconBuild", card);
				string name = Regex.Match(card, "petName \"(Fox|Owl)\"").Groups[1].Value;
				game.Do("back");
				game.WaitGone("PetDetailsPanel");
				// The one in front again, where the two stand in one line: they walk apart first.
				if (!opened.Add(name))
					game.Do("wait 2");
			}
			Assert.Equal(new[] { "Fox", "Owl" }, opened.OrderBy(name => name));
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
				Assert.Equal(new[] { 1, 4 }, fixture.Find("Ben").Pets.Select(p => (int)p["pid"]));
		}
	}

	[Fact]
	public void LevelUpForGoldGivesTheLevelAndSkillPoints()
	{
		using (GameClient game = Player("Cat", p => FirstPet(p)["xp"] = 3))
		{
			OpenCard(game);
			game.Do("press PetDetailsPanel.OnLevelUp");
			game.WaitFor("Level up your pet for 3<sprite=0> ?");
			game.Do("press ConfirmPopupPanel.OnOk");
			string card = game.WaitFor("levelValue \"2\"");
			Assert.Contains("\"Points left: 5\"", card);
			game.WaitFor("goldCountMax \"497/1000\"");
		}
	}

	[Fact]
	public void FullStablesOfferTheirUpgradeInsteadOfAPet()
	{
		using (GameClient game = Player("Sol", p =>
		{
			for (int i = 0; i < 3; i++)
				AddPet(p, 2);
		}))
		{
			game.Do("press MarketplaceBuilding.OpenMenu");
			game.WaitFor("petCount \"4 / 4\"");
			game.Do("press PetItem#0.OnBuyClick");
			game.WaitFor("Buy this pet for Wolf?");
			game.Do("press ConfirmPopupPanel.OnOk");
			game.WaitFor("Pet shop buy upgrade stables");
			lock (fixture.Server.Lock)
				Assert.Equal(4, fixture.Find("Sol").Pets.Count);
		}
	}

	[Fact]
	public void LevelUpStopsAtTheStablesCap()
	{
		// Stables at level 1 raise pets to level 5.
		using (GameClient game = Player("Tia", p =>
		{
			FirstPet(p)["level"] = 5;
			FirstPet(p)["xp"] = 100;
		}))
		{
			OpenCard(game);
			game.Do("press PetDetailsPanel.OnLevelUp");
			game.WaitFor("Stables level 2");
			lock (fixture.Server.Lock)
				Assert.Equal(5, (int)FirstPet(fixture.Find("Tia"))["level"]);
		}
	}

	[Fact]
	public void LevelUpThatAsksForPetsGivesUpTheChosenOne()
	{
		using (GameClient game = Player("Dan", p =>
		{
			p.Pets.Clear();
			AddPet(p, 4, 4, 10);
			AddPet(p, 2, 3);
			AddPet(p, 3, 3);
		}))
		{
			OpenCard(game, 0);
			game.WaitFor("petName \"Wolf\"");
			game.Do("press PetDetailsPanel.OnLevelUp");
			string first = game.WaitFor("PetLevelUpPanel");
			Assert.Contains("description \"Pets to give up: 1, of level 3 or higher.\"", first);
			Assert.Contains("explanation \"Your pet reaches level 5.\"", first);
			game.Do("press PetStateItem.OnClick");
			game.WaitFor("PetSelectionPanel");
			game.Do("press PetItemStables#0.OnClick");
			game.WaitFor("Sacrifice Owl (level 3)?");
			game.Do("press ConfirmPopupPanel.OnOk");
			game.WaitFor("    button [button]\n    grid");
			// Backed out and opened again: one empty card and nothing picked.
			game.Do("back");
			game.WaitGone("PetLevelUpPanel");
			game.Do("press PetDetailsPanel.OnLevelUp");
			string panel = game.WaitFor("PetLevelUpPanel");
			Assert.Equal(1, panel.Split("<PetStateItem").Length - 1);
			Assert.Contains("    button [button*]\n    grid", panel);
			game.Do("press PetStateItem.OnClick");
			game.WaitFor("PetSelectionPanel");
			game.Do("press PetItemStables#0.OnClick");
			game.WaitFor("ConfirmPopupPanel");
			game.Do("press ConfirmPopupPanel.OnOk");
			// Another pet picked for the card and refused: the card keeps the Owl, and the level up gives it up.
			game.Do("press PetStateItem.OnClick");
			game.WaitFor("PetSelectionPanel");
			game.Do("press PetItemStables#1.OnClick");
			game.WaitFor("Sacrifice Badger (level 3)?");
			game.Do("press ConfirmPopupPanel.OnCancel");
			game.WaitFor("PetSelectionPanel");
			game.Do("back");
			game.WaitGone("PetSelectionPanel");
			game.Do("press PetLevelUpPanel.OnLevelUpClicked");
			game.WaitFor("levelValue \"5\"");
			lock (fixture.Server.Lock)
				Assert.Equal(new[] { 4, 3 }, fixture.Find("Dan").Pets.Select(p => (int)p["pid"]));
		}
	}

	[Fact]
	public void SkillPointsRaiseTheChosenStatsByTheClassModifier()
	{
		using (GameClient game = Player("Fay", p => FirstPet(p)["skillPoints"] = 5))
		{
			OpenCard(game);
			game.Do("press PetDetailsPanel.OnStatsStateButtonClicked");
			game.Do("press PetDetailsPanel.OnUpgradeStatPressed Health");
			game.Do("press PetDetailsPanel.OnUpgradeStatPressed Health");
			game.Do("press PetDetailsPanel.OnUpgradeStatPressed Ferocity");
			game.Do("press PetDetailsPanel.SaveStats");
			// The most health is the saved one: 100 and two points at the warrior's 1.2.
			string card = game.WaitFor("petHealthLabel \"102/102.4\"");
			Assert.Contains("\"Points left: 2\"", card);
			Assert.Contains("healthValue \"102 (1.2)\"", card);
			Assert.Contains("ferocityValue \"11 (1)\"", card);
		}
	}

	[Fact]
	public void RenameRefusesAnEmptyNameAndChargesForASecondName()
	{
		using (GameClient game = Player("Gil"))
		{
			OpenCard(game);
			game.Do("press PetDetailsPanel.OnChangePetName");
			game.WaitFor("descriptionField \"Give your pet a name. The first one is free.\"");
			game.Do("type nameInput  ");
			game.Do("press ChangePetNamePanel.OnOk");
			game.WaitFor("Invalid name");
			game.Do("press ConfirmPopupPanel.OnOk");
			game.Do("type nameInput Rusty");
			game.Do("press ChangePetNamePanel.OnOk");
			game.WaitFor("petName \"Rusty\"");
			game.WaitFor("diamondsCount \"10\"");
			game.Do("press PetDetailsPanel.OnChangePetName");
			game.WaitFor("ChangePetNamePanel");
			game.Do("type nameInput Dusty");
			game.Do("press ChangePetNamePanel.OnOk");
			game.WaitFor("petName \"Dusty\"");
			game.WaitFor("diamondsCount \"5\"");
		}
	}

	[Fact]
	public void ReleaseLetsAPetGoButNeverTheLast()
	{
		using (GameClient game = Player("Hal", p => AddPet(p, 2)))
		{
			OpenCard(game, 1);
			game.Do("press PetDetailsPanel.OnRemovePet");
			game.WaitFor("Disband pet");
			game.Do("press ConfirmPopupPanel.OnOk");
			Until(game, () => fixture.Find("Hal").Pets.Count == 1);
			OpenCard(game, 0);
			game.Do("press PetDetailsPanel.OnRemovePet");
			game.WaitFor("Last pet");
		}
	}

	[Fact]
	public void FavouriteIsMarkedOnTheServer()
	{
		using (GameClient game = Player("Iva"))
		{
			OpenCard(game);
			game.Do("tap favouritePet");
			game.Do("press PetDetailsPanel.OnSetFavourite");
			game.WaitFor("favouritePet [toggle on]");
			Until(game, () => fixture.Find("Iva").FavouritePetId == (string)FirstPet(fixture.Find("Iva"))["id"]);
		}
	}

	[Fact]
	public void HealthIsRestoredForDiamonds()
	{
		using (GameClient game = Player("Jon", p =>
		{
			FirstPet(p)["currentHealth"] = 50.0;
			p.Diamonds = 30;
		}))
		{
			// A pet short of health opens its card when tapped in the stables (again after the card is
			// closed), and the card offers the restore: 50 health at 5 a tick of 300 s is 3000 s, 25 diamonds.
			game.Do("press StablesBuilding.OpenMenu");
			game.WaitFor("healthSlider [slider 50");
			game.Do("press PetItemStables#0.OnClick");
			game.WaitFor("petHealthLabel \"50/100\"");
			game.Do("back");
			game.WaitGone("PetDetailsPanel");
			game.Do("press PetItemStables#0.OnClick");
			game.WaitFor("petHealthLabel \"50/100\"");
			game.Do("press PetDetailsPanel.OnHealthSpeedUp");
			game.WaitFor("Restore the health of <sprite=4>50m 0s for 25<sprite=2> ?");
			game.Do("press ConfirmPopupPanel.OnOk");
			game.WaitFor("petHealthLabel \"100/100\"");
			game.WaitFor("diamondsCount \"5\"");
			// The stables behind the card show the pet as it is when the card closes.
			game.Do("back");
			game.WaitFor("healthSlider [slider 100 of 100]");
		}
	}

	// The first pet in the gym's training since the given hours ago, for that many hours in all.
	static void Training(Player player, double startedHoursAgo, int hours)
	{
		DateTime start = DateTime.UtcNow.AddHours(-startedHoursAgo);
		player.Pets[0]["training"] = new JsonObject
		{
			["startedAt"] = start.ToFileTimeUtc(), ["endsAt"] = start.AddHours(hours).ToFileTimeUtc(), ["xpPerHour"] = 10
		};
	}

	[Fact]
	public void GymTrainsAPetForTheChosenHours()
	{
		using (GameClient game = Player("Kim"))
		{
			game.Do("press GymBuilding.OpenMenu");
			string first = game.WaitFor("GymPanel");
			Assert.Contains("panelCaption \"Gym\"", first);
			Assert.Contains("actionButtonLabel \"Gym start training\"", first);
			game.Do("press PetStateItem#0.OnClick");
			game.WaitFor("PetSelectionPanel");
			game.Do("press PetItemStables#0.OnClick");
			// One hour at level 1: 5 gold an hour plus 1 for each pet level.
			game.WaitFor("revard \"<sprite=0>6\"");
			// Picked but not trained, then opened again: nothing picked, the hour labels once.
			game.Do("back");
			game.WaitGone("GymPanel");
			game.Do("press GymBuilding.OpenMenu");
			first = game.WaitFor("GymPanel");
			Assert.DoesNotContain("changePetButton", first);
			Assert.Equal(4, first.Split("TextMeshProUGUI(Clone) \"").Length - 1);
			game.Do("press PetStateItem#0.OnClick");
			game.WaitFor("PetSelectionPanel");
			game.Do("press PetItemStables#0.OnClick");
			game.WaitFor("changePetButton");
			game.Do("press GymPanel.ActionButtonClicked");
			string gym = game.WaitFor("petTrainingTime \"<sprite=4>59m");
			Assert.Contains("goldCountMax \"494/1000\"", gym);
			Assert.Contains("stateText \"Training\"", gym);
			// Opened again: its three slots, the training pet in one.
			game.Do("back");
			game.WaitGone("GymPanel");
			game.Do("press GymBuilding.OpenMenu");
			gym = game.WaitFor("GymPanel");
			Assert.Equal(3, gym.Split("<PetStateItem#").Length - 1);
			Assert.Equal(1, gym.Split("stateText \"Training\"").Length - 1);
			Assert.Contains("panelCaption \"Gym\"", gym);
			Assert.Equal(4, gym.Split("TextMeshProUGUI(Clone) \"").Length - 1);
		}
	}

	[Fact]
	public void FinishedTrainingIsCollectedForItsXp()
	{
		using (GameClient game = Player("Leo", p => Training(p, 3, 2)))
		{
			game.Do("press GymBuilding.OpenMenu");
			game.WaitFor("petLevel \"Level 1\"");
			game.Do("press GymPanel.CompleteButtonClicked");
			game.WaitFor("Fox trained for 2 h and got 20 XP.");
			lock (fixture.Server.Lock)
				Assert.Equal(20, (int)FirstPet(fixture.Find("Leo"))["xp"]);
		}
	}

	[Fact]
	public void TrainingIsSpedUpForDiamonds()
	{
		using (GameClient game = Player("Max", p => Training(p, 0, 1)))
		{
			game.Do("press GymBuilding.OpenMenu");
			game.WaitFor("stateText \"Training\"");
			game.Do("press GymPanel.SpeedUpButtonPressed");
			// 3600 s left at 600 s a diamond.
			game.WaitFor("Finish training now for 6<sprite=2> ?");
			game.Do("press ConfirmPopupPanel.OnOk");
			game.WaitFor("Fox finished training and got 10 XP.");
			game.WaitFor("diamondsCount \"4\"");
		}
	}

	[Fact]
	public void StoppedTrainingGivesTheWholeHoursPassed()
	{
		using (GameClient game = Player("Ned", p => Training(p, 1.5, 3)))
		{
			game.Do("press GymBuilding.OpenMenu");
			game.WaitFor("stateText \"Training\"");
			game.Do("press GymPanel.AbortButtonClicked");
			game.WaitFor("Stop training");
			game.Do("press ConfirmPopupPanel.OnOk");
			game.WaitFor("Fox trained for 1 h and got 10 XP.");
			lock (fixture.Server.Lock)
			{
				Assert.Equal(10, (int)FirstPet(fixture.Find("Ned"))["xp"]);
				Assert.Null(FirstPet(fixture.Find("Ned"))["training"]);
			}
		}
	}

	[Fact]
	public void BusyPetsCardLeadsToWhatItIsDoing()
	{
		using (GameClient game = Player("Ola", p => Training(p, 0, 2)))
		{
			OpenCard(game);
			game.WaitFor("petState \"Training\"");
			game.Do("press PetDetailsPanel.OnStateInfoPressed");
			game.WaitFor("GymPanel");
		}
	}

	[Fact]
	public void AbilitiesAreEquippedInAnOpenSlotAndRemoved()
	{
		using (GameClient game = Player("Pam", p =>
		{
			FirstPet(p)["level"] = 3;
			p.Abilities[71] = DateTime.MinValue;
		}))
		{
			OpenCard(game);
			game.Do("press PetDetailsPanel.OnSkilsStateButtonClicked");
			// A level 3 pet has a third slot, empty: the researched ability goes into it.
			game.Do("press PetDetailsPanel.OnAbilityDown 2");
			game.Do("press PetDetailsPanel.OnAbilityUp 2");
			game.WaitFor("caption \"Beast Strike\"");
			game.Do("press BattleAbilityButton#0.OnClick");
			game.WaitFor("abilitiesLevelTexts2 \"1\"");
			lock (fixture.Server.Lock)
				Assert.Equal(new[] { 1, 2, 7 }, FirstPet(fixture.Find("Pam"))["abilities"].AsArray().Select(a => (int)a["abilityMetaId"]));
			// Opened again, the popup holds this opening's buttons only: the slot's ability and the library's.
			game.Do("press PetDetailsPanel.OnAbilityDown 2");
			game.Do("press PetDetailsPanel.OnAbilityUp 2");
			string popup = game.WaitFor("SelectPetAbilitiesPopup");
			Assert.Equal(2, popup.Split("<BattleAbilityButton#").Length - 1);
			Assert.Equal(4, popup.Split("<ImageItem#").Length - 1);
			game.Do("press SelectPetAbilitiesPopup.RemoveAbility");
			Until(game, () => FirstPet(fixture.Find("Pam"))["abilities"].AsArray().Count == 2);
			// The emptied slot's first button is the researched ability again.
			game.Do("press PetDetailsPanel.OnAbilityDown 2");
			game.Do("press PetDetailsPanel.OnAbilityUp 2");
			popup = game.WaitFor("caption \"Beast Strike\"");
			Assert.Equal(2, popup.Split("<BattleAbilityButton#").Length - 1);
			Assert.Equal(4, popup.Split("<ImageItem#").Length - 1);
			game.Do("press BattleAbilityButton#0.OnClick");
			Until(game, () => FirstPet(fixture.Find("Pam"))["abilities"].AsArray().Count == 3);
		}
	}

	[Fact]
	public void AStableSlotIsBoughtForDiamondsWhileThePlayerHasThem()
	{
		using (GameClient game = Player("Quil", p => p.Diamonds = 55))
		{
			game.Do("press StablesBuilding.OpenMenu");
			game.WaitFor("extraPriceText \"50<sprite=2> \"");
			game.Do("press PetItemStables.OnClick");
			game.WaitFor("Extra pet slot");
			game.Do("press ConfirmPopupPanel.OnOk");
			// The next slot costs 10 more, and the player has 5 diamonds left.
			game.WaitFor("extraPriceText \"60<sprite=2> \"");
			game.WaitFor("diamondsCount \"5\"");
			game.Do("press PetItemStables.OnClick");
			game.WaitFor("Not enough resources");
			lock (fixture.Server.Lock)
				Assert.Equal(1, fixture.Find("Quil").ExtraPetSlots);
		}
	}

	// A kind owned twice (a second Fox) counts once among the obtained.
	[Fact]
	public void BookOfCompetShowsThePetsSeenAndOwned()
	{
		using (GameClient game = Player("Rae", p => AddPet(p, 1)))
		{
			game.Do("press StablesBuilding.BookOfCompet");
			string book = game.WaitFor("BookOfCompetPanel");
			Assert.Contains("petCountText \"1/6\"", book);
			Assert.Contains("petName \"Fox\"", book);
			Assert.Contains("petName \"Book of compet unknown pet\"", book);
		}
	}

}
