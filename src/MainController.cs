/*
 * Acts as the app-wide coordinator. On Awake it publishes itself through the static Instance,
 * loads settings and subscribes to account and connection events, and on Start it logs in and
 * hands money-pack settings to the Purchaser. Each login wires the store callbacks and registers
 * handlers for server messages that can arrive at any time. When no fight is running, that login
 * also replays fight logs, resumes saved purchases and shows season results. Store purchases are
 * saved first and then confirmed with the server one at a time, RequestErrorHappened turns server
 * error codes into recovery steps, and Dispose undoes the subscriptions.
 */
using System;
using System.Text;
using Facebook.Unity;
using Profile;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using BattlePacks;

public class MainController : MonoBehaviour, IDisposable
{
	/// <summary>
	/// Not assigned in this class, yet Start and OnUserLogin dereference it, so it must be set
	/// before Start runs.
	/// </summary>
	public Purchaser Purchaser;
	/// <summary>
	/// Holds store purchases that the server has not yet confirmed; PurcaseCompleated adds to it
	/// and CheckUnprocessedPursaces removes entries.
	/// </summary>
	public PurchasesSaver PurcaseSaver = new PurchasesSaver ();

	/// <summary>
	/// Set in Awake; several methods go through Instance rather than this, so they reach whichever
	/// controller woke last.
	/// </summary>
	public static MainController Instance;

	/// <summary>
	/// Changed only by the ConnectionManager events: true in OnConnected, false in
	/// OnConnectionLost, and false until the first connection.
	/// </summary>
	public bool Connected;  

	/// <summary>
	/// Raised with the product id once the server accepts a saved purchase.
	/// </summary>
	public Action<string> PurcaseProcessed;

	/// <summary>
	/// Unity runs Awake before Start, so settings are loaded before Start passes MoneyPacksSettings
	/// to the Purchaser.
	/// </summary>
	void Awake() {
		Instance = this;
		SettingsProvider.Instance.LoadSettings ();

		Account.Instance.AccountLogedIn += OnUserLogin;
		Account.Instance.AccountUpdated += OnAccountDataUpdated;

		ConnectionManager.Instance.ConnectionLost += OnConnectionLost;
		ConnectionManager.Instance.Connected += OnConnected;
	}

	/// <summary>
	/// Handler for account data pushed by the server; it replaces Account.Info before asking City
	/// to reload buildings, so the reload sees the new account.
	/// </summary>
	void AccountReceivedAsync(string message){
		Account.Instance.Info = AccountResponce.GetData (message);
		City.Instance.LoadBuildings ();
	}

	/// <summary>
	/// Only the Key part of the parsed city response is applied.
	/// </summary>
	private void CityReceivedAsync(string message){
		var data = CityResponce.GetData (message);
		City.Instance.ApplyBuildings (data.Key);
	}

	/// <summary>
	/// A message that BaseMessage.Parse returns as null is only logged and otherwise dropped.
	/// </summary>
	void MessageReceivedAsync(string message){
		var data = BaseMessage.Parse(message);
		if (data != null) {
			data.OnReceived ();
		} else {
			UnityEngine.Debug.Log ("base message is null");
		}
	}

	/// <summary>
	/// Login begins the flow that OnUserLogin continues through the AccountLogedIn event; screen
	/// sleep is also turned off for the app.
	/// </summary>
	void Start() {
		Account.Instance.Login ();
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		Purchaser.InitializePackages(SettingsProvider.Instance.MoneyPacksSettings);
	}

	/// <summary>
	/// Called from OnUserLogin; UnRegisterAsynkResponce removes the same three code and handler
	/// pairs.
	/// </summary>
	public void RegisterAsynkResponce(){
		ConnectionManager.Instance.RegisterAnytimeResponce (ServerRequestsCodes.GetCurrentAccount, AccountReceivedAsync);
		ConnectionManager.Instance.RegisterAnytimeResponce (ServerRequestsCodes.GetCurrentCity, CityReceivedAsync);
		ConnectionManager.Instance.RegisterAnytimeResponce (ServerRequestsCodes.AsyncChatMessage, MessageReceivedAsync);
	}

	public void UnRegisterAsynkResponce(){
		ConnectionManager.Instance.UnRegisterAnytimeResponce (ServerRequestsCodes.GetCurrentAccount, AccountReceivedAsync);
		ConnectionManager.Instance.UnRegisterAnytimeResponce (ServerRequestsCodes.GetCurrentCity, CityReceivedAsync);
		ConnectionManager.Instance.UnRegisterAnytimeResponce (ServerRequestsCodes.AsyncChatMessage, MessageReceivedAsync);
	}

