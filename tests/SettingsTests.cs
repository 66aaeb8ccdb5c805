using System;
using System.Linq;
using System.Text.Json.Nodes;
using GameServerStandIn;
using Xunit;

// The settings, tutorial and debug jobs, each run from the start as a player would, through the device commands.
[Collection("game")]
public class SettingsTests
{
	readonly ServerFixture fixture;

	public SettingsTests(ServerFixture fixture)
	{
		this.fixture = fixture;
	}

	// A player who signed up (an admin when the server names them) and has done the tutorial, back in the game
	// on the same device.
	GameClient Returning(string name, bool admin = false)
	{
		if (admin)
			lock (fixture.Server.Lock)
				fixture.Server.Admins.Add(name);
		string data;
		using (GameClient game = new GameClient())
		{
			LoginTests.SignUp(game, name);
			data = game.DataDir;
		}
		lock (fixture.Server.Lock)
			fixture.Find(name).ClientData["TutorialState"] = 93;
		GameClient again = new GameClient(data);
		again.WaitFor("username \"" + name + "\"");
		return again;
	}

	// Runs the game until the server's state shows what the game sent.
	void Until(GameClient game, Func<bool> sent)
	{
		for (int i = 0; i < 200; i++)
		{
			lock (fixture.Server.Lock)
				if (sent())
					return;
			game.Do("frames 5");
		}
		Assert.Fail("the server never got it");
	}

	// The support reports that the server took from this account.
	string[] Logs(string accountId)
	{
		lock (fixture.Server.Lock)
			return fixture.Server.Logs.Where(l => l.Contains(accountId)).ToArray();
	}

	static void OpenSettings(GameClient game)
	{
		game.Do("press HUDPanel.OnSettingsClick");
		game.WaitFor("SettingsPanel");
	}

	static void OpenCheats(GameClient game)
	{
		OpenSettings(game);
		game.Do("press SettingsPanel.HelpAndSupport");
		game.WaitFor("HelpAndSupportPopup");
		game.Do("press HelpAndSupportPopup.Cheats");
		game.WaitFor("Cheats(Clone)");
	}

	[Fact]
	public void SettingsOpenFromTheHud()
	{
		using (GameClient game = Returning("Set"))
		{
			OpenSettings(game);
			string screen = game.WaitFor("captionLabel \"Settings\"");
			Assert.Contains("currentLanguage \"English\"", screen);
		}
	}

	[Fact]
	public void SoundAndMusicVolumesAreKept()
	{
		using (GameClient game = Returning("Vol"))
		{
			OpenSettings(game);
			game.Do("type playeSound 0.3");
			game.Do("press SettingsPanel.OnPlaySoundsUpdated");
			game.Do("type playeEnviromentSound 0");
			game.Do("press SettingsPanel.OnPlayMusicUpdated");
			game.Do("back");
			game.WaitFor("raidedTimes");
			OpenSettings(game);
			string screen = game.WaitFor("playeSound [slider 0.3 of 1]");
			Assert.Contains("playeEnviromentSound [slider 0 of 1]", screen);
		}
	}

	[Fact]
	public void LanguageSwitchesTheTextsToUkrainian()
	{
		using (GameClient game = Returning("Uka"))
		{
			OpenSettings(game);
			game.Do("press SettingsPanel.ChoseLanguage");
			game.WaitFor("title \"Українська\"");
			game.Do("press ChooseItemUIBehaviour#1.OnClick");
			game.Do("back");
			game.WaitFor("captionLabel \"Налаштування\"");
			game.Do("press SettingsPanel.ChoseLanguage");
			// The reused popup holds this opening's items only: the two languages, then the resolutions (105).
			Assert.DoesNotContain("ChooseItemUIBehaviour#2", game.WaitFor("title \"Українська\""));
			game.Do("press ChooseItemUIBehaviour#0.OnClick");
			game.Do("back");
			game.WaitFor("captionLabel \"Settings\"");
			game.Do("press SettingsPanel.OnGraphicsSettings");
			game.Do("press GraphicsSettingsPanel.OnResolutionChange");
			string screen = game.WaitFor("title \"1280x720\"");
			Assert.DoesNotContain("title \"English\"", screen);
			Assert.DoesNotContain("ChooseItemUIBehaviour#3", screen);
		}
	}

