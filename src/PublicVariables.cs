/*
 * Holds shared constants: timeouts and delays, battle log and tutorial strings, GA_ labels and web
 * addresses. It also exposes a client version taken from the application version string.
 * Everything is a compile-time constant except ClientVersion, which reads Application.version on
 * each access.
 */
using UnityEngine;

public static class PublicVariables
{
	public static class PopupDescriptions
	{		
		public const float TIME_BEFOR_SHOW_LOADING_POPUP = 4f; 		
	}

	public static string ClientVersion {
		// Skips the first character and keeps the next four, so "v1.23.4" gives "1.23"; a version
		// shorter than five characters makes Substring throw.
		get { return Application.version.Substring(1, 4); }
	}

    public const string NEW_LINE = "\n";

    /// <summary>
    /// Names ending in SEC are in seconds; PINPONG_DELAY_TIME_SEC is a float, unlike the integer
    /// SEC values around it.
    /// </summary>
    public const int PINPONG_TIMEOUT_TIME_SEC = 5;
    public const float PINPONG_DELAY_TIME_SEC = 3;
    public const int DEFAULT_TIMEOUT_TIME_SEC = 11;
    public const int PURCHASE_TIMEOUT_TIME_SEC = 5;
    public const int FRIENDS_TIMEOUT_TIME_SEC = 120;


    public const int TIME_TO_SHOW_POPUP_TO_RETRY_CONNECT = 5;
    public const float TIME_TO_RETRY_TO_CONNECT_PERIOD = 3f;
    public const float TIME_TO_READ_DATA_FROM_CONNECTION = 0.1f;

	public const float TIME_TO_SHOW_ABILITY_HELPER_CARD = 0.25F;


	public const string BATTLE_LOG_SKIPED_TURN = " skiped turn";
	/// <summary>
	/// Format string with two placeholders, so it needs two arguments; like the skipped-turn text,
	/// it begins with a space so it can follow preceding text.
	/// </summary>
	public const string BATTLE_LOG_PET_CASTED = " casted {0} and {1}";

	public const string TUTORIAL_ACCOUNT_STUB_NAME = "tutorialAccount";
	public const string TUTORIAL_ENEMY_STUB_NAME = "tutorialEnemy";
	public const string TUTORIAL_PET_STUB_ID = "tutorialPet";
	/// <summary>
	/// Has the same value as TUTORIAL_PET_STUB_ID, so the two ids compare equal.
	/// </summary>
	public const string TUTORIAL_PET_ENEMY_STUB_ID = "tutorialPet";

	public const int TIME_TO_SHOW_HEALTH_DELTA_IN_BUTTLE_SEC = 1;

	public const float DELAY_TO_PLAY_ANIMATION = .25F;

	public const int AMOUNT_OF_SLOTS_IN_GYM = 3;
	public const string LOCALIZATION_NEW_LINE = "$$";
	
	/// <summary>
	/// GA_SEPARATOR is a colon; constants whose names end in an underscore also end in one in their
	/// text, and GA_RECEIVED, GA_WIN and GA_LOSE start with one.
	/// </summary>
	public const string GA_SEPARATOR = ":";
	public const string GA_SPEND = "SPEND_";
	public const string GA_GOLD = "GOLD";
	public const string GA_DIAMONDS = "DIAMONDS";
	public const string GA_PEDS = "PEDS";
	public const string GA_BUY_ = "BUY_";
	public const string GA_SPEEDUP_ = "SPEEDUP_";
	public const string GA_LEVELUP_ = "LEVELUP_";
	public const string GA_PET = "PET";
	public const string GA_BATTLEPACK = "BATTLEPACK";
	public const string GA_SHILEDS = "SHILEDS";
	public const string GA_QUEST = "QUEST";
	public const string GA_BUILD_ = "BUILD_";
	public const string GA_BUILDINGS = "BUILDINGS";
	public const string GA_BEASTS = "Beasts";
	public const string GA_RAID = "RAID";
	public const string GA_ARENA = "ARENA";
	public const string GA_RESEARCH_ABILITIES = "RESEARCH_ABILITIES";
	public const string GA_TRAINING_PET = "TRAINING_PET";
	public const string GA_START_QUEST = "START_QUEST";
	public const string GA_RESTORE_PET_HP = "RESTORE_PET_HP";
	/// <summary>
	/// Range labels for the four RESTORE_PET_HP bands.
	/// </summary>
	public const string GA_RESTORE_PET_HP_0_25 = "0-25";
	public const string GA_RESTORE_PET_HP_26_50 = "26-51";
	public const string GA_RESTORE_PET_HP_51_75 = "51-75";
	public const string GA_RESTORE_PET_HP_76_100 = "76-100";

	public const string GA_PEDS_ON_BUY_GOLD = "PEDS_ON_BUY_GOLD";
	public const string GA_PEDS_ON_BUY_DIAMONDS = "PEDS_ON_BUY_DIAMONDS";

	public const string GA_RECEIVED = "_RECEIVED";
	public const string GA_RESOURCES_PACK = "RESOURCES_PACK";
	public const string GA_BEAST_REWARD = "BEAST_REWARD";
	public const string GA_GOLDMINE = "GOLDMINE";
	public const string GA_QUEST_REWARD = "QUEST_REWARD";
	public const string GA_RAID_REWARD = "RAID_REWARD";

	public const string GA_WIN = "_WIN";
	public const string GA_LOSE = "_LOSE";
	public const string GA_XP_GAINED = "XP_GAINED"; 

    public const string SHARE_IMAGE = "ShareImage";
	public const string CONNECTION_JSON = "http://admin-prod.petgame.example/api/v1/connection/json";

	public const string RATE_URL = "http://petgame.example/";
	public const string NOT_MARKET_APPLICATOIN_URL = "http://petgame.example/";
}