	/// <summary>
	/// The Purchaser handlers are detached through Instance, so they come off the Purchaser of
	/// whichever controller Instance holds.
	/// </summary>
	public void Dispose() {
		Account.Instance.AccountLogedIn -= OnUserLogin;
		Account.Instance.AccountUpdated -= OnAccountDataUpdated;
		ConnectionManager.Instance.ConnectionLost -= OnConnectionLost;
		ConnectionManager.Instance.Connected -= OnConnected;


		Instance.Purchaser.StroreControllerInited -= StoreControllerInited;
		Instance.Purchaser.PurcaseCompleated -= PurcaseCompleated;

		UnRegisterAsynkResponce();
	}

	void OnUserLogin() {
		// A settings version of 0 triggers a reload from the login handler.
		if (SettingsProvider.Instance.SettingsVersion == 0) {
			SettingsProvider.Instance.ReloadSettings ();
		}
		// Removing each handler before adding it keeps a single subscription, because this handler
		// can run on every login.
		Instance.Purchaser.StroreControllerInited -= StoreControllerInited;
		Instance.Purchaser.StroreControllerInited += StoreControllerInited;
		Instance.Purchaser.PurcaseCompleated -= PurcaseCompleated;
		Instance.Purchaser.PurcaseCompleated += PurcaseCompleated;

		RegisterAsynkResponce();


		// The remaining steps run only when the account has no fight id; with a fight id,
		// OnAccountDataUpdated handles the reconnect instead.
		if (String.IsNullOrEmpty(Account.Instance.FightId)) {
			ScreenController.Instance.GetPanel<HUDPanel> ().ResetRaidedCount ();
			FightLogProvider.Instance.ProvideLogs (delegate(List<FightLog> logs) {
				foreach (FightLog log in logs) {
					// Logs older than SignInTime are skipped. Each newer arena log opens its own
					// popup, so two such logs open two popups, and each newer raid log marks the
					// HUD.
					if (log.FitghTime < Account.Instance.SignInTime)
						continue;
					
					if (log.logType == FightLogType.Arena) {
						ShowConfirmPopup (LocalizationProvider.GetString(StringKey.BATTLE_END_WHILE_BEEN_AWAY_TITLE),
							LocalizationProvider.GetString(StringKey.BATTLE_END_WHILE_BEEN_AWAY_DESCRIPTION));
					}
					if (log.logType == FightLogType.Raid) {
						ScreenController.Instance.GetPanel<HUDPanel> ().PlayerBeenRaided();
					}
				}
			});
			CheckUnprocessedPursaces ();

			JackpotProvider.Instance.Init ();

			// Only the last season reward counts: with 3 rewards it reads index 2, and it shows
			// the panel only if that reward was applied after lastAction.
			int rCount = Account.Instance.Info.seasonRewards.Count;
			if (rCount > 0) {
				SeasonReward lastReward = Account.Instance.Info.seasonRewards [rCount - 1];
				if (lastReward.ApplyedAt > Account.Instance.Info.lastAction) {
					UnityEngine.Debug.Log ("show season result panel");
					ScreenController.Instance.Show<SeasonResultPanel> (shouldNewScreen: true)
						.Init (Account.Instance.Name, lastReward);
				}			
			}

			// ContainsKey guards the indexer against a pack id missing from settings; an equipped
			// premium pack is removed, and errors from that request go to RequestErrorHappened.
			if (SettingsProvider.Instance.BattlePacksSettings.ContainsKey(Account.Instance.Info.equippedBattlepack) &&
				SettingsProvider.Instance.BattlePacksSettings [Account.Instance.Info.equippedBattlepack].IsPremium) {
				BusinessManagement.RemoveBattlepack (null, Instance.RequestErrorHappened);
			}
		}


	}

