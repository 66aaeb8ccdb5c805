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
	static void SignUp(GameClient game, string name)
	{
		game.WaitFor("StartPopup");
		game.Do("press StartPopup.OnNewAdventure");
		game.WaitFor("SelectInitialPetPanel");
		game.Do("press SelectInitialPetPanel.SelectPet 0");
		game.Do("press SelectInitialPetPanel.OnSelect");
		game.WaitFor("NamePopupPanel");
		game.Do("type nameInput " + name);
		game.Do("press NamePopupPanel.OnOk");
		game.WaitFor("username \"" + name + "\"");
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
			using (GameClient game = new GameClient())
			{
				game.WaitFor("StartPopup");
				game.Do("press StartPopup.OnNewAdventure");
				game.WaitFor("SelectInitialPetPanel");
				game.Do("press SelectInitialPetPanel.SelectPet 0");
				game.Do("press SelectInitialPetPanel.OnSelect");
				game.WaitFor("NamePopupPanel");
				game.Do("type nameInput Cyd");
				game.Do("press NamePopupPanel.OnOk");
				string screen = game.WaitFor("BlockLoginPanel");
				Assert.DoesNotContain("username \"Cyd\"", screen);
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
}
