using System.Linq;
using GameServerStandIn;
using Xunit;

// The social jobs (friends, requests, profiles, invites, chat, Facebook and Google), each run from the start as a
// player would, through the device commands; two players are two clients on the one server stand-in.
[Collection("game")]
public class SocialTests
{
	/// <summary>
	/// Shared by every class in the "game" collection. Find returns the newest player of a name, so
	/// each test uses names of its own.
	/// </summary>
	readonly ServerFixture fixture;

	public SocialTests(ServerFixture fixture)
	{
		this.fixture = fixture;
	}

	// A new player signed up through the start, with the city's tutorial gone through (its speeches share the
	// confirm popup that the social jobs show their results in).
	static GameClient NewPlayer(string name)
	{
		GameClient game = new GameClient();
		LoginTests.SignUp(game, name);
		// Sign-up leaves the referral popup open; it is closed so the first speech is the next
		// thing waited for.
		game.Do("press EnterReferralIdPopup.Close");
		// The speeches come in this order. After the two ending in "now." the battle type panel
		// opens and has to be closed before the next speech shows.
		foreach (string speech in new[] { "Welcome to your city!", "The arena is open now.", "Raids are open now.", "You are ready." })
		{
			game.WaitFor(speech);
			game.Do("press ConfirmPopupPanel.OnOk");
			if (speech.EndsWith("now."))
			{
				game.WaitFor("SelectBattleTypePanel");
				game.Do("press SelectBattleTypePanel.Close");
			}
		}
		return game;
	}

	// A player known to the server only, with no client.
	Player Offline(string name)
	{
		// The player exists only on the server and no client ever signs in as them, which is why a
		// chat message to one fails as not connected.
		lock (fixture.Server.Lock)
			return Player.Create(fixture.Server, name);
	}

	/// <summary>
	/// Friendship is written on both sides; RemovedFriendLeavesTheList later checks that the other
	/// side's list is emptied.
	/// </summary>
	void MakeFriends(Player a, Player b)
	{
		lock (fixture.Server.Lock)
		{
			a.Friends.Add(b);
			b.Friends.Add(a);
		}
	}

	/// <summary>
	/// The request goes straight into the server's list with a fresh id and the current UTC time. A
	/// client sees it only when its request panel next loads.
	/// </summary>
	void Request(Player from, Player to)
	{
		lock (fixture.Server.Lock)
			fixture.Server.FriendRequests.Add(new GameServerStandIn.FriendRequest { Id = System.Guid.NewGuid().ToString("N"), From = from, To = to, CreatedAt = System.DateTime.UtcNow });
	}

	static void OpenRequests(GameClient game)
	{
		game.Do("press HUDPanel.OnFriendsClick");
		game.WaitFor("FriendsPanel");
		game.Do("press FriendsPanel.FriendRequests");
		game.WaitFor("FriendRequestPanel");
	}

	/// <summary>
	/// The input takes "name-tag". The result popup is left open for the caller to wait on and
	/// dismiss.
	/// </summary>
	static void AddFriend(GameClient game, string nameAndTag)
	{
		OpenRequests(game);
		game.Do("press FriendRequestPanel.SendRequest");
		game.Do("type input " + nameAndTag);
		game.Do("press AddFriendPopup.Send");
	}

	[Fact]
	public void FriendsListShowsTheFriendOnBothSides()
	{
		using (GameClient ann = NewPlayer("Fern"))
		using (GameClient bob = NewPlayer("Fido"))
		{
			MakeFriends(fixture.Find("Fern"), fixture.Find("Fido"));
			ann.Do("press HUDPanel.OnFriendsClick");
			ann.WaitFor("playerName \"Fido\"");
			bob.Do("press HUDPanel.OnFriendsClick");
			bob.WaitFor("playerName \"Fern\"");
		}
	}

