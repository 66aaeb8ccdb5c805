using System;
using System.Linq;
using System.Text.Json.Nodes;
using GameServerStandIn;
using Xunit;

// The quest, achievement, leaderboard, season and fight-history jobs, each run from the start as a player would,
// through the device commands.
[Collection("game")]
public class QuestTests
{
	readonly ServerFixture fixture;

	public QuestTests(ServerFixture fixture)
	{
		this.fixture = fixture;
	}

	// A new player in the city with the welcome closed; setup changes their state on the server before the
	// account that the inviter popup's close brings back.
	GameClient NewPlayer(string name, Action<Player> setup = null)
	{
		var game = new GameClient();
		LoginTests.SignUp(game, name);
		// The first pet comes with the sign-up's last request.
		for (int i = 0; i < 400 && fixture.Find(name).Pets.Count == 0; i++)
			game.Do("frames 5");
		if (setup != null)
			lock (fixture.Server.Lock)
				setup(fixture.Find(name));
		game.Do("press EnterReferralIdPopup.Close");
		game.WaitFor("Welcome to your city");
		game.Do("press ConfirmPopupPanel.OnOk");
		// The welcome's OK saves the next step, a request sent after that account has come.
		for (int i = 0; i < 400; i++)
		{
			lock (fixture.Server.Lock)
				if ((int)fixture.Find(name).ClientData["TutorialState"] == 20)
					break;
			game.Do("frames 5");
		}
		return game;
	}

	// A settings quest in the player's list and no new ones due; started with their first pet when endsIn
	// (seconds) is given, to succeed by that chance.
	QuestRun GiveQuest(Player player, int questId, double? endsIn = null, double chance = 1)
	{
		var run = new QuestRun { Id = Guid.NewGuid().ToString("N"), QuestId = questId };
		if (endsIn != null)
		{
			run.Started = true;
			run.EndsAt = DateTime.UtcNow.AddSeconds(endsIn.Value);
			run.Chance = chance;
			JsonObject pet = player.Pets[0].AsObject();
			pet["quest"] = run.Id;
			run.PetIds.Add((string)pet["id"]);
		}
		player.Quests.Add(run);
		player.QuestsGeneratedAt = DateTime.UtcNow;
		return run;
	}

	void OpenQuest(GameClient game, string name, int tab = 0)
	{
		game.Do("press HUDPanel.OnOpenQuestsPanel");
		game.WaitFor("QuestPanel");
		game.Do("press QuestPanel.OnChangeTab " + tab);
		game.WaitFor(name);
		Assert.DoesNotContain("error:", game.Do("press QuestItem.OnClick"));
		game.WaitFor("QuestDetailsPanel");
	}

	[Fact]
	public void QuestsPanelGetsNewQuestsForThePlayersLevel()
	{
		using (GameClient game = NewPlayer("Quin"))
		{
			game.Do("press HUDPanel.OnOpenQuestsPanel");
			string screen = game.WaitFor("New quests in 59m");
			Assert.Contains("questName \"Forest Walk\"", screen);
			Assert.Contains("questName \"Lost Treasure\"", screen);
			Assert.Equal(2, fixture.Find("Quin").Quests.Count);
		}
	}

	[Fact]
	public void QuestStartsWithThePickedPetForItsPrice()
	{
		using (GameClient game = NewPlayer("Quest", p => GiveQuest(p, 1)))
		{
			OpenQuest(game, "Forest Walk");
			game.Do("press QuestDetailsPanel.OnPetSelect 0");
			game.WaitFor("PetItemStables");
			game.Do("press PetItemStables.OnClick");
			game.WaitFor("Chance of success\\n83%");
			game.Do("press QuestDetailsPanel.OnStart");
			game.WaitFor("timeLeftText \"4m");
			game.WaitFor("goldCountMax \"480/");
		}
		QuestRun run = fixture.Find("Quest").Quests.Single();
		Assert.True(run.Started);
		Assert.Equal(0.825, run.Chance, 3);
	}

