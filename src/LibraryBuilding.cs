/*
 * A library building where abilities are researched. Its stats come from
 * SettingsProvider.LibraryLevels, which lists the ability meta ids unlocked at each level, summed
 * over all levels up to the current one. On each FixedUpdate, Refresh rebuilds the list of
 * unlocked abilities and shows a marker when the account can afford at least one; any research in
 * progress hides the marker. An upgrade is refused while an ability is in process, and the player
 * is offered the library instead.
 */
using System.Collections.Generic;
using UnityEngine;

public class LibraryBuilding : BaseBuilding {
    [SerializeField]
    private GameObject youCanLearnAbility;
    /// <summary>
    /// Rebuilt from settings on every Refresh.
    /// </summary>
    private List<BattleAbility> unlockedAbility;

    public LibraryBuilding() {
        UpgradeButtons = new List<ClickButton>();
        UpgradeButtons.Add(new ClickButton("Buttons/HUD_IconInfo", ShowInfo, false));
        UpgradeButtons.Add(new ClickButton("Buttons/HUD_IconUpgrade", Upgrade, true));
        UpgradeButtons.Add(new ClickButton("Buttons/HUD_IconMove", Move, true));
        UpgradeButtons.Add(new ClickButton("Buttons/HUD_IconLibrary", OpenMenu, false));

        unlockedAbility = new List<BattleAbility>();
    }

    public override void OpenMenu() {
        LibraryPanel libraryPanel = ScreenController.Instance.Show<LibraryPanel>(true);
    }

    public override List<BuildingLevelData> GetUpdateInfo() {
        if (Building.ReachedMaxLevel) {
            return GetInfo();
        }
        int regNewAbility = 0;
        // Total abilities available through the current level. With 2, 3 and 1 ids at levels 1 to
        // 3 and Level 2, regNewAbility is 5.
        for (int i = 1; i <= Building.Level; i++) {
            regNewAbility += SettingsProvider.Instance.LibraryLevels[i].Count;
        }
        // The next level's count is 0 when settings have no entry for it. The level row always
        // shows a delta of 1.
        int deltaRegNewAbility = SettingsProvider.Instance.LibraryLevels.ContainsKey(Building.Level + 1)
            ? SettingsProvider.Instance.LibraryLevels[Building.Level + 1].Count
            : 0;
        return new List<BuildingLevelData>() {
            new BuildingLevelData(Building.InfoParameter1, Building.Level.ToString(), "1"),
            new BuildingLevelData(Building.InfoParameter2, regNewAbility.ToString(), deltaRegNewAbility > 0 ? deltaRegNewAbility.ToString() : string.Empty)
        };
    }

    public override List<BuildingLevelData> GetInfo() {
        int x = 0;
        int lvl = Building.Level == 0 ? 1 : Building.Level;
        // Sums up to level 1 when Level is 0. The total is shown after the learned-ability count,
        // for example "4 / 5".
        for (int i = 1; i <= lvl; i++) {
            x += SettingsProvider.Instance.LibraryLevels[i].Count;
        }
        return new List<BuildingLevelData>() {
            new BuildingLevelData(Building.InfoParameter1,lvl.ToString()),
            new BuildingLevelData(Building.InfoParameter2, Account.Instance.AbilityList.Count + " / " + x)
        };
    }

    public override bool StartUpgrade() {
        // A non-zero AbilityInProcess blocks the upgrade. The confirm popup either opens the
        // library or closes with no action.
        if (Account.Instance.AbilityInProcess() != 0) {
            MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.LIBRARY_ABILITY_IN_PROCESS), LocalizationProvider.GetString(StringKey.LIBRARY_SPEEDUP_ABILITY_IN_PROCESS), () => { OpenMenu(); }, LocalizationProvider.GetString(StringKey.LIBRARY_ABILITY_IN_PROCESS_OPEN_LIBRARY), () => { }, LocalizationProvider.GetString(StringKey.CLOSE), false);
            return false;
        }
        return base.StartUpgrade();
    }

    public override void PlaySound() {
        EnviromentSoundProvider.Instance.OnLibraryOpened();
    }

    public override void FixedUpdate() {
        Refresh();
        base.FixedUpdate();
    }

    public void Refresh() {
        if (youCanLearnAbility == null) {
            return;
        }
        RefreshUnlockedAbility();
        if (unlockedAbility.Count == 0) {
            youCanLearnAbility.SetActive(false);
            return;
        }
        bool haveEnoughResource = false;
        foreach (BattleAbility usl in unlockedAbility) {
            // Uses the comparison between the research cost and the account's Cash; one affordable
            // ability is enough to show the marker.
            if (usl.ReserchCost <= Account.Instance.Cash) {
                haveEnoughResource = true;
                break;
            }
        }
        youCanLearnAbility.SetActive(haveEnoughResource);
    }

    private static System.Action ads;

    private void RefreshUnlockedAbility() {
        unlockedAbility.Clear();

        // Level 0 is treated as level 1.
        int lvl = Building.Level == 0 ? 1 : Building.Level;

        for (int libLvl = 1; libLvl <= lvl; libLvl++) {
            List<int> metaIds = SettingsProvider.Instance.LibraryLevels[libLvl];

            foreach (int id in metaIds) {
                // Each meta id maps to its abilities by level, and only the level 1 entry is
                // checked. Missing settings are logged and skipped.
                Dictionary<int, BattleAbility> dict = SettingsProvider.Instance.AbilitiesByMetaByLevel[id];
                if (dict.Count == 0) {
                    Logger.Log(LogMode.Error, LoggerLogType.Settings,
                        new[] { "no settings for abilities" });
                    continue;
                }

                if (!dict.ContainsKey(1))
                {
                    Logger.Log(LogMode.Error, LoggerLogType.Settings,
                        new[] { "no abilities settings for level 1 for ability meta id = " + id });
                    continue;
                }
                BattleAbility ability = dict[1];
                if (ability == null) {
                    continue;
                }
                // One ability under research empties the list and stops the scan, so the marker
                // stays hidden while any research runs.
                if (ability.State == AbilityState.Researching) {
                    unlockedAbility.Clear();
                    return;
                }
                if (ability.State == AbilityState.Unlocked) {
                    unlockedAbility.Add(ability);
                }
            }
        }
    }
}
