/*
 * Builds the stables building with info, upgrade, stables-panel and book-panel buttons. Its info
 * rows read StablesSettings by level: Key fills the first row, Value fills the third, and the
 * account's extraPetSlots fills the second. GetUpdateInfo adds next-level differences and falls
 * back to GetInfo at max level.
 */
using System.Collections.Generic;
public class StablesBuilding : BaseBuilding
{
	public StablesBuilding()
	{
		UpgradeButtons = new System.Collections.Generic.List<ClickButton>();

		UpgradeButtons.Add(new ClickButton("Buttons/HUD_IconInfo", ShowInfo, false));
		UpgradeButtons.Add(new ClickButton("Buttons/HUD_IconUpgrade", Upgrade, true));
		UpgradeButtons.Add(new ClickButton("Buttons/HUD_IconStables", OpenMenu, false));
		UpgradeButtons.Add(new ClickButton("Buttons/HUD_BookOfCompet", BookOfCompet, false));
	}

	public void BookOfCompet()
	{
		ScreenController.Instance.Show<BookOfCompetPanel>(true);
	}

	/// <summary>
	/// Unlike SpotBuilding, base.OpenMenu is not called here.
	/// </summary>
	public override void OpenMenu()
	{
		ScreenController.Instance.Show<StablesPanel>(true);
	}
	
	public override List<BuildingLevelData> GetUpdateInfo()
	{
		if (Building.ReachedMaxLevel)
		{
			return GetInfo();
		}

		// Each difference is the next level's entry minus the current one. For example, Key 10 at
		// level 2 and 15 at level 3 gives price 5. A difference is shown only when positive,
		// otherwise as an empty string. Both levels must exist in StablesSettings.
		int price = SettingsProvider.Instance.StablesSettings[Building.Level+1].Key - SettingsProvider.Instance.StablesSettings[Building.Level].Key;
		int incomeSaps = SettingsProvider.Instance.StablesSettings[Building.Level+1].Value - SettingsProvider.Instance.StablesSettings[Building.Level].Value;

		return new List<BuildingLevelData>()
		{
			new BuildingLevelData(Building.InfoParameter1, "<sprite=3> " + SettingsProvider.Instance.StablesSettings[Building.Level].Key.ToString(), price > 0 ? price.ToString() :  string.Empty),
			new BuildingLevelData(Building.InfoParameter2, "<sprite=3> " + Account.Instance.Info.extraPetSlots.ToString()),
			new BuildingLevelData(Building.InfoParameter3, "<sprite=3> " + SettingsProvider.Instance.StablesSettings[Building.Level].Value, incomeSaps > 0 ? incomeSaps.ToString() : string.Empty),
		};
	}

	/// <summary>
	/// Indexes Building.Level directly, with no fallback for level 0.
	/// </summary>
	public override List<BuildingLevelData> GetInfo()
	{
		return new List<BuildingLevelData>()
		{
			new BuildingLevelData(Building.InfoParameter1, "<sprite=3> " + SettingsProvider.Instance.StablesSettings[Building.Level].Key.ToString()),
			new BuildingLevelData(Building.InfoParameter2, "<sprite=3> " + Account.Instance.Info.extraPetSlots.ToString()),
			new BuildingLevelData(Building.InfoParameter3, "<sprite=3> " + SettingsProvider.Instance.StablesSettings[Building.Level].Value)
		};
	}

	public override void PlaySound()
	{
		EnviromentSoundProvider.Instance.OnStablesOpened();
	}
}