	// The harmless mistake: a pet below the quest's needs. The panel shows the lower chance, and the server
	// starts the quest by the same chance.
	[Fact]
	public void PetBelowTheQuestsNeedsLowersTheChanceOnBothSides()
	{
		using (GameClient game = NewPlayer("Weak", p => GiveQuest(p, 2)))
		{
			OpenQuest(game, "Lost Treasure");
			game.Do("press QuestDetailsPanel.OnPetSelect 0");
			game.WaitFor("PetItemStables");
			game.Do("press PetItemStables.OnClick");
			string screen = game.WaitFor("Chance of success\\n46%");
			Assert.Contains("levelSelected \"(1)\"", screen);
			game.Do("press QuestDetailsPanel.OnStart");
			game.WaitFor("goldCountMax \"400/");
		}
		Assert.Equal(0.455, fixture.Find("Weak").Quests.Single().Chance, 3);
	}

	// A pet already on a quest is listed as busy and can't be sent on another.
	[Fact]
	public void PetOnAQuestCannotBePickedForAnother()
	{
		using (GameClient game = NewPlayer("Busy", p => { GiveQuest(p, 1, 300); GiveQuest(p, 2); }))
		{
			// The started quest opens again; the next quest opens with none of its pets picked.
			OpenQuest(game, "Forest Walk", 1);
			game.Do("back");
			OpenQuest(game, "Forest Walk", 1);
			game.Do("back");
			OpenQuest(game, "Lost Treasure");
			Assert.Contains("levelSelected \"(0)\"", game.WaitFor("Title \"Lost Treasure\""));
			game.Do("press QuestDetailsPanel.OnPetSelect 0");
			game.WaitFor("PetItemStables");
			game.Do("press PetItemStables.OnClick");
			game.Do("frames 5");
			game.Do("back");
			string screen = game.WaitFor("QuestDetailsPanel");
			Assert.Contains("levelSelected \"(0)\"", screen);
		}
	}

	[Fact]
	public void SpeedUpEndsTheQuestForDiamondsAndShowsItsResult()
	{
		using (GameClient game = NewPlayer("Sped", p => GiveQuest(p, 1, 300)))
		{
			OpenQuest(game, "Forest Walk", 1);
			game.WaitFor("speedUpText \"1<sprite=2>");
			game.Do("press QuestDetailsPanel.OnSpeedUp");
			game.Do("press ConfirmPopupPanel.OnOk");
			string screen = game.WaitFor("Passed well");
			Assert.Contains("diamondsCount \"9\"", screen);
		}
		Player player = fixture.Find("Sped");
		Assert.Empty(player.Quests);
		Assert.Equal(Player.START_COINS + 150, player.Coins);
	}

	[Fact]
	public void AbortBringsThePetsHomeAndHalfThePrice()
	{
		using (GameClient game = NewPlayer("Abe", p => GiveQuest(p, 1, 300)))
		{
			OpenQuest(game, "Forest Walk", 1);
			game.Do("press QuestDetailsPanel.OnAbort");
			game.Do("press ConfirmPopupPanel.OnOk");
			game.WaitFor("goldCountMax \"510/");
		}
		Player player = fixture.Find("Abe");
		Assert.False(player.Quests.Single().Started);
		Assert.Null(player.Pets[0]["quest"]);
	}