	[Fact]
	public void FriendRequestByNameAndTagReachesThePlayer()
	{
		Player ann = Offline("Reqa");
		using (GameClient bob = NewPlayer("Reqb"))
		{
			AddFriend(bob, "Reqa-" + ann.NameTag);
			bob.WaitFor("titleField \"Friend add request sent\"");
			lock (fixture.Server.Lock)
				Assert.Contains(fixture.Server.FriendRequests, r => r.To == ann && r.From.Name == "Reqb");
		}
	}

	// A malformed name-tag is caught by the client; a request to oneself, to an unknown tag and a repeated
	// one are answered by the server with the errors the client tells apart.
	[Fact]
	public void WrongFriendRequestsShowTheirFailure()
	{
		Player ann = Offline("Wrga");
		using (GameClient bob = NewPlayer("Wrgb"))
		{
			// With no hyphen between name and tag, the client refuses the input itself.
			AddFriend(bob, "Wrga" + ann.NameTag);
			bob.WaitFor("titleField \"Friend add request sent fail\"");
			bob.Do("press ConfirmPopupPanel.OnOk");
			bob.Do("press AddFriendPopup.Close");
			// A request to one's own name-tag comes back from the server as "not found tag".
			AddFriend(bob, "Wrgb-" + fixture.Find("Wrgb").NameTag);
			bob.WaitFor("titleField \"Friend add request not found tag\"");
			bob.Do("press ConfirmPopupPanel.OnOk");
			// A tag that no player holds gets the same answer.
			AddFriend(bob, "Wrga-99999");
			bob.WaitFor("titleField \"Friend add request not found tag\"");
			bob.Do("press ConfirmPopupPanel.OnOk");
			AddFriend(bob, "Wrga-" + ann.NameTag);
			bob.WaitFor("titleField \"Friend add request sent\"");
			bob.Do("press ConfirmPopupPanel.OnOk");
			// Repeating a request that is already pending gets the duplicate error.
			AddFriend(bob, "Wrga-" + ann.NameTag);
			bob.WaitFor("titleField \"Friend request duplicate\"");
		}
	}

	[Fact]
	public void AcceptedRequestMakesFriendsAndDeclinedOneIsDropped()
	{
		using (GameClient ann = NewPlayer("Acca"))
		{
			Player me = fixture.Find("Acca");
			Player bob = Offline("Accb"), cat = Offline("Accc");
			Request(bob, me);
			Request(cat, me);
			OpenRequests(ann);
			// Both requests are listed, so the items are indexed and #0 is accepted.
			ann.WaitFor("Requests: 2");
			ann.Do("press FriendRequestItem#0.Accept");
			ann.WaitFor("titleField \"Friend requests accept\"");
			ann.Do("press ConfirmPopupPanel.OnOk");
			ann.WaitFor("Requests: 1");
			// Only one item is left after the accept, so the press needs no index.
			ann.Do("press FriendRequestItem.Decline");
			ann.WaitFor("Requests: 0");
			ann.Do("press FriendRequestPanel.Close");
			ann.Do("press HUDPanel.OnFriendsClick");
			string screen = ann.WaitFor("playerName \"Accb\"");
			Assert.DoesNotContain("Accc", screen);
			lock (fixture.Server.Lock)
			{
				// Only the accepted player became a friend, and both requests are gone from the
				// server, the declined one included.
				Assert.Equal(new[] { bob }, me.Friends);
				Assert.DoesNotContain(fixture.Server.FriendRequests, r => r.To == me);
			}
			// A request that came later is loaded on the panel's next opening.
			Request(Offline("Accd"), me);
			ann.Do("press FriendsPanel.FriendRequests");
			ann.WaitFor("playerName \"Accd\"");
		}
	}

