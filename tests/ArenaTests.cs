using System.Linq;
using System.Text.Json.Nodes;
using GameServerStandIn;
using Xunit;

// The arena, raid and battle pack jobs, each run from the start as a player would, through the device commands.
[Collection("game")]
public class ArenaTests
{
	readonly ServerFixture fixture;

	public ArenaTests(ServerFixture fixture)
	{
		this.fixture = fixture;
		// Players of earlier tests may still be queued.
		lock (fixture.Server.Lock)
			fixture.Server.Arena.Clear();
	}

	// Runs the game's frames until the server's state holds.
	void Until(GameClient game, System.Func<Player, bool> holds, string name)
	{
		System.DateTime end = System.DateTime.UtcNow.AddSeconds(20);
		while (System.DateTime.UtcNow < end)
		{
			lock (fixture.Server.Lock)
				if (holds(fixture.Find(name)))
					return;
			game.Do("frames 3");
			System.Threading.Thread.Sleep(5);
		}
		Assert.Fail(name + " never got there");
	}

	// A player past the tutorial with arena and raid open, the first pet at the arena's level, one battle pack
	// bought and equipped; signed in again so that the game has this account.
	GameClient Fighter(string name, int petLevel = 2, bool pack = true, bool equip = true, System.Action<Player> more = null)
	{
		string data;
		using (GameClient game = new GameClient())
		{
			LoginTests.SignUp(game, name);
			// The first pet comes after the city.
			Until(game, p => p.Pets.Count > 0, name);
			data = game.DataDir;
		}
		lock (fixture.Server.Lock)
		{
			Player p = fixture.Find(name);
			p.ClientData["TutorialState"] = -100;
			p.ClientData["ArenaUnlocked"] = true;
			p.ClientData["RaidUnlocked"] = true;
			p.Pets[0]["level"] = petLevel;
			if (pack)
			{
				var owned = fixture.Server.Settings.Data["battlePacks"][0].DeepClone().AsObject();
				owned["id"] = name + "pack";
				p.Battlepacks.Add(owned);
				p.EquippedBattlepack = equip ? (int)owned["bid"] : 0;
			}
			more?.Invoke(p);
		}
		GameClient again = new GameClient(data);
		again.WaitFor("username \"" + name + "\"");
		return again;
	}

	// The HUD's battle button, the arena, the first pet.
	static string OpenArena(GameClient game)
	{
		game.Do("press HUDPanel.OnBattleClick");
		game.WaitFor("SelectBattleTypePanel");
		game.Do("press SelectBattleTypePanel.OnArenaClick");
		game.WaitFor("PetItemStables");
		game.Do("press PetItemStables.OnClick");
		return game.WaitFor("ArenaSearchPanel");
	}

	static void Search(GameClient game, bool auto = false)
	{
		OpenArena(game);
		if (auto)
			game.Do("tap autoBattleToggle");
		game.Do("press ArenaSearchPanel.OnSearchButtonPressed");
		// An auto-battle against the AI may be over before the search popup is seen.
		if (!auto)
			game.WaitFor("SearchOpponentPopup");
	}

	// Runs the frames of both games until the first one's screen shows the text; a fight's intro (no panel open) is
	// skipped with a tap.
	static string Both(GameClient game, GameClient other, string text)
	{
		System.DateTime end = System.DateTime.UtcNow.AddSeconds(20);
		while (System.DateTime.UtcNow < end)
		{
			other.Do("frames 3");
			string screen = game.Do("screen");
			if (screen.Contains(text))
				return screen;
			if (!screen.Contains("ScreenController"))
				game.Do("tap EnemyPet");
			game.Do("frames 3");
			System.Threading.Thread.Sleep(5);
		}
		return game.WaitFor(text, 0);
	}

	[Fact]
	public void BattlePacksAreBoughtInTheShop()
	{
		using (GameClient game = Fighter("Pam", pack: false))
		{
			game.Do("press HUDPanel.OnShopsClick");
			game.WaitFor("ShopsPanel");
			game.Do("press ShopsPanel.OnBattlePacks");
			game.WaitFor("Select battlepack buy pack");
			game.Do("press BattlePackItem.OnSelected");
			game.WaitFor("Small battle pack");
			game.Do("press BattlePackItem#0.OnSelected");
			string screen = game.WaitFor("amount \"1\"");
			Assert.Contains("goldCountMax \"400/", screen);
		}
	}

