/*
 * Init resets the texts, the input and both actions, so AddOkAction and AddCancelAction have to be
 * called after it each time the popup is shown. OK closes the panel and then hands the typed text
 * to its action. Cancel closes the panel and runs its action if one is set. Awake marks the panel
 * as a unique popup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Popup asking for a line of text; OK hands the text to its action. With validation on, an empty
/// text is not accepted.
/// </summary>
public class InputPopupPanel : BasePanel
{
	[SerializeField]
	private TMPro.TextMeshProUGUI titleField;

	[SerializeField]
	private TMPro.TextMeshProUGUI descriptionField;

	[SerializeField]
	private TMPro.TextMeshProUGUI underTextField;

	[SerializeField]
	private InputField input;

	[SerializeField]
	private TMPro.TextMeshProUGUI okButtonTitle;

	[SerializeField]
	private TMPro.TextMeshProUGUI cancelButtonTitle;

	[SerializeField]
	private GameObject buttonCancel;

	private Action<string> onOkAction;

	private Action onCancelAction;

	private bool validation;

	protected override void Awake()
	{
		base.Awake();
		_isPopup = true;
		_isUnique = true;
	}

	public void Init(string title, string description, bool validation, string underText)
	{
		titleField.text = title;
		descriptionField.text = description;
		underTextField.text = underText;
		input.text = string.Empty;
		this.validation = validation;
		// This keeps the actions of an earlier showing from running on this one.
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
		// The cancel button is shown only when there is a cancel action to run.
		buttonCancel.SetActive(action != null);
	}

	public void OnOk()
	{
		string text = input.text;
		// Text made only of whitespace counts as empty, and the panel stays open. Without
		// validation even an empty text is passed on.
		if (validation && string.IsNullOrEmpty(text.Trim()))
			return;
		Close();
		if (onOkAction != null)
			onOkAction(text);
	}

	public void OnCancel()
	{
		Close();
		if (onCancelAction != null)
			onCancelAction();
	}
}