	[Fact]
	public void GraphicsResolutionIsAppliedAndTheGameReloads()
	{
		using (GameClient game = Returning("Gfx"))
		{
			OpenSettings(game);
			game.Do("press SettingsPanel.OnGraphicsSettings");
			game.WaitFor("resolutionCaption \"1920x1080\"");
			game.Do("press GraphicsSettingsPanel.OnResolutionChange");
			game.WaitFor("title \"1280x720\"");
			game.Do("press ChooseItemUIBehaviour#0.OnClick");
			game.Do("back");
			game.WaitFor("resolutionCaption \"1280x720\"");
			game.Do("press GraphicsSettingsPanel.ApplySettings");
			game.WaitFor("ConfirmPopupPanel");
			game.Do("press ConfirmPopupPanel.OnOk");
			game.WaitFor("username \"Gfx\"");
			OpenSettings(game);
			game.Do("press SettingsPanel.OnGraphicsSettings");
			game.WaitFor("resolutionCaption \"1280x720\"");
		}
	}

	[Fact]
	public void NotificationTogglesAreKept()
	{
		using (GameClient game = Returning("Not"))
		{
			OpenSettings(game);
			game.Do("press SettingsPanel.OnNotifications");
			game.WaitFor("allNotificationsToggle [toggle off]");
			game.Do("tap allNotificationsToggle");
			game.WaitFor("seasonEndedToggle [toggle on]");
			game.Do("back");
			game.Do("press SettingsPanel.OnNotifications");
			string screen = game.WaitFor("NotificationSettingsPanel");
			Assert.Contains("buildingUpgradeToggle [toggle on]", screen);
		}
	}

	// The report's header says what happened; one left empty is sent all the same (the input popup checks it only
	// where its caller asks).
	[Fact]
	public void SupportGetsTheLogsAndTheLinksOpen()
	{
		using (GameClient game = Returning("Hlp"))
		{
			string id = fixture.Find("Hlp").Id;
			OpenSettings(game);
			game.Do("press SettingsPanel.HelpAndSupport");
			game.Do("press HelpAndSupportPopup.SendLogs");
			game.WaitFor("Account id : " + id);
			game.Do("type input Shop froze");
			game.Do("press InputPopupPanel.OnOk");
			game.WaitFor("Thank you for your help!");
			game.Do("press ConfirmPopupPanel.OnOk");
			game.Do("press HelpAndSupportPopup.SendLogs");
			game.Do("press InputPopupPanel.OnOk");
			game.WaitFor("Thank you for your help!");
			game.Do("press ConfirmPopupPanel.OnOk");
			Until(game, () => Logs(id).Length == 2);
			Assert.Contains(Logs(id), l => l.Contains("\"header\":\"Shop froze\""));
			Assert.Contains(Logs(id), l => l.Contains("\"header\":\"\""));
			game.Do("press HelpAndSupportPopup.SendFeedback");
			game.WaitFor("Tell us what you think about the game.");
			game.Do("press ConfirmPopupPanel.OnOk");
			game.WaitFor("Browser http://petgame.example/feedback");
			game.Do("press HelpAndSupportPopup.ContactUs");
			game.WaitFor("Browser http://petgame.example/contact?account=" + id);
			game.Do("press HelpAndSupportPopup.CheckNews");
			game.WaitFor("Browser http://petgame.example/news");
		}
	}

	[Fact]
	public void LogOutResetsTheDeviceToTheStart()
	{
		using (GameClient game = Returning("Out"))
		{
			OpenSettings(game);
			game.Do("press SettingsPanel.ResetProgress");
			game.WaitFor("ConfirmPopupPanel");
			game.Do("press ConfirmPopupPanel.OnOk");
			game.WaitFor("StartPopup");
			Assert.Null(fixture.Find("Out").Session);
		}
	}

	[Fact]
	public void QuitAsksFirstThenEndsTheGame()
	{
		using (GameClient game = Returning("Bye"))
		{
			OpenSettings(game);
			game.Do("press SettingsPanel.OnQuitButton");
			game.WaitFor("ConfirmPopupPanel");
			game.Do("press ConfirmPopupPanel.OnCancel");
			Assert.DoesNotContain("(the game has quit)", game.Do("screen"));
			game.Do("press SettingsPanel.OnQuitButton");
			game.Do("press ConfirmPopupPanel.OnOk");
			game.WaitFor("(the game has quit)");
		}
	}

