/*
 * Builds the veterinarian with info, upgrade and move buttons, and its OpenMenu just shows the
 * info view. Rows come from VeterenarianLevels: regeneration percent, tick interval, extra beast
 * slots and beast speed-up percent. GetUpdateInfo shows current values with next-level differences
 * and returns an empty list when either level is missing. GetInfo logs a settings error and
 * returns an empty list when its level has no entry.
 */
using System.Collections.Generic;
using UnityEngine;

public class VeterinarianBuilding : BaseBuilding
{
	public VeterinarianBuilding()
	{
		UpgradeButtons = new List<ClickButton>();
		UpgradeButtons.Add(new ClickButton("Buttons/HUD_IconInfo", ShowInfo, false));
		UpgradeButtons.Add(new ClickButton("Buttons/HUD_IconUpgrade", Upgrade, true));
		UpgradeButtons.Add(new ClickButton("Buttons/HUD_IconMove", Move, true));
	}

	public override void OpenMenu()
	{
		ShowInfo();
	}

	public override List<BuildingLevelData> GetUpdateInfo()
	{
		if (Building.ReachedMaxLevel)
		{
			return GetInfo();
		}

		// Both keys are checked before any indexing, so a gap in the settings yields an empty list
		// instead of a KeyNotFoundException.
		if (!SettingsProvider.Instance.VeterenarianLevels.ContainsKey(Building.Level) || !SettingsProvider.Instance.VeterenarianLevels.ContainsKey(Building.Level + 1))
		{
			return new List<BuildingLevelData>();
		}

		// Each difference is the next level's value minus the current one. For example, a tick
		// interval of 5 then 4 gives tickDiff -1.
		float regenDiff = SettingsProvider.Instance.VeterenarianLevels[Building.Level + 1].bonusRegenerationPerc - SettingsProvider.Instance.VeterenarianLevels[Building.Level].bonusRegenerationPerc;
		float tickDiff = SettingsProvider.Instance.VeterenarianLevels[Building.Level + 1].tickIntervalMin - SettingsProvider.Instance.VeterenarianLevels[Building.Level].tickIntervalMin;
		int slotsDiff = SettingsProvider.Instance.VeterenarianLevels[Building.Level + 1].bonusBeastsSlots - SettingsProvider.Instance.VeterenarianLevels[Building.Level].bonusBeastsSlots;
		int decreaseDiff = SettingsProvider.Instance.VeterenarianLevels[Building.Level + 1].decreaseBeastInterval - SettingsProvider.Instance.VeterenarianLevels[Building.Level].decreaseBeastInterval;

		// The regeneration difference appears only when positive, while the other three appear
		// whenever nonzero, so a shrinking tick interval shows a negative value. Only the speed-up
		// row gets a "%" suffix here. Rows use InfoParameter1 and InfoParameter3, and the other
		// two labels are localized strings.
		return new List<BuildingLevelData>()
		{
			new BuildingLevelData(Building.InfoParameter1, SettingsProvider.Instance.VeterenarianLevels[Building.Level].bonusRegenerationPerc.ToString(), regenDiff > 0 ? regenDiff.ToString() :  string.Empty),
			new BuildingLevelData(Building.InfoParameter3, SettingsProvider.Instance.VeterenarianLevels[Building.Level].tickIntervalMin.ToString(), tickDiff != 0 ? tickDiff.ToString() :  string.Empty),
			new BuildingLevelData(LocalizationProvider.GetString(StringKey.VETERINARIAN_BUILDING_EXTRA_BEAST_SLOTS), SettingsProvider.Instance.VeterenarianLevels[Building.Level].bonusBeastsSlots.ToString(), slotsDiff != 0 ? slotsDiff.ToString() :  string.Empty),
			new BuildingLevelData(LocalizationProvider.GetString(StringKey.VETERINARIAN_BUILDING_EXTRA_BEAST_SPEEDUP), SettingsProvider.Instance.VeterenarianLevels[Building.Level].decreaseBeastInterval.ToString() + "%", decreaseDiff != 0 ? decreaseDiff.ToString()+"%" :  string.Empty),
		};
	}

	public override List<BuildingLevelData> GetInfo()
	{
		// The level used for display falls back from 0 to 1, and the presence check and all
		// rows use that level.
		int level = Building.Level == 0 ? 1 : Building.Level;
		// Filled only after the settings check passes, and the early return hands back a separate
		// empty list.
		var result = new List<BuildingLevelData>();

		if (!SettingsProvider.Instance.VeterenarianLevels.ContainsKey(level))
		{
			// The log message reports the adjusted level, which is the key that was checked.
			Logger.Log(LogMode.Error, LoggerLogType.Settings, "no veterenarial settings for level "+level);
			return new List<BuildingLevelData>();
		}

		// Unlike GetUpdateInfo, regeneration gets a "%" suffix and the tick interval gets the
		// localized short-minute suffix.
		result.Add(new BuildingLevelData(Building.InfoParameter1, SettingsProvider.Instance.VeterenarianLevels[level].bonusRegenerationPerc.ToString()+"%"));
		result.Add(new BuildingLevelData(Building.InfoParameter3, SettingsProvider.Instance.VeterenarianLevels[level].tickIntervalMin.ToString() + LocalizationProvider.GetString(StringKey.TIME_SHORT_MINUTE)));
		result.Add(new BuildingLevelData(LocalizationProvider.GetString(StringKey.VETERINARIAN_BUILDING_EXTRA_BEAST_SLOTS), SettingsProvider.Instance.VeterenarianLevels[level].bonusBeastsSlots.ToString()));
		result.Add(new BuildingLevelData(LocalizationProvider.GetString(StringKey.VETERINARIAN_BUILDING_EXTRA_BEAST_SPEEDUP), SettingsProvider.Instance.VeterenarianLevels[level].decreaseBeastInterval.ToString() + "%"));

		return result;
	}

	public override void PlaySound()
	{
		EnviromentSoundProvider.Instance.OnVeterinarianOpened();
	}
}