	[Fact]
	public void RemovedFriendLeavesTheList()
	{
		using (GameClient ann = NewPlayer("Rema"))
		{
			Player me = fixture.Find("Rema"), bob = Offline("Remb");
			MakeFriends(me, bob);
			ann.Do("press HUDPanel.OnFriendsClick");
			ann.WaitFor("playerName \"Remb\"");
			ann.Do("press FriendItem.MoreInfo");
			ann.WaitFor("PlayerDetailsPanel");
			ann.Do("press PlayerDetailsPanel.OnRemoveFriend");
			// The confirm text names the friend with their name-tag.
			ann.WaitFor("Remove Remb-" + bob.NameTag + " from your friends?");
			ann.Do("press ConfirmPopupPanel.OnOk");
			ann.WaitFor("FriendsPanel");
			ann.Do("press HUDPanel.OnFriendsClick");
			// The empty-list label shows once the removed friend is gone.
			Assert.DoesNotContain("Remb", ann.WaitFor("Friend compet no friends"));
			lock (fixture.Server.Lock)
				Assert.Empty(bob.Friends);
		}
	}

	[Fact]
	public void FriendsProfileShowsTheServersAccount()
	{
		using (GameClient ann = NewPlayer("Proa"))
		{
			Player bob = Offline("Prob");
			lock (fixture.Server.Lock)
				bob.Level = 4;
			MakeFriends(fixture.Find("Proa"), bob);
			ann.Do("press HUDPanel.OnFriendsClick");
			ann.WaitFor("playerName \"Prob\"");
			ann.Do("press FriendItem.MoreInfo");
			// The level set on the server (4) is what the profile shows.
			string screen = ann.WaitFor("playerLevel \"4\"");
			Assert.Contains("nameTag \"" + bob.NameTag + "\"", screen);
		}
	}

	[Fact]
	public void InviteShowsTheNameTagToShareAndTheInvitedCount()
	{
		using (GameClient ann = NewPlayer("Inva"))
		{
			Player me = fixture.Find("Inva");
			lock (fixture.Server.Lock)
			{
				// Players whose InviterId is this account make up the invited count, 2 here.
				// Invd's request only puts an item on the requests list.
				Player.Create(fixture.Server, "Invb").InviterId = me.Id;
				Player.Create(fixture.Server, "Invc").InviterId = me.Id;
			}
			Request(Offline("Invd"), me);
			OpenRequests(ann);
			ann.Do("press FriendRequestPanel.Invite");
			ann.WaitFor("invitedText \"Invited: 2\"");
			// Back to the requests and at once to the invites: the requests' reply, which comes before the
			// invited count, shows no request among the achievements.
			ann.Do("press FriendRequestPanel.Requests");
			ann.Do("press FriendRequestPanel.Invite");
			Assert.DoesNotContain("FriendRequestItem", ann.WaitFor("invitedText \"Invited: 2\""));
			ann.Do("press FriendRequestPanel.SendInvite");
			ann.WaitFor("myNameAndTag \"Inva-" + me.NameTag + "\"");
			// Off a phone, the invite goes out as a mail.
			ann.Do("press InviteFriendsPopup.OnShare");
			// The mailto body is URL-encoded: %0A is a line break, and the name-tag sits on a line
			// of its own.
			ann.WaitForMatch(@"Browser mailto:\?body=Join%20me.*%0A%0AInva-" + me.NameTag + "%0A%0ACheck");
		}
	}

	static void OpenChat(GameClient game, string friend)
	{
		game.Do("press HUDPanel.OnFriendsClick");
		game.WaitFor("playerName \"" + friend + "\"");
		game.Do("press FriendItem.Chat");
		game.WaitFor("ChatPanel");
	}

	[Fact]
	public void ChatMessageReachesTheFriend()
	{
		using (GameClient ann = NewPlayer("Chta"))
		using (GameClient bob = NewPlayer("Chtb"))
		{
			MakeFriends(fixture.Find("Chta"), fixture.Find("Chtb"));
			OpenChat(ann, "Chtb");
			// The text is quoted because it holds a space.
			ann.Do("type message \"Hi Chtb\"");
			ann.Do("press ChatPanel.Send");
			// The sender's log gets the line at once, prefixed with the sender's name; the friend
			// gets the message pushed without opening the chat.
			ann.WaitFor("messages \"Chta: Hi Chtb\\n\"");
			bob.WaitFor("message \"Hi Chtb\"");
			OpenChat(bob, "Chta");
			bob.WaitFor("messages \"Chta: Hi Chtb\\n\"");
		}
	}

