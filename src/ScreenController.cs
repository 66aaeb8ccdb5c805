using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the panels, one per class, made from the UI prefab named after the class and reused on
/// every opening, and the stack of open panels. A panel shown as a new screen hides the panels
/// under it until it closes. The back key goes to the top panel.
/// </summary>
public class ScreenController : MonoBehaviour
{
	public static ScreenController Instance;

	public event Action<BasePanel> PanelAdded;
	public event Action<BasePanel> PanelClosed;

	private readonly Dictionary<Type, BasePanel> panels = new Dictionary<Type, BasePanel>();
	private readonly List<BasePanel> opened = new List<BasePanel>();
	private readonly HashSet<BasePanel> screens = new HashSet<BasePanel>();
	private readonly HashSet<BasePanel> covered = new HashSet<BasePanel>();
	private readonly Dictionary<DataType, object> data = new Dictionary<DataType, object>();

	/// <summary>
	/// True while an open panel that is not a popup needs the city covered.
	/// </summary>
	public bool NeedCover
	{
		get { return opened.Exists(p => !p.IsPopup); }
	}

	/// <summary>
	/// True while nothing but the HUD (or panels that let the camera move) is on screen.
	/// </summary>
	public bool OnlyHUD
	{
		get { return opened.TrueForAll(p => p.AllowMoveCamera); }
	}

	private void Awake()
	{
		Instance = this;
		// Panels placed in the scene under this object are used as they are.
		foreach (BasePanel panel in GetComponentsInChildren<BasePanel>(true))
		{
			panels[panel.GetType()] = panel;
		}
	}

	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			BasePanel top = GetTop();
			if (top != null)
				top.CloseByInputButton();
		}
	}

	/// <summary>
	/// Opens the panel on top. With force a panel that is open already is closed first and opened
	/// anew; without it, it is only brought to the top.
	/// </summary>
	public T Show<T>(bool shouldNewScreen = false, bool force = false) where T : BasePanel
	{
		T panel = GetPanel<T>();
		if (opened.Contains(panel))
		{
			if (force)
			{
				panel.Close();
			}
			else
			{
				opened.Remove(panel);
				covered.Remove(panel);
			}
		}
		opened.Add(panel);
		if (shouldNewScreen)
			screens.Add(panel);
		else
			screens.Remove(panel);
		panel.gameObject.SetActive(true);
		panel.transform.SetAsLastSibling();
		UpdateCovered();
		panel.Show();
		if (PanelAdded != null)
			PanelAdded(panel);
		panel.OnPanelShowed();
		return panel;
	}

	/// <summary>
	/// The panel of this class, made from its prefab on first use.
	/// </summary>
	public T GetPanel<T>() where T : BasePanel
	{
		BasePanel panel;
		if (!panels.TryGetValue(typeof(T), out panel) || panel == null)
		{
			GameObject go = Instantiate(ResourcesManager.GetUIPrefab(typeof(T).ToString()));
			go.transform.SetParent(transform, false);
			panel = go.GetComponent<T>();
			panels[typeof(T)] = panel;
		}
		return (T)panel;
	}

	/// <summary>
	/// The panel of this class if it is open (or, like the HUD, on screen), else null.
	/// </summary>
	public T GetExistPanel<T>() where T : BasePanel
	{
		BasePanel panel;
		if (panels.TryGetValue(typeof(T), out panel) && panel != null && (opened.Contains(panel) || panel.gameObject.activeSelf))
			return (T)panel;
		return null;
	}

	public bool HasPanel<T>() where T : BasePanel
	{
		return GetExistPanel<T>() != null;
	}

	public BasePanel GetTop()
	{
		return opened.Count > 0 ? opened[opened.Count - 1] : null;
	}

	public void CloseTop()
	{
		BasePanel top = GetTop();
		if (top != null)
			top.Close();
	}

	/// <summary>
	/// Closes every open panel, top first; the HUD is not one of them.
	/// </summary>
	public void CloseAll()
	{
		List<BasePanel> toClose = new List<BasePanel>(opened);
		for (int i = toClose.Count - 1; i >= 0; i--)
		{
			if (opened.Contains(toClose[i]))
				toClose[i].Close();
		}
	}

	public void SetData(DataType key, object value)
	{
		data[key] = value;
	}

	public object GetData(DataType key)
	{
		object value;
		return data.TryGetValue(key, out value) ? value : null;
	}

	/// <summary>
	/// Called by BasePanel.Close: hides the panel and, if it was open, takes it off the stack,
	/// uncovers the panels under it and tells the listeners.
	/// </summary>
	public void Remove(BasePanel panel)
	{
		bool wasOpen = opened.Remove(panel);
		screens.Remove(panel);
		covered.Remove(panel);
		panel.Hide();
		if (!wasOpen)
			return;
		UpdateCovered();
		if (PanelClosed != null)
			PanelClosed(panel);
		panel.OnPanelClosed();
	}

	/// <summary>
	/// Panels under the topmost new screen are hidden; the others are shown again.
	/// </summary>
	private void UpdateCovered()
	{
		int lastScreen = opened.FindLastIndex(p => screens.Contains(p));
		for (int i = 0; i < opened.Count; i++)
		{
			BasePanel panel = opened[i];
			if (i < lastScreen)
			{
				if (covered.Add(panel))
					panel.Hide();
			}
			else if (covered.Remove(panel))
			{
				panel.gameObject.SetActive(true);
				panel.OnPanelShowed();
			}
		}
	}
}