	/// <summary>
	/// Sends only the first saved purchase to the server; the next one is started from the success
	/// callback, so three saved purchases become three chained requests that stop when the list is
	/// empty.
	/// </summary>
	public void CheckUnprocessedPursaces () {
		var purces = PurcaseSaver.LoadPurcases ();
		if (purces.Count > 0) {
			var procesablePursace = purces[0];
			if (String.IsNullOrEmpty(procesablePursace.packageName) || 
				String.IsNullOrEmpty(procesablePursace.productId) ||
				String.IsNullOrEmpty(procesablePursace.token) ) {
				// A purchase with no package name, product id or token is dropped from the saved list before returning,
				// so it cannot block the purchases queued behind it on later checks.
				PurcaseSaver.PurcaseComplited(procesablePursace);
				ShowConfirmPopup ("!!!", "bad purcase");
				return;
				
			}

 			BusinessManagement.BuyMoneyWithMarketResponce(procesablePursace, (purcaseIsOK) => {
				// A false market result leaves the purchase saved, so it is tried again on the
				// next check.
				if (!purcaseIsOK) {
					Instance.ShowConfirmPopup ("!!!", "bad responce from market");
					return;
				}

				PurcaseSaver.PurcaseComplited(procesablePursace);
				if (PurcaseProcessed != null) {
					PurcaseProcessed(procesablePursace.productId);
				}

				// Recursion continues the chain only while saved purchases remain.
				if (PurcaseSaver.PursacesInList > 0) {
					CheckUnprocessedPursaces();
				}

			}, (error) => {
				// A timeout keeps the purchase saved for a later retry, while any other error
				// discards it; both cases show the payment-failed popup.
				if (error.MessageCodeCasted != ServerRequestsCodes.ConnectionTimeout) {
					PurcaseSaver.PurcaseComplited(procesablePursace);
				}
				Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.PAYMENT_FAILED_HEADER), 
					LocalizationProvider.GetString(StringKey.PAYMENT_FAILED_DESCRIPTION));
			});
		}
	}

	/// <summary>
	/// If the account has a fight id, the client reconnects to that battle. Without one, a
	/// still-present local fight means the battle ended while the player was away, and it is closed
	/// unless a PetReceivedPanel is open.
	/// </summary>
	void OnAccountDataUpdated() {
		Logger.Log (LogMode.Normal, LoggerLogType.Account, "OnAccountDataUpdated");
		if (!String.IsNullOrEmpty (Account.Instance.FightId)) {
			BattleController.Instance.StartRecconect (Account.Instance.FightId, Account.Instance.Info.battleType);
		} else if (BattleController.Instance.fight != null) {
			if (!ScreenController.Instance.HasPanel<PetReceivedPanel>()) {
				BattleController.Instance.CompleteBattle(false);
				ShowConfirmPopup (LocalizationProvider.GetString(StringKey.BATTLE_END_WHILE_BEEN_AWAY_TITLE),
					LocalizationProvider.GetString(StringKey.BATTLE_END_WHILE_BEEN_AWAY_DESCRIPTION));
			}

		}
	}

	void OnConnectionLost() {
		Connected = false;
		Logger.Log (LogMode.Normal, LoggerLogType.Network, "connectionLost");
	}

	/// <summary>
	/// Account.onConnected is a one-shot callback cleared after it runs; without one, reconnecting
	/// performs a full Login.
	/// </summary>
	void OnConnected() {
		Connected = true;
		Logger.Log (LogMode.Normal, LoggerLogType.Network, "on connected");
		InformPopup.ClosePopup ();
		

		if (Account.Instance.onConnected != null) {
			Account.Instance.onConnected ();
			Account.Instance.onConnected = null;
		} else {
			Account.Instance.Login();
		}
	}

	/// <summary>
	/// Hides the HUD background for every code, then picks a recovery path by ErrorCode. Of these
	/// paths, only ServerFail and CanNotProcessMessageInStateActive call ProcessNext.
	/// </summary>
	public void RequestErrorHappened(RawResponce errorResponce) {

		ScreenController.Instance.GetPanel<HUDPanel> ().ShowBackground = false;
		switch (errorResponce.ErrorCode) {
		case ServerErrorCodes.FightHasEndedOrDidNotExist:
			BattleController.Instance.CompleteBattle (false);
			ScreenController.Instance.CloseAll ();

			ShowConfirmPopup (LocalizationProvider.GetString (StringKey.BATTLE_END_WHILE_BEEN_AWAY_TITLE),
				LocalizationProvider.GetString (StringKey.BATTLE_END_WHILE_BEEN_AWAY_DESCRIPTION));
			Logger.Log (LogMode.Error, LoggerLogType.Network, "FightHasEndedOrDidNotExist");
			break;
		
		// The error popup below opens at once, before GiveUp answers; a second popup follows when
		// the give-up succeeds, and GiveUp's own errors come back here.
		case ServerErrorCodes.CanNotProcessMessageInStateInFight:
			BattleManagement.GiveUp(() => {
				BattleController.Instance.CompleteBattle (false);
				ScreenController.Instance.CloseAll ();

				ShowConfirmPopup (LocalizationProvider.GetString (StringKey.BATTLE_END_WHILE_BEEN_AWAY_TITLE),
					LocalizationProvider.GetString (StringKey.BATTLE_END_WHILE_BEEN_AWAY_DESCRIPTION));
			}, RequestErrorHappened);
			ShowConfirmPopup ("error", "you've tried to do village call in fight. blocked " + errorResponce.Message);
			Logger.Log (LogMode.Error, LoggerLogType.Network, "CanNotProcessMessageInStateInFight");
			break;
		case ServerErrorCodes.CanNotProcessMessageInStateOnArena:
			BattleManagement.LeaveArena(() => {
				ScreenController.Instance.CloseAll();
				ShowConfirmPopup ("error", "you been searching oponents in arena, stop searching");
			}, RequestErrorHappened);
			Logger.Log (LogMode.Error, LoggerLogType.Network,  "CanNotProcessMessageInStateOnArena");
			break;
		case ServerErrorCodes.CanNotProcessMessageInStateActive:
			BattleController.Instance.CompleteBattle(showPopup: false);
			ConnectionManager.Instance.ProcessNext();
			ScreenController.Instance.CloseAll();
			ShowConfirmPopup ("error", "fight server request been called in village state");
			Logger.Log (LogMode.Error, LoggerLogType.Network,"CanNotProcessMessageInStateActive");
			break;
		case ServerErrorCodes.ServerFail:
			ConnectionManager.Instance.ProcessNext();
			ServerTCPLogger.SendDataToServer ("ServerErrorCodes.ServerFail", errorResponce.Message, Logger.LogInStr, errorResponce.ErrorCode);
			MyGAWrapper.NewErrorEvent (errorResponce.Message + Logger.LogInStr);
			// The description is cut to at most 150 characters, so a 400-character error shows its
			// first 150 and a 90-character one shows whole.
			ShowConfirmPopup (errorResponce.Message, errorResponce.ErrorAsString.Substring (0, Math.Min (150, errorResponce.ErrorAsString.Length)));
			Logger.Log (LogMode.Error, LoggerLogType.Network, "server fail");
			break;
		// Maintenance, Ban and DisconnectedByserver each stop the connection and open
		// BlockLoginPanel as a new screen; only DisconnectedByserver also logs out of the profile
		// first.
		case ServerErrorCodes.Maintenance:
			ConnectionManager.Instance.StopConnection ();
			ScreenController.Instance.CloseAll();
			ScreenController.Instance.Show<BlockLoginPanel>(shouldNewScreen: true).Init(AccountError.ErrorType.Maintenance);
			break;
		case ServerErrorCodes.Ban:
			ConnectionManager.Instance.StopConnection();
			ScreenController.Instance.CloseAll();
			// Checked after CloseAll: needToClose is false only when the top screen is a
			// StartPopup, and true otherwise, including when there is no top screen.
			bool needToClose = ScreenController.Instance.GetTop() as StartPopup != null ? false : true;
			ScreenController.Instance.Show<BlockLoginPanel>(shouldNewScreen: true).Init (AccountError.ErrorType.Ban, needToClose);
			break;
		case ServerErrorCodes.DisconnectedByserver:
			ProfileManager.Logout();
			ConnectionManager.Instance.StopConnection();
			ScreenController.Instance.CloseAll();
			ScreenController.Instance.Show<BlockLoginPanel>(shouldNewScreen: true).Init (AccountError.ErrorType.DisconnectedByserver);
			break;
		case ServerErrorCodes.PlayerAlreadyBeingRaided:
			{
				AccountError.Error error = AccountError.GetCustomError(AccountError.ErrorType.Raided);
				ShowConfirmPopup(error.header, error.body);
			}
			break;


		// Unlisted codes are only reported to the server log and the local log, with no popup.
		default:
			ServerTCPLogger.SendDataToServer ("ServerErrorCodes.ServerFail", errorResponce.Message, Logger.LogInStr, errorResponce.ErrorCode);
			Logger.Log (LogMode.Error, LoggerLogType.Network, "not expected error code " + errorResponce.ErrorCode);
			break;
		}
			
	}

	public void AnyTimemessageReceived(string message) {
		ShowConfirmPopup ("!!!", message);
	}

	/// <summary>
	/// The stored stamp decides whether the popup opens. A missing key shows it at once, while an
	/// empty value or "rated" never shows it.
	/// </summary>
	public void ShowRateUsPopupIfNeeded() {
		if (!PlayerPrefs.HasKey ("#@RateUsPopup")) {
			ScreenController.Instance.Show<RateUsPopup> (shouldNewScreen: false);
			return;
		}
		string rateUsStamp = PlayerPrefs.GetString ("#@RateUsPopup", string.Empty);
		if (string.IsNullOrEmpty (rateUsStamp)) {
			return;
		}
		if (rateUsStamp.Equals ("rated")) {
			return;
		}
		// Any other stamp is read as a date; the popup is shown once that date has passed.
		DateTime rateUsTime = DateTime.Parse(rateUsStamp);
		if (rateUsTime <= DateTime.Now) {
			ScreenController.Instance.Show<RateUsPopup>(shouldNewScreen: false);
		}
	}

	/// <summary>
	/// Opens a confirm panel with no actions added here; asNew is forwarded to Show.
	/// </summary>
	public BasePanel ShowConfirmPopup(string title, string description, bool asNew = false) {
		ConfirmPopupPanel panel = ScreenController.Instance.Show<ConfirmPopupPanel> (asNew);
		panel.Init (title, description);
		return panel;
	}

	/// <summary>
	/// Uses fixed "Ok" and "Cancel" captions and the default Show, with no asNew option.
	/// </summary>
	public BasePanel ShowConfirmPopup(string title, string description, Action onOk, Action onCancel = null) {
		ConfirmPopupPanel panel = ScreenController.Instance.Show<ConfirmPopupPanel> ();
		panel.Init (title, description);
		panel.AddOkAction (onOk, "Ok");
		panel.AddCancelAction (onCancel, "Cancel");
		return panel;
	}

	public BasePanel ShowConfirmPopup(string title, string description, Action onOk, string okCaption, Action onCancel = null, string cancelCaption = "Cancel", bool asNew = false) {
		ConfirmPopupPanel panel = ScreenController.Instance.Show<ConfirmPopupPanel> (asNew);
		panel.Init (title, description);
		panel.AddOkAction (onOk, okCaption);
		panel.AddCancelAction (onCancel, cancelCaption);
		return panel;
	}

	public BasePanel ShowGametesterPopup(string title, string description, string descriptionSecond, string pin, Action onOk, string okCaption, Action onCancel, string cancelCaption, bool asNew = false) {
		GametesterConfirmPopupPanel panel = ScreenController.Instance.Show<GametesterConfirmPopupPanel> (asNew);
		panel.Init (title, description, descriptionSecond, pin);
		panel.AddOkAction (onOk, okCaption);
		panel.AddCancelAction (onCancel, cancelCaption);

		return panel;
	}

	/// <summary>
	/// When the gold needed exceeds maxGold, the popup offers work on the base building stored
	/// under key 7: speed-up if it is unfinished, otherwise an upgrade. In every other case it
	/// shows the shortfall, moneyNeeded minus Account.Cash, and opens the cash shop, running
	/// callback when the shop closes.
	/// </summary>
	public BasePanel ShowPopupToOpenCashShop(Cash moneyNeeded, Callbacks.EmptyCallback callback = null)
	{
		if (moneyNeeded.Gold > Account.Instance.Info.maxGold) {
			return Instance.ShowConfirmPopup (
				LocalizationProvider.GetString (StringKey.INCREASE_VAULT_POPUP_CAPTION),
				LocalizationProvider.GetString (StringKey.INCREASE_VAULT_POPUP_DESCRIPTION),
				() => {
				if (City.Instance.BaseBuildings.ContainsKey (7)) {
					if (!City.Instance.BaseBuildings [7].IsCompleted) {
						City.Instance.Spots [City.Instance.BaseBuildings [7].spotId].BaseBuilding.SpeedUp ();
					} else {
						City.Instance.Spots [City.Instance.BaseBuildings [7].spotId].BaseBuilding.Upgrade ();
					}
				}
			},
				() => {
			});
					
		}
		return ShowConfirmPopup (
			LocalizationProvider.GetString (StringKey.NOT_ENOUGHT_RESOURCES_POPUP_CAPTION),
			String.Format (LocalizationProvider.GetString (StringKey.NOT_ENOUGHT_RESOURCES_POPUP_DESCRIPTION),
                (moneyNeeded - Account.Instance.Cash).ToString()),
				() => {
			CashShopPanel panel = ScreenController.Instance.Show<CashShopPanel> (shouldNewScreen: true);
			panel.Init (moneyNeeded.GetPackType ());
			panel.AddCloseActions (() => {
				if (callback != null) {
					callback ();
				}
			});

		},
				"Buy in shop",
	            () => {
		},
				"Cancel");
	}

	/// <summary>
	/// Cancel is added before Ok here, unlike the confirm popups.
	/// </summary>
	public BasePanel ShowInputPopup(string title, string description, Action<string> onOk, string okCaption, Action onCancel, string cancelCaption, bool validation = false, string underText = "") {
		InputPopupPanel panel = ScreenController.Instance.Show<InputPopupPanel> ();
		panel.Init (title, description, validation, underText);
		panel.AddCancelAction (onCancel, cancelCaption);
		panel.AddOkAction (onOk, okCaption);
		return panel;
	}

	public BasePanel ShowInputNamePopup(string title, string description, string infoText, Action<string> onOk, string okCaption, Action onCancel, string cancelCaption, bool validation = false) {
		NamePopupPanel panel = ScreenController.Instance.Show<NamePopupPanel> ();
		panel.Init (title, description, infoText);
		panel.AddCancelAction (onCancel, cancelCaption);
		panel.AddOkAction (onOk, okCaption);
		return panel;
	}

	public BasePanel ShowRequirementsPopup(string title, List<Requirement> requirements) {
		RequirementsPanel panel = ScreenController.Instance.Show<RequirementsPanel> ();
		panel.Init (requirements);
		return panel;
	}

	/// <summary>
	/// Looks up the CashPack whose MarketId equals the product's definition id and sends analytics
	/// only when one is found.
	/// </summary>
	public void PurcaseCompleated(Product buyResult) {
		UnityEngine.Debug.Log ("id " + buyResult.definition.id + "buyed");

		CashPack packSettings = null;
		foreach (KeyValuePair<int, CashPack> pair in SettingsProvider.Instance.MoneyPacksSettings) {
			if (pair.Value.MarketId.Equals(buyResult.definition.id)) {
				packSettings = pair.Value;
				break;
			}
		}

		if (packSettings != null) {
			GoogleAnalyticsV3.instance.LogEvent("PurcaseCompleated", "buy playmarket",  buyResult.definition.storeSpecificId, packSettings.priceInCents);
			GoogleAnalyticsV3.instance.LogTransaction(buyResult.transactionID, 
				buyResult.definition.storeSpecificId, packSettings.priceInCents, 
				(double)buyResult.metadata.localizedPrice, 0.0, buyResult.metadata.localizedPriceString);

			// The business event gets PurchasesDone before the increment below, so the first
			// purchase reports 0.
			MyGAWrapper.NewBusinessEvent (packSettings.MarketId, packSettings.priceInCents, "USD", Profile.ProfileManager.PurchasesDone);

		} else {
			UnityEngine.Debug.LogError ("no buyresult in settings");
		}
		// The count rises whether or not the pack was found in settings.
		Profile.ProfileManager.PurchasesDone++;

		
		// Saving the purchase before the server check keeps it in the list if the check fails or
		// the app stops.
		Instance.PurcaseSaver.NewPurcaseReceived (buyResult);
		Instance.CheckUnprocessedPursaces ();
	}

	/// <summary>
	/// Copies each store's localized price into Cost for every pack whose MarketId matches the
	/// storeSpecificId, then saves settings once after all products.
	/// </summary>
	void StoreControllerInited(Product[] products) {
		UnityEngine.Debug.Log ("market prices receivred");
		foreach (var product in products) {
			foreach (KeyValuePair<int, CashPack> pair in SettingsProvider.Instance.MoneyPacksSettings) {
				if (pair.Value.MarketId.Equals(product.definition.storeSpecificId)) {
					UnityEngine.Debug.Log (pair.Value.MarketId + " price updated " + product.metadata.localizedPriceString);
					pair.Value.Cost = product.metadata.localizedPriceString;
				}
			}
		}
		SettingsProvider.Instance.Save ();
	}
}
