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

	// A new player, past the inviter's popup and the village tutorial (its speeches, the arena and raid unlocks).
	static void SignUp(GameClient game, string name)
	{
		LoginTests.SignUp(game, name);
		game.Do("press EnterReferralIdPopup.CloseByInputButton");
		foreach (string speech in new[] { "Welcome to your city", "The arena is open now", "Raids are open now", "You are ready" })
		{
			game.WaitFor(speech);
			game.Do("press ConfirmPopupPanel.OnOk");
			if (speech == "The arena is open now" || speech == "Raids are open now")
			{
				game.WaitFor("SelectBattleTypePanel");
				game.Do("press SelectBattleTypePanel.CloseByInputButton");
			}
		}
	}

	// A new player, then the HUD's battle button, the forest, the first chapter and its beast's card.
	static void OpenBeast(GameClient game, string name, int beast = 0)
	{
		SignUp(game, name);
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

	// The intro, skipped by a tap, then the player's first turn.
	static void FirstTurn(GameClient game)
	{
		game.WaitGone("ScreenController");
		game.Do("tap EnemyPet");
		game.WaitFor("round \"Round 1\"");
		game.WaitFor("skipTurnButton [button]");
	}

	// The part of the screen from one line to another.
	static string Part(string screen, string from, string to)
	{
		int start = screen.IndexOf(from);
		return screen.Substring(start, screen.IndexOf(to, start) - start);
	}

	[Fact]
	public void TheIntroHidesTheBattleUntilItsEndOrATap()
	{
		using (GameClient game = new GameClient())
		{
			OpenBeast(game, "Watcher");
			game.Do("press PetDetailsPanel.OnBattleClick");
			game.WaitFor("PetItemStables");
			game.Do("press PetItemStables#0.OnClick");
			// Watched: the battle panel comes after the intro's 5.5 s.
			game.WaitGone("ScreenController");
			game.Do("wait 3");
			Assert.DoesNotContain("BattlePanel", game.Do("screen"));
			game.WaitFor("skipTurnButton [button]");
			game.Do("press BattlePanel.OnGiveUp");
			game.WaitFor("buttonHome [button]");
			game.Do("press BattleEndPopup.ReturnHome");
			game.WaitFor("PetDetailsPanel");
			// Skipped: a tap shows the battle at once.
			game.Do("press PetDetailsPanel.OnBattleClick");
			game.WaitGone("ScreenController");
			game.Do("tap EnemyPet");
			Assert.Contains("BattlePanel", game.Do("screen"));
			game.WaitFor("skipTurnButton [button]");
		}
	}

	[Fact]
	public void HoldingACardOrAnEffectAndTheStatsButtonShowTheirInfo()
	{
		using (GameClient game = new GameClient())
		{
			OpenBeast(game, "Inspector");
			// The fox knows a poison (2 rounds of 5 damage) beside Bite and Lick Wounds.
			Change("Inspector", p => p.Pets[0]["abilities"].AsArray().Add(new JsonObject { ["abilityMetaId"] = 5, ["position"] = 2 }));
			game.Do("wait 1");
			StartFight(game);
			// A card held for a quarter of a second is shown above the board.
			game.Do("press FightCardHelper#0.OnPointerDown");
			game.Do("wait 0.4");
			Assert.Contains("caption \"Bite\"", Part(game.Do("screen"), "battleStaffShowerInfo", "battleStaffShowerUsedAbility"));
			game.Do("press FightCardHelper#0.OnPointerUp");
			// The fox's stats: a tenth of its 5 mana, at least 1, comes back each turn.
			Assert.DoesNotContain("ManaRegenValue", game.Do("screen"));
			game.Do("press BattlePlayerController#0.OnShowStats");
			game.WaitFor("ManaRegenValue \"1\"");
			// The poison's icon on the rat, held, tells the effect and the turns it has left.
			game.Do("press BattleAbilityButton#4.OnClick");
			game.WaitFor("BuffEffectImage");
			game.Do("press BuffEffectImage.OnPointerDown");
			string screen = game.WaitFor("DelayedEffectPopup");
			Assert.Contains("coolDown \"Duration : 1 turns\"", screen);
			game.Do("press BuffEffectImage.OnPointerUp");
			Assert.DoesNotContain("DelayedEffectPopup", game.Do("screen"));
			game.Do("press BattlePanel.ShowRareInfo");
			game.WaitFor("title \"Rare pet\"");
		}
	}

	// Changes the signed-in player's state on the server, then pushes the account as the server does after a change.
	void Change(string name, Action<Player> change)
	{
		lock (fixture.Server.Lock)
		{
			Player player = fixture.Server.Players.Last(p => p.Name == name);
			change(player);
			player.Session.Push(Code.GetCurrentAccount, player.Account(fixture.Server).ToJsonString());
		}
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
				fixture.Find("Hunter").Fight.Sides[1].Health = 1;
			game.Do("press BattleAbilityButton#2.OnClick");
			game.WaitFor("victoryResultLabel \"Victory!\"");
			game.WaitFor("gainedLabel \"50");
			game.WaitFor("buttonHome [button]");
			game.Do("press BattleEndPopup.ReturnHome");
			game.WaitFor("goldCountMax \"550/1000\"");
			// The second beast, opened by the win, opens its card in the same session.
			game.Do("press HUDPanel.OnBattleClick");
			game.WaitFor("SelectBattleTypePanel");
			game.Do("press SelectBattleTypePanel.OnForestClick");
			game.WaitFor("ChapterSelectPanel");
			game.Do("press ChapterItem#0.OnClick");
			game.WaitFor("BeastSelectPanel");
			game.Do("press BeastItem#1.OnClick");
			// The card's battle button, off while the last fight started, is on again, and the picker
			// shows its filters once each.
			Assert.Contains("StartBattleButton [button]", game.WaitFor("PetDetailsPanel"));
			game.Do("press PetDetailsPanel.OnBattleClick");
			string picker = game.WaitFor("PetItemStables");
			Assert.Equal(4, Part(picker, "filerLayout", "title").Split("ImageItem(Clone)").Length - 1);
			Player player = fixture.Find("Hunter");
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
			Player player = fixture.Find("Quitter");
			lock (fixture.Server.Lock)
				Assert.Equal(4, FightHandlers.BeastFightsLeft(fixture.Server, player));

			// The same beast again from its card: a skipped turn, the beast's bite, then a win.
			game.WaitFor("PetDetailsPanel");
			game.Do("press PetDetailsPanel.OnBattleClick");
			// The reused battle panel shows the last fight until the intro of this one has hidden it.
			game.Do("wait 3");
			FirstTurn(game);
			game.Do("press BattlePanel.SkipTurnClick");
			game.WaitFor("healthLabelValue \"90\"");
			game.WaitFor("skipTurnButton [button]");
			lock (fixture.Server.Lock)
				player.Fight.Sides[1].Health = 1;
			game.Do("press BattleAbilityButton#2.OnClick");
			game.WaitFor("victoryResultLabel \"Victory!\"");
			game.WaitFor("buttonHome [button]");
			game.Do("press BattleEndPopup.ReturnHome");

			// Given up after the win (the bitten fox fights without its health restored): no gold shows.
			game.WaitFor("PetDetailsPanel");
			game.Do("press PetDetailsPanel.OnBattleClick");
			game.WaitFor("ConfirmPopupPanel");
			game.Do("press ConfirmPopupPanel.OnCancel");
			game.Do("wait 3");
			FirstTurn(game);
			game.Do("press BattlePanel.OnGiveUp");
			Assert.Contains("gainedLabel \"\"", game.WaitFor("battleResultDescription \"You gave up.\""));
			// The result shows the pets through the fight's own camera.
			game.WaitFor("buttonHome [button]");
			Assert.Empty(game.Exceptions);
		}
	}

	[Fact]
	public void AutoFightOfAPassedChapterPaysItsPriceAndShowsTheResultAtOnce()
	{
		using (GameClient game = new GameClient())
		{
			SignUp(game, "Lazy");
			// The first chapter's two beasts beaten.
			Change("Lazy", p =>
			{
				p.LastChapterOpenned = 2;
				p.BeastsStars.Add(new JsonObject { ["chapter"] = 1, ["beast"] = 1, ["stars"] = 3 });
				p.BeastsStars.Add(new JsonObject { ["chapter"] = 1, ["beast"] = 2, ["stars"] = 3 });
			});
			game.WaitFor("diamondsCount \"10\"");
			game.Do("press HUDPanel.OnBattleClick");
			game.Do("press SelectBattleTypePanel.OnForestClick");
			game.Do("press ChapterItem#0.OnClick");
			game.Do("press BeastItem#0.OnClick");
			game.WaitFor("autofight [toggle off]");
			game.Do("tap autofight");
			game.WaitFor("ConfirmPopupPanel");
			game.Do("press ConfirmPopupPanel.OnOk");
			game.Do("press PetDetailsPanel.OnAutoBattleClick");
			game.WaitFor("PetItemStables");
			game.Do("press PetItemStables#0.OnClick");
			game.WaitFor("AutoBattleEndPopup");
			game.WaitFor("gainedLabel \"50");
			Player player = fixture.Find("Lazy");
			lock (fixture.Server.Lock)
			{
				Assert.Equal(9, player.Diamonds);
				Assert.Equal(550, player.Coins);
				Assert.Null(player.Fight);
			}
		}
	}

	[Fact]
	public void WithNoBeastFightsLeftTheFightIsRefusedUntilTheyAreRestoredForDiamonds()
	{
		using (GameClient game = new GameClient())
		{
			OpenBeast(game, "Tired");
			// Hurt on the server before the game is told: the server refuses the fight, and the card's
			// battle button is usable again, also when the account comes.
			lock (fixture.Server.Lock)
				fixture.Find("Tired").Pets[0]["currentHealth"] = 20.0;
			game.Do("press PetDetailsPanel.OnBattleClick");
			game.WaitFor("PetItemStables");
			game.Do("press PetItemStables#0.OnClick");
			game.WaitFor("\"the pet's health is too low\"");
			game.Do("press ConfirmPopupPanel.OnOk");
			Change("Tired", p =>
			{
				p.Pets[0]["currentHealth"] = 100.0;
				p.BeastsRegenerationEndsAt = DateTime.UtcNow.AddHours(5);
			});
			game.Do("wait 1");
			game.WaitFor("StartBattleButton [button]");
			// The pet picked for the card fights again.
			game.Do("press PetDetailsPanel.OnBattleClick");
			Assert.Contains("No beast fights left. Next beast fight in 59m", game.WaitFor("\"Beast limitation\""));
			game.Do("press ConfirmPopupPanel.OnOk");
			game.WaitFor("diamondsCount \"0\"");
			lock (fixture.Server.Lock)
			{
				Player player = fixture.Find("Tired");
				Assert.Equal(5, FightHandlers.BeastFightsLeft(fixture.Server, player));
				Assert.Null(player.Fight);
			}
		}
	}

	[Fact]
	public void AnExtraDailyBeastFightSlotIsBoughtForDiamonds()
	{
		using (GameClient game = new GameClient())
		{
			SignUp(game, "Keen");
			game.Do("press HUDPanel.OnBattleClick");
			game.Do("press SelectBattleTypePanel.OnForestClick");
			game.WaitFor("beastsLimitation \"5/5\"");
			game.Do("press ChapterSelectPanel.OnBuyExtraBeastFightSlosts");
			game.WaitFor("ConfirmPopupPanel");
			game.Do("press ConfirmPopupPanel.OnOk");
			game.WaitFor("beastsLimitation \"6/6\"");
			game.WaitFor("diamondsCount \"0\"");
		}
	}

	[Fact]
	public void AChaptersRewardsListItsGoldAndPets()
	{
		using (GameClient game = new GameClient())
		{
			OpenBeast(game, "Curious");
			game.Do("back");
			game.WaitFor("BeastSelectPanel");
			game.Do("press BeastSelectPanel.OnInfoButtonPressed");
			string screen = game.WaitFor("ChapterRewardPanel");
			Assert.Contains("\"50 gold, 80\"", screen);
		}
	}

	[Fact]
	public void AFightStillOpenResumesWhenThePlayerSignsInAgain()
	{
		string data;
		using (GameClient game = new GameClient())
		{
			OpenBeast(game, "Returner");
			StartFight(game);
			game.Do("press BattleAbilityButton#2.OnClick");
			game.WaitFor("healthLabelValue \"90\"");
			data = game.DataDir;
		}
		using (GameClient game = new GameClient(data))
		{
			game.WaitFor("healthLabelValue \"46\"");
			game.WaitFor("healthLabelValue \"90\"");
			game.WaitFor("skipTurnButton [button]");
			lock (fixture.Server.Lock)
				fixture.Find("Returner").Fight.Sides[1].Health = 1;
			game.Do("press BattleAbilityButton#2.OnClick");
			game.WaitFor("victoryResultLabel \"Victory!\"");
		}
	}

	[Fact]
	public void APetBelowAThirdOfItsHealthCantFightABeast()
	{
		using (GameClient game = new GameClient())
		{
			// A first fight given up; the beast's card comes back with the pet chosen for it.
			OpenBeast(game, "Hurt");
			StartFight(game);
			game.Do("press BattlePanel.OnGiveUp");
			game.WaitFor("buttonHome [button]");
			game.Do("press BattleEndPopup.ReturnHome");
			game.WaitFor("PetDetailsPanel");
			Change("Hurt", p => p.Pets[0]["currentHealth"] = 20.0);
			game.Do("wait 1");
			game.Do("press PetDetailsPanel.OnBattleClick");
			game.WaitFor("\"Not max health\"");
			// Fight without healing.
			game.Do("press ConfirmPopupPanel.OnCancel");
			string screen = game.WaitFor("\"Not max health blocked\"");
			lock (fixture.Server.Lock)
				Assert.Null(fixture.Find("Hurt").Fight);
			Assert.DoesNotContain("BattlePanel", screen);
		}
	}

	[Fact]
	public void TheSecondBeastsStunMakesThePlayerSkipATurnAndShowsItsIcon()
	{
		using (GameClient game = new GameClient())
		{
			SignUp(game, "Stunned");
			Change("Stunned", p => p.LastBeastOpenned = 2);
			game.WaitFor("diamondsCount \"10\"");
			game.Do("press HUDPanel.OnBattleClick");
			game.Do("press SelectBattleTypePanel.OnForestClick");
			game.Do("press ChapterItem#0.OnClick");
			game.Do("press BeastItem#1.OnClick");
			StartFight(game);
			// Bite takes 13 of the second beast's 80; its Beast Strike 11 of the fox's 100 and stuns it, so the beast bites
			// again (11) before the fox's next turn, in round 3; the stun's icon shows on the fox before its turn is skipped,
			// and the used abilities' log lists the strike.
			game.Do("press BattleAbilityButton#2.OnClick");
			game.WaitFor("BuffEffectImage");
			game.WaitFor("healthLabelValue \"67\"");
			game.WaitFor("healthLabelValue \"78\"");
			string screen = game.WaitFor("skipTurnButton [button]");
			Assert.Contains("round \"Round 3\"", screen);
			Assert.Contains("caption \"Beast Strike\"", screen);
		}
	}

	// The second beast's reward pet (Wolf, 10 %) made certain in the server's settings while the run beats the beast.
	void WinTheSecondBeastsPet(GameClient game, string name, Action<Player> more = null)
	{
		SignUp(game, name);
		Change(name, p =>
		{
			p.LastBeastOpenned = 2;
			more?.Invoke(p);
		});
		game.WaitFor("diamondsCount \"10\"");
		game.Do("press HUDPanel.OnBattleClick");
		game.Do("press SelectBattleTypePanel.OnForestClick");
		game.Do("press ChapterItem#0.OnClick");
		game.Do("press BeastItem#1.OnClick");
		StartFight(game);
		JsonNode award = fixture.Server.Settings.Data["beasts"][1]["reward"]["petIds"][0];
		int probability;
		lock (fixture.Server.Lock)
		{
			probability = (int)award["probability"];
			award["probability"] = 100;
			fixture.Find(name).Fight.Sides[1].Health = 1;
		}
		try
		{
			game.Do("press BattleAbilityButton#2.OnClick");
			game.WaitFor("victoryResultLabel \"Victory!\"");
		}
		finally
		{
			lock (fixture.Server.Lock)
				award["probability"] = probability;
		}
	}

	[Fact]
	public void ABeastsRewardPetIsTakenIntoTheStables()
	{
		using (GameClient game = new GameClient())
		{
			WinTheSecondBeastsPet(game, "Tamer");
			// The panel over the result popup.
			game.WaitFor("petName \"Wolf\"");
			game.Do("press PetReceivedPanel.SavePet");
			game.WaitFor("buttonHome [button]");
			game.Do("press BattleEndPopup.ReturnHome");
			game.Do("wait 1");
			game.Do("press StablesBuilding.OpenMenu");
			string stables = game.WaitFor("StablesPanel");
			Assert.Contains("petName \"Wolf\"", stables);
			lock (fixture.Server.Lock)
				Assert.Empty(fixture.Find("Tamer").WonPets);
			// The win over the first chapter's last beast opened the second one: the forest's chapters, listed before the
			// fight, show it open now.
			game.Do("back");
			game.Do("press HUDPanel.OnBattleClick");
			game.WaitFor("SelectBattleTypePanel");
			game.Do("press SelectBattleTypePanel.OnForestClick");
			game.WaitFor("description \"The mountains\"");
			game.Do("press ChapterItem#1.OnClick");
			game.WaitFor("beastName \"Troll\"");
		}
	}

	// Four pets fill the stables: the won pet takes the place of the one picked (released first).
	[Fact]
	public void WithFullStablesTheWonPetReplacesTheOnePicked()
	{
		using (GameClient game = new GameClient())
		{
			WinTheSecondBeastsPet(game, "Keeper", p =>
			{
				for (int i = 0; i < 3; i++)
					p.Pets.Add(PetHandlers.NewPet(PetHandlers.SettingsPet(fixture.Server, 3)));
			});
			game.WaitFor("petName \"Wolf\"");
			game.Do("press PetReceivedPanel.SavePet");
			game.WaitFor("Pet rewarad popups full stables");
			game.Do("press ConfirmPopupPanel.OnOk");
			// The slot to buy, then the pets: Fox, three badgers (only this opening's items).
			string picker = game.WaitFor("PetSelectionPanel");
			Assert.DoesNotContain("PetItemStables#5", picker);
			game.Do("press PetItemStables#2.OnClick");
			game.WaitFor("Pet rewarad popups replace pet");
			game.Do("press ConfirmPopupPanel.OnOk");
			// The panel closes once the server has taken the pet in.
			for (int i = 0; i < 200 && game.Do("screen").Contains("PetReceivedPanel"); i++)
				game.Do("frames 5");
			Assert.DoesNotContain("PetReceivedPanel", game.Do("screen"));
			lock (fixture.Server.Lock)
				Assert.Equal(new[] { 1, 3, 3, 4 }, fixture.Find("Keeper").Pets.Select(p => (int)p["pid"]));
		}
	}
}