	[Fact]
	public void BattlePackIsEquippedAsTheArenaBet()
	{
		using (GameClient game = Fighter("Eve", equip: false))
		{
			Assert.Contains("searchButton [button*]", OpenArena(game));
			game.Do("press ArenaSearchPanel.OnBattlePackPressed");
			game.WaitFor("Small battle pack");
			game.Do("press BattlePackItem#0.OnSelected");
			Until(game, p => p.EquippedBattlepack != 0, "Eve");
			// The reply, with the account, comes right after.
			game.Do("wait 0.5");
			game.Do("press PetBattlePackPopup.Close");
			string screen = game.WaitFor("betLabel \"Bet: 100");
			Assert.Contains("searchButton [button]", screen);
		}
	}

	[Fact]
	public void TwoPlayersSearchingTheArenaAreMatchedAndFight()
	{
		using (GameClient a = Fighter("Ari"))
		using (GameClient b = Fighter("Bea"))
		{
			Search(a);
			Search(b);
			Both(a, b, "skipTurnButton");
			Both(b, a, "skipTurnButton");
			// Bea gives up: Ari wins Bea's stake and the rating, Bea's pack is spent.
			b.Do("press BattlePanel.OnSettingsClick");
			b.Do("press BattleSettingsPopup.OnGiveUp");
			Both(b, a, "defeatResultLabel \"Defeat\"");
			Both(a, b, "victoryResultLabel \"Victory!\"");
			Both(a, b, "gainedLabel \"100");
			lock (fixture.Server.Lock)
			{
				Player ari = fixture.Find("Ari"), bea = fixture.Find("Bea");
				Assert.Equal((600, 10, 0), (ari.Coins, ari.Rating, bea.Rating));
				Assert.Empty(bea.Battlepacks);
				Assert.Equal("Arena", (string)ari.FightLogs[0]["fightType"]);
			}
		}
	}

	// A rating 5 points short of the second division (Silver, 100 points): the won auto-battle's 10 cross it. A pet
	// of 1000 health and ferocity wins against the AI's, with three stars.
	[Fact]
	public void AnAutoBattleWonAcrossADivisionShowsTheNewRank()
	{
		using (GameClient game = Fighter("Riser", more: p =>
		{
			p.Rating = 95;
			p.Pets[0]["health"] = 1000.0;
			p.Pets[0]["currentHealth"] = 1000.0;
			p.Pets[0]["ferocity"] = 1000.0;
		}))
		{
			Search(game, auto: true);
			string screen = game.WaitFor("NewRankReseivedPanel");
			Assert.Contains("ranking \"105<sprite=8>\\n<size=-5>(+10)</size>\"", screen);
			Assert.Contains("title \"New rank received upgrade\"", screen);
			Assert.Contains("newRankName \"Silver\"", screen);
			Assert.Contains("nextRankDescription \"Gold points to 300.\"", screen);
			Assert.Contains("startSlider [slider 3 of 3]", screen);
		}
	}

	// A fought match across the edge of Silver both ways: the winner at 95 rises, the loser at 100 falls to Bronze.
	[Fact]
	public void AFoughtArenaMatchShowsThePromotionAndTheDemotion()
	{
		using (GameClient a = Fighter("Climber", more: p => p.Rating = 95))
		using (GameClient b = Fighter("Faller", more: p => p.Rating = 100))
		{
			Search(a);
			Search(b);
			Both(a, b, "skipTurnButton");
			Both(b, a, "skipTurnButton");
			b.Do("press BattlePanel.OnSettingsClick");
			b.Do("press BattleSettingsPopup.OnGiveUp");
			string won = Both(a, b, "NewRankReseivedPanel");
			Assert.Contains("newRankName \"Silver\"", won);
			string lost = Both(b, a, "NewRankReseivedPanel");
			Assert.Contains("title \"New rank received degrade\"", lost);
			Assert.Contains("newRankName \"Bronze\"", lost);
			Assert.Contains("nextRankDescription \"Silver points to 100.\"", lost);
		}
	}

	// Nobody else searching: the server's half of joinArenaTimeoutSec (here 1 s) brings an AI opponent to fight.
	[Fact]
	public void LoneSearchGetsAnAIOpponentInTime()
	{
		JsonNode settings = fixture.Server.Settings.Data;
		int timeout = (int)settings["joinArenaTimeoutSec"];
		using (GameClient game = Fighter("Zed"))
		{
			lock (fixture.Server.Lock)
				settings["joinArenaTimeoutSec"] = 1;
			try
			{
				Search(game);
				Both(game, game, "skipTurnButton");
				lock (fixture.Server.Lock)
					Assert.Equal("AI", fixture.Find("Zed").Fight.Sides[1].Name);
			}
			finally
			{
				lock (fixture.Server.Lock)
					settings["joinArenaTimeoutSec"] = timeout;
			}
		}
	}

