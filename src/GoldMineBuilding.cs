/*
 * A gold mine building that accrues gold from elapsed time and lets the player collect it into the
 * account. Init reads the capacity and hourly rate from the building data and creates the
 * coin-collect animation. While the building is in the Default state above level 0, FixedUpdate
 * recomputes the mined amount from the building's start time. Refresh shows the coin object once
 * more than a quarter hour's output has built up. Collection through the button, the coin object
 * or an upgrade is sent to BusinessManagement and applied in its callback. GetInfo and
 * GetUpdateInfo build the stat rows shown in the panels.
 */
using System.Collections.Generic;
using UnityEngine;

public class GoldMineBuilding : BaseBuilding, IUIUpdatable {
    /// <summary>
    /// Fraction of goldPerHour that must be mined before the coins show or a tap on them collects.
    /// At 100 gold per hour the threshold is 25.
    /// </summary>
    private const float PERCENTAGE_TO_SHOW_GOLD_MINED_DEPENDED_IN_TIME = 0.25f;
    [SerializeField]
    protected GameObject coinGO;

    private int goldPerHour;
    private int goldCapasity;

    [SerializeField]
    private int goldMined;
    public GoldCollectAnimator goldCollectAnimator;

    public GoldMineBuilding() {
        UpgradeButtons = new List<ClickButton>();
        UpgradeButtons.Add(new ClickButton("Buttons/HUD_IconInfo", ShowInfo, false));
        UpgradeButtons.Add(new ClickButton("Buttons/HUD_IconUpgrade", Upgrade, true));
        UpgradeButtons.Add(new ClickButton("Buttons/HUD_IconMove", Move, true));
        UpgradeButtons.Add(new ClickButton("Buttons/HUD_IconGuard", OpenMenu, true));
        UpgradeButtons.Add(new ClickButton("Buttons/HUD_IconGold", CollectGold, false));
    }

    #region Properties

    public int GoldCapasity {
        get { return goldCapasity; }
    }

    public int GoldMined {
        get { return goldMined; }
        // Clamps to 0..goldCapasity. With a capacity of 500, setting 620 stores 500 and setting -5
        // stores 0. goldCapasity must be set first, as Init does, or any positive value is capped
        // by its current value.
        set {
            if (value > goldCapasity) {
                goldMined = goldCapasity;
            }
            else if (value < 0) {
                goldMined = 0;
            }
            else {
                goldMined = value;
            }
        }
    }

    #endregion


    public override void Init() {
        goldCapasity = Building.Capacity;
        goldPerHour = Building.GoldPerHour;
        // Hours since Building.TimeStarted times goldPerHour, truncated. For example, 90 minutes
        // at 100 per hour gives 5400/60/60*100 = 150, which the setter then caps at capacity.
        GoldMined = (int) ((float) (TimeUtil.Now - Building.TimeStarted).TotalSeconds/60/60*goldPerHour);
        goldCollectAnimator =
            (Instantiate(Resources.Load("Prefabs/CoinsCollectAnimator") as GameObject) as GameObject).
                GetComponent<GoldCollectAnimator>();
        goldCollectAnimator.Init(coinGO.transform);
        // Parenting the animator to this building means it is destroyed along with it.
        goldCollectAnimator.transform.parent = transform;
    }

    public override void Awake() {
        base.Awake();
        Refresh();
    }

    public override void Upgrade() {
        // Collects the mined gold before the base upgrade runs.
        CollectGold();
        base.Upgrade();
    }

    public override void OpenMenu() {
        GuardingBuilding guardPanel = ScreenController.Instance.Show<GuardingBuilding>(false);
        int copyOfGoldMined = GoldMined;
        guardPanel.Init(this, LocalizationProvider.GetString(StringKey.GOLD_MINE_PANEL_TITLE), copyOfGoldMined);
    }

    public override void OnPress(bool isDown) {
        // Only the release of a press is passed to the base handler; the press itself is ignored.
        if (!isDown) {
            base.OnPress(isDown);
        }
    }

    public void CollectGolds() {
        // Collects only for a completed building that holds at least the threshold amount.
        if (Building.IsCompleted && GoldMined >= (goldPerHour * PERCENTAGE_TO_SHOW_GOLD_MINED_DEPENDED_IN_TIME)) {
            CollectGold();
        }
    }

