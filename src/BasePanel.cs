using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of every screen and popup. One instance per class is kept by ScreenController and reused:
/// Awake runs once, Show on every opening, Close hides the panel and runs the close actions added
/// for that opening.
/// </summary>
public class BasePanel : MonoBehaviour
{
	protected bool _isPopup;

	protected bool _isUnique;

	protected bool _allowMoveCamera;

	public bool blockInputClose;

	[SerializeField]
	protected GameObject backButton;

	private List<Action> closeActions = new List<Action>();

	/// <summary>
	/// Popups leave the city and the HUD uncovered; full panels raise the cover.
	/// </summary>
	public bool IsPopup
	{
		get { return _isPopup; }
	}

	/// <summary>
	/// Read by ScreenController.OnlyHUD: such a panel leaves the camera free to move.
	/// </summary>
	public bool AllowMoveCamera
	{
		get { return _allowMoveCamera; }
	}

	/// <summary>
	/// Subclasses set their flags after calling this, since it resets them to the defaults.
	/// </summary>
	protected virtual void Awake()
	{
		_isPopup = false;
		_isUnique = false;
		_allowMoveCamera = false;
		blockInputClose = false;
		LocalizationProvider.SettingsUpdated += OnLocalizationUpdated;
		OnLocalizationUpdated();
	}

	protected virtual void OnDestroy()
	{
		LocalizationProvider.SettingsUpdated -= OnLocalizationUpdated;
	}

	/// <summary>
	/// Called by ScreenController on every opening, with the panel already active and before the
	/// caller's Init.
	/// </summary>
	public virtual void Show()
	{
	}

	public virtual void Hide()
	{
		gameObject.SetActive(false);
	}

	/// <summary>
	/// The close actions are taken off the panel before they run, so an action that opens this
	/// panel again keeps the actions added for that new opening.
	/// </summary>
	public virtual void Close()
	{
		List<Action> actions = closeActions;
		closeActions = new List<Action>();
		ScreenController.Instance.Remove(this);
		foreach (Action action in actions)
		{
			if (action != null)
				action();
		}
	}

	public virtual void CloseAll()
	{
		ScreenController.Instance.CloseAll();
	}

	/// <summary>
	/// The back key reaches only the top panel; a panel with blockInputClose stays open.
	/// </summary>
	public virtual void CloseByInputButton()
	{
		if (!blockInputClose)
			Close();
	}

	public virtual void OnLocalizationUpdated()
	{
	}

	public virtual void OnSettingsUpdated()
	{
	}

	public virtual void OnPanelShowed()
	{
	}

	public virtual void OnPanelClosed()
	{
	}

	public void AddCloseActions(params Action[] actions)
	{
		closeActions.AddRange(actions);
	}
}