	// The tutorial's last step (saved on the server) resumes at the next sign-in; its end asks for a rating, as the
	// player asked to be reminded "later" and that date has passed.
	[Fact]
	public void TutorialEndAsksToRateTheApp()
	{
		string data;
		using (GameClient game = new GameClient())
		{
			LoginTests.SignUp(game, "Rat");
			data = game.DataDir;
		}
		lock (fixture.Server.Lock)
			fixture.Find("Rat").ClientData["TutorialState"] = 30;
		string prefs = System.IO.Path.Combine(data, "PlayerPrefs.json");
		JsonNode stored = JsonNode.Parse(System.IO.File.ReadAllText(prefs));
		stored["#@RateUsPopup"] = new JsonArray("string", DateTime.Now.AddDays(-1).ToString());
		System.IO.File.WriteAllText(prefs, stored.ToJsonString());
		using (GameClient game = new GameClient(data))
		{
			game.WaitFor("Raids are open now.");
			game.Do("press ConfirmPopupPanel.OnOk");
			game.WaitFor("SelectBattleTypePanel");
			game.Do("press SelectBattleTypePanel.Close");
			game.WaitFor("You are ready. Good luck!");
			game.Do("press ConfirmPopupPanel.OnOk");
			game.WaitFor("RateUsPopup");
			game.Do("press RateUsPopup.OnRate");
			game.WaitFor("Browser http");
			Until(game, () => (int)fixture.Find("Rat").ClientData["TutorialState"] == 93);
		}
	}

	[Fact]
	public void TutorialMenuSkipsThePetChoiceAndLogsIn()
	{
		using (GameClient game = new GameClient())
		{
			game.WaitFor("StartPopup");
			game.Do("press StartPopup.OnNewAdventure");
			game.WaitFor("SelectInitialPetPanel");
			game.Do("back");
			game.WaitFor("TutorialSettingsPanel");
			game.Do("press TutorialSettingsPanel.OnLogin");
			game.WaitFor("LoginPopup");
			game.Do("back");
			game.Do("back");
			game.WaitFor("TutorialSettingsPanel");
			game.Do("press TutorialSettingsPanel.OnSkip");
			game.WaitFor("NamePopupPanel");
			game.Do("type nameInput Skp");
			game.Do("press NamePopupPanel.OnOk");
			game.WaitFor("username \"Skp\"");
			// The skipped choice's first pet is bought once the player is signed in.
			Until(game, () => fixture.Find("Skp").Pets.Count == 1);
		}
		Assert.Equal("1", fixture.Find("Skp").Pets[0]["pid"].ToString());
	}

	// The tutorial's fight, before any account exists: the picked pet bites the first beast until it falls, each
	// turn made in the game from the settings and answered by the beast's bite; after the result, the name creates
	// the account with that pet.
	[Fact]
	public void TutorialFightWithThePickedPetComesBeforeTheName()
	{
		// The player's turn: the pet's abilities can be pressed (its second one, Focus, stands for both).
		const string myTurn = "Restores some mana.\"\n        researchAbility \"Select ability research\"\n        LevelText \"1\"\n        button [button]";
		using (GameClient game = new GameClient())
		{
			game.WaitFor("StartPopup");
			game.Do("press StartPopup.OnNewAdventure");
			game.WaitFor("SelectInitialPetPanel");
			game.Do("press SelectInitialPetPanel.SelectPet 1");
			game.Do("press SelectInitialPetPanel.OnSelect");
			// The intro is skipped with a tap once its scene has loaded.
			game.Do("frames 3");
			game.Do("tap EnemyPet");
			// Bite: 12 × (1 + (11 ferocity − 6 stamina) / 20) = 15 off the rat's 60; its bite: 12 × (1 + (6 − 9) / 20) = 10.
			foreach (string[] health in new[] { new[] { "45", "80" }, new[] { "30", "70" }, new[] { "15", "60" } })
			{
				Assert.DoesNotContain("skipTurnButton", game.WaitFor(myTurn));
				game.Do("press BattleAbilityButton#2.OnClick");
				game.WaitFor("healthLabelValue \"" + health[0] + "\"");
				game.WaitFor("healthLabelValue \"" + health[1] + "\"");
			}
			game.WaitFor(myTurn);
			game.Do("press BattleAbilityButton#2.OnClick");
			game.WaitFor("victoryResultLabel \"Victory!\"");
			game.WaitFor("buttonHome [button]");
			game.Do("press BattleEndPopup.ReturnHome");
			game.WaitFor("NamePopupPanel");
			game.Do("type nameInput Fgt");
			game.Do("press NamePopupPanel.OnOk");
			game.WaitFor("username \"Fgt\"");
			Until(game, () => fixture.Find("Fgt").Pets.Count == 1);
		}
		Assert.Equal("2", fixture.Find("Fgt").Pets[0]["pid"].ToString());
	}

