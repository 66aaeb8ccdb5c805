/*
 * Handles a server notice that an achievement was unlocked. Parse reads the achievement id from
 * the body text, and OnReceived shows the matching entry from the account's achievement progress,
 * skipping ids the account does not hold.
 */
using System;
using LitJson;

public class AchievementUnlockedMessage : BaseMessage
{
	public AchievementUnlockedMessage ()
	{
		this.Type = BaseMessage.MessageType.AchievementUnlocked;
	}

	int id;
	public override BaseMessage Parse (JsonData jtoken)
	{
		try{
			id = int.Parse((string)jtoken["body"]);
			return this;
		}
		catch (Exception ex){
			Logger.Log(LogMode.Error, LoggerLogType.Parsing, ex);
		}
		return null;
	}

	public override void OnReceived ()
	{
		if(Account.Instance.AchievementProgress.ContainsKey(id))
		{
			Achievement achievment = Account.Instance.AchievementProgress[id];
			NewAchievementPanel.Instance.AddAchievements(achievment);
		}
	}
}
