using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Social activity: a news tab and a purchases tab (the inbox), a leaderboard tab (the friends
/// table, or all players') and a button to the achievements. The news tab is shown first.
/// </summary>
public class SocialActivityPanel : BasePanel
{
	[SerializeField]
	private GridLayoutGroup newsGrid;

	[SerializeField]
	private GridLayoutGroup leaderboardGrid;

	[SerializeField]
	private TMPro.TextMeshProUGUI title;

	[SerializeField]
	private TMPro.TextMeshProUGUI newsLabel;

	[SerializeField]
	private TMPro.TextMeshProUGUI leaderboardLabel;

	[SerializeField]
	private TMPro.TextMeshProUGUI achievementsLabel;

	// The news grid's tab asked last: a slower answer for the other one leaves the grid.
	private bool purchasesTab;

	public override void OnLocalizationUpdated()
	{
		title.text = LocalizationProvider.GetString(StringKey.SOCIAL_ACTIVITY_PANEL_TITLE);
		newsLabel.text = LocalizationProvider.GetString(StringKey.SOCIAL_ACTIVITY_PANEL_NEWS);
		leaderboardLabel.text = LocalizationProvider.GetString(StringKey.SOCIAL_ACTIVITY_PANEL_LEADERBOARD);
		achievementsLabel.text = LocalizationProvider.GetString(StringKey.SOCIAL_ACTIVITY_PANEL_ACHIENEMENTS);
	}

	public override void Show()
	{
		base.Show();
		OnNewsTab();
	}

	public void OnNewsTab()
	{
		newsGrid.gameObject.SetActive(true);
		leaderboardGrid.gameObject.SetActive(false);
		purchasesTab = false;
		NewsProvider.Instance.ProvideAllNews(news =>
		{
			if (purchasesTab)
				return;
			Clear(newsGrid.transform);
			foreach (NewsArticle article in news)
				NewItem<InboxItem>("InboxItem", newsGrid.transform).Setup(article);
		});
	}

	/// <summary>
	/// The purchases bookmark of the inbox: the player's purchases, in the news grid.
	/// </summary>
	public void OnPurchasesTab()
	{
		newsGrid.gameObject.SetActive(true);
		leaderboardGrid.gameObject.SetActive(false);
		purchasesTab = true;
		BusinessManagement.GetPurchasesHistory(purchases =>
		{
			if (!purchasesTab)
				return;
			Clear(newsGrid.transform);
			foreach (PurchaseRecord record in purchases)
				NewItem<InboxItem>("InboxItem", newsGrid.transform).Setup(record);
		}, MainController.Instance.RequestErrorHappened);
	}

	public void OnLeaderboardTab()
	{
		ShowLeaderboard(LeaderboardRecordType.Friends);
	}

	public void OnGlobalLeaderboardTab()
	{
		ShowLeaderboard(LeaderboardRecordType.Global);
	}

	private void ShowLeaderboard(LeaderboardRecordType type)
	{
		newsGrid.gameObject.SetActive(false);
		leaderboardGrid.gameObject.SetActive(true);
		LeaderboardsProvider.Instance.ProvideLeaderboards(leaderboards =>
		{
			Clear(leaderboardGrid.transform);
			List<LeaderboardRecord> records;
			if (!leaderboards.TryGetValue(type, out records))
				return;
			foreach (LeaderboardRecord record in records)
				NewItem<LeaderboardItem>("LeaderboardItem", leaderboardGrid.transform).Init(record);
		});
	}

	public void OnAchievements()
	{
		ScreenController.Instance.Show<GameAchievementsPanel>(true);
	}

	private static void Clear(Transform grid)
	{
		for (int i = grid.childCount - 1; i >= 0; i--)
			DestroyImmediate(grid.GetChild(i).gameObject);
	}

	private static T NewItem<T>(string prefab, Transform parent) where T : Component
	{
		GameObject go = Instantiate(ResourcesManager.GetUIPrefab(prefab));
		go.transform.SetParent(parent, false);
		return go.GetComponent<T>();
	}
}