	[Fact]
	public void TutorialStepIsSavedAndResumedAtTheNextSignIn()
	{
		string data;
		using (GameClient game = new GameClient())
		{
			LoginTests.SignUp(game, "Stp");
			game.Do("press EnterReferralIdPopup.Close");
			game.WaitFor("Welcome to your city!");
			game.Do("press ConfirmPopupPanel.OnOk");
			game.WaitFor("The arena is open now.");
			Until(game, () => (int)fixture.Find("Stp").ClientData["TutorialState"] == 20);
			data = game.DataDir;
		}
		using (GameClient game = new GameClient(data))
		{
			game.WaitFor("The arena is open now.");
			game.Do("press ConfirmPopupPanel.OnOk");
			game.WaitFor("SelectBattleTypePanel");
			Until(game, () => (int)fixture.Find("Stp").ClientData["TutorialState"] == 30);
		}
		Assert.True((bool)fixture.Find("Stp").ClientData["ArenaUnlocked"]);
	}

	// Help and support shows the cheats to an admin account only, and the server refuses the cheats to others.
	[Fact]
	public void CheatsOpenForAnAdminOnly()
	{
		using (GameClient game = Returning("Usr"))
		{
			OpenSettings(game);
			game.Do("press SettingsPanel.HelpAndSupport");
			Assert.DoesNotContain("cheats <", game.WaitFor("HelpAndSupportPopup"));
		}
		using (GameClient game = Returning("Adm", true))
		{
			OpenCheats(game);
			string screen = game.WaitFor("settingsVersion \"Settings version: 1\"");
			Assert.Contains("useGodMode \"Use god mode\"", screen);
		}
	}

	[Fact]
	public void GodModeFillsTheVaultAndEndsTheTutorial()
	{
		using (GameClient game = Returning("God", true))
		{
			OpenCheats(game);
			game.Do("press Cheats.UseGodMode");
			game.WaitFor("goldCountMax \"1000/1000\"");
			Until(game, () => (int)fixture.Find("God").ClientData["TutorialState"] == -100);
		}
	}

	[Fact]
	public void ReloadSettingsFetchesTheAccount()
	{
		using (GameClient game = Returning("Rel", true))
		{
			OpenCheats(game);
			lock (fixture.Server.Lock)
				fixture.Find("Rel").Diamonds = 77;
			game.Do("press Cheats.ReloadSettings");
			game.WaitFor("diamondsCount \"77\"");
		}
	}

	[Fact]
	public void ReloadTextsRefreshesThePanel()
	{
		using (GameClient game = Returning("Txt", true))
		{
			OpenCheats(game);
			game.Do("press Cheats.ReloadLocalization");
			game.WaitFor("localizationVersion \"Texts version: 1\"");
		}
	}

	[Fact]
	public void DebugTogglesShowAndAreKeptAfterARestart()
	{
		string data;
		using (GameClient game = Returning("Tgl", true))
		{
			data = game.DataDir;
			OpenCheats(game);
			game.Do("tap toggle");
			game.Do("press Cheats.OnShowHudButtonsToggle");
			game.Do("tap fpsToggle");
			game.Do("press Cheats.OnShowFPSToggle");
			game.Do("tap petButtonsToggle");
			game.Do("press Cheats.OnShowPetButtonsToggle");
			game.Do("tap connectToLocalPC");
			game.Do("press Cheats.OnConnectToLocalPC");
			string screen = game.WaitFor("Stables");
			Assert.Contains("HUDFPS", screen);
		}
		using (GameClient game = new GameClient(data))
		{
			game.WaitFor("username \"Tgl\"");
			OpenCheats(game);
			string screen = game.WaitFor("toggle [toggle on]");
			Assert.Contains("fpsToggle [toggle on]", screen);
			Assert.Contains("petButtonsToggle [toggle on]", screen);
			Assert.Contains("connectToLocalPC [toggle on]", screen);
		}
	}

