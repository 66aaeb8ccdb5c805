using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Popup asking for a name: OK accepts only 3 to 16 letters or digits (the rule the info text
/// states) and hands the name to its action; any other input shows the invalid-name popup and
/// keeps this one open.
/// </summary>
public class NamePopupPanel : BasePanel
{
	[SerializeField]
	private TMPro.TextMeshProUGUI titleField;

	[SerializeField]
	private TMPro.TextMeshProUGUI descriptionField;

	[SerializeField]
	private TMPro.TextMeshProUGUI infoField;

	[SerializeField]
	private InputField nameInput;

	[SerializeField]
	private TMPro.TextMeshProUGUI okButtonTitle;

	[SerializeField]
	private TMPro.TextMeshProUGUI cancelButtonTitle;

	[SerializeField]
	private GameObject buttonCancel;

	private Action<string> onOkAction;

	private Action onCancelAction;

	protected override void Awake()
	{
		base.Awake();
		_isPopup = true;
		_isUnique = true;
	}

	public void Init(string title, string description, string infoText)
	{
		titleField.text = title;
		descriptionField.text = description;
		infoField.text = infoText;
		nameInput.text = string.Empty;
		onOkAction = null;
		onCancelAction = null;
	}

	public void AddOkAction(Action<string> action, string title)
	{
		okButtonTitle.text = title;
		onOkAction = action;
	}

	public void AddCancelAction(Action action, string title)
	{
		cancelButtonTitle.text = title;
		onCancelAction = action;
		buttonCancel.SetActive(action != null);
	}

	public void OnOk()
	{
		string name = nameInput.text.Trim();
		if (!Regex.IsMatch(name, "^[\\p{L}\\p{Nd}]{3,16}$"))
		{
			MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.INVALID_NAME_HEADER),
				LocalizationProvider.GetString(StringKey.INVALID_NAME_DESC));
			return;
		}
		Close();
		if (onOkAction != null)
			onOkAction(name);
	}

	public void OnCancel()
	{
		Close();
		if (onCancelAction != null)
			onCancelAction();
	}
}
