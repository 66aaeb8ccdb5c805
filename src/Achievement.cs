using LitJson;

/// <summary>
/// The account's progress on one achievement. Friend achievements are a separate set with a reward
/// that is claimed; the others count their points.
/// </summary>
public class Achievement
{
	// Settings id; names the localized texts.
	public int AchievementId;
	// Server id, sent to claim the reward.
	public string Id = string.Empty;
	public int Points;
	public int Has;
	public int Need;
	public bool IsCompleted;
	public bool IsFriendAchievement;
	public bool RewardClimed;
	public Cash MoneyReward = new Cash();
	// -1 when the reward is no pet.
	public int PetIdReward = -1;

	public static Achievement Parse(JsonData j)
	{
		var achievement = new Achievement();
		achievement.AchievementId = (int)j["AchievementId"];
		achievement.Id = j["Id"] != null ? (string)j["Id"] : achievement.Id;
		achievement.Points = j["Points"] != null ? (int)j["Points"] : 0;
		achievement.Has = j["Has"] != null ? (int)j["Has"] : 0;
		achievement.Need = j["Need"] != null ? (int)j["Need"] : 0;
		achievement.IsCompleted = j["IsCompleted"] != null && (bool)j["IsCompleted"];
		achievement.IsFriendAchievement = j["IsFriendAchievement"] != null && (bool)j["IsFriendAchievement"];
		achievement.RewardClimed = j["RewardClimed"] != null && (bool)j["RewardClimed"];
		achievement.MoneyReward = Cash.Parse(j["MoneyReward"]);
		achievement.PetIdReward = j["PetIdReward"] != null ? (int)j["PetIdReward"] : -1;
		return achievement;
	}
}
