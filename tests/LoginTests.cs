using System.Linq;
using Xunit;

// The start and login jobs, each run from the start as a player would, through the device commands.
[Collection("game")]
public class LoginTests
{
	readonly ServerFixture fixture;

	public LoginTests(ServerFixture fixture)
	{
		this.fixture = fixture;
	}

	// Boot, then a new player: the first pet, a name, and the city under the HUD with the player's name.
	internal static void SignUp(GameClient game, string name)
	{
		EnterName(game, name);
		game.WaitFor("username \"" + name + "\"");
	}

	static void EnterName(GameClient game, string name)
	{
		game.WaitFor("StartPopup");
		game.Do("press StartPopup.OnNewAdventure");
		game.WaitFor("SelectInitialPetPanel");
		game.Do("press SelectInitialPetPanel.SelectPet 0");
		game.Do("press SelectInitialPetPanel.OnSelect");
		// The tutorial's fight is skipped from its menu once its scene has loaded (SettingsTests plays it).
		game.Do("frames 3");
		game.Do("back");
		game.WaitFor("TutorialSettingsPanel");
		game.Do("press TutorialSettingsPanel.OnSkip");
		game.WaitFor("NamePopupPanel");
		game.Do("type nameInput " + name);
		game.Do("press NamePopupPanel.OnOk");
	}

	[Fact]
	public void NewPlayerSignsUpByNameAndGetsACity()
	{
		using (GameClient game = new GameClient())
		{
			SignUp(game, "Rex");
			Assert.Contains(fixture.Server.Players, p => p.Name == "Rex");
		}
	}

	[Fact]
	public void SecondLaunchSignsInWithTheSavedToken()
	{
		string data;
		using (GameClient game = new GameClient())
		{
			SignUp(game, "Ada");
			data = game.DataDir;
		}
		using (GameClient game = new GameClient(data))
		{
			string screen = game.WaitFor("username \"Ada\"");
			Assert.DoesNotContain("StartPopup", screen);
			// The city as the server keeps it: the two buildings a new player starts with.
			game.WaitFor("levelText \"Level1\"");
		}
	}

	[Fact]
	public void NewerSettingsOnTheServerReachTheClientAndAreSaved()
	{
		var settings = fixture.Server.Settings;
		string text = settings.Text;
		lock (fixture.Server.Lock)
		{
			settings.Data["version"] = settings.Version + 1;
			settings.Text = settings.Data.ToJsonString();
			settings.Version++;
		}
		try
		{
			using (GameClient game = new GameClient())
			{
				SignUp(game, "Bob");
				string saved = System.IO.File.ReadAllText(System.IO.Path.Combine(game.DataDir, "settings.json"));
				Assert.Equal(settings.Version, (int)System.Text.Json.Nodes.JsonNode.Parse(saved)["version"]);
			}
		}
		finally
		{
			lock (fixture.Server.Lock)
			{
				settings.Version--;
				settings.Data["version"] = settings.Version;
				settings.Text = text;
			}
		}
	}

	[Theory]
	[InlineData(12)]
	[InlineData(13)]
	public void BlockedSignInShowsWhyAndKeepsThePlayerOut(short error)
	{
		fixture.Server.SignInError = error;
		try
		{
			var before = fixture.Server.Sessions.ToArray();
			using (GameClient game = new GameClient())
			{
				EnterName(game, "Cyd");
				string screen = game.WaitFor("BlockLoginPanel");
				Assert.DoesNotContain("username \"Cyd\"", screen);
				// The connection is stopped: its socket closes and the server forgets the session.
				game.Do("wait 1");
				lock (fixture.Server.Lock)
					Assert.Empty(fixture.Server.Sessions.Except(before));
				if (error != 12)
					return;
				// Maintenance's "Try again" asks the name again and signs up; refused again, now as a busy
				// account, its "Reconnect" does the same, and with the block lifted the sign-up goes through.
				game.Do("press BlockLoginPanel.Ok");
				game.WaitFor("NamePopupPanel");
				fixture.Server.SignInError = 9;
				game.Do("type nameInput Cyd");
				game.Do("press NamePopupPanel.OnOk");
				game.WaitFor("cancelButtonTitle \"Reconnect\"");
				game.Do("press ConfirmPopupPanel.OnCancel");
				game.WaitFor("NamePopupPanel");
				fixture.Server.SignInError = 0;
				game.Do("type nameInput Cyd");
				game.Do("press NamePopupPanel.OnOk");
				game.WaitFor("username \"Cyd\"");
				// The popup is reused: the welcome that comes next has its own OK alone, and the back key closes it.
				game.Do("press EnterReferralIdPopup.CloseByInputButton");
				string welcome = game.WaitFor("Welcome to your city!");
				Assert.Contains("okButtonTitle \"Ok\"", welcome);
				Assert.DoesNotContain("cancelButtonTitle", welcome);
				game.Do("back");
				game.WaitGone("Welcome to your city!");
			}
		}
		finally
		{
			fixture.Server.SignInError = 0;
		}
	}

