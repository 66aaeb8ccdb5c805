/*
 * Queues achievement toasts and plays them one at a time through an animator trigger, waiting
 * while the content object is active or a fight is running. Only the player's own achievements
 * raise the new-achievement counter.
 */
using System.Collections.Generic;
using UnityEngine;

public class NewAchievementPanel : MonoBehaviour
{
	/// <summary>
	/// Set in Awake; the most recent instance to wake replaces any earlier one.
	/// </summary>
	private static NewAchievementPanel instance;
	public static NewAchievementPanel Instance
	{
		get
		{
			return instance;
		}
	}

	[SerializeField]
	private TMPro.TextMeshProUGUI pointsText;
	[SerializeField]
	private TMPro.TextMeshProUGUI titleText;
	[SerializeField]
	private TMPro.TextMeshProUGUI statusText;
    [SerializeField]
    private GameObject content;

	private Queue<Achievement> achievementsToShow = new Queue<Achievement>();

	private int newAchievementsCount;
	public int NewAchievementsCount
	{
		get
		{
			return newAchievementsCount;
		}
		set
		{
			newAchievementsCount = value;
		}
	}

    [SerializeField]
    private Animator animator;

	void Awake()
	{
		instance = this;
	}

	public void AddAchievements(Achievement achievement)
	{
		achievementsToShow.Enqueue(achievement);

		// Friend achievements are still displayed but not counted.
		if (!achievement.IsFriendAchievement)
		{
			newAchievementsCount += 1;
		}
	}

	void Show()
	{
		Achievement achievement = achievementsToShow.Dequeue();

		// The key is the enum name joined with the id, so id 7 looks up ACHIEVEMENT_NAME_7.
		titleText.text = LocalizationProvider.GetString((StringKey.ACHIEVEMENT_NAME_).ToString() + achievement.AchievementId);
		// Zero points shows an empty label rather than 0.
		pointsText.text = achievement.Points == 0 ? string.Empty : achievement.Points.ToString();
		statusText.text = LocalizationProvider.GetString(StringKey.ACHIEVEMENT_COMPLETED);

        animator.SetTrigger("Play");
	}

    void Update()
    {
        // Dequeues only when the queue is non-empty, so Show never runs on an empty queue.
        if (achievementsToShow.Count > 0 && !content.activeInHierarchy
            && BattleController.Instance.fight == null)
        {
            Show();
        }
    }
}
