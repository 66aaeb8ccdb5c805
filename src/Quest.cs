using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

/// <summary>
/// A quest: what the pets sent on it must bring, its price, duration and reward. The settings hold
/// one per quest id; the account's quests add the server's instance id, the state and the end time.
/// </summary>
public class Quest
{
	public int id;
	public string idInPlayerList = string.Empty;
	public QuestState State;
	public string rarity = "Common";
	public List<string> petsIds = new List<string>();
	public int petsAmountNeeded;
	public int petsLevelNeeded;
	public int petsHealthNeeded;
	public int petsMojoNeeded;
	public int petsFerocityNeeded;
	public int petsEnduranceNeeded;
	public List<int> petsClassesNeeded = new List<int>();
	public Cash price = new Cash();
	public Cash rewardCash = new Cash();
	public int rewardPetId;
	public int rewardBattlePackId;
	// Seconds the quest takes.
	public int duration;
	public DateTime endsAt = DateTime.MinValue;

	/// <summary>
	/// Seconds until endsAt, counting down on its own; 0 once it has passed.
	/// </summary>
	public float timeLeft
	{
		get { return Math.Max(0f, (float)(endsAt - TimeUtil.Now).TotalSeconds); }
	}

	public bool Complited
	{
		get { return timeLeft <= 0; }
	}

	public string TimeInString
	{
		get { return TimeUtil.StringTimeFromSeconds(duration); }
	}

	public string TimeLeftInString
	{
		get { return TimeUtil.StringTimeFromSeconds((int)timeLeft); }
	}

	public string Name
	{
		get { return LocalizationProvider.GetString(StringKey.QUEST_NAME_.ToString() + id); }
	}

	public string Description
	{
		get { return LocalizationProvider.GetString(StringKey.QUEST_DESCRIPTION_.ToString() + id); }
	}

	public Sprite Level
	{
		get { return ResourcesManager.GetSprite("Sprites/Quests/" + rarity); }
	}

	public Sprite Background
	{
		get { return ResourcesManager.GetPetBackgroundSmall(rarity); }
	}

	public string GerReward()
	{
		return GerRewardLine(true);
	}

	/// <summary>
	/// The cash, pet and battle pack rewards, one a line when inRow, else on one line; amounts are
	/// shortened (250K).
	/// </summary>
	public string GerRewardLine(bool inRow)
	{
		return RewardLine(rewardCash.ToString().Trim(), inRow);
	}

	/// <summary>
	/// As GerRewardLine, with amounts in full.
	/// </summary>
	public string GerRewardLineWithoutScale(bool inRow)
	{
		return RewardLine(rewardCash.ToStringFull(), inRow);
	}

	private string RewardLine(string cash, bool inRow)
	{
		var parts = new List<string>();
		if (!string.IsNullOrEmpty(cash))
			parts.Add(cash);
		if (rewardPetId > 0 && SettingsProvider.Instance.Pets.ContainsKey(rewardPetId))
			parts.Add(SettingsProvider.Instance.Pets[rewardPetId].Name);
		if (rewardBattlePackId > 0 && SettingsProvider.Instance.BattlePacksSettings.ContainsKey(rewardBattlePackId))
			parts.Add(SettingsProvider.Instance.BattlePacksSettings[rewardBattlePackId].Name);
		return string.Join(inRow ? "\n" : " ", parts);
	}

	public static Quest Parse(JsonData jQuest)
	{
		var quest = new Quest();
		quest.id = (int)jQuest["id"];
		quest.rarity = jQuest["rarity"] != null ? (string)jQuest["rarity"] : quest.rarity;
		quest.duration = jQuest["duration"] != null ? (int)jQuest["duration"] : 0;
		quest.price = Cash.Parse(jQuest["price"]);
		quest.rewardCash = Cash.Parse(jQuest["rewardCash"]);
		quest.rewardPetId = jQuest["rewardPetId"] != null ? (int)jQuest["rewardPetId"] : 0;
		quest.rewardBattlePackId = jQuest["rewardBattlePackId"] != null ? (int)jQuest["rewardBattlePackId"] : 0;
		quest.petsAmountNeeded = jQuest["petsAmountNeeded"] != null ? (int)jQuest["petsAmountNeeded"] : 1;
		quest.petsLevelNeeded = jQuest["petsLevelNeeded"] != null ? (int)jQuest["petsLevelNeeded"] : 0;
		quest.petsHealthNeeded = jQuest["petsHealthNeeded"] != null ? (int)jQuest["petsHealthNeeded"] : 0;
		quest.petsMojoNeeded = jQuest["petsMojoNeeded"] != null ? (int)jQuest["petsMojoNeeded"] : 0;
		quest.petsFerocityNeeded = jQuest["petsFerocityNeeded"] != null ? (int)jQuest["petsFerocityNeeded"] : 0;
		quest.petsEnduranceNeeded = jQuest["petsEnduranceNeeded"] != null ? (int)jQuest["petsEnduranceNeeded"] : 0;
		if (jQuest["petsClassesNeeded"] != null)
		{
			foreach (JsonData classId in jQuest["petsClassesNeeded"].List)
				quest.petsClassesNeeded.Add((int)classId);
		}
		return quest;
	}
}