	// A finished quest (the rare one: gold, diamonds and a battle pack) succeeds or fails by its chance: the reward only
	// on success, the pets home either way.
	[Theory]
	[InlineData("Claire", 1.0, "Passed well", 300)]
	[InlineData("Flo", 0.0, "Passed bad", 0)]
	public void FinishedQuestsRewardIsClaimedByItsChance(string name, double chance, string result, int reward)
	{
		using (GameClient game = NewPlayer(name, p => GiveQuest(p, 2, -1, chance)))
		{
			game.Do("press HUDPanel.OnOpenQuestsPanel");
			game.WaitFor("Quest competed");
			game.Do("press QuestItem.OnClick");
			game.WaitFor("QuestDetailsPanel");
			game.Do("press QuestDetailsPanel.OnClaimReward");
			game.WaitFor(result);
		}
		Player player = fixture.Find(name);
		Assert.Empty(player.Quests);
		Assert.Equal(Player.START_COINS + reward, player.Coins);
		Assert.Equal(reward > 0 ? new[] { 1 } : new int[0], player.Battlepacks.Select(p => (int)p["bid"]));
		Assert.Null(player.Pets[0]["quest"]);
	}

	// The epic quest's pet (Lynx) comes with its success, to take into the stables.
	[Fact]
	public void SucceededQuestsPetIsTakenIntoTheStables()
	{
		using (GameClient game = NewPlayer("Questor", p => GiveQuest(p, 3, -1)))
		{
			game.Do("press HUDPanel.OnOpenQuestsPanel");
			game.WaitFor("Quest competed");
			game.Do("press QuestItem.OnClick");
			game.WaitFor("QuestDetailsPanel");
			game.Do("press QuestDetailsPanel.OnClaimReward");
			game.WaitFor("petName \"Lynx\"");
			game.Do("press PetReceivedPanel.SavePet");
			game.WaitGone("PetReceivedPanel");
		}
		Assert.Equal(new[] { 1, 5 }, fixture.Find("Questor").Pets.Select(p => (int)p["pid"]));
	}

	[Fact]
	public void QuestIsRemovedFromTheList()
	{
		using (GameClient game = NewPlayer("Rem", p => GiveQuest(p, 3)))
		{
			game.Do("press HUDPanel.OnOpenQuestsPanel");
			game.WaitFor("Dragon Hunt");
			game.Do("press QuestItem.OnRemove");
			game.Do("press ConfirmPopupPanel.OnOk");
			game.WaitGone("Dragon Hunt");
		}
		Assert.Empty(fixture.Find("Rem").Quests);
	}

	[Fact]
	public void AchievementsShowProgressAndTheCompletedOnes()
	{
		using (GameClient game = NewPlayer("Ach", p => p.QuestsCompleted = 1))
		{
			game.Do("press HUDPanel.OnSocialActivityClick");
			game.Do("press SocialActivityPanel.OnAchievements");
			string screen = game.WaitFor("GameAchievementsPanel");
			Assert.Contains("nameText \"Quest Master\"", screen);
			Assert.Contains("progressText \"1/5\"", screen);
			Assert.Contains("achievementPointsText \"10/35\"", screen);
			game.Do("press GameAchievementsPanel.Completed");
			game.WaitFor("nameText \"First Quest\"");
		}
	}

	// A friend who names the player as their inviter unlocks the player's friend achievement, pushed as a toast.
	[Fact]
	public void ReachedAchievementShowsItsToast()
	{
		using (GameClient game = NewPlayer("Hana"))
		{
			string tag = fixture.Find("Hana").NameTag;
			using (GameClient friend = new GameClient())
			{
				LoginTests.SignUp(friend, "Gus");
				friend.Do("type input Hana-" + tag);
				friend.Do("press EnterReferralIdPopup.Enter");
				friend.WaitFor("Inviter added");
			}
			Environment.SetEnvironmentVariable("GAME_DATA_DIR", game.DataDir);
			game.WaitFor("titleText \"Good Company\"");
		}
	}

	[Fact]
	public void FriendAchievementsRewardIsClaimedOnce()
	{
		using (GameClient game = NewPlayer("Ines", p => Player.Create(fixture.Server, "Kid").InviterId = p.Id))
		{
			game.Do("press HUDPanel.OnFriendsClick");
			game.Do("press FriendsPanel.FriendRequests");
			game.WaitFor("FriendRequestPanel");
			game.Do("press FriendRequestPanel.Invite");
			game.WaitFor("Good Company");
			game.Do("press GameFriendAchievementItem#0.Claim");
			game.WaitFor("You get 5<sprite=2>");
			game.Do("press ConfirmPopupPanel.OnOk");
			game.WaitFor("diamondsCount \"15\"");
		}
		Assert.Contains(3, fixture.Find("Ines").ClaimedAchievements);
	}

