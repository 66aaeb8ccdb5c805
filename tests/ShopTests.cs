using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text.Json.Nodes;
using GameServerStandIn;
using Xunit;

// The shop, purchase, shield, news and inbox jobs, each run from the start as a player would, through the device commands.
[Collection("game")]
public class ShopTests
{
	readonly ServerFixture fixture;

	public ShopTests(ServerFixture fixture)
	{
		this.fixture = fixture;
	}

	// The store stand-in's test hook, in the game's own assembly context (the newest launch): the next purchase
	// of that product is paid, with a receipt holding this token.
	static void DeliverNextPurchase(string productId, string token)
	{
		AssemblyLoadContext game = AssemblyLoadContext.All.Where(c => c.Name != null && c.Name.StartsWith("game"))
			.OrderBy(c => int.Parse(c.Name.Substring(4))).Last();
		game.Assemblies.First(a => a.GetName().Name == "Plugins").GetType("UnityEngine.Purchasing.StandardPurchasingModule")
			.GetMethod("DeliverNextPurchase").Invoke(null, new object[] { productId, "com.example.pets", token });
	}

	// A player past the tutorial, set up on the server, on the launch after the one that signed them up: the city
	// with nothing in front of it. With a log, the launch's log goes to a file of its own.
	GameClient Launch(string name, Action<Player> setup = null, string log = null)
	{
		string data;
		using (GameClient first = new GameClient())
		{
			LoginTests.SignUp(first, name);
			data = first.DataDir;
		}
		lock (fixture.Server.Lock)
		{
			Player player = fixture.Server.Players.Last(p => p.Name == name);
			player.ClientData["TutorialState"] = 93;
			if (setup != null)
				setup(player);
		}
		Environment.SetEnvironmentVariable("GAME_LOG", log);
		try
		{
			GameClient game = new GameClient(data);
			game.WaitFor("username \"" + name + "\"");
			return game;
		}
		finally
		{
			Environment.SetEnvironmentVariable("GAME_LOG", null);
		}
	}

	[Fact]
	public void GoldPackRefillsTheVaultForDiamonds()
	{
		using (GameClient game = Launch("Goldie"))
		{
			game.Do("press HUDPanel.OnAddGoldClick");
			// Half the vault (1000 at level 1) is 500 gold: ceil((500 * 0.01) ^ 0.7) = 4 diamonds.
			game.WaitFor("50% vault refill\\n4");
			game.Do("press ImageItem#1.OnClick");
			game.WaitFor("Buy 50% vault refill for 4");
			game.Do("press ConfirmPopupPanel.OnOk");
			string screen = game.WaitFor("goldCountMax \"1000/1000\"");
			Assert.Contains("diamondsCount \"6\"", screen);
		}
	}

	[Fact]
	public void PedsBoughtWithMoneyFailUnpaidAndAreCreditedOnceWhenTheStoreDelivers()
	{
		string log = Path.GetTempFileName();
		using (GameClient game = Launch("Penny", null, log))
		{
			game.Do("press HUDPanel.OnAddDiamondsClick");
			game.Do("press CashShopPanel.OnMoneyTab");
			game.WaitFor("100 peds\\n0.99$");
			game.Do("press ImageItem#0.OnClick");
			game.WaitFor("Payment failed");
			game.Do("press ConfirmPopupPanel.OnOk");

			DeliverNextPurchase("peds_100", "receipt-penny");
			game.Do("press ImageItem#0.OnClick");
			game.WaitFor("pedCount \"100\"");
			Assert.Equal(100, fixture.Find("Penny").Peds);
			string text = File.ReadAllText(log);
			// The receipt was saved, sent with its fields, and dropped once the server took it.
			int saved = text.IndexOf("saved purchases count = 1"), sent = text.IndexOf("\"productId\":\"peds_100\", \"token\":\"receipt-penny\"");
			Assert.True(saved >= 0 && sent > saved && text.IndexOf("saved purchases count = 0", sent) > sent, text);

			// The same receipt again credits nothing: the player sees the failure.
			DeliverNextPurchase("peds_100", "receipt-penny");
			game.Do("press ImageItem#0.OnClick");
			game.WaitFor("The payment could not be completed.");
			Assert.Equal(100, fixture.Find("Penny").Peds);
		}
	}

	// The confirm popup is one panel: the failure shown after a bought diamond pack must not buy it again on OK.
	[Fact]
	public void OkOnAPaymentFailureBuysNothingMore()
	{
		using (GameClient game = Launch("Dina", p => p.Peds = 20))
		{
			game.Do("press HUDPanel.OnAddDiamondsClick");
			game.Do("press ImageItem#0.OnClick");
			game.WaitFor("Buy 10 diamonds for 10");
			game.Do("press ConfirmPopupPanel.OnOk");
			game.WaitFor("diamondsCount \"20\"");
			game.Do("press CashShopPanel.OnMoneyTab");
			game.Do("press ImageItem#0.OnClick");
			game.WaitFor("Payment failed");
			game.Do("press ConfirmPopupPanel.OnOk");
			game.Do("wait 1");
			Player player = fixture.Find("Dina");
			lock (fixture.Server.Lock)
			{
				Assert.Equal(10, player.Peds);
				Assert.Equal(20, player.Diamonds);
			}
		}
	}

