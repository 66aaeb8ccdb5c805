/*
 * City hall behaviour on the HUD: a guard panel menu, and info rows for builder slots and guardian
 * pet slots. The rows are read from SettingsProvider by the hall's Level, with increases for the
 * next level. The constructor fills two button sets, one with info, upgrade and guard, and one
 * with info, abort and speed-up.
 */
using System.Collections.Generic;

public class CityHallBuilding : BaseBuilding
{
	public CityHallBuilding()
	{
		UpgradeButtons = new List<ClickButton>();
		UpgradeButtons.Add(new ClickButton("Buttons/HUD_IconInfo", ShowInfo, false));
		UpgradeButtons.Add(new ClickButton("Buttons/HUD_IconUpgrade", Upgrade, true));
		UpgradeButtons.Add(new ClickButton("Buttons/HUD_IconGuard", OpenMenu, false));

		SpeedUpButtons = new List<ClickButton>();
		SpeedUpButtons.Add(new ClickButton("Buttons/HUD_IconInfo", ShowInfo, false));
		SpeedUpButtons.Add(new ClickButton("Buttons/HUD_IconAbort", CancelBuildUpgrade, true));
		SpeedUpButtons.Add(new ClickButton("Buttons/HUD_IconBoostUpgrade", SpeedUp, true));
	}

	public override void OpenMenu ()
	{
		ScreenController.Instance.Show<CityGuardPanel>(true);
	}

	public override List<BuildingLevelData> GetUpdateInfo()
	{
		// A hall at its last level has no next-level row, so only the current values are shown.
		if (Building.ReachedMaxLevel)
			return  GetInfo();
		List<BuildingLevelData> list = new List<BuildingLevelData>();
		// If level 2 allows 2 slots and level 3 allows 3, the delta is 3 - 2 = 1 and is shown as
		// "1". A delta of zero or less becomes an empty string. The tables must contain Level+1.
		int tempCityHallBuildSlots = SettingsProvider.Instance.CityHallBuildingsCanBuildSimuntaniuslyAtLevel[Building.Level+1] - City.Instance.BuildingsCanBuildSimuntaniusly;
		int tempGuardPetsSlot = SettingsProvider.Instance.MaxGuardianPets[Building.Level+1] - SettingsProvider.Instance.MaxGuardianPets[Building.Level];
		list.Add(new BuildingLevelData(Building.InfoParameter1, SettingsProvider.Instance.CityHallBuildingsCanBuildSimuntaniuslyAtLevel[Building.Level].ToString(), tempCityHallBuildSlots > 0 ? tempCityHallBuildSlots.ToString() : string.Empty));
		list.Add(new BuildingLevelData(Building.InfoParameter2, SettingsProvider.Instance.MaxGuardianPets[Building.Level].ToString(), tempGuardPetsSlot > 0 ? tempGuardPetsSlot.ToString() : string.Empty));
		return list;
	}

	public override List<BuildingLevelData> GetInfo()
	{
		// Level lags behind while the hall is upgrading, so these rows show the completed level.
		int level = Building.Level;
		return new List<BuildingLevelData>()
		{
			new BuildingLevelData(Building.InfoParameter1, City.Instance.BuildingsCanBuildSimuntaniusly.ToString()),
			new BuildingLevelData(Building.InfoParameter2, SettingsProvider.Instance.MaxGuardianPets[level].ToString())
		};
	}

	public override List<AchievementComponent> UnlockedAfterUpgrade ()
	{
		// The unlocks listed are the ones that come with the next reported level.
		return City.Instance.UnlockedAtLevel((int)BuildingId.Hall, Building.Level + 1);
	}

	public override void PlaySound()
	{
		EnviromentSoundProvider.Instance.OnCityHallOpened();
	}
}