	[Fact]
	public void ChatMessageToAnOfflineFriendFails()
	{
		using (GameClient ann = NewPlayer("Offa"))
		{
			MakeFriends(fixture.Find("Offa"), Offline("Offb"));
			OpenChat(ann, "Offb");
			ann.Do("type message Hello");
			ann.Do("press ChatPanel.Send");
			ann.WaitFor("the player is not connected");
			// The failed message stays in the input field.
			Assert.Contains("[input \"Hello\"]", ann.Do("screen"));
		}
	}

	// The friend list open on the other side follows the friendship as it starts and ends.
	[Fact]
	public void FriendshipPushesUpdateTheOpenFriendList()
	{
		using (GameClient ann = NewPlayer("Psha"))
		using (GameClient bob = NewPlayer("Pshb"))
		{
			// Bob opens his list while it is still empty, so the accept has to reach a list that
			// is already open.
			Request(fixture.Find("Pshb"), fixture.Find("Psha"));
			bob.Do("press HUDPanel.OnFriendsClick");
			bob.WaitFor("Friend compet no friends");
			OpenRequests(ann);
			ann.WaitFor("playerName \"Pshb\"");
			ann.Do("press FriendRequestItem.Accept");
			ann.WaitFor("titleField \"Friend requests accept\"");
			// Bob's open list shows the new friend without being reopened.
			bob.WaitFor("playerName \"Psha\"");
			ann.Do("press ConfirmPopupPanel.OnOk");
			ann.Do("press FriendRequestPanel.Close");
			ann.Do("press HUDPanel.OnFriendsClick");
			ann.WaitFor("playerName \"Pshb\"");
			ann.Do("press FriendItem.MoreInfo");
			ann.WaitFor("PlayerDetailsPanel");
			ann.Do("press PlayerDetailsPanel.OnRemoveFriend");
			ann.Do("press ConfirmPopupPanel.OnOk");
			// The wait gives the removal time to reach Bob's open list.
			ann.Do("wait 1");
			Assert.DoesNotContain("Psha", bob.WaitFor("Friend compet no friends"));
		}
	}

	[Theory]
	[InlineData("LoginWithFacebook", "Facebook log-in is not available on this device")]
	[InlineData("LoginWithGooglePlus", "Google sign-in failed")]
	public void SocialLogInFailsWithoutAToken(string button, string failure)
	{
		using (GameClient game = new GameClient())
		{
			game.WaitFor("StartPopup");
			game.Do("press StartPopup.OnContinue");
			game.WaitFor("LoginPopup");
			// The button name picks the LoginPopup handler.
			game.Do("press LoginPopup." + button);
			game.WaitFor(failure);
			// The failure leaves the player on the login popup.
			Assert.Contains("LoginPopup", game.Do("screen"));
		}
	}

	[Theory]
	[InlineData("LinkWithFacebook", "Facebook log-in is not available on this device")]
	[InlineData("LinkWithGooglePlus", "Google sign-in failed")]
	public void SocialLinkFailsWithoutAToken(string button, string failure)
	{
		// Substring(8, 4) gives "Face" or "Goog", so each case signs up its own player, "FaceLnk"
		// or "GoogLnk".
		using (GameClient game = NewPlayer(button.Substring(8, 4) + "Lnk"))
		{
			game.Do("press HUDPanel.OnSettingsClick");
			game.WaitFor("SettingsPanel");
			game.Do("press SettingsPanel.LinkAccount");
			game.WaitFor("LinkAccountPopup");
			game.Do("press LinkAccountPopup." + button);
			// Either failure leaves the Facebook row reading "Not linked".
			Assert.Contains("facebookText \"Not linked\"", game.WaitFor(failure));
		}
	}
}