	[Fact]
	public void StoppedSearchLeavesTheQueue()
	{
		using (GameClient game = Fighter("Sam"))
		{
			Search(game);
			Until(game, p => fixture.Server.Arena.Any(e => e.Player == p), "Sam");
			game.Do("press SearchOpponentPopup.OnStopSearch");
			string screen = game.Do("screen");
			for (System.DateTime end = System.DateTime.UtcNow.AddSeconds(20); screen.Contains("SearchOpponentPopup") && System.DateTime.UtcNow < end; )
				screen = game.WaitFor("ArenaSearchPanel");
			Assert.DoesNotContain("SearchOpponentPopup", screen);
			Assert.DoesNotContain(fixture.Server.Arena, e => e.Player?.Name == "Sam");
		}
	}

	// The harmless mistakes the arena checks for: a pet below the arena's level can't be picked, a pet with no
	// abilities can't search.
	[Fact]
	public void PetBelowTheArenasLevelOrWithoutAbilitiesDoesNotSearch()
	{
		using (GameClient game = Fighter("Low", petLevel: 1))
		{
			game.Do("press HUDPanel.OnBattleClick");
			game.WaitFor("SelectBattleTypePanel");
			game.Do("press SelectBattleTypePanel.OnArenaClick");
			game.WaitFor("Pet level 2 is needed for the arena.");
		}
		using (GameClient game = Fighter("Nab", more: p => p.Pets[0]["abilities"] = new JsonArray()))
		{
			OpenArena(game);
			game.Do("press ArenaSearchPanel.OnSearchButtonPressed");
			string screen = game.WaitFor("Has no abilities");
			Assert.DoesNotContain("SearchOpponentPopup", screen);
			Assert.DoesNotContain(fixture.Server.Arena, e => e.Player?.Name == "Nab");
		}
	}

	// The HUD's battle button, the raid, the first pet: the raid list, bought for the search price.
	static string OpenRaid(GameClient game)
	{
		game.Do("press HUDPanel.OnBattleClick");
		game.WaitFor("SelectBattleTypePanel");
		game.Do("press SelectBattleTypePanel.OnRaidClick");
		game.WaitFor("PetItemStables");
		game.Do("press PetItemStables.OnClick");
		return game.WaitFor("RaidPlayerItem");
	}

	[Fact]
	public void NextRaidOpponentsAreOthersForTheSearchPrice()
	{
		for (int i = 0; i < 4; i++)
			lock (fixture.Server.Lock)
				Player.Create(fixture.Server, "Target" + i);
		using (GameClient game = Fighter("Rai"))
		{
			string first = OpenRaid(game);
			Assert.Contains("goldCountMax \"480/", first);
			game.Do("press RaidPlayerPanel.GetNextRaidOponents");
			string next = game.WaitFor("goldCountMax \"460/");
			string[] seen = fixture.Server.Players.Where(p => first.Contains("playerNameLabel \"" + p.Name + "\"")).Select(p => "playerNameLabel \"" + p.Name + "\"").ToArray();
			// The paid account comes before the list.
			for (System.DateTime end = System.DateTime.UtcNow.AddSeconds(10); seen.Any(next.Contains) && System.DateTime.UtcNow < end; )
				next = game.WaitFor("RaidPlayerItem");
			Assert.DoesNotContain(seen, next.Contains);
		}
	}

	// The battle panel's subscribe toggle: the first pet, the first pack staked; the queue keeps the player.
	static void Subscribe(GameClient game)
	{
		game.Do("press HUDPanel.OnBattleClick");
		game.WaitFor("SelectBattleTypePanel");
		game.Do("tap subscribeToogle");
		game.WaitFor("ConfirmPopupPanel");
		game.Do("press ConfirmPopupPanel.OnOk");
		game.WaitFor("continueButton");
		game.Do("press PetItemStables.OnClick");
		game.Do("press PetSelectionPanel.SubscribeContinue");
		game.WaitFor("PetBattlePackPopup");
		game.Do("press BattlePackItem#0.OnSelected");
		game.Do("press PetBattlePackPopup.Subscribe");
		game.Do("frames 5");
	}

