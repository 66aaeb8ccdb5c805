/*
 * Shows the player's fight logs as grid items and filters them by the State tab, arena or raid.
 * Show clears old items, asks FightLogProvider for logs with InitView as callback, and selects
 * Raid. Each State change toggles the tab buttons and starts StateChanged. StateChanged hides
 * non-matching items, sets the empty-tab message and recentres the grid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FightLogPanel : BasePanel
{
	[SerializeField]
	private TMPro.TextMeshProUGUI title;

	[SerializeField]
	protected GridLayoutGroup grid;

	[SerializeField]
	private GameObject buttonArenaFights;

	[SerializeField]
	private GameObject buttonRaidFights;

	[SerializeField]
	private Scrollbar scroll;

	[SerializeField]
	private TMPro.TextMeshProUGUI infoBar;

    [SerializeField]
    private TMPro.TextMeshProUGUI ArenaFightsButtonText;
    [SerializeField]
    private TMPro.TextMeshProUGUI RaidFightsButtonText;

    protected int currentIndex;
    protected List<FightLogItem> fightLogItems = new List<FightLogItem>();

	private FightLogType _state;
	private FightLogType State
	{
		get { return _state; }
		set
		{
			_state = value;
			
			buttonArenaFights.SetActive(_state == FightLogType.Arena);
			buttonRaidFights.SetActive(_state == FightLogType.Raid);

            StartCoroutine(StateChanged());
		}
	}

	public override void Show()
	{
		base.Show();

		if (grid.transform.childCount != 0)
		{
			// Counts down because DestroyImmediate removes each child at once, which would shift
			// the later indices.
			for (int i = grid.transform.childCount - 1; i >= 0; i--)
			{
				DestroyImmediate(grid.transform.GetChild(i).gameObject);
			}
			fightLogItems.Clear();
		}

		FightLogProvider.Instance.ProvideLogs(InitView);
		State = FightLogType.Raid;
	}

	protected void InitView(List<FightLog> logs)
	{
		// An empty log list leaves the grid and the message from the earlier State change as they
		// are.
		if (logs.Count <= 0)
			return;

		foreach (FightLog log in logs)
		{
			GameObject avatarItemResource = ResourcesManager.GetUIPrefab("FightLogItem");
			GameObject avatarItemObj = Instantiate(avatarItemResource);

			avatarItemObj.transform.SetParent(this.grid.transform, false);

			FightLogItem item = avatarItemObj.GetComponent<FightLogItem>();
			item.Init(log);
			fightLogItems.Add(item);
		}

		// Set again so the newly added items are filtered by the tab.
		State = FightLogType.Raid;
        infoBar.text = string.Empty;
	}

    public IEnumerator StateChanged()
    {
        int stateCount = 0;
        // Any state other than Arena is passed to the items as raid.
        bool isRaidLog = State != FightLogType.Arena;

        foreach (FightLogItem log in fightLogItems)
        {
            if (log.fightLog.logType == State)
            {
                log.SetActive(true, isRaidLog);
                stateCount++;
            }
            else
            {
                log.SetActive(false, isRaidLog);
            }
        }

        if (stateCount == 0)
        {
            switch (State)
            {
                case FightLogType.Arena: infoBar.text = LocalizationProvider.GetString(StringKey.FIGHT_LOG_ARENAS_NO); break;
                case FightLogType.Raid: infoBar.text = LocalizationProvider.GetString(StringKey.FIGHT_LOG_RAIDS_NO); break;
            }
        }
        else
        {
            infoBar.text = string.Empty;
        }

        // Waits for the end of the frame so the grid's size is read after this frame's changes.
        yield return new WaitForEndOfFrame();

        // Example: a grid height of 800 places it at y = -400.
        grid.transform.localPosition = new Vector3(0.0f, -((RectTransform)grid.transform).sizeDelta.y / 2, 0.0f);
    }

    public override void OnLocalizationUpdated()
    {
        title.text = LocalizationProvider.GetString(StringKey.FIGHT_LOG_TITLE);

        ArenaFightsButtonText.text = LocalizationProvider.GetString(StringKey.FIGHT_LOG_ARENAS);
        RaidFightsButtonText.text = LocalizationProvider.GetString(StringKey.FIGHT_LOG_RAIDS);
    }

    public void OnArenas()
	{
		State = FightLogType.Arena;
	}

	public void OnRaids()
	{
		State = FightLogType.Raid;
	}
}