	// An admin's cheats turn on the HUD shortcuts and the pet debug buttons, and the stables open the first pet.
	GameClient PetCard(string name)
	{
		GameClient game = Returning(name, true);
		OpenCheats(game);
		game.Do("tap toggle");
		game.Do("press Cheats.OnShowHudButtonsToggle");
		game.Do("tap petButtonsToggle");
		game.Do("press Cheats.OnShowPetButtonsToggle");
		game.Do("back");
		game.Do("back");
		game.Do("back");
		game.WaitFor("label \"Stables\"");
		game.Do("press ImageItem#0.OnClick");
		game.WaitFor("PetItemStables");
		game.Do("press PetItemStables#0.OnClick");
		game.WaitFor("levelPlusCheatButton");
		return game;
	}

	[Fact]
	public void PetDebugButtonsSetItsLevel()
	{
		using (GameClient game = PetCard("Lvl"))
		{
			game.Do("press PetDetailsPanel.OnLevelUpTo4Level");
			game.WaitFor("levelValue \"4\"");
			game.Do("press PetDetailsPanel.OnLevelPlus");
			game.WaitFor("levelValue \"5\"");
			Assert.Equal(5, (int)fixture.Find("Lvl").Pets[0]["level"]);
		}
	}

	// The pet fights its copy in the fight scene, by the tutorial fight's rules; the battle's own settings open from it.
	[Fact]
	public void FakeBattleAndItsSettings()
	{
		using (GameClient game = PetCard("Fak"))
		{
			game.Do("press PetDetailsPanel.StartFakeBattle");
			game.WaitFor("skipTurnButton [button]");
			// The fox's bite: 12 off its copy, which licks its wounds (10 back) in the next round.
			game.Do("press BattleAbilityButton#2.OnClick");
			game.WaitFor("healthLabelValue \"88\"");
			game.WaitFor("healthLabelValue \"98\"");
			game.WaitFor("round \"Round 2\"");
			game.Do("press BattlePanel.OnSettingsClick");
			game.WaitFor("BattleSettingsPopup");
			game.Do("press BattleSettingsPopup.OnSettings");
			string screen = game.WaitFor("captionLabel \"Settings\"");
			Assert.Contains("BattlePanel", screen);
		}
	}

	// The arena's debug button, for an admin whose pet may fight there: the rating set, a new division shown.
	[Fact]
	public void ArenaRatingIsSetFromTheArenaSearch()
	{
		using (GameClient game = Returning("Rtg", true))
		{
			lock (fixture.Server.Lock)
				fixture.Find("Rtg").Pets[0]["level"] = 2;
			OpenCheats(game);
			game.Do("press Cheats.ReloadSettings");
			game.Do("back");
			game.Do("back");
			game.Do("back");
			game.Do("press HUDPanel.OnBattleClick");
			game.WaitFor("SelectBattleTypePanel");
			game.Do("press SelectBattleTypePanel.OnArenaClick");
			game.WaitFor("PetItemStables");
			game.Do("press PetItemStables#0.OnClick");
			game.WaitFor("ArenaSearchPanel");
			game.Do("press ArenaSearchPanel.OnSetAccountRating");
			game.WaitFor("Set rating points");
			game.Do("type input 1500");
			game.Do("press InputPopupPanel.OnOk");
			game.WaitFor("NewRankReseivedPanel");
			Assert.Equal(1500, fixture.Find("Rtg").Rating);
		}
	}

	// The HUD's test button asks the server for as many raid targets as typed, each under a made-up id.
	[Fact]
	public void RaidListLoadTestSendsTheTypedNumberOfIds()
	{
		Handler answer;
		fixture.Server.Handlers.TryGetValue(Code.BrowseAccoutnsForRaid, out answer);
		JsonNode seen = null;
		lock (fixture.Server.Lock)
			fixture.Server.Handlers[Code.BrowseAccoutnsForRaid] = (s, body) =>
			{
				seen = body;
				return answer != null ? answer(s, body) : Reply.Fail(Errors.ServerFail, "no raid targets");
			};
		try
		{
			using (GameClient game = Returning("Ldt", true))
			{
				game.Do("press HUDPanel.OnTestButton");
				game.WaitFor("number of UUID for GetPlayersForRaid");
				game.Do("type input 3");
				game.Do("press InputPopupPanel.OnOk");
				Until(game, () => seen != null);
			}
			Assert.Equal(3, seen["seen"].AsArray().Count);
			Assert.Equal("00000002-0000-0000-0000-000000000000", (string)seen["seen"][2]);
		}
		finally
		{
			lock (fixture.Server.Lock)
				if (answer != null)
					fixture.Server.Handlers[Code.BrowseAccoutnsForRaid] = answer;
				else
					fixture.Server.Handlers.Remove(Code.BrowseAccoutnsForRaid);
		}
	}
}
