/*
 * Drives the startup loading screen. Awake preloads UI prefabs, fetches the server connection list
 * over HTTP, checks that this client version is supported and hands the "prod" entry to
 * ConnectionSettings. Localization then loads, and its callback starts an async load of the Main
 * scene that is held back from activation until its progress reaches 0.9. At that point a
 * fullscreen video plays and the scene is allowed to activate. Panel progress climbs 0.1, 0.3,
 * 0.5, then toward 1, and failures go to the panel's update-request or connection-error screens.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using LitJson;
using UnityEngine;

public class Loader : MonoBehaviour
{
	[SerializeField]
	private LoadingPanel loadingPanel;

	[SerializeField]
	private Sprite lastSprite;

	private AsyncOperation loader;

	private void Awake()
	{
		PreloadUIPrefabs();
		loadingPanel.SetProgress(0.1f);
		LoadServerConnections();
		Application.targetFrameRate = 30;
	}

	private bool IsIPv4(string ipAddress)
	{
		IPAddress iPAddress = IPAddress.Parse(ipAddress);
		return iPAddress.AddressFamily == AddressFamily.InterNetwork;
	}

	private void LoadServerConnections()
	{
		loadingPanel.LoadingInfo.text = "Checking servers...";
		Logger.Log(LogMode.Normal, LoggerLogType.Network, string.Format("IP Address = {0} | IsIPv4 = {1}", Network.player.ipAddress, IsIPv4(Network.player.ipAddress)));
		LoadConnectionJson(this, delegate(Dictionary<string, ConnectionRecord> listOfConnectionParsed)
		{
			loadingPanel.SetProgress(0.3f);
			// The parsed list must contain a "prod" key, because the Dictionary indexer throws
			// otherwise and LoadLocalization is not reached.
			ConnectionSettings.ProcessConnectionSettings(listOfConnectionParsed["prod"], "prod");
			LoadLocalization();
		}, delegate
		{
			loadingPanel.ShowUpdateRequest();
		}, delegate
		{
			loadingPanel.ShowConnectionError();
		});
	}

	/// <summary>
	/// Runs the fetch as a coroutine on the given MonoBehaviour. At most one of the three callbacks
	/// fires, and each fires only if it is non-null.
	/// </summary>
	public static void LoadConnectionJson(MonoBehaviour mono, Callbacks.ConnectionListCallback connectionListCallback, Callbacks.EmptyCallback updateNeeded, Callbacks.EmptyCallback noConnection)
	{
		mono.StartCoroutine(LoadConnectionJson(connectionListCallback, updateNeeded, noConnection));
	}

	private static IEnumerator LoadConnectionJson(Callbacks.ConnectionListCallback connectionListCallback, Callbacks.EmptyCallback updateNeeded, Callbacks.EmptyCallback noConnection)
	{
		WWW wwwRequest = new WWW("http://admin-prod.example/api/v1/connection/json");
		// Polls once per frame until the request finishes.
		while (!wwwRequest.isDone)
		{
			yield return null;
		}
		if (!string.IsNullOrEmpty(wwwRequest.error))
		{
			if (noConnection != null)
			{
				noConnection();
			}
			yield break;
		}
		// A parse failure is logged and leaves this null, which sends it down the same
		// noConnection path as a network error.
		JsonData connectionJson = null;
		try
		{
			connectionJson = JsonMapper.ToObject(wwwRequest.text);
		}
		catch (Exception ex)
		{
			Exception exception = ex;
			Logger.Log(LogMode.Error, LoggerLogType.Settings, "bad connection json, text = ", wwwRequest.text);
			Logger.Log(LogMode.Error, LoggerLogType.Settings, "bad connection json! ", exception);
		}
		if (connectionJson == null)
		{
			if (noConnection != null)
			{
				noConnection();
			}
			yield break;
		}
		Dictionary<string, ConnectionRecord> listOfConnectionParsed = new Dictionary<string, ConnectionRecord>();
		string currentApplicationVersion = PublicVariables.ClientVersion;
		bool canBeConnected = false;
		// Compares ClientVersion exactly against each listed string. For example, a client "1.2"
		// with a list of ["1.1","1.2"] matches and continues; with no match, updateNeeded fires
		// and no servers are parsed.
		foreach (JsonData version in connectionJson["supportedVersions"])
		{
			if (!currentApplicationVersion.Equals((string)version))
			{
				continue;
			}
			canBeConnected = true;
			break;
		}
		if (!canBeConnected)
		{
			if (updateNeeded != null)
			{
				updateNeeded();
			}
			yield break;
		}
		// Each key of the servers object becomes the record name. If a name repeats, the first
		// record is kept and an error is logged.
		foreach (KeyValuePair<string, JsonData> item in connectionJson["servers"])
		{
			ConnectionRecord connectionRecord = ConnectionRecord.Parse(item.Key, item.Value);
			if (!listOfConnectionParsed.ContainsKey(connectionRecord.name))
			{
				listOfConnectionParsed.Add(connectionRecord.name, connectionRecord);
			}
			else
			{
				Logger.Log(LogMode.Error, LoggerLogType.Settings, "incorrect server connection settings");
			}
		}
		if (connectionListCallback != null)
		{
			connectionListCallback(listOfConnectionParsed);
		}
	}

	private void LoadLocalization()
	{
		loadingPanel.LoadingInfo.text = "Checking localization...";
		// LocalizationLoaded is the continuation, so the scene load starts only after localization
		// finishes.
		LocalizationProvider.Load(this, LocalizationLoaded);
	}

	private void PreloadUIPrefabs()
	{
		// The returned prefabs are discarded, so only the lookups themselves matter here.
		ResourcesManager.GetUIPrefab(typeof(HUDPanel).ToString());
		ResourcesManager.GetUIPrefab(typeof(StablesPanel).ToString());
		ResourcesManager.GetUIPrefab(typeof(LibraryPanel).ToString());
		ResourcesManager.GetUIPrefab(typeof(PetDetailsPanel).ToString());
		ResourcesManager.GetUIPrefab(typeof(BattleEndPopup).ToString());
		ResourcesManager.GetUIPrefab(typeof(GymPanel).ToString());
		ResourcesManager.GetUIPrefab(typeof(SelectBuildingPanel).ToString());
		ResourcesManager.GetUIPrefab(typeof(SelectBattleTypePanel).ToString());
		ResourcesManager.GetUIPrefab(typeof(ForestPopupPanel).ToString());
		ResourcesManager.GetUIPrefab("LibraryLevel");
		ResourcesManager.GetUIPrefab("LibraryItem");
		ResourcesManager.GetUIPrefab("PetItemStables");
	}

	private void LocalizationLoaded()
	{
		loadingPanel.SetProgress(0.5f);
		StartCoroutine(StartLoadinMainScene());
	}

	private IEnumerator StartLoadinMainScene()
	{
		loadingPanel.LoadingInfo.text = "Start Game...";
		loader = Application.LoadLevelAsync("Main");
		// While activation is held, Unity stops progress at 0.9 and isDone stays false, so the
		// loop breaks at 0.9 instead.
		loader.allowSceneActivation = false;
		while (!loader.isDone)
		{
			// Maps scene progress onto the upper half of the bar; for example, 0.9 gives 0.5 +
			// 0.45 = 0.95.
			loadingPanel.SetProgress(0.5f + loader.progress / 2f);
			if (loader.progress >= 0.9f)
			{
				break;
			}
			yield return null;
		}
		// Waits one frame, then hides the controls, starts the video, swaps the background to
		// lastSprite and only then releases activation.
		yield return null;
		loadingPanel.ShowControls(false);
		StartCoroutine(ShowVideo());
		loadingPanel.background.overrideSprite = lastSprite;
		loader.allowSceneActivation = true;
	}

	private IEnumerator ShowVideo()
	{
		// CancelOnInput lets any input stop the movie early.
		Handheld.PlayFullScreenMovie("video.mp4", Color.black, FullScreenMovieControlMode.CancelOnInput);
		yield return null;
	}
}
