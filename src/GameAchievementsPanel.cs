/*
 * Lists the account's non-friend achievements in two tabs, available and completed. Each tab is
 * rebuilt from Account.Instance.AchievementProgress by destroying the current items and
 * instantiating one prefab item per match. Show always asks for the available tab, and SetType
 * skips the rebuild when that tab is already selected. The header's completed count and
 * achievement points are computed once, when the panel awakes.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameAchievementsPanel : BasePanel
{
    private enum GameAcnievementType
    {
        none,
        available,
        completed
    }

    private List<GameAchievementItem> achievements = new List<GameAchievementItem>();

    [SerializeField]
    private TextMeshProUGUI titleText;
    [SerializeField]
    private TextMeshProUGUI completedAchievementsText;
    [SerializeField]
    private TextMeshProUGUI currentAchievementsProgressText;
    [SerializeField]
    private TextMeshProUGUI avaibleTabText;
    [SerializeField]
    private TextMeshProUGUI completedTabText;
    [SerializeField]
    private TextMeshProUGUI achievementPointsText;
    [SerializeField]
    private Transform parent;
    [SerializeField]
    private GameObject availableSelectedSprite;
    [SerializeField]
    private GameObject completedSelectedSprite;
    /// <summary>
    /// Starts at none, so the first SetType call always builds a list.
    /// </summary>
    private GameAcnievementType Type { get; set; }

    protected override void Awake()
    {
        base.Awake();
        _isPopup = true;

        // Friend achievements are left out of the count, as they are from the lists; 7 completed
        // out of an AchievementCount of 20 shows "7/20".
        int completedAchievementCount = 0;
        foreach (var achievement in Account.Instance.AchievementProgress.Values)
        {
            if (achievement.IsCompleted && !achievement.IsFriendAchievement)
            {
                completedAchievementCount++;
            }
        }
        currentAchievementsProgressText.text = string.Format("{0}/{1}", completedAchievementCount, Account.Instance.AchievementCount);
        achievementPointsText.text = string.Format("{0}/{1}", Account.Instance.AchievementPoints, Account.Instance.MaxAchievementPoints);
    }

    public override void Show()
    {
        base.Show();
        // If the panel is shown again while still on the available tab, SetType returns early and
        // the earlier items stay.
        Available();
    }

    public void Available()
    {
        SetType(GameAcnievementType.available);
    }

    public void Completed()
    {
        SetType(GameAcnievementType.completed);
    }

    /// <summary>
    /// Returns false without changes when the tab is already selected, and true after a rebuild.
    /// </summary>
    private bool SetType(GameAcnievementType type)
    {
        if (Type == type)
        {
            return false;
        }
        Type = type;

        foreach (GameAchievementItem item in achievements)
        {
            UnityEngine.Object.Destroy(item.gameObject);
        }
        achievements = new List<GameAchievementItem>();

        availableSelectedSprite.SetActive(type == GameAcnievementType.available);
        // Uses not-equal, so the completed highlight is on for every tab except available.
        completedSelectedSprite.SetActive(type != GameAcnievementType.available);

        List<Achievement> achievementList = new List<Achievement>();
        foreach (Achievement achievement in Account.Instance.AchievementProgress.Values)
        {
            // Friend achievements are excluded from both tabs; each remaining one goes to exactly
            // one tab, by IsCompleted.
            if (achievement.IsFriendAchievement)
            {
                continue;
            }

            if (type == GameAcnievementType.available)
            {
                if (!achievement.IsCompleted)
                {
                    achievementList.Add(achievement);
                }
            }
            else
            {
                if (achievement.IsCompleted)
                {
                    achievementList.Add(achievement);
                }
            }
        }

        Init(achievementList, GameAcnievementType.completed == Type);
        return true;
    }

    private void Init(List<Achievement> achievements, bool completed)
    {
        GameObject prefab = ResourcesManager.GetUIPrefab("GameAchievementItem");
        for (int i = 0; i < achievements.Count; i++)
        {
            GameObject item = Instantiate(prefab);
            // SetParent keeps world placement here, so scale and local position are reset after
            // parenting to undo any adjustment.
            item.transform.SetParent(parent);
            item.transform.localScale = Vector3.one;
            item.transform.localPosition = Vector3.zero;
            GameAchievementItem achievementItem = item.GetComponent<GameAchievementItem>();
            // completed tells each item which tab it belongs to.
            achievementItem.Init(achievements[i], completed);
            this.achievements.Add(achievementItem);
        }
    }

    public override void OnLocalizationUpdated()
    {
        titleText.text = LocalizationProvider.GetString(StringKey.ACHIEVEMENTS_PANEL_TITLE);
        completedAchievementsText.text = LocalizationProvider.GetString(StringKey.ACHIEVEMENTS_PANEL_COMPLETED);
        avaibleTabText.text = LocalizationProvider.GetString(StringKey.ACHIEVEMENTS_PANEL_TAB_AVAILABLE);
        completedTabText.text = LocalizationProvider.GetString(StringKey.ACHIEVEMENTS_PANEL_TAB_COMPLETED);
    }
}
