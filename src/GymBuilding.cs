/*
 * A gym building whose stats come from SettingsProvider.GymLevels by level, with buttons for info,
 * upgrade, move and the gym panel. Each FixedUpdate scans the account's pets and shows a ready
 * marker when any pet has finished training. An upgrade is refused while any pet is training or
 * waiting to be collected, and a speed-up panel opens instead.
 */
using System.Collections.Generic;
using UnityEngine;

public class GymBuilding : BaseBuilding {
    public GymBuilding() {
        UpgradeButtons = new List<ClickButton>();
        UpgradeButtons.Add(new ClickButton("Buttons/HUD_IconInfo", ShowInfo, false));
        UpgradeButtons.Add(new ClickButton("Buttons/HUD_IconUpgrade", Upgrade, true));
        UpgradeButtons.Add(new ClickButton("Buttons/HUD_IconMove", Move, true));
        UpgradeButtons.Add(new ClickButton("Buttons/HUD_IconGym", OpenMenu, false));
    }

    [SerializeField]
    private GameObject gymingReadyToCollect;

    public int MaxPetCount {
        get { return SettingsProvider.Instance.GymLevels[Level].maxPetCount; }
    }

    public int MaxHoursTrain {
        get { return SettingsProvider.Instance.GymLevels[Level].maxHoursTrain; }
    }

    public override void OpenMenu() {
        GymPanel gymPanel = ScreenController.Instance.Show<GymPanel>(true);
        gymPanel.Init();
    }

    public override List<BuildingLevelData> GetUpdateInfo() {
        if (Building.ReachedMaxLevel) {
            return GetInfo();
        }
        // Each delta is the next level's value minus the current one and is shown only when
        // positive. For example, maxPetCount 3 followed by 4 shows 3 with a delta of 1.
        int deltaMaxPet = SettingsProvider.Instance.GymLevels[Building.Level + 1].maxPetCount - SettingsProvider.Instance.GymLevels[Building.Level].maxPetCount;
        int deltaXpPet = SettingsProvider.Instance.GymLevels[Building.Level + 1].xpPerHour - SettingsProvider.Instance.GymLevels[Building.Level].xpPerHour;
        int deltaMaxHours = SettingsProvider.Instance.GymLevels[Building.Level + 1].maxHoursTrain - SettingsProvider.Instance.GymLevels[Building.Level].maxHoursTrain;

        return new List<BuildingLevelData>() {
            new BuildingLevelData(Building.InfoParameter1, SettingsProvider.Instance.GymLevels[Building.Level].maxPetCount.ToString(), deltaMaxPet > 0 ? deltaMaxPet.ToString() : string.Empty),
            new BuildingLevelData(Building.InfoParameter2, SettingsProvider.Instance.GymLevels[Building.Level].xpPerHour.ToString(), deltaXpPet > 0 ? deltaXpPet.ToString() : string.Empty),
            new BuildingLevelData(Building.InfoParameter3, SettingsProvider.Instance.GymLevels[Building.Level].maxHoursTrain.ToString(), deltaMaxHours > 0 ? deltaMaxHours.ToString() : string.Empty)
        };
    }

    public override List<BuildingLevelData> GetInfo() {
        // Level 0 shows the level 1 figures.
        int lvl = Building.Level == 0 ? 1 : Building.Level;
        return new List<BuildingLevelData>() {
            new BuildingLevelData(Building.InfoParameter1, SettingsProvider.Instance.GymLevels[lvl].maxPetCount.ToString()),
            new BuildingLevelData(Building.InfoParameter2, SettingsProvider.Instance.GymLevels[lvl].xpPerHour.ToString()),
            new BuildingLevelData(Building.InfoParameter3, SettingsProvider.Instance.GymLevels[lvl].maxHoursTrain.ToString())
        };
    }

    public override bool StartUpgrade() {
        // A single pet that is training or ready to collect blocks the upgrade; the method returns
        // false without calling base.
        foreach (Pet pet in Account.Instance.Pets.Values) {
            if (pet.State == PetState.Gyming || pet.State == PetState.GymingReadyToCollect) {
                ShowSpeedUpSelectPanel();
                return false;
            }
        }
        return base.StartUpgrade();
    }

    public override void FixedUpdate() {
        Refresh();
        base.FixedUpdate();
    }

    public void Refresh() {
        bool readyToCollect = false;
        foreach (Pet pet in Account.Instance.Pets.Values) {
            if (pet.State == PetState.GymingReadyToCollect) {
                readyToCollect = true;
                break;
            }
        }
        // UnityEngine.Object's bool conversion treats an unassigned or destroyed marker as false,
        // so the marker is then left alone.
        if (gymingReadyToCollect) {
            gymingReadyToCollect.SetActive(readyToCollect);
        }
    }

    private void ShowSpeedUpSelectPanel() {
        PetSpeedUpSelectPanel petSpeedUpPanel = ScreenController.Instance.Show<PetSpeedUpSelectPanel>(true);
        petSpeedUpPanel.Init(LocalizationProvider.GetString(StringKey.SPEED_UP_TRAINING_TITLE), LocalizationProvider.GetString(StringKey.SPEED_UP_TRAINING_DESCRIPTION), Level, AllPetsCompletedCallBack);
    }

    /// <summary>
    /// When the panel reports all pets completed, this only closes the panel; the upgrade is not
    /// started from here.
    /// </summary>
    private void AllPetsCompletedCallBack(PetSpeedUpSelectPanel petSpeedUpPanel) {
        petSpeedUpPanel.Close();
    }

    public override void PlaySound() {
        EnviromentSoundProvider.Instance.OnGymOpened();
    }
}
