/*
 * Builds the vault with info, upgrade, move and guard buttons. Its rows show capacity from
 * VaultCapasity[level].Key and a gold figure derived from the account's gold, the basic protected
 * percentage and the bonus of a pet guarding this building. GetUpdateInfo adds the capacity
 * increase to the next level and falls back to GetInfo at max level. OpenMenu opens the guarding
 * panel with the vault title and the account's total gold.
 */
using System.Collections.Generic;
public class VaultBuilding : BaseBuilding
{
	public VaultBuilding()
	{
		UpgradeButtons = new System.Collections.Generic.List<ClickButton>();
		UpgradeButtons.Add(new ClickButton("Buttons/HUD_IconInfo", ShowInfo, true));
		UpgradeButtons.Add(new ClickButton("Buttons/HUD_IconUpgrade", Upgrade, true));
		UpgradeButtons.Add(new ClickButton("Buttons/HUD_IconMove", Move, true));
		UpgradeButtons.Add(new ClickButton("Buttons/HUD_IconGuard", OpenMenu, true));
	}

	public override List<BuildingLevelData> GetUpdateInfo()
	{
		if (Building.ReachedMaxLevel)
		{
			return GetInfo();
		}

		// Capacity gain to the next level. For example, 5000 at level 1 and 8000 at level 2 gives
		// 3000.
		int price_diff = SettingsProvider.Instance.VaultCapasity[Building.Level + 1].Key - SettingsProvider.Instance.VaultCapasity[Building.Level].Key;
		List<BuildingLevelData> result = new List<BuildingLevelData>();

		// Only the first pet whose GuardBuidlingId matches this building counts; with no guard,
		// the bonus stays 0.
		int vaultBonus = 0;
		foreach (KeyValuePair<string, Pet> pair in Account.Instance.Pets)
		{
			if (pair.Value.GuardBuidlingId == Building.id)
			{
				vaultBonus = pair.Value.VaultMineDefenceBonus(Account.Instance.Info.cash.Gold).Gold;
				break;
			}
		}

		// For example, gold 1000, a coefficient of 0.2 and a bonus of 50 give 1000*0.8-50 = 750.
		// The later int cast truncates any fraction.
		float playerGoldProtected = Account.Instance.Info.cash.Gold*(1 - SettingsProvider.Instance.PetGuardsCoefficients.BasicProtectedGoldPercentage) - vaultBonus;

		result.Add(new BuildingLevelData(Building.InfoParameter1, new Cash(SettingsProvider.Instance.VaultCapasity[Building.Level].Key, 0, 0).ToStringFull(), new Cash(price_diff, 0, 0).ToStringFull()));
		result.Add(new BuildingLevelData(Building.InfoParameter2, new Cash((int)playerGoldProtected, 0, 0).ToStringGold()));
		return result;
	}

	public override List<BuildingLevelData> GetInfo()
	{
		// Level 0 is read as level 1 so the capacity lookup has a key.
		int level = Building.Level == 0 ? 1 : Building.Level;
		int vaultCapasity = SettingsProvider.Instance.VaultCapasity[level].Key;
		List<BuildingLevelData> result = new List<BuildingLevelData>();
		var vaultBonus = 0;
		foreach (KeyValuePair<string, Pet> pair in Account.Instance.Pets)
		{
			if (pair.Value.GuardBuidlingId == Building.id)
			{
				vaultBonus = pair.Value.VaultMineDefenceBonus(Account.Instance.Info.cash.Gold).Gold;
				break;
			}
		}
		float playerGoldProtected = Account.Instance.Info.cash.Gold * (1 - SettingsProvider.Instance.PetGuardsCoefficients.BasicProtectedGoldPercentage) - vaultBonus;
		result.Add(new BuildingLevelData(Building.InfoParameter1, new Cash(vaultCapasity, 0, 0).ToStringFull()));
		result.Add(new BuildingLevelData(Building.InfoParameter2, new Cash((int)playerGoldProtected, 0, 0).ToStringGold()));
		return result;
	}

	public override void OpenMenu()
	{
        // Uses Show with false, whereas the other buildings' menus pass true.
        GuardingBuilding panel = ScreenController.Instance.Show<GuardingBuilding>(false);
        Cash totalCash = Account.Instance.Cash;
        panel.Init(this, LocalizationProvider.GetString(StringKey.VAULT_PANEL_TITLE), totalCash.Gold);
	}

	public override void PlaySound()
	{
		EnviromentSoundProvider.Instance.OnVaultOpened();
	}
}
