/*
 * Turns server JSON (read with LitJson) into game records: fight logs, finished seasons with
 * per-division gifts, battle packs, the three kinds of cash pack, purchase inbox entries and
 * season rewards. It also handles in-app purchases through Unity IAP. Purchaser registers each
 * CashPack's store ids, starts purchases and passes each completed Product to its
 * PurcaseCompleated callback. PurchasesSaver can turn such a Product into PurchaseData by
 * unwrapping its receipt. It keeps those entries in a list that is copied to PlayerPrefs until
 * they are marked complete. Purchaser keeps its store controller in static fields, so
 * InitializePackages must succeed before BuyProductID or RestorePurchases can do anything.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

/// <summary>
/// One fight's summary, built either from live TurnFightData or from a server fight-log object. The
/// field initializers below are the values that remain when the TurnFightData constructor returns
/// early or when Parse stops on an exception.
/// </summary>
public class FightLog
{
	public Sprite EnemyPetSprite;
	public string EnemyName;
	public string EnemyPetLevel;
	public int EnemyPetHPMax;
	public int EnemyPetHP;
	/// <summary>
	/// Stays DateTime.MaxValue only when the TurnFightData constructor returns early, or when Parse
	/// throws before it reaches the createdAt step.
	/// </summary>
	public DateTime FitghTime = DateTime.MaxValue;
	public Sprite PlayerPetSprite;
	public string PlayerPetLevel;
	public int PlayerPetHPMax;
	public int PlayerPetHP;
	public string completeReason;
	public FightResultType resultType = FightResultType.Defeat;
	public int ResultInPercents;
	/// <summary>
	/// Net experience. Parse subtracts any loss xp from the reward xp, so this can be zero or
	/// negative, and Reward then shows no xp part.
	/// </summary>
	private int rewardXp;
	private int rewardPetId;
	private int rewardBattlePackId;
	private int loseBattlePackId;
	public int rating;
	public int ratingDelta;

	public FightLogType logType = FightLogType.Arena;
	public string id;
	public string opponentId;
	public string playerId;

	public Cash rewardCash = new Cash();
	public FightLog()
	{
	}

	/// <summary>
	/// Returns at once, keeping every default, when the enemy or its pet is missing. Health values
	/// are float stats truncated to int by the casts.
	/// </summary>
	public FightLog(TurnFightData fightData)
	{
		if (fightData.enemy == null || fightData.enemy.pet == null)
		{
			return;
		}

		EnemyPetSprite = fightData.enemy.pet.ImageSmall;
		EnemyName = fightData.enemy.pet.AccountName;
		opponentId = fightData.enemy.pet.AccountId;
		playerId = fightData.player.pet.AccountId;
		EnemyPetLevel = fightData.enemy.pet.Level.ToString();
		EnemyPetHPMax = ((int) fightData.enemy.pet.Stats.MaxHealth);
		EnemyPetHP = ((int) fightData.enemy.pet.Stats.Health);

		PlayerPetSprite = fightData.player.pet.ImageSmall;
		PlayerPetLevel = fightData.player.pet.Level.ToString();
		PlayerPetHPMax = ((int) fightData.player.pet.Stats.MaxHealth);
		PlayerPetHP = ((int) fightData.player.pet.Stats.Health);

		rewardCash = fightData.awardCash;
		rewardXp = fightData.awardXp;

		// damagePersantage is a fraction. For example, 0.8 becomes 80, and 0.999 truncates to 99.
		ResultInPercents = ((int) (fightData.damagePersantage * 100f));
		FitghTime = TimeUtil.Now;
		resultType = (fightData.playerIsWinner ? FightResultType.Win : FightResultType.Defeat);
		completeReason = fightData.completeReasonStr;
		logType = fightData.logType;
	}

	/// <summary>
	/// Builds a rich-text line with sprite tags in a fixed order: cash, xp, won pet, won battle
	/// pack, lost battle pack. Each part is added only when it has something to show. The pet and
	/// pack parts also need their id to exist in SettingsProvider, and each shows a count of one.
	/// </summary>
	public string Reward
	{
		get
		{
			var sb = new System.Text.StringBuilder();
			// The cash is compared with a newly made Cash, so the cash part is left out when the
			// two compare equal.
			if (rewardCash != new Cash())
			{
				sb.Append(rewardCash.ToString());
			}

			if (rewardXp > 0)
			{
				sb.Append("<sprite=5>" + rewardXp).Append(" ");
			}

			if (rewardPetId > 0 && SettingsProvider.Instance.Pets.ContainsKey(rewardPetId))
			{
				sb.Append("<sprite=3>x1").Append(" ");
			}

			if (rewardBattlePackId > 0 && SettingsProvider.Instance.BattlePacksSettings.ContainsKey(rewardBattlePackId))
			{
				sb.Append("<sprite=6>x1").Append(" ");
			}

			if (loseBattlePackId > 0 && SettingsProvider.Instance.BattlePacksSettings.ContainsKey(loseBattlePackId))
			{
				sb.Append("<sprite=6>-1").Append(" ");
			}

			return sb.ToString();
		}
	}

	/// <summary>
	/// Bands use strict greater-than, so 76–100 gives 3 stars, 51–75 gives 2, 26–50 gives 1, and 25
	/// or less gives 0. For example, exactly 75 gives 2.
	/// </summary>
	public int ResultInStars
	{
		get
		{
			if (ResultInPercents > 75)
			{
				return 3;
			}

			if (ResultInPercents > 50)
			{
				return 2;
			}

			if (ResultInPercents > 25)
			{
				return 1;
			}

			return 0;
		}
	}

	/// <summary>
	/// Each key that is present but null falls back to 0, an empty string or the field default. Any
	/// exception is logged and the partly filled log is still returned, so fields read after the
	/// failing step keep their defaults.
	/// </summary>
	public static FightLog Parse(JsonData jFightLog)
	{
		var fightLog = new FightLog();
		try
		{
			if (jFightLog["opponentData"] != null)
			{
				var petId = jFightLog["opponentData"]["petTypeId"] != null ? (int) jFightLog["opponentData"]["petTypeId"] : 0;
				// Looks up the sprite by pet type id in the pet settings. An unknown id, including
				// the fallback 0 when the key is absent, leaves the sprite null.
				fightLog.EnemyPetSprite = SettingsProvider.Instance.Pets.ContainsKey(petId) ? SettingsProvider.Instance.Pets[petId].ImageSmall : null;
				fightLog.EnemyName = jFightLog["opponentData"]["accountName"] != null ? (string) jFightLog["opponentData"]["accountName"] : string.Empty;
				fightLog.opponentId = jFightLog["opponentData"]["accountId"] != null ? (string) jFightLog["opponentData"]["accountId"] : string.Empty;

				fightLog.EnemyPetLevel = (jFightLog["opponentData"]["petLevel"] != null ? (int) jFightLog["opponentData"]["petLevel"] : 0).ToString();
				fightLog.EnemyPetHPMax = jFightLog["opponentData"]["initialHealth"] != null ? (int) jFightLog["opponentData"]["initialHealth"] : 0;
				fightLog.EnemyPetHP = jFightLog["opponentData"]["resultHealth"] != null ? (int) jFightLog["opponentData"]["resultHealth"] : 0;
			}

			if (jFightLog["fighterData"] != null)
			{
				var petId = jFightLog["fighterData"]["petTypeId"] != null ? (int) jFightLog["fighterData"]["petTypeId"] : 0;
				fightLog.PlayerPetSprite = SettingsProvider.Instance.Pets.ContainsKey(petId) ? SettingsProvider.Instance.Pets[petId].ImageSmall : null;
				fightLog.PlayerPetLevel = (jFightLog["fighterData"]["petLevel"] != null ? (int) jFightLog["fighterData"]["petLevel"] : 0).ToString();
				fightLog.PlayerPetHPMax = jFightLog["fighterData"]["initialHealth"] != null ? (int) jFightLog["fighterData"]["initialHealth"] : 0;
				fightLog.PlayerPetHP = jFightLog["fighterData"]["resultHealth"] != null ? (int) jFightLog["fighterData"]["resultHealth"] : 0;
				fightLog.playerId = jFightLog["fighterData"]["accountId"] != null ? (string) jFightLog["fighterData"]["accountId"] : string.Empty;
				fightLog.rating = jFightLog["fighterData"]["rating"] != null ? (int) jFightLog["fighterData"]["rating"] : 0;
				fightLog.ratingDelta = jFightLog["fighterData"]["ratingGrowth"] != null ? (int) jFightLog["fighterData"]["ratingGrowth"] : 0;

				if (jFightLog["fighterData"]["reward"] != null)
				{
					// Replaces the default cash with the parsed reward. The loss step below then
					// subtracts from it, so rewardCash ends up holding the net change.
					fightLog.rewardCash = Cash.Parse(jFightLog["fighterData"]["reward"]["cash"]);
					fightLog.rewardXp = jFightLog["fighterData"]["reward"]["xp"] != null ? (int) jFightLog["fighterData"]["reward"]["xp"] : 0;
				}

				// The loss applies even without a reward block, and then reduces the default empty
				// Cash. For example, reward xp 50 with loss xp 20 leaves rewardXp at 30.
				if (jFightLog["fighterData"]["loss"] != null)
				{
					fightLog.rewardCash.ReduceCash(Cash.Parse(jFightLog["fighterData"]["loss"]["cash"]));
					fightLog.rewardXp -= jFightLog["fighterData"]["loss"]["xp"] != null ? (int) jFightLog["fighterData"]["loss"]["xp"] : 0;

					// Only a lost pack id is read from the loss block. Reward shows it as a
					// minus-one pack when the id is known in the battle pack settings.
					fightLog.loseBattlePackId = jFightLog["fighterData"]["loss"]["battlePackId"] != null ? (int) jFightLog["fighterData"]["loss"]["battlePackId"] : 0;
				}
			}

			// When createdAt is missing, the current time is taken as a UTC file-time long, and
			// both cases pass through TimeUtil.LongToTime.
			var fightTime = jFightLog["createdAt"] != null ? (long) jFightLog["createdAt"] : TimeUtil.Now.ToFileTimeUtc();
			fightLog.FitghTime = TimeUtil.LongToTime(fightTime);

			// Any string other than the three listed leaves resultType at its default, Defeat.
			// Likewise an unmatched fightType below leaves logType as Arena.
			if (jFightLog["resultType"] != null)
			{
				switch ((string) jFightLog["resultType"])
				{
					case "Victory":
						fightLog.resultType = FightResultType.Win;
						break;

					case "Defeat":
						fightLog.resultType = FightResultType.Defeat;
						break;

					case "Draw":
						fightLog.resultType = FightResultType.Draw;
						break;
				}
			}

			if (jFightLog["fightType"] != null)
				switch ((string) jFightLog["fightType"])
				{

					case "Beasts":
						fightLog.logType = FightLogType.Beasts;
						break;

					case "Arena":
						fightLog.logType = FightLogType.Arena;
						break;
					case "Raid":
						fightLog.logType = FightLogType.Raid;
						break;

				}

			fightLog.completeReason = jFightLog["completeReason"] != null ? (string) jFightLog["completeReason"] : string.Empty;
			// Like the live constructor, this scales a fraction to a truncated percent. For
			// example, 0.5 becomes 50.
			fightLog.ResultInPercents = (jFightLog["victoryPercentage"] != null ? (int) ((float) jFightLog["victoryPercentage"] * 100f) : 0);
			fightLog.id = jFightLog["fightId"] != null ? (string) jFightLog["fightId"] : string.Empty;
		}
		catch (Exception ex)
		{
			Logger.Log(LogMode.Error, LoggerLogType.Parsing, ex);
		}

		return fightLog;
	}
}

/// <summary>
/// A finished season with its name, completion time and the cash gift for each division id.
/// </summary>
public class ActiveSeasonRecord
{
	public string id;
	public string name;
	public DateTime completedAt;
	public Dictionary<int, Cash> gifts;

	public ActiveSeasonRecord(string id, string name, DateTime completedAt, Dictionary<int, Cash> gifts)
	{
		this.id = id;
		this.gifts = gifts;
		this.name = name;
		this.completedAt = completedAt;
	}

	public static ActiveSeasonRecord Parse(JsonData jSeason)
	{
		var id = jSeason["id"] != null ? (string) jSeason["id"] : string.Empty;
		var name = jSeason["name"] != null ? (string) jSeason["name"] : string.Empty;
		// completedAt has no fallback, and this method has no try block, so a missing or badly
		// formed date makes the exception reach the caller. The parsed value is converted to local
		// time.
		var completedAt = TimeZone.CurrentTimeZone.ToLocalTime(DateTime.Parse((string) jSeason["completedAt"]));
		var gifts = new Dictionary<int, Cash>();
		if (jSeason["gifts"] != null)
		{
			foreach (JsonData rawGift in jSeason["gifts"].List)
			{
				// Entries without a divisionId are stored under division 0. When a division id
				// repeats, the error is logged and the later entry replaces the earlier one.
				var div = rawGift["divisionId"] != null ? (int) rawGift["divisionId"] : 0;
				var reward = Cash.Parse(rawGift["cash"]);

				if (!gifts.ContainsKey(div))
				{
					gifts.Add(div, reward);
				}
				else
				{
					Logger.Log(LogMode.Error, LoggerLogType.Settings, "dublication of divisions in season");
					gifts[div] = reward;
				}
			}
		}

		var record = new ActiveSeasonRecord(id, name, completedAt, gifts);
		return record;
	}
}

/// <summary>
/// A purchasable battle pack. bid is the numeric pack number used for art, effects and
/// localization, while id is the server string id.
/// </summary>
[Serializable]
public class BattlePack
{
	public Cash cost;
	public string id;
	public int bid;

	public int requiredCityLevel;
	public int requiredRating;

	public BattlePack()
	{
		cost = new Cash();
		id = string.Empty;
		// A bid of -1 marks a pack that has not been parsed.
		bid = -1;
	}

	public BattlePack(string id, int bid, Cash cost)
	{
		this.cost = cost;
		this.id = id;
		this.bid = bid;
	}

	/// <summary>
	/// Any bid above 1000 counts as premium.
	/// </summary>
	public bool IsPremium
	{
		get { return bid > 1000; }
	}
	
	public GameObject EffectGO
	{
		get
		{
			return ResourcesManager.GetBattlePackEffect(bid);
		}
	}

	public Sprite Image
	{
		get
		{
			// The remainder drops the thousands, so a premium pack shares the sprite of its base
			// pack. For example, bid 1003 uses sprite 3.
			return ResourcesManager.GetBattlePackSprite(bid % 1000);
		}
	}

	public string Name
	{
		get
		{
			// The localization key is the BATTLE_PACK_ key followed by the bid digits.
			return LocalizationProvider.GetString(StringKey.BATTLE_PACK_ + bid.ToString());
		}
	}

	public static BattlePack Parse(JsonData rawPack)
	{
		BattlePack pack = new BattlePack();
		try
		{
			if (rawPack["id"] != null)
			{
				pack.id = (string) rawPack["id"];
			}

			if (rawPack["bid"] != null)
			{
				pack.bid = (int)rawPack["bid"];
			}
			else
			{
				// Without a bid, the string id must be numeric. Otherwise int.Parse throws, the
				// catch logs it, and price and requirements are never read. The pack then keeps an
				// empty cost and a requiredCityLevel of 0, not the usual fallback of 1.
				pack.bid = int.Parse(pack.id);
			}
			if (rawPack["price"] != null)
			{
				pack.cost = Cash.Parse(rawPack["price"]);
			}

			pack.requiredRating = rawPack["requiredRating"] != null ? (int) rawPack["requiredRating"] : 0;
			pack.requiredCityLevel = rawPack["requiredCityLevel"] != null ? (int) rawPack["requiredCityLevel"] : 1;
		}
		catch (Exception ex)
		{
			Logger.Log(LogMode.Error, LoggerLogType.Parsing, ex);
		}

		return pack;
	}
}

/// <summary>
/// A shop pack of one of three kinds. Each static parser below uses a different constructor.
/// Diamond packs carry a Cash price, a reward value and a bonus. Money packs carry a cash reward, a
/// price in cents and store item ids. Gold packs carry only a vault refill value.
/// </summary>
[Serializable]
public class CashPack
{
	public Cash price;
	public int id;
	public int rewardValue;
	public Cash rewardCash;
	public int bonus;
	public PackType type;
	public int priceInCents;
	public string playemarkedId;
	public string itunesId;
	/// <summary>
	/// Display price text returned by Cost. The constructor that takes only id, type and value
	/// never sets it, so Cost is null for gold packs unless the setter is used.
	/// </summary>
	private string cost;

	public CashPack()
	{
		rewardValue = 0;
		price = new Cash();
		id = 0;
		bonus = 0;
		type = PackType.Any;
		cost = string.Empty;
	}

	public CashPack(int id, PackType type, int rewardValue, Cash price, int bonus)
	{
		this.rewardValue = rewardValue;
		this.price = price;
		this.id = id;
		this.bonus = bonus;
		this.type = type;

		// Diamond packs show their in-game price as text.
		cost = price.ToString();
	}

	public CashPack(int id, PackType type, int rewardValue)
	{
		this.rewardValue = rewardValue;
		this.id = id;
		this.type = type;
	}

	public CashPack(int id, PackType type, Cash rewardCash, int priceInCents, string playemarkedId, string itunesId)
	{
		this.rewardCash = rewardCash;
		this.id = id;
		this.playemarkedId = playemarkedId;
		this.itunesId = itunesId;
		this.type = type;
		this.priceInCents = priceInCents;
		// Money packs show real money. For example, 499 cents gives 4.99 followed by a dollar
		// sign, with number formatting from the current culture.
		cost = string.Format("{0}$", priceInCents / 100f);
	}

	public string Name
	{
		get
		{
			// The key joins the pack type name, the cash-pack key part and the id, for example
			// DIAMONDS, then that key part, then 2.
			return LocalizationProvider.GetString(type.ToString() + StringKey._CASH_PACK_ + id.ToString());
		}
	}

	/// <summary>
	/// Returns the Google Play id. Purchaser.InitializePackages uses it as the generic product id,
	/// and the store-specific ids are mapped under it.
	/// </summary>
	public string MarketId
	{
		get
		{
			return playemarkedId;
		}
	}

	public Sprite Image
	{
		get
		{
			return ResourcesManager.GetResourcesPackSprite("_" + type.ToString() + "_" + id.ToString());
		}
	}

	public string Cost
	{
		get
		{
			return cost;
		}

		set
		{
			cost = value;
		}
	}

	public static CashPack ParseDiamonds(JsonData jPack)
	{
		CashPack pack = null;
		PackType type = PackType.DIAMONDS;
		var id = jPack["id"] != null ? (int) jPack["id"] : 0;
		var value = jPack["value"] != null ? (int) jPack["value"] : 0;
		var price = Cash.Parse(jPack["price"]);
		var bonus = jPack["bonus"] != null ? (int) jPack["bonus"] : 0;

		pack = new CashPack(id, type, value, price, bonus);
		return pack;
	}

	public static CashPack ParseMoney(JsonData jPack)
	{
		CashPack pack = null;
		PackType type = PackType.MONEY;
		var id = jPack["id"] != null ? (int) jPack["id"] : 0;
		var value = Cash.Parse(jPack["value"]);
		var priceInCents = jPack["priceInCents"] != null ? (int) jPack["priceInCents"] : 0;
		var playemarkedId = jPack["playMarketItemId"] != null ? (string) jPack["playMarketItemId"] : string.Empty;
		var itunesID = jPack["itunesItemId"] != null ? (string) jPack["itunesItemId"] : string.Empty;

		pack = new CashPack(id, type, value, priceInCents, playemarkedId, itunesID);
		return pack;
	}

	public static CashPack ParseGold(JsonData jPack)
	{
		CashPack pack = null;
		PackType type = PackType.GOLD;
		var id = jPack["id"] != null ? (int) jPack["id"] : 0;
		var value = jPack["vaultRefill"] != null ? (int) jPack["vaultRefill"] : 0;

		pack = new CashPack(id, type, value);
		return pack;
	}
}

/// <summary>
/// Keeps a list of received store purchases that still need handling. Every add or remove rewrites
/// the whole list into PlayerPrefs under one fixed key.
/// </summary>
public class PurchasesSaver
{

	[Serializable]
	public class PurchaseData
	{
		public string packageName;
		public string productId;
		public string token;
		public string payload;

		public PurchaseData()
		{

		}

		public PurchaseData(string packageName, string productId, string token, string payload)
		{
			this.packageName = packageName;
			this.productId = productId;
			this.token = token;
			this.payload = payload;
		}

		public PurchaseData(JsonData jdata)
		{
			packageName = jdata["packageName"] != null ? (string) jdata["packageName"] : string.Empty;
			productId = jdata["productId"] != null ? (string) jdata["productId"] : string.Empty;
			token = jdata["token"] != null ? (string) jdata["token"] : string.Empty;
			payload = jdata["payload"] != null ? (string) jdata["payload"] : string.Empty;
		}

		public static PurchaseData Parse(JsonData jdata)
		{
			return new PurchaseData(jdata);
		}

		/// <summary>
		/// Unwraps three nested JSON layers from the Unity IAP receipt. The receipt's Payload
		/// string is parsed, its json string is parsed again, and the purchase fields are read from
		/// that. Any failure is logged and yields a PurchaseData with empty strings for the fields
		/// not yet read.
		/// </summary>
		public static PurchaseData Parse(UnityEngine.Purchasing.Product buyResult)
		{
			var packageName = string.Empty;
			var productId = string.Empty;
			var token = string.Empty;
			var payload = string.Empty;

			try
			{
				var encodedPayload = (string) JsonMapper.ToObject(buyResult.receipt)["Payload"];
				var jReceipt = JsonMapper.ToObject(encodedPayload);
				var encodedJsonData = (string) jReceipt["json"];
				var jData = JsonMapper.ToObject(encodedJsonData);

				packageName= jData["packageName"] != null ? (string) jData["packageName"] : packageName;
				productId = jData["productId"] != null ? (string) jData["productId"] : productId;
				token = jData["purchaseToken"] != null ? (string) jData["purchaseToken"] : token;
				payload = jData["developerPayload"] != null ? (string) jData["developerPayload"] : payload;
			}
			catch (Exception ex)
			{
				Logger.Log(LogMode.Error, LoggerLogType.Purcasing, ex.ToString());
			}

			return new PurchaseData(packageName, productId, token, payload);
		}
	}

	private const string PURCASEC_KEY = "!!@#purcases";

	private List<PurchaseData> savedPurchasesList = new List<PurchaseData>();
	
	public int PursacesInList
	{
		get
		{
			return savedPurchasesList.Count;
		}
	}

	/// <summary>
	/// Clears the list first, so a missing key or a stored string that fails to parse leaves it
	/// empty. The returned list is the saver's own instance, so callers who change it also change
	/// what Save writes.
	/// </summary>
	public List<PurchaseData> LoadPurcases()
	{
		savedPurchasesList.Clear();
		if (!PlayerPrefs.HasKey(PURCASEC_KEY))
		{
			return savedPurchasesList;
		}

		var str = PlayerPrefs.GetString(PURCASEC_KEY);

		try
		{
			savedPurchasesList = JsonMapper.ToObject<List<PurchaseData>>(str);
		}
		catch (Exception ex)
		{
			Logger.Log(LogMode.Error, LoggerLogType.Purcasing, ex.ToString());
		}

		return savedPurchasesList;
	}

	/// <summary>
	/// PurchaseData does not override Equals, so List.Remove matches only the same instance, such
	/// as one taken from LoadPurcases. The list is saved even when nothing was removed.
	/// </summary>
	public void PurcaseComplited(PurchaseData complitedData)
	{
		savedPurchasesList.Remove(complitedData);
		Save();
	}

	public void NewPurcaseReceived(PurchaseData complitedData)
	{
		savedPurchasesList.Add(complitedData);
		Save();
	}

	public void NewPurcaseReceived(UnityEngine.Purchasing.Product buyResult)
	{
		Debug.Log("add new purchase " + buyResult.definition.id);
		// Converts the store Product's receipt into PurchaseData before storing it.
		NewPurcaseReceived(PurchaseData.Parse(buyResult));
	}

	/// <summary>
	/// Encodes the whole list. On an error, it logs and leaves the previously stored string in
	/// PlayerPrefs.
	/// </summary>
	private void Save()
	{
		try
		{
			var jPursaces = JsonParser.Encode(savedPurchasesList);
			Debug.Log("saved purchases count = " + savedPurchasesList.Count);
			PlayerPrefs.SetString(PURCASEC_KEY, jPursaces.ToString());
		}
		catch (Exception ex)
		{
			Logger.Log(LogMode.Error, LoggerLogType.Purcasing, ex.ToString());
		}
	}
}


/// <summary>
/// Unity IAP store listener. It reports results through the three public callbacks, which are
/// null-checked before each call. The controller and extension provider are static, so every
/// Purchaser instance shares the first successful initialization.
/// </summary>
public class Purchaser : MonoBehaviour, UnityEngine.Purchasing.IStoreListener
{

	public Action<string> ErrorHappened;
	public Action<UnityEngine.Purchasing.Product> PurcaseCompleated;
	public Action<UnityEngine.Purchasing.Product[]> StroreControllerInited;


	private static UnityEngine.Purchasing.IStoreController m_StoreController;
	private static UnityEngine.Purchasing.IExtensionProvider m_StoreExtensionProvider;

	/// <summary>
	/// Does nothing once a controller exists. Each pack is registered as a consumable under its
	/// Google Play id, with its App Store and Google Play ids mapped to their stores. The
	/// dictionary keys are not used. Initialization completes asynchronously in OnInitialized or
	/// OnInitializeFailed.
	/// </summary>
	public void InitializePackages(Dictionary<int, CashPack> itemsToInitialize)
	{
		if (m_StoreController != null)
		{
			Debug.LogError("m_StoreController != null");
			return;
		}

		if (IsInitialized())
		{
			return;
		}

		var builder = UnityEngine.Purchasing.ConfigurationBuilder.Instance(UnityEngine.Purchasing.StandardPurchasingModule.Instance());

		foreach (var packPair in itemsToInitialize)
		{
			builder.AddProduct(packPair.Value.MarketId, UnityEngine.Purchasing.ProductType.Consumable, new UnityEngine.Purchasing.IDs{
				{packPair.Value.itunesId, UnityEngine.Purchasing.AppleAppStore.Name},
				{packPair.Value.playemarkedId, UnityEngine.Purchasing.GooglePlay.Name},
				});
		}

		UnityEngine.Purchasing.UnityPurchasing.Initialize(this, builder);
	}

	private bool IsInitialized()
	{
		return m_StoreController != null && m_StoreExtensionProvider != null;
	}

	public void ProcessBuyPack(string consumableId, string payload)
	{
		BuyProductID(consumableId, payload);
	}

	/// <summary>
	/// Every failure path, including exceptions, is logged and passed to ErrorHappened as text, so
	/// no exception leaves this method. A successful start only begins the purchase, and its result
	/// arrives later in ProcessPurchase or OnPurchaseFailed.
	/// </summary>
	void BuyProductID(string productId, string payload)
	{
		try
		{
			if (IsInitialized())
			{
				UnityEngine.Purchasing.Product product = m_StoreController.products.WithID(productId);

				if (product != null && product.availableToPurchase)
				{
					Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
					m_StoreController.InitiatePurchase(product, payload);
				}
				else
				{
					Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
					if (ErrorHappened != null)
					{
						ErrorHappened("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
					}
				}
			}
			else
			{
				Debug.Log("BuyProductID FAIL. Not initialized.");
				if (ErrorHappened != null)
				{
					ErrorHappened("BuyProductID FAIL. Not initialized.");
				}
			}
		}
		catch (Exception ex)
		{
			Debug.Log("BuyProductID: FAIL. Exception during purchase. " + ex);
			if (ErrorHappened != null)
			{
				ErrorHappened("BuyProductID: FAIL. Exception during purchase. " + ex);
			}
		}
	}

	public void RestorePurchases()
	{
		if (!IsInitialized())
		{
			if (ErrorHappened != null)
			{
				ErrorHappened("RestorePurchases FAIL. Not initialized.");
			}

			return;
		}

		// Restoring is attempted only on iOS and macOS players through the Apple extension. All
		// other platforms report an error.
		if (Application.platform == RuntimePlatform.IPhonePlayer ||
			Application.platform == RuntimePlatform.OSXPlayer)
		{
			Debug.Log("RestorePurchases started ...");

			var apple = m_StoreExtensionProvider.GetExtension<UnityEngine.Purchasing.IAppleExtensions>();

			apple.RestoreTransactions((result) =>
			{
				Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
			});
		}
		else
		{
			Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);

			if (ErrorHappened != null)
			{
				ErrorHappened("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
			}
		}
	}

	public void OnInitialized(UnityEngine.Purchasing.IStoreController controller, UnityEngine.Purchasing.IExtensionProvider extensions)
	{
		Debug.Log("OnInitialized: PASS");

		// Fills the static fields that IsInitialized checks, then passes every product the store
		// knows to StroreControllerInited.
		m_StoreController = controller;
		m_StoreExtensionProvider = extensions;

		if (StroreControllerInited != null)
		{
			StroreControllerInited(m_StoreController.products.all);
		}
	}


	public void OnInitializeFailed(UnityEngine.Purchasing.InitializationFailureReason error)
	{
		Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
		if (ErrorHappened != null)
		{
			ErrorHappened("OnInitializeFailed InitializationFailureReason:" + error);
		}
	}


	/// <summary>
	/// Returns Complete right after calling the callback, even when no callback is set. Unity IAP
	/// then treats the purchase as finished and does not deliver it again, so the handler has to
	/// record the purchase itself, for example through PurchasesSaver.
	/// </summary>
	public UnityEngine.Purchasing.PurchaseProcessingResult ProcessPurchase(UnityEngine.Purchasing.PurchaseEventArgs args)
	{
		Debug.LogWarning("PurcaseCompleated " + args.purchasedProduct.definition.storeSpecificId);
		if (PurcaseCompleated != null)
		{
			PurcaseCompleated(args.purchasedProduct);
		}
		else
		{
			Debug.LogError("PurcaseCompleated != null");
		}

		return UnityEngine.Purchasing.PurchaseProcessingResult.Complete;
	}

	public void OnPurchaseFailed(UnityEngine.Purchasing.Product product, UnityEngine.Purchasing.PurchaseFailureReason failureReason)
	{
		// A user cancel is only logged as a warning and does not reach ErrorHappened.
		if (failureReason == UnityEngine.Purchasing.PurchaseFailureReason.UserCancelled)
		{
			Logger.Log(LogMode.Warning, LoggerLogType.Purcasing, "Popup closed by user");
			return;
		}

		Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));

		if (ErrorHappened != null)
		{
			ErrorHappened(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
		}
	}
}

/// <summary>
/// An inbox entry for a completed real-money purchase, read from a server record.
/// </summary>
public class PurchaseRecord : IInboxItem
{
	public string accountId;
	public string playerName;
	public string paymentSystem;
	public string productId;
	public int id;
	public string receivedResource;
	public string amount;
	public DateTime date;

	private PurchaseRecord()
	{

	}

	public InboxItem.InboxItemType Type
	{
		get { return InboxItem.InboxItemType.Purchase; }
	}

	public string DateCreated
	{
		// Shows the age of the purchase, now minus its date, as a short span string.
		get { return TimeUtil.StringTimeFromTimeSpanShort(TimeUtil.Now - date); }
	}

	public static PurchaseRecord Parse(JsonData jrecord)
	{
		var record = new PurchaseRecord();

		record.accountId = jrecord["accountId"] != null ? (string) jrecord["accountId"] : string.Empty;
		record.playerName = jrecord["playerName"] != null ? (string) jrecord["playerName"] : string.Empty;
		record.paymentSystem = jrecord["paymentSystem"] != null ? (string) jrecord["paymentSystem"] : string.Empty;
		record.productId = jrecord["productId"] != null ? (string) jrecord["productId"] : string.Empty;
		// A productId that is not numeric leaves id at 0, which is then looked up in the money
		// pack settings.
		int.TryParse(record.productId, out record.id);
		record.receivedResource = jrecord["receivedResource"] != null ? (string) jrecord["receivedResource"] : string.Empty;
		record.amount = jrecord["amount"] != null ? (string) jrecord["amount"] : string.Empty;
		// A missing date falls back to now, so DateCreated shows the entry as brand new.
		record.date = jrecord["date"] != null ? TimeZone.CurrentTimeZone.ToLocalTime(DateTime.Parse((string) jrecord["date"])) : TimeUtil.Now;

		return record;
	}
	
	public string GetCaption()
	{
		return LocalizationProvider.GetString(StringKey.INBOX_PURCHASE_COMPLETED_TITLE);
	}

	public string GetDescription()
	{
		// The description exists only when the money pack with this id is in settings. Otherwise
		// it is an empty string.
		if (SettingsProvider.Instance.MoneyPacksSettings.ContainsKey(id))
		{
			var pack = SettingsProvider.Instance.MoneyPacksSettings[id];

			return LocalizationProvider.GetString(StringKey.INBOX_PURCHASE_COMPLETED_DESCRIPTION, pack.Name, amount, receivedResource);
		}
		return string.Empty;
	}

	public string GetDescriptionShort()
	{
		var str = GetDescription();
		// Longer text is cut to 97 characters plus three dots, so the result is exactly 100
		// characters.
		if (str.Length > 100)
		{
			return str.Substring(0, 97) + "...";
		}

		return str;
	}
}

/// <summary>
/// The cash reward for one division. A missing divisionId becomes 0.
/// </summary>
[Serializable]
public class SeasonRecord
{
	public int divisionId;
	public Cash reward;

	public SeasonRecord(int divisionId, Cash reward)
	{
		this.divisionId = divisionId;
		this.reward = reward;
	}

	public static SeasonRecord Parse(JsonData jSeason)
	{
		var divID = jSeason["divisionId"] != null ? (int) jSeason["divisionId"] : 0;
		var reward = Cash.Parse(jSeason["cash"]);

		var record = new SeasonRecord(divID, reward);
		return record;
	}
}