	[Fact]
	public void SubscribedPlayerWaitsInTheArenaQueue()
	{
		using (GameClient game = Fighter("Sue"))
		{
			Subscribe(game);
			Until(game, p => fixture.Server.Arena.Any(e => e.Player == p && e.Bids.Count == 1), "Sue");
		}
	}

	[Fact]
	public void AcceptedSubscriptionMatchIsConfiguredAndFought()
	{
		using (GameClient a = Fighter("Mia"))
		using (GameClient b = Fighter("Ned"))
		{
			Subscribe(a);
			Search(b);
			Both(a, b, "ArenaOpponentFound");
			a.Do("press ArenaOpponentFound.Accept");
			string config = a.WaitFor("BattleConfigurationPopup");
			Assert.Contains("hisName \"Ned\"", config);
			a.Do("press BattleConfigurationPopup.Battle");
			Both(a, b, "skipTurnButton");
			Both(b, a, "skipTurnButton");
		}
	}

	[Fact]
	public void DeclinedSubscriptionMatchIsRefusedToTheOpponent()
	{
		using (GameClient a = Fighter("Dex"))
		using (GameClient b = Fighter("Fay"))
		{
			Subscribe(a);
			Search(b);
			string found = Both(a, b, "ArenaOpponentFound");
			Assert.Contains("Fay", found);
			a.Do("press ArenaOpponentFound.Decline");
			Both(b, a, "Arena opponent refused");
		}
	}

	// Two friends; the first challenges the second from the friends panel with the first pet.
	void Challenge(GameClient a, GameClient b, string friend)
	{
		a.Do("press HUDPanel.OnFriendsClick");
		a.WaitFor("playerName \"" + friend);
		a.Do("press FriendItem.FightRequest");
		a.WaitFor("PetItemStables");
		a.Do("press PetItemStables.OnClick");
		a.WaitFor("SearchOpponentPopup");
		Both(b, a, "FriendChallangePopup");
	}

	void MakeFriends(string a, string b)
	{
		lock (fixture.Server.Lock)
		{
			Player pa = fixture.Find(a), pb = fixture.Find(b);
			pa.Friends.Add(pb);
			pb.Friends.Add(pa);
		}
	}

	[Fact]
	public void FriendChallengedFromTheFriendsListAcceptsAndTheyFight()
	{
		using (GameClient b = Fighter("Guy"))
		using (GameClient a = Fighter("Hal"))
		{
			MakeFriends("Guy", "Hal");
			Challenge(a, b, "Guy");
			b.Do("press FriendChallangePopup.OnAccept");
			b.WaitFor("PetItemStables");
			b.Do("press PetItemStables.OnClick");
			Both(a, b, "BattlePanel");
			Both(b, a, "BattlePanel");
		}
	}

	[Fact]
	public void DeclinedChallengeIsToldToTheChallenger()
	{
		using (GameClient b = Fighter("Ike"))
		using (GameClient a = Fighter("Joe"))
		{
			MakeFriends("Ike", "Joe");
			Challenge(a, b, "Ike");
			b.Do("press FriendChallangePopup.OnCancel");
			string screen = Both(a, b, "Friend challange friend cancel");
			Assert.DoesNotContain("SearchOpponentPopup", screen);
		}
	}

	// A friend who is not connected can't be challenged: the relay answers an error, the game says so.
	[Fact]
	public void ChallengeToAFriendWhoIsNotConnectedSaysSo()
	{
		using (GameClient a = Fighter("Kim"))
		{
			lock (fixture.Server.Lock)
				Player.Create(fixture.Server, "Lea");
			MakeFriends("Kim", "Lea");
			a.Do("press HUDPanel.OnFriendsClick");
			a.WaitFor("playerName \"Lea");
			a.Do("press FriendItem.FightRequest");
			a.WaitFor("PetItemStables");
			a.Do("press PetItemStables.OnClick");
			string screen = a.WaitFor("Friend challange friend offline");
			Assert.DoesNotContain("SearchOpponentPopup", screen);
		}
	}

	// A player to raid, signed in last: the first pet at the raid's level, guarding the city or not.
	void Target(string name, bool guard)
	{
		lock (fixture.Server.Lock)
		{
			Player p = Player.Create(fixture.Server, name);
			JsonObject pet = PetHandlers.NewPet(PetHandlers.SettingsPet(fixture.Server, 1));
			pet["level"] = 2;
			p.Pets.Add(pet);
			if (guard)
				pet["guardian"] = new JsonObject { ["buildingId"] = CityHandlers.HALL, ["slot"] = 0 };
		}
	}