	[Fact]
	public void PedsButtonTellsWherePedsAreSold()
	{
		string log = Path.GetTempFileName();
		using (GameClient game = Launch("Webb", null, log))
		{
			game.Do("press HUDPanel.OnAddPedsClick");
			game.WaitFor("Premium currency is bought on the website.");
			game.Do("press ConfirmPopupPanel.OnOk");
			game.Do("frames 2");
			Assert.Contains("OpenURL: http://petgame.example/download", File.ReadAllText(log));
		}
	}

	[Fact]
	public void ShieldBoughtForDiamondsRunsOnTheHud()
	{
		using (GameClient game = Launch("Shelby"))
		{
			game.Do("press HUDPanel.OnShieldsClick");
			game.WaitFor("8-hour shield\\n5");
			game.Do("press ImageItem#0.OnClick");
			game.Do("press ConfirmPopupPanel.OnOk");
			string screen = game.WaitFor("shields \"7h 59m");
			Assert.Contains("diamondsCount \"5\"", screen);
		}
	}

	[Fact]
	public void TooFewDiamondsOrPedsOfferTheShopAndBuyNothing()
	{
		using (GameClient game = Launch("Lacky"))
		{
			// 10 diamonds cost 10 peds; a new player has none.
			game.Do("press HUDPanel.OnAddDiamondsClick");
			game.Do("press ImageItem#0.OnClick");
			game.WaitFor("You need 10");
			game.Do("press ConfirmPopupPanel.OnCancel");
			game.Do("press CashShopPanel.Close");
			// The 24-hour shield costs 12 diamonds; a new player has 10.
			game.Do("press HUDPanel.OnShieldsClick");
			game.Do("press ImageItem#1.OnClick");
			game.WaitFor("You need 2<sprite=2>");
			Player player = fixture.Find("Lacky");
			lock (fixture.Server.Lock)
			{
				Assert.Equal(DateTime.MinValue, player.ShieldEndsAt);
				Assert.Equal(Player.START_DIAMONDS, player.Diamonds);
			}
		}
	}

	[Fact]
	public void ShieldCantBeBoughtAgainBeforeItsCooldown()
	{
		using (GameClient game = Launch("Cooper", p => p.ShieldCooldowns[1] = DateTime.UtcNow.AddHours(3)))
		{
			Player player = fixture.Find("Cooper");
			game.Do("press HUDPanel.OnShieldsClick");
			game.Do("press ImageItem#0.OnClick");
			game.Do("press ConfirmPopupPanel.OnOk");
			game.WaitFor("this shield can be bought again in 3 h");
			lock (fixture.Server.Lock)
				Assert.Equal(Player.START_DIAMONDS, player.Diamonds);
		}
	}

	[Fact]
	public void PurchaseHistoryListsThePlayersPurchasesInTheInbox()
	{
		using (GameClient game = Launch("Hester", p => p.Purchases.Add(new JsonObject
		{
			["accountId"] = p.Id, ["playerName"] = p.Name, ["paymentSystem"] = "GooglePlay", ["productId"] = "2",
			["receivedResource"] = "550 peds", ["amount"] = "4.99$", ["date"] = DateTime.UtcNow.AddHours(-2).ToString("o")
		})))
		{
			game.Do("press HUDPanel.OnSocialActivityClick");
			game.Do("press SocialActivityPanel.OnPurchasesTab");
			string screen = game.WaitFor("Purchase completed");
			Assert.Contains("You bought 550 peds for 4.99$ and received 550 peds.", screen);
			Assert.Contains("time \"2h", screen);
		}
	}

	[Fact]
	public void NewsShowTheRunningSeason()
	{
		using (GameClient game = Launch("Newt"))
		{
			int season;
			lock (fixture.Server.Lock)
				season = fixture.Server.Season.Number;
			game.Do("press HUDPanel.OnSocialActivityClick");
			game.WaitFor("title \"Season " + season + "\"");
			game.Do("press InboxItem.More");
			game.WaitFor("FullNewsPanel");
			Assert.Contains("Season " + season + " runs until", game.Do("screen"));
		}
	}

	[Fact]
	public void LosingFocusSchedulesTheSeasonEndReminderAndComingBackCancelsIt()
	{
		using (GameClient game = Launch("Remy"))
		{
			game.Do("press HUDPanel.OnSettingsClick");
			game.Do("press SettingsPanel.OnNotifications");
			game.Do("tap seasonEndedToggle");
			game.Do("press NotificationSettingsPanel.OnSeasonEndedToggleChanged");
			game.Do("wait 1");
			Assert.Contains("MainActivity.Init(800, ", game.Do("focus off"));
			Assert.Contains("MainActivity.Cancel(800)", game.Do("focus on"));
		}
	}

	[Fact]
	public void SeasonEndPushesTheAccountToThePlayersOnline()
	{
		using (GameClient game = Launch("Pusha"))
		{
			Player player = fixture.Find("Pusha");
			lock (fixture.Server.Lock)
			{
				player.Rating = 150;
				fixture.Server.Season.CompletedAt = DateTime.UtcNow;
			}
			// The next request (the client's ping) ends the season: division 2's gift is 10 diamonds.
			game.WaitFor("diamondsCount \"" + (Player.START_DIAMONDS + 10) + "\"");
		}
	}
}