    private void CollectGold() {
        // Collection is ignored while the offline tutorial is running.
        if (TutorialManager.Instance != null && TutorialManager.Instance.TutorialOfflineInProcess()) {
            return;
        }
        if (Account.Instance.Cash.Gold == Account.Instance.Info.maxGold) {
            ScreenController.Instance.GetPanel<HUDPanel>().ShowMovableText("Your vault is full", Color.yellow);
            return;
        }
        int realCollectedGoldReadyToCollect = 0;
        // Caps the amount at the vault's free space. With 900 gold, a 1000 maximum and 250 mined,
        // 100 is collected.
        if (Account.Instance.Cash.Gold + GoldMined > Account.Instance.Info.maxGold) {
            realCollectedGoldReadyToCollect = Account.Instance.Info.maxGold - Account.Instance.Cash.Gold;
        }
        else {
            realCollectedGoldReadyToCollect = GoldMined;
        }
        // The amount is computed before the request and captured by the first callback.
        // MainController.RequestErrorHappened is passed as the error handler.
        BusinessManagement.CollectGold(Building.id, () => {
            if (realCollectedGoldReadyToCollect > 0)
            {
                MyGAWrapper.NewDesignEvent("GOLD_RECEIVED:Collcet from goldmine", realCollectedGoldReadyToCollect);
				MyGAWrapper.NewResourceEvent(MyGAWrapper.GAResourceFlowType.Source, "gold", realCollectedGoldReadyToCollect, "from goldmine", BuildingId.ToString());


                ScreenController.Instance.GetPanel<HUDPanel>().ShowMovableText("+" + new Cash(realCollectedGoldReadyToCollect), Color.yellow);
                // At most 10 coins are animated, whatever the amount.
                goldCollectAnimator.Play(Mathf.Min(10, realCollectedGoldReadyToCollect));
                // Resets only the local count; FixedUpdate recomputes it from Building.TimeStarted
                // on its next tick.
                GoldMined = 0;
            }
            Refresh();
            EnviromentSoundProvider.Instance.OnCollectGold();
        }, MainController.Instance.RequestErrorHappened);
    }

    public void Refresh() {
        if (GoldMined > (goldPerHour * PERCENTAGE_TO_SHOW_GOLD_MINED_DEPENDED_IN_TIME)) {
            if (!coinGO.activeInHierarchy) {
                coinGO.SetActive(true);
            }
        }
        else {

            if (coinGO != null && coinGO.activeInHierarchy) {
                coinGO.SetActive(false);
            }
        }
    }

    public override void FixedUpdate() {
        if (State == BuildingState.Default && Level > 0) {
            // Same elapsed-hours formula as Init, reapplied every physics tick and clamped by the
            // setter.
            GoldMined = (int) ((float) (TimeUtil.Now - Building.TimeStarted).TotalSeconds/60/60*goldPerHour);
            Refresh();
        }
        base.FixedUpdate();
    }

    public override List<BuildingLevelData> GetUpdateInfo() {
        if (Building.ReachedMaxLevel) {
            return GetInfo();
        }
        // For each level, GoldMineSettings pairs storage (Key) with gold per hour (Value). The
        // deltas compare the next level with the current values and are shown only when positive.
        int deltaStorage = SettingsProvider.Instance.GoldMineSettings[Building.Level + 1].Key - goldCapasity;
        int deltaMining = SettingsProvider.Instance.GoldMineSettings[Building.Level + 1].Value - goldPerHour;
        int defenceBonus = 0;
        // Only the first pet found guarding this building adds a defence bonus.
        foreach (var pet in Account.Instance.Pets) {
            if (pet.Value.GuardBuidlingId == Building.id) {
                defenceBonus = (int) (pet.Value.GoldMineDefenceBonus(GoldMined).Gold);
                break;
            }
        }
        // Example: with 200 mined, MiningProtection 0.5 and a bonus of 30, 200*0.5-30 gives 70.
        float savedGold = (GoldMined*(1 - SettingsProvider.Instance.PetGuardsCoefficients.MiningProtection)) -
                          defenceBonus;
        return new List<BuildingLevelData>() {
            new BuildingLevelData(Building.InfoParameter1,
                new Cash(SettingsProvider.Instance.GoldMineSettings[Building.Level].Key).ToStringFull(),
                deltaStorage > 0 ? deltaStorage.ToString() : string.Empty),
            new BuildingLevelData(Building.InfoParameter2,
                new Cash(SettingsProvider.Instance.GoldMineSettings[Building.Level].Value).ToStringFull(),
                deltaMining > 0 ? deltaMining.ToString() : string.Empty),
            new BuildingLevelData(Building.InfoParameter3, new Cash((int) savedGold).ToStringGold())
        };
    }

    public override List<BuildingLevelData> GetInfo() {
        // Level 0 shows the level 1 figures.
        int lvl = Building.Level == 0 ? 1 : Building.Level;
        List<BuildingLevelData> data = new List<BuildingLevelData>();
        int defenceBonus = 0;
        foreach (var pet in Account.Instance.Pets) {
            if (pet.Value.GuardBuidlingId == Building.id) {
                defenceBonus = (int) (pet.Value.GoldMineDefenceBonus(GoldMined).Gold);
                break;
            }
        }
        float savedGold = (GoldMined*(1 - SettingsProvider.Instance.PetGuardsCoefficients.MiningProtection)) -
                          defenceBonus;
        data.Add(new BuildingLevelData(Building.InfoParameter1,
            new Cash(SettingsProvider.Instance.GoldMineSettings[lvl].Key).ToStringFull()));
        data.Add(new BuildingLevelData(Building.InfoParameter2,
            new Cash(SettingsProvider.Instance.GoldMineSettings[lvl].Value).ToStringFull()));
        data.Add(new BuildingLevelData(Building.InfoParameter3, new Cash((int) savedGold).ToStringGold()));
        return data;
    }

    public override int GetIdentifier() {
        return 20;
    }

    public override void PlaySound() {
        EnviromentSoundProvider.Instance.OnGoldMineOpened();
    }

    #region IUIUpdatable

    /// <summary>
    /// Text for periodic UI updates: the mined gold formatted as Cash.
    /// </summary>
    public string GetUpdatableString() {
        return new Cash(GoldMined).ToString();
    }

    #endregion
}
