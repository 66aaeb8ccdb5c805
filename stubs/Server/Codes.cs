// Stands in for the server's table of request codes and error codes; the numbers are those of src/ServerRequestsCodes.cs and src/ServerErrorCodes.cs.
namespace GameServerStandIn
{
	public enum Code : short
	{
		Ping = 1,
		SignUp = 2,
		SignInWithToken = 3,
		SignInWithEmail = 4,
		SignInWithFacebook = 5,
		SignInWithGoogle = 6,
		LinkEmail = 7,
		LinkFacebook = 8,
		UnLinkFacebook = 9,
		LinkGoogle = 10,
		UnLinkGoogle = 11,
		SetClientData = 12,
		SignOut = 13,
		GetCurrentAccount = 14,
		AnyAccountInfo = 15,
		FacebookAnyAccountInfo = 16,
		SetRating = 17,
		BuyPetSlot = 18,
		BuyBeastFightSlot = 19,
		RestoreBeastFights = 20,
		TutorialAchievement = 21,
		ClaimAchievementReward = 22,
		GetInvitedFriendCount = 23,
		SentChatMessage = 24,
		GetFacebookFriends = 25,
		GetCompetFriends = 26,
		GetFriendRequest = 27,
		ApproveFriendRequest = 28,
		DeclineFriendRequest = 29,
		SetInviter = 30,
		MakeFriendRequest = 31,
		MakeFriendRequestWithEmail = 32,
		RemoveFriend = 33,
		BuyPet = 34,
		UpdatePetLevel = 35,
		UpdatePetStats = 36,
		SetGuardianPet = 37,
		RemoveGuardianPet = 38,
		SetPetAbility = 39,
		RemovePetAbility = 40,
		StartTraining = 41,
		AbortTraining = 42,
		CompleteTraining = 43,
		SpeedUpTraining = 44,
		PetHealthSpeedUp = 45,
		SetPetLevel = 46,
		ChangePetName = 47,
		RemovePet = 48,
		AddWonPet = 49,
		SetFavouritePet = 50,
		ResearchAbility = 51,
		CancelAbility = 52,
		SpeedUpAbility = 53,
		GetCurrentCity = 54,
		UpgradeBuilding = 55,
		MoveBuilding = 56,
		SpeedUpBuilding = 57,
		CancelBuilding = 58,
		UseGodMode = 59,
		ShopBattlepacks = 60,
		BuyBattlepack = 61,
		SetBattlepack = 62,
		BuyShield = 63,
		BuyGold = 64,
		BuyDiamonds = 65,
		BuyPEDs = 66,
		CollectGold = 67,
		JackpotsList = 68,
		InitPedsPurchase = 69,
		BuyPedsGooglePlay = 70,
		GetSeasonsList = 71,
		GetPurchaseHistory = 72,
		GenerateQuests = 73,
		StartQuest = 74,
		CancelQuest = 75,
		CompleteQuest = 76,
		RemoveQuest = 77,
		SpeedUpQuest = 78,
		JoinArena = 79,
		ConfirmArenaMatch = 80,
		ConnectToFight = 81,
		Attack = 82,
		SkipTurn = 83,
		GiveUp = 84,
		LeaveArena = 85,
		BrowseAccoutnsForRaid = 86,
		StartRaid = 87,
		CheckRaidPlayer = 88,
		StartBeastsFight = 89,
		FightLog = 90,
		Leaderboards = 91,
		AsyncChatMessage = 92,
		AsyncJoinArena = 93,
		AsyncFightData = 94,
		AsyncArenaRefuse = 95,
		ConnectionTimeout = 1000
	}

	public static class Errors
	{
		public const short SettingsOutdated = 1;
		public const short FightHasEndedOrDidNotExist = 2;
		public const short CanNotProcessMessageInStateOnArena = 3;
		public const short CanNotProcessMessageInStateActive = 4;
		public const short CanNotProcessMessageInStateInFight = 5;
		public const short ServerFail = 6;
		// Codes the client names nowhere: its sign-in and link failures show the popup of the
		// method tried.
		public const short WrongCredentials = 7;
		public const short UnknownToken = 8;
		public const short EmailTaken = 17;
		public const short BusyAccount = 9;
		public const short InRaid = 10;
		public const short UnsupportedClientVersion = 11;
		public const short Maintenance = 12;
		public const short Ban = 13;
		public const short PlayerAlreadyBeingRaided = 14;
		public const short DuplicateFriendRequest = 16;
		public const short DisconnectedByserver = 18;
	}
}