	[Fact]
	public void LeaderboardRanksThePlayersAndItsBadgeOpensTheDivisions()
	{
		lock (fixture.Server.Lock)
			fixture.Server.Jackpots[2] = new JsonObject { ["coins"] = 250 };
		using (GameClient game = NewPlayer("Lee", p => p.Rating = 100000))
		{
			game.Do("press HUDPanel.OnSocialActivityClick");
			game.Do("press SocialActivityPanel.OnGlobalLeaderboardTab");
			string screen = game.WaitFor("playerName \"Lee\"");
			Assert.Contains("rank \"1\"", screen);
			game.Do("press LeaderboardItem.OnBudgeClicked");
			screen = game.WaitFor("250");
			Assert.Contains("title \"Silver\"", screen);
			Assert.Contains("raitingsPoints \"100\"", screen);
		}
	}

	// A season that ends while the player is away shows its result at the next login, then its reward.
	[Fact]
	public void SeasonResultLeadsToTheDivisionsReward()
	{
		string data;
		using (GameClient game = NewPlayer("Sia", p => p.Rating = 150))
			data = game.DataDir;
		lock (fixture.Server.Lock)
			fixture.Server.Season.CompletedAt = DateTime.UtcNow.AddMilliseconds(300);
		System.Threading.Thread.Sleep(400);
		using (GameClient game = new GameClient(data))
		{
			string screen = game.WaitFor("SeasonResultPanel");
			Assert.Contains("rankingTitleValue \"Silver\"", screen);
			Assert.Contains("rankingPointsValue \"150<sprite=8>\"", screen);
			game.Do("press SeasonResultPanel.OnButtonClicked");
			game.WaitFor("reward \"10<sprite=2>");
		}
		Assert.Equal(Player.START_DIAMONDS + 10, fixture.Find("Sia").Diamonds);
	}

	// The fights fought while away are in the history at the next login, each kind on its tab.
	[Fact]
	public void FightHistoryShowsEachFightOnItsTab()
	{
		string data;
		using (GameClient game = NewPlayer("Hist"))
			data = game.DataDir;
		lock (fixture.Server.Lock)
			fixture.Find("Hist").FightLogs.Insert(0, new JsonObject
			{
				["fightId"] = "f1", ["fightType"] = "Arena", ["resultType"] = "Victory", ["victoryPercentage"] = 0.8,
				["createdAt"] = Player.Time(DateTime.UtcNow.AddMinutes(-5)), ["completeReason"] = "Won",
				["opponentData"] = new JsonObject { ["petTypeId"] = 2, ["accountName"] = "Zed", ["accountId"] = "z", ["petLevel"] = 2, ["initialHealth"] = 100, ["resultHealth"] = 0 },
				["fighterData"] = new JsonObject
				{
					["petTypeId"] = 1, ["petLevel"] = 1, ["initialHealth"] = 100, ["resultHealth"] = 40, ["rating"] = 12, ["ratingGrowth"] = 12,
					["reward"] = new JsonObject { ["cash"] = new JsonObject { ["coins"] = 40 }, ["xp"] = 5 }
				}
			});
		using (GameClient game = new GameClient(data))
		{
			game.WaitFor("username \"Hist\"");
			game.Do("press HUDPanel.OnHistroyClick");
			game.WaitFor("Raids no");
			game.Do("press FightLogPanel.OnArenas");
			string screen = game.WaitFor("enemyName \"Zed\"");
			Assert.Contains("fightResultPercents \"80%\"", screen);
			Assert.Contains("timeAgo \"5m", screen);
		}
	}
}