	[Fact]
	public void LostConnectionIsMadeAgainAndThePlayerStaysSignedIn()
	{
		using (GameClient game = new GameClient())
		{
			SignUp(game, "Dia");
			lock (fixture.Server.Lock)
			{
				foreach (var session in fixture.Server.Sessions.ToArray())
					session.Close();
			}
			game.Do("wait 8");
			Assert.Contains(fixture.Server.Sessions, s => s.Player != null && s.Player.Name == "Dia");
			game.WaitFor("username \"Dia\"");
		}
	}

	// Closes what a new player's city opens with: the inviter prompt and the welcome.
	internal static void CloseWelcome(GameClient game)
	{
		game.Do("press EnterReferralIdPopup.Close");
		game.Do("press ConfirmPopupPanel.OnOk");
	}

	[Fact]
	public void LinkedEmailRestoresItsPasswordAndSignsInOnAnotherDevice()
	{
		using (GameClient game = new GameClient())
		{
			SignUp(game, "Ann");
			CloseWelcome(game);
			game.Do("press HUDPanel.OnSettingsClick");
			game.WaitFor("SettingsPanel");
			game.Do("press SettingsPanel.LinkAccount");
			game.WaitFor("LinkAccountPopup");
			game.Do("press LinkAccountPopup.LinkWithEmail");
			game.WaitFor("LinkEmailPopup");
			game.Do("type email Ann@Mail.example");
			game.Do("type password secret1");
			game.Do("type confirmPassword secret1");
			game.Do("press LinkEmailPopup.Link");
			game.WaitFor("The password needs an upper-case letter.");
			game.Do("press ConfirmPopupPanel.OnOk");
			game.Do("type password Secret1");
			game.Do("type confirmPassword Secret1");
			game.Do("press LinkEmailPopup.Link");
			game.WaitFor("Check your e-mail");
		}
		Assert.Contains(fixture.Server.Players, p => p.Name == "Ann" && p.Email == "ann@mail.example");
		using (GameClient device = new GameClient())
		{
			device.WaitFor("StartPopup");
			device.Do("press StartPopup.OnContinue");
			device.WaitFor("LoginPopup");
			device.Do("press LoginPopup.InfoButton");
			device.WaitFor("RestorePasswordPopup");
			device.Do("type email ann@mail.example");
			device.Do("press RestorePasswordPopup.Send");
			device.WaitFor("E-mail sent");
			device.Do("press ConfirmPopupPanel.OnOk");
			device.Do("type email ann@mail.example");
			device.Do("type password Wrong12");
			device.Do("press LoginPopup.LogInWithEmail");
			device.WaitFor("Wrong e-mail or password.");
			device.Do("press ConfirmPopupPanel.OnOk");
			device.Do("type password Secret1");
			device.Do("press LoginPopup.LogInWithEmail");
			device.WaitFor("username \"Ann\"");
		}
	}

	[Fact]
	public void NewPlayerNamesTheFriendWhoInvitedThem()
	{
		using (GameClient game = new GameClient())
			SignUp(game, "Ivy");
		string tag = fixture.Server.Players.First(p => p.Name == "Ivy").NameTag;
		using (GameClient game = new GameClient())
		{
			SignUp(game, "Roy");
			// The city's tutorial waits for the inviter popup: its speeches would take the popup of the answers.
			game.Do("wait 2");
			Assert.DoesNotContain("Welcome to your city", game.Do("screen"));
			game.Do("type input Ivy");
			game.Do("press EnterReferralIdPopup.Enter");
			game.WaitFor("Friend add request sent fail");
			game.Do("press ConfirmPopupPanel.OnOk");
			// A tag the server doesn't know: the popup stays for another try.
			game.Do("type input Ivy-9" + tag);
			game.Do("press EnterReferralIdPopup.Enter");
			game.WaitFor("Inviter not added");
			game.Do("press ConfirmPopupPanel.OnOk");
			game.Do("type input Ivy-" + tag);
			game.Do("press EnterReferralIdPopup.Enter");
			game.WaitFor("Inviter added");
			// The answer's OK sends the inviter a friend request and closes the inviter popup: the welcome follows.
			game.Do("press ConfirmPopupPanel.OnOk");
			game.WaitFor("Welcome to your city");
			for (int i = 0; i < 400; i++)
			{
				lock (fixture.Server.Lock)
					if (fixture.Server.FriendRequests.Any(r => r.From.Name == "Roy" && r.To.Name == "Ivy"))
						break;
				game.Do("frames 5");
			}
		}
		Assert.Contains(fixture.Server.Players, p => p.Name == "Roy" && p.InviterName == "Ivy");
		lock (fixture.Server.Lock)
			Assert.Contains(fixture.Server.FriendRequests, r => r.From.Name == "Roy" && r.To.Name == "Ivy");
	}

	[Fact]
	public void SeasonThatEndedWhileAwayShowsItsResultAtTheNextLogin()
	{
		string data;
		using (GameClient game = new GameClient())
		{
			SignUp(game, "Sal");
			data = game.DataDir;
		}
		// The season ends after the player's last action, while they are away.
		lock (fixture.Server.Lock)
			fixture.Server.Season.CompletedAt = System.DateTime.UtcNow.AddMilliseconds(300);
		System.Threading.Thread.Sleep(400);
		using (GameClient game = new GameClient(data))
		{
			string screen = game.WaitFor("Season result");
			Assert.Contains("SeasonResultPanel", screen);
		}
	}
}