	static void Raid(GameClient game, string target)
	{
		OpenRaid(game);
		game.WaitFor("playerNameLabel \"" + target + "\"");
		game.Do("press RaidPlayerItem#0.OnClick");
		game.Do("press RaidPlayerPanel.StartRaidButton");
		game.WaitFor("ConfirmPopupPanel");
		game.Do("press ConfirmPopupPanel.OnOk");
	}

	[Fact]
	public void RaidBeatsTheGuardAndTakesTheLoot()
	{
		using (GameClient game = Fighter("Ray"))
		{
			Target("Tam", guard: true);
			Raid(game, "Tam");
			Both(game, game, "skipTurnButton [button]");
			lock (fixture.Server.Lock)
				fixture.Find("Ray").Fight.Sides[1].Health = 1;
			game.Do("press BattleAbilityButton#2.OnClick");
			game.WaitFor("victoryResultLabel \"Victory!\"");
			game.WaitFor("gainedLabel \"200");
			lock (fixture.Server.Lock)
			{
				Player ray = fixture.Find("Ray"), tam = fixture.Find("Tam");
				// 500, less the search and the raid (20 each), and Tam's unguarded 40%.
				Assert.Equal((660, 10, 300), (ray.Coins, ray.Rating, tam.Coins));
				Assert.Equal("Raid", (string)tam.FightLogs[0]["fightType"]);
			}
		}
	}

	// Vic watches an arena auto-battle against the AI to its end and leaves; then Vic's city, with no guard, is
	// raided automatically. At Vic's next launch: the raided badge counts the raid, the raids tab lists it,
	// and the arena fight, seen to its end, is no "battle ended while you were away".
	[Fact]
	public void CityWithoutAGuardIsRaidedAutomatically()
	{
		string data;
		using (GameClient vic = Fighter("Vic"))
		{
			Search(vic, auto: true);
			string screen = vic.WaitFor("AutoBattleEndPopup");
			Assert.Contains("enemyPetName \"AI\"", screen);
			lock (fixture.Server.Lock)
				Assert.Equal("Arena", (string)fixture.Find("Vic").FightLogs[0]["fightType"]);
			data = vic.DataDir;
		}
		// A second pet for the second raid, at full health.
		using (GameClient game = Fighter("Uma", more: p =>
		{
			JsonObject pet = PetHandlers.NewPet(PetHandlers.SettingsPet(fixture.Server, 1));
			pet["level"] = 2;
			p.Pets.Add(pet);
		}))
		{
			Raid(game, "Vic");
			string screen = game.WaitFor("AutoBattleEndPopup");
			Assert.Contains("enemyPetName \"Vic\"", screen);
			// The reused raid panel lists its opponents again, its search open.
			game.Do("press AutoBattleEndPopup.Close");
			game.Do("press PetDetailsPanel.Close");
			game.Do("press HUDPanel.OnBattleClick");
			game.WaitFor("SelectBattleTypePanel");
			game.Do("press SelectBattleTypePanel.OnRaidClick");
			// The pets at hand come first.
			game.WaitFor("PetItemStables#1");
			game.Do("press PetItemStables#0.OnClick");
			screen = game.WaitFor("playerNameLabel \"Vic\"");
			Assert.Contains("nextButton [button]", screen);
		}
		using (GameClient vic = new GameClient(data))
		{
			string screen = vic.WaitFor("raidedTimes \"1\"");
			Assert.DoesNotContain("A battle ended while you were away.", screen);
			vic.Do("press HUDPanel.OnHistroyClick");
			vic.WaitFor("enemyName \"Uma\"");
		}
	}

	// The raided player, online in the city, sees the gold taken with no action of its own (the account
	// is pushed, and with it the city reloads). Its unguarded pet, nearly dead, loses the automatic raid.
	[Fact]
	public void RaidedPlayerOnlineSeesItsGoldGo()
	{
		using (GameClient wes = Fighter("Wes", more: p => p.Pets[0]["currentHealth"] = 1.0))
		using (GameClient game = Fighter("Xan"))
		{
			wes.WaitFor("goldCountMax \"500/1000\"");
			Raid(game, "Wes");
			game.WaitFor("AutoBattleEndPopup");
			wes.WaitFor("goldCountMax \"300/1000\"");
		}
	}
}
