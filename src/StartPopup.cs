using TMPro;
using UnityEngine;

/// <summary>
/// The start screen shown when there is no signed-in profile: a new adventure starts the tutorial
/// (which ends by creating an account), continue logs in to an existing account.
/// </summary>
public class StartPopup : BasePanel
{
	[SerializeField] private TextMeshProUGUI header;
	[SerializeField] private TextMeshProUGUI info;
	[SerializeField] private TextMeshProUGUI newAdventure;
	[SerializeField] private TextMeshProUGUI continueLabel;

	protected override void Awake()
	{
		base.Awake();
		_isPopup = true;
		blockInputClose = true;
	}

	public override void OnLocalizationUpdated()
	{
		header.text = LocalizationProvider.GetString(StringKey.START_HEADER);
		info.text = LocalizationProvider.GetString(StringKey.START_INFO);
		newAdventure.text = LocalizationProvider.GetString(StringKey.START_NEW_ADVENTURE);
		continueLabel.text = LocalizationProvider.GetString(StringKey.START_CONTINUE);
	}

	public void OnNewAdventure()
	{
		Close();
		TutorialManager.Instance.StartTutorial();
	}

	public void OnContinue()
	{
		ScreenController.Instance.Show<LoginPopup>(false).Init();
	}
}
