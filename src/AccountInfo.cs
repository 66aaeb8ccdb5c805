/*
 * Holds one player's account state as public fields and derives beast-fight availability from
 * them. The beast-fight properties combine the base fight count from SettingsProvider,
 * extraBeastSlots and the city's extra slots with beastsRegenerationEndsAt and tickDuration. Each
 * tick still remaining until that moment counts as one fight not yet restored. The constructor
 * creates every collection not initialized inline, so callers can add to them without null checks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AccountInfo {	
	public int maxGold;
	public Cash cash;
	public int donations;
	public int level;
	public Dictionary<string, Pet> pets;
	public string id = string.Empty;
	public string name;
	public string nameTag;
	public int xp;
	public int rating;
	public int globalRank;	
	public Dictionary<WinsTypes, int> wins = new Dictionary<WinsTypes, int> ();	
	public string fightId;	
	public BattleType battleType;
	public bool raided;
	public int extraPetSlots;
	public int extraBeastSlots;
	public string favouritePetId = string.Empty;	
	public int equippedBattlepack;
	public string email;
	public bool isSubscribeActive;
	
	public List<string> cityGuardPetIds;
	public ClientData clientData = new ClientData ();
	public Dictionary<int, BattleAbility> abilities;
	public Dictionary<string, BattlePack> battlePacks;
	public List<SeasonReward> seasonRewards = new List<SeasonReward> ();
	public DateTime beastsRegenerationEndsAt;
	/// <summary>
	/// Length of one regeneration tick in milliseconds: the conversions below divide it by 60 and
	/// 1000 to get minutes.
	/// </summary>
	public long tickDuration;
	public string countryIso;
	public string inviterId;
	public string inviterName;
	public string inviterTag;
	public int achievementPoints;
	public Dictionary<int, Achievement> achievementProgress;
	public List<int> seenPetPrefabs;
	public int lastChapterOpenned;
	public int lastBeastOpenned;
	public Dictionary<KeyValuePair<int,int>, int> beastsStars;
	public bool searchFriendFight;
	public DateTime shieldEndsAt;
	public Dictionary<int, DateTime> shieldCooldown;
	public DateTime lastAction;


	#region hidden
	public float tickDurationInMinutes {
		get {
			return (tickDuration / 60f / 1000f);
		}
	}

	public float tickDurationInHours {
		get {
			return tickDurationInMinutes / 60f;
		}
	}

	/// <summary>
	/// Subtracts the ticks still left until beastsRegenerationEndsAt, rounded up, from the maximum,
	/// and subtracts nothing once that moment has passed. E.g. base 5, no extra slots, a 60-minute
	/// tick and 90 minutes left give 5 - ceil(1.5) = 3.
	/// </summary>
	public int BeastFightsLeft {
		get {
			return SettingsProvider.Instance.FightSettings.baseBeastsFightsPerDay + extraBeastSlots + City.Instance.GetExtraBeastsSlotsFromVeterenarrian() - ((beastsRegenerationEndsAt < TimeUtil.Now) ? 0 : Mathf.CeilToInt ((float)((beastsRegenerationEndsAt - TimeUtil.Now).TotalMinutes / tickDurationInMinutes)));
		}
	}

	public int MaxBeastFights {
		get {
			return SettingsProvider.Instance.FightSettings.baseBeastsFightsPerDay + extraBeastSlots + City.Instance.GetExtraBeastsSlotsFromVeterenarrian();
		}
	}

	/// <summary>
	/// Gives the time until the current tick completes: the fractional part of the remaining tick
	/// count times the tick length. E.g. 90 minutes left with a 60-minute tick gives 1.5, and the
	/// fraction 0.5 times 1 hour is 30 minutes. It expects the regeneration end to lie in the
	/// future.
	/// </summary>
	public string JustTimeToNextAvaibleBeastFight {
		get {
			double time = (beastsRegenerationEndsAt - TimeUtil.Now).TotalMinutes / tickDurationInMinutes;
			int intHours = (int)time;
			return TimeUtil.StringTimeFromTimeSpanShort (TimeSpan.FromHours ((time - intHours) * tickDurationInHours));

		}
	}

	public string TimeToNextAvaibleBeastFight {
		get {
			// When all fights are available no tick is pending, so a fixed message replaces the
			// countdown.
			if (BeastFightsLeft == MaxBeastFights) {
				return LocalizationProvider.GetString (StringKey.MAX_AMOUN_OF_BEASTS_FIGHTS);
			}

			double time = (beastsRegenerationEndsAt - TimeUtil.Now).TotalMinutes / tickDurationInMinutes;
			int intHours = (int)time;
			return LocalizationProvider.GetString (StringKey.TIME_TO_RESTORE_ONE_MORE_BEAST_FIGHT, TimeUtil.StringTimeFromTimeSpanShort (TimeSpan.FromHours ((time - intHours) * tickDurationInHours)));
		}
	}

	public long TimeToFullRestoreBeastFight {
		get {
			// Regeneration end is the moment all fights are restored, so this is the plain
			// remaining time.
			return (long)(beastsRegenerationEndsAt - TimeUtil.Now).TotalMilliseconds;
		}
	}

	public string TimeTillrestoreBeastFights {
		get {
			// Converts the remaining span to hours and back, giving the time until every fight is
			// restored.
			return TimeUtil.StringTimeFromTimeSpanShort (TimeSpan.FromHours ((beastsRegenerationEndsAt - TimeUtil.Now).TotalHours));
		}
	}

	public AccountInfo () {
		id = string.Empty;
		cash = new Cash ();
		cityGuardPetIds = new List<string> ();
		pets = new Dictionary<string, Pet> ();
		abilities = new Dictionary<int, BattleAbility> ();		
		battlePacks = new Dictionary<string, BattlePack> ();
		lastChapterOpenned = 0;
		lastBeastOpenned = 0;
		beastsStars = new Dictionary<KeyValuePair<int,int>, int> ();
		shieldCooldown = new Dictionary<int, DateTime> ();

		extraPetSlots = 0;

		// Default country code, kept unless a caller assigns another.
		countryIso = "UA";

		inviterId = string.Empty;
		inviterName = string.Empty;
		inviterTag = string.Empty;

		achievementPoints = 0;
		achievementProgress = new Dictionary<int, Achievement> ();
		seenPetPrefabs = new List<int> ();
		donations = 0;
	}

	public RatingDivision RatingDivision {
		get {
			// A division id missing from the settings gives an empty RatingDivision(0, 0) instead
			// of a failed dictionary lookup.
			int divisionId = LeaderboardsProvider.Instance.GetDivisionIdBasedOnRating (rating);
			if (SettingsProvider.Instance.RatingDivisions.ContainsKey (divisionId)) {
				return SettingsProvider.Instance.RatingDivisions [divisionId];
			} else {
				return new RatingDivision (0, 0);
			}
		}
	}
	#endregion
}
