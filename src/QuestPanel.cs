/*
 * Shows the player's quests in a grid under two tabs, available and in progress, and keeps a
 * countdown to the next quest batch. Show rebuilds the grid from the account's quest dictionary,
 * sorts it by duration and picks the tab. The State setter switches the tab buttons, and
 * StateChanged hides or shows items to match. A named coroutine, started in Show and stopped in
 * Hide, ticks every half second. Once the batch time has passed it requests new quests through
 * OnLoadQuests, whose success callback is Show itself, so the grid is rebuilt with the result.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class QuestPanel : BasePanel
{
    [SerializeField]
    private TextMeshProUGUI title;

    [SerializeField]
    private TextMeshProUGUI newQuestsWillBeAvaible;

    [SerializeField]
    protected GridLayoutGroup grid;

    [SerializeField]
    private GameObject buttonInPgogress;

    [SerializeField]
    private GameObject buttonAvaible;

    [SerializeField]
    private Scrollbar scroll;

    [SerializeField]
    private TextMeshProUGUI infoBar;

    protected List<QuestItem> questItems = new List<QuestItem>();

    protected int currentIndex;
    [SerializeField]
    private TextMeshProUGUI avaibleButtonText;
    [SerializeField]
    private TextMeshProUGUI inproccessButtonText;
    private bool questsLoaded;
    private QuestState _state;

    /// <summary>
    /// Every assignment, even of the same value, toggles the two tab buttons and refilters the
    /// items through StateChanged.
    /// </summary>
    private QuestState State
    {
        get { return _state; }
        set
        {
            _state = value;
            buttonInPgogress.SetActive(_state == QuestState.InProgres);
            buttonAvaible.SetActive(_state == QuestState.Avaible);

            StateChanged();
        }
    }

    public override void Hide()
    {
        base.Hide();

        // The coroutine is started by name in Show, and Unity stops a coroutine by name only if it
        // was started by name.
        StopCoroutine("QuestChecker");
    }

    public void RemoveQuest(QuestItem itemToRemove)
    {
        questItems.Remove(itemToRemove);
    }

    public override void Show()
    {
        base.Show();

        StartCoroutine("QuestChecker");

        //Clear
        if (grid.transform.childCount != 0)
        {
            // DestroyImmediate removes the old items at once, so the instances added by InitView
            // below are not mixed with objects still waiting to be destroyed at frame end.
            for (int i = grid.transform.childCount - 1; i >= 0; i--)
                DestroyImmediate(grid.transform.GetChild(i).gameObject);
            questItems.Clear();
        }

        // The flag limits this request to the first overdue Show. GenerateQuests calls Show again
        // on success, and without the flag that call would request again.
        if (!questsLoaded && Account.Instance.QuestsWillBeAvaibleIn < TimeUtil.Now)
        {
            questsLoaded = true;
            OnLoadQuests();
        }


        // Builds items from whatever the account holds now; after a request this is the old set
        // until the success callback runs Show again.
        InitView(Account.Instance.AvaibleQuests);

        foreach (var quest in questItems)
        {
            quest.Refresh();
        }

        newQuestsWillBeAvaible.text = string.Empty;

        // Opens the in-progress tab if any item is ready to collect, otherwise the available tab.
        var haveCompeted = false;
        foreach (var quest in questItems)
        {
            if (quest.quest.State == QuestState.ReadyToCollect)
            {

                State = QuestState.InProgres;
                haveCompeted = true;
                break;
            }
        }

        if (!haveCompeted)
            State = QuestState.Avaible;
    }

    protected void InitView(Dictionary<string, Quest> quests)
    {
        // An empty dictionary leaves the grid and list empty, so StateChanged then shows the
        // no-quests text.
        if (quests.Count <= 0) return;

        foreach (var item in quests.Keys)
        {
            var prefab = ResourcesManager.GetUIPrefab("QuestItem");
            var obj = Instantiate(prefab);
            // Passing false keeps the prefab's local layout values instead of its world position.
            obj.transform.SetParent(grid.transform, false);
            var petItem = obj.GetComponent<QuestItem>();
            // The item gets the quest key and this panel, which exposes RemoveQuest.
            petItem.Init(item, this);
            questItems.Add(petItem);
        }

        // Sorts by quest duration ascending, so durations 30, 10, 20 become 10, 20, 30. A
        // comparison involving a null quest returns -1.
        questItems.Sort(
            delegate(QuestItem item1, QuestItem item2)
            {
                return (item1.quest == null)?-1:
                            (item2.quest == null)? -1:
                                item1.quest.duration.CompareTo(item2.quest.duration);
            });


        // Moving each item to the end in list order makes the grid's child order match the sorted
        // list.
        foreach (var questItem in questItems)
            questItem.transform.SetAsLastSibling();
    }

    public void StateChanged()
    {
        List<QuestItem> toDesiblae = new List<QuestItem>();
        List<QuestItem> toEnable = new List<QuestItem>();

        // The available tab shows only items whose quest is available; the in-progress tab shows
        // all the rest, including ready-to-collect ones.
        if (State == QuestState.Avaible)
        {

            toDesiblae = questItems.Where(r => r.quest.State != QuestState.Avaible).ToList();
            toEnable = questItems.Where(r => r.quest.State == QuestState.Avaible).ToList();
        }
        else if (State == QuestState.InProgres)
        {
            toDesiblae = questItems.Where(r => r.quest.State == QuestState.Avaible).ToList();
            toEnable = questItems.Where(r => r.quest.State != QuestState.Avaible).ToList();

            // Ordering by descending on a bool puts ready-to-collect items first, so their Sort is
            // called before the others'.
            toEnable.OrderByDescending((r) => r.quest.State == QuestState.ReadyToCollect).ToList().ForEach((r) => r.Sort());
        }

        toDesiblae.ForEach(r => r.gameObject.SetActive(false));
        toEnable.ForEach(r => r.gameObject.SetActive(true));

        // When no item is visible, the info bar shows the empty-tab message for the current tab;
        // otherwise it is cleared.
        if (toEnable.Count() == 0)
        {
            switch (State)
            {
                case QuestState.Avaible:
                    infoBar.text = LocalizationProvider.GetString(StringKey.QUESTS_AVAILABLE_NO_QUESTS);
                    break;
                case QuestState.InProgres:
                    infoBar.text = LocalizationProvider.GetString(StringKey.QUESTS_IN_PROGRESS_NO_QUESTS);
                    break;
            }
        }
        else
            infoBar.text = string.Empty;
    }

    public override void OnLocalizationUpdated()
    {
        title.text = LocalizationProvider.GetString(StringKey.QUESTS_TITLE);
        avaibleButtonText.text = LocalizationProvider.GetString(StringKey.QUESTS_AVAILABLE);
        inproccessButtonText.text = LocalizationProvider.GetString(StringKey.QUESTS_IN_PROGRESS);
    }

    //Actions
    #region TabButtons

    public void OnChangeTab(int i)
    {
        EnviromentSoundProvider.Instance.OnFilterClick();
        // The int from the tab button is cast straight to QuestState, so button indexes must equal
        // the enum values.
        State = (QuestState)i;
    }

    #endregion

    public void OnLoadQuests()
    {
        // Show is the success callback, so a successful request rebuilds the grid.
        QuestsManagement.GenerateQuests(Show, MainController.Instance.RequestErrorHappened);
    }

    IEnumerator QuestChecker()
    {
        while (gameObject != null)
        {
            yield return new WaitForSeconds(0.5f);

            // The loop keeps running while the panel is inactive in the hierarchy, but it skips
            // the update.
            if (!gameObject.activeInHierarchy) continue;

            if (Account.Instance.QuestsWillBeAvaibleIn < TimeUtil.Now)
            {
                newQuestsWillBeAvaible.text = string.Empty;
                // Sets the next batch one distribution period from now before requesting, so the
                // following ticks count down instead of requesting again.
                Account.Instance.QuestsWillBeAvaibleIn = TimeUtil.Now.AddSeconds(SettingsProvider.Instance.QuestSettings.questDistributionPeriod);
                Account.Instance.TimeLeftToNewQuest = 0;
                OnLoadQuests();
            }
            else
            {
                newQuestsWillBeAvaible.text = string.Format(LocalizationProvider.GetString(StringKey.QUESTS_WILL_BE_AVAIBLE_IN), TimeUtil.StringTimeFromTimeSpan(Account.Instance.QuestsWillBeAvaibleIn - TimeUtil.Now));
                // Stores the remaining time in milliseconds, so 90 seconds left gives 90000.
                Account.Instance.TimeLeftToNewQuest = (long)(Account.Instance.QuestsWillBeAvaibleIn - TimeUtil.Now).TotalMilliseconds;
            }
        }

    }
}
