/*
 * Runs a one-minute confirmation popup for an arena match: Init fills both sides' names, pets and
 * battlepacks from the ArenaMatchMaker's match, Update counts the minute down, and the player
 * confirms through Battle or declines through Refuse, which the timeout also calls.
 * OnLocalizationUpdated supplies the format string the countdown fills in.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class BattleConfigurationPopup : BasePanel
{
	[SerializeField]
	private TextMeshProUGUI myName;
	[SerializeField]
	private TextMeshProUGUI hisName;
	[SerializeField]
	private TextMeshProUGUI myPetLevel;
	[SerializeField]
	private Image myPetImage;
	[SerializeField]
	private Image hisPetImage;
	[SerializeField]
	private TextMeshProUGUI myBattlepackName;
	[SerializeField]
	private TextMeshProUGUI hisBattlepackName;
	[SerializeField]
	private TextMeshProUGUI myBattlepackValue;
	[SerializeField]
	private TextMeshProUGUI hisBattlepackValue;
	[SerializeField]
	private TextMeshProUGUI titleText;
	[SerializeField]
	private TextMeshProUGUI battlePacksText;
	[SerializeField]
	private TextMeshProUGUI timeLeftText;
	[SerializeField]
	private TextMeshProUGUI battleText;
	[SerializeField]
	private TextMeshProUGUI refuseText;
	[SerializeField]
	private GameObject ready;

	private ArenaMatchMaker arenaMatchMaker;

	/// <summary>
	/// Time allowed to decide; Update subtracts the elapsed whole seconds from it.
	/// </summary>
	private System.TimeSpan timeSpan = new System.TimeSpan(0, 1, 0);
	private string timeLeft;
	/// <summary>
	/// Elapsed seconds; intTime is its whole part and prevIntTime the last second drawn, so the
	/// label is rebuilt once per second, not every frame.
	/// </summary>
	private float floatTime;
	private int intTime;
	private int prevIntTime;

	protected override void Awake()
	{
		base.Awake();
		_isPopup = true;
		blockInputClose = true;
	}

	public void Init(ArenaMatchMaker arenaMatchMaker)
	{
		this.arenaMatchMaker = arenaMatchMaker;

		myName.text          = Account.Instance.Name;
		hisName.text         = arenaMatchMaker.ArenaMatch.OpponentName;
		myPetLevel.text      = arenaMatchMaker.ArenaMatch.myData.pet.Level.ToString();
		myPetImage.overrideSprite   = arenaMatchMaker.ArenaMatch.myData.pet.ImageSmall;
		hisPetImage.overrideSprite  = arenaMatchMaker.ArenaMatch.hisData.pet.ImageSmall;
		myBattlepackName.text       = arenaMatchMaker.ArenaMatch.myData.battlepacks.Name;
		hisBattlepackName.text      = arenaMatchMaker.ArenaMatch.hisData.battlepacks.Name;
		myBattlepackValue.text      = arenaMatchMaker.ArenaMatch.myData.battlepacks.cost.ToString();
		hisBattlepackValue.text     = arenaMatchMaker.ArenaMatch.hisData.battlepacks.cost.ToString();

		// Shows a ready signal recorded before the popup opened; later ones can call OpponentReady
		// directly.
		if(Account.Instance.OpponentReady)
		{
			OpponentReady();
		}
	}

	public void OpponentReady()
	{
		ready.SetActive(true);
	}

	public void Refuse()
	{
		arenaMatchMaker.OnStopSearch(null);
		Close();
	}

	public void Battle()
	{
		// With no opponent account id the match is confirmed at once; otherwise the popup closes
		// only after the ready message is sent, and on failure it reports the error and stays
		// open.
		if(string.IsNullOrEmpty(arenaMatchMaker.ArenaMatch.OpponentAccountId))
		{
			arenaMatchMaker.OnConfirm();
			Close();
		}
		else
		{
			FriendsManagement.SentChatMessage(new ReadyForSubscribeMatchMessage(arenaMatchMaker.ArenaMatch.OpponentAccountId, arenaMatchMaker.ArenaMatch.OpponentName), () =>
			{
				arenaMatchMaker.OnConfirm();
				Close();
			}, raw =>
			{
				MainController.Instance.RequestErrorHappened(raw);
			});
		}
	}

	public void Update()
	{
		floatTime += Time.deltaTime;
		intTime = (int)floatTime;

		if (intTime != prevIntTime)
		{
			prevIntTime = intTime;

			// Example: 12.3 s elapsed gives intTime 12, a remainder of 0:48 and the text "00:48".
			var res = timeSpan - new System.TimeSpan(0, 0, intTime);
            var text = string.Format("{0}:{1}", (res.Minutes < 10 ? "0" + res.Minutes.ToString() : "" + res.Minutes.ToString()), res.Seconds < 10 ? "0" + res.Seconds.ToString() : "" + res.Seconds.ToString());
			timeLeftText.text = string.Format(timeLeft, text);

			// Reached on the frame intTime becomes 60, just after "00:00" is drawn.
			if (floatTime >= 60)
			{
				floatTime = 0f;
				Refuse();
			}
		}
	}

	public override void OnLocalizationUpdated()
	{
		base.OnLocalizationUpdated();

		titleText.text       = LocalizationProvider.GetString(StringKey.SUBSCRIBE_BATTLE_CONFIGURATION_TITLE);
		battlePacksText.text = LocalizationProvider.GetString(StringKey.SUBSCRIBE_BATTLE_CONFIGURATION_BATTLEPACKS);
		timeLeftText.text    = string.Format(LocalizationProvider.GetString(StringKey.SUBSCRIBE_BATTLE_CONFIGURATION_TIME_LEFT), "01:00");
		// Keeps the unfilled template for Update; the label above starts at the full minute.
		timeLeft             = LocalizationProvider.GetString(StringKey.SUBSCRIBE_BATTLE_CONFIGURATION_TIME_LEFT);
		battleText.text      = LocalizationProvider.GetString(StringKey.SUBSCRIBE_BATTLE_CONFIGURATION_BATTLE);
		refuseText.text      = LocalizationProvider.GetString(StringKey.SUBSCRIBE_BATTLE_CONFIGURATION_REFUSE);
	}
}
