/*
 * Lets the player pick a raid opponent for one pet and start the fight. Show reads the pet id from
 * the screen controller's shared data. When the grid is empty, LoadList pays for a search, and
 * InitView turns the result into grid items; choosing an item enables the raid button if its cost
 * is affordable. StartRaidButton confirms, DoRaid checks the pet's health, and the StartRaid
 * coroutine sends either an auto raid, whose result arrives through AutoRaidInterapted, or a
 * manual battle. Meanwhile Update runs an autostart countdown that closes the panel when it runs
 * out, and it periodically asks the server which listed opponents are still available.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using System.Linq;

public class RaidPlayerPanel : BasePanel
{
    [SerializeField]
    protected TextMeshProUGUI title;

    [SerializeField]
    protected TextMeshProUGUI timeLeftToAutostart;

    [SerializeField]
    protected TextMeshProUGUI timeLeftToAutostartLabel;

    [SerializeField]
    protected TextMeshProUGUI nextOppontntsButtonLabel;

    [SerializeField]
    protected TextMeshProUGUI autoBattleTitle;

    [SerializeField]
    protected TextMeshProUGUI raidPlayerButtonText;

    [SerializeField]
    protected TextMeshProUGUI InfoTitleText;

    [SerializeField]
    protected TextMeshProUGUI InfoDescriptionText;

    [SerializeField]
    protected GridLayoutGroup grid;

    [SerializeField]
    protected Button nextButton;

    [SerializeField]
    protected Toggle autobattle;

    [SerializeField]
    protected Button raidButton;

    [SerializeField]
    protected GameObject infoPanel;

    [SerializeField]
    protected TextMeshProUGUI raidCostText;

    /// <summary>
    /// Items currently in the grid; each InitView rebuilds the list, and selection and availability
    /// checks walk it.
    /// </summary>
    protected List<RaidPlayerItem> raidOponentsItems = new List<RaidPlayerItem>();
    /// <summary>
    /// Every opponent id shown since the panel was created; it is sent with each search and
    /// availability check and is not cleared here.
    /// </summary>
    private List<string> seenRaidOponentsId = new List<string>(); 
    private Pet playerPet
    {
        get
        {
            // Null when the account holds no pet with the stored id, including while the id is
            // empty.
            if (Account.Instance.Pets.ContainsKey(petId)) return Account.Instance.Pets[petId];
            return null;
        }
    }

    private RaidPlayerItem selectedPlayer;

    /// <summary>
    /// Seconds left on the autostart countdown; Update decreases it only while doCooldown is set.
    /// </summary>
    private float timeToClose;
    private bool doCooldown;
    private Cash priceToSearch;

    private string petId = string.Empty;
    Action closeAction;
    private int raidRefreshTimeout;
    /// <summary>
    /// Seconds since the last availability check, compared against raidRefreshTimeout in Update.
    /// </summary>
    private float timeToRefresh = 0;

    public override void Close()
    {
        // Clears the shared pet id before closing; Show reads it again on the next open.
        ScreenController.Instance.SetData(DataType.BattlePetID, string.Empty);

        base.Close();
    }

    public override void Show()
    {
        base.Show();

        petId = (string)ScreenController.Instance.GetData(DataType.BattlePetID);




        // The search price is (level + 1) times the per-level price from settings, placed in the
        // first Cash field; level 2 with a price of 50 gives 150.
        priceToSearch = new Cash(((int)Account.Instance.Level + 1) * SettingsProvider.Instance.GetRaidSearchPricesForCityHallLevel(Account.Instance.Level), 0, 0);
        raidRefreshTimeout = SettingsProvider.Instance.RaidRefreshTimeout;
        // Restarts the countdown only when a list from an earlier open is still present.
        StartCountDown();
        // The panel is reused: the last raid hid the grid and disabled the search.
        grid.gameObject.SetActive(true);
        nextButton.interactable = true;

        // A grid that still holds items from the last open is kept, and no new paid search runs.
        if (grid.transform.childCount == 0)
            LoadList();
    }

    public void AddCustomCloseAction(Action closeAction)
    {
        // Only one action is kept, and a later call replaces it. It runs before closing in
        // CustomClose and CloseByInputButton.
        this.closeAction = closeAction;
    }

    protected void InitView(List<RaidPlayer> players)
    {
        // Recolours the search label against the current cash, which the paid search may have
        // changed.
        Refresh();

        raidOponentsItems.Clear();

        var parent = grid.transform;
        selectedPlayer = null;
        raidCostText.text = string.Empty;
        raidButton.interactable = false;
        // Destroy takes effect at frame end, but the list was already cleared above, so code
        // walking raidOponentsItems sees only the new items.
        for (int i = parent.childCount - 1; i >= 0; i--)
            Destroy(parent.GetChild(i).gameObject);

        // With no opponents, confirming the popup closes the panel, and the countdown below does
        // not start because the list is empty.
        if (players.Count == 0)
        {
            MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.RAID_POPUP_NO_ENEMIES_TITLE),
                                                     LocalizationProvider.GetString(StringKey.RAID_POPUP_NO_ENEMIES_DESCRIPTION),
                                                     () => Close());
        }
        else
        {
            foreach (var player in players)
            {
                var prefab = ResourcesManager.GetUIPrefab("RaidPlayerItem");
                var obj = Instantiate(prefab);
                obj.transform.SetParent(grid.transform, false);
                var raidPlayerItem = obj.GetComponent<RaidPlayerItem>();
                raidPlayerItem.Init(player);
                raidOponentsItems.Add(raidPlayerItem);
                // Selecting the item calls OnRaidPlayerSelected with it.
                raidPlayerItem.RaidPlayerSelected += OnRaidPlayerSelected;

                // Recorded here and sent with later searches and availability checks.
                seenRaidOponentsId.Add(player.id);
            }
        }

        OnLocalizationUpdated();
        StartCountDown();
    }

    private void OnRaidPlayerSelected(RaidPlayerItem selectedItem)
    {
        selectedPlayer = selectedItem;

        raidCostText.text = selectedItem.player.raidCost.ToString();

        // An unaffordable cost shows in red and keeps the raid button disabled, but the selection
        // still changes.
        if (selectedItem.player.raidCost > Account.Instance.Cash)
        {
            raidButton.interactable = false;
            raidCostText.color = Color.red;
        }
        else
        {
            raidButton.interactable = true;
            raidCostText.color = Color.white;
        }

        // Clears the highlight on every item before highlighting the chosen one, so only one shows
        // as selected.
        foreach (var raidPlayerItem in raidOponentsItems)
        {
            raidPlayerItem.Select(false);
        }

        selectedPlayer.Select(true);
    }

    public void StartRaidButton()
    {
        // Without a selection the button does nothing.
        if (selectedPlayer != null)
        {
            // Pauses the countdown while the confirm popup is open. Cancelling resumes it from the
            // remaining time, not from the start.
            doCooldown = false;
            MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.RAID_POPUP_FIGHT_TITLE),
                                                     string.Format(LocalizationProvider.GetString(StringKey.RAID_POPUP_FIGHT_DESCRIPTION), selectedPlayer.player.name),
                                                     () =>
                                                     {
                                                         MyGAWrapper.NewDesignEvent("GOLD_SPEND:Raid:" + Account.Instance.Level, Account.Instance.Level);
                                                         DoRaid(selectedPlayer.player);
                                                     }, () =>
                                                     {
                                                         doCooldown = true;
                                                     });

        }
    }

    public void OnInfoButtonClicked()
    {
        infoPanel.SetActive(!infoPanel.activeInHierarchy);
    }

    #region Load List

    private void LoadList()
    { 


        // The label is set before the cash check, so the price is visible even when the search is
        // refused.
        nextOppontntsButtonLabel.text = string.Format(LocalizationProvider.GetString(StringKey.RAID_PANEL_NEXT_OPPONENTS) + "\n", priceToSearch.ToString());

        // When the player cannot pay, the label turns red, the cash shop popup opens and no
        // request is sent.
        if (priceToSearch > Account.Instance.Cash)
        {
            nextOppontntsButtonLabel.color = Color.red;
            MainController.Instance.ShowPopupToOpenCashShop(priceToSearch);
            return;
        }
        nextOppontntsButtonLabel.color = Color.white;

        EnviromentSoundProvider.Instance.OnPursacheGold();
        // Sends the already-seen ids; on success InitView rebuilds the grid.
        BattleManagement.GetPlayersForRaid(seenRaidOponentsId,
                                            (list) => { InitView(list); },
                                            MainController.Instance.RequestErrorHappened);
        // The gold-spend analytics events are sent right after the request is issued, without
        // waiting for its result, and only when the pet still exists.
        if (playerPet != null)
        {
            MyGAWrapper.NewDesignEvent("GOLD_SPEND:Search opponent in raid:" + Account.Instance.Level, priceToSearch.Gold);
            MyGAWrapper.NewResourceEvent(MyGAWrapper.GAResourceFlowType.Sink, "gold", priceToSearch.Gold, "Search opponent in raid", Account.Instance.Level.ToString());
        }
    }

    #endregion

    private void StartCountDown()
    {
        // With no listed opponents the countdown state is left as it is, so an empty panel does
        // not start the countdown here.
        if (raidOponentsItems.Count > 0)
        {
            doCooldown = true;
            timeToClose = SettingsProvider.Instance.TimeToWaitForAutostartRaid;
        }
    }

    public void GetNextRaidOponents()
    {
        LoadList();

        // The button is disabled for two seconds even when LoadList stopped for lack of cash.
        nextButton.interactable = false;
        StartCoroutine(EnableNextButton());
    }

    private IEnumerator EnableNextButton()
    {
        yield return new WaitForSeconds(2.0f);
        nextButton.interactable = true;
    }

    private void DestroyRaidPlayerItemInGrid(RaidPlayer player)
    {
        var item = raidOponentsItems.FirstOrDefault(o => o.player.id == player.id);

        raidOponentsItems.Remove(item);

        Destroy(item.gameObject);
    }

    void AutoRaidInterapted(string message)
    {
        // Unregisters itself first, so the handler reacts to a single fight result.
        ConnectionManager.Instance.UnRegisterAnytimeResponce(ServerRequestsCodes.AsyncFightData, AutoRaidInterapted);
        // Called with the start-raid request code once the fight result has arrived.
        ConnectionManager.Instance.ProcessNextIfTopRequestIsThis(ServerRequestsCodes.StartRaid);

        var fightData = TurnFightResponce.GetData(message);
        ShowPetPanel(fightData);
    }

    private void ShowPetPanel(TurnFightData data)
    {
        // Closes every screen, this panel included, before opening the result screens.
        ScreenController.Instance.CloseAll();

        // Arena logs map to an arena battle, beast logs to a beast battle, and any other log type
        // to a raid.
        var battleType = data.logType == FightLogType.Arena ? BattleType.Arena : data.logType == FightLogType.Beasts ? BattleType.Beast : BattleType.Raid;

        ScreenController.Instance.Show<PetDetailsPanel>(true).InitAfterFight(data.player.pet.ID, battleType);
        // The end popup is opened after the pet details panel.
        ScreenController.Instance.Show<AutoBattleEndPopup>(false).Init(data);

        Account.Instance.ContinueSubscribeSearch();
    }

    #region Buttons Callbacks

    public void DoRaid(RaidPlayer raidPlayer)
    {
        // A pet below full health gets a popup with two choices: restore health first, or fight as
        // is.
        if (playerPet.Stats.Health < playerPet.Stats.MaxHealth)
        {
            MainController.Instance.ShowConfirmPopup(
                LocalizationProvider.GetString(StringKey.POPUP_NOT_MAX_HEALTH_TITLE),
                LocalizationProvider.GetString(StringKey.POPUP_NOT_MAX_HEALTH_DESCRIPTION),
                () =>
                {
                    // After the health speed-up completes, the label is refreshed and the raid
                    // starts the same way as on the full-health path.
                    playerPet.SpeedUpHealth(() =>
                    {
                        Refresh();

                        var hud = ScreenController.Instance.GetPanel<HUDPanel>();
                        hud.ShowBackground = true;
                        nextButton.interactable = false;
                        grid.gameObject.SetActive(false);

                        StartCoroutine(StartRaid(raidPlayer));
                    }, null);
                },
                LocalizationProvider.GetString(StringKey.POPUP_NOT_MAX_HEALTH_BUTTON_RESTORE),
                () =>
                {
                    // Fighting as is is refused when the pet's health is low; only an information
                    // popup is shown.
                    if (playerPet.Stats.HealthLow30percent)
                    { 
                        MainController.Instance.ShowConfirmPopup(
                        LocalizationProvider.GetString(StringKey.POPUP_NOT_MAX_HEALTH_TITLE),
                        LocalizationProvider.GetString(StringKey.POPUP_NOT_MAX_HEALTH_DESCRIPTION_BLOCKED),
false);
                    return;
                    }

                    var hud = ScreenController.Instance.GetPanel<HUDPanel>();
                    hud.ShowBackground = true;
                    nextButton.interactable = false;
                    grid.gameObject.SetActive(false);

                    StartCoroutine(StartRaid(raidPlayer));
                },
                  LocalizationProvider.GetString(StringKey.POPUP_NOT_MAX_HEALTH_BUTTON_FIGHT),
                  false);
            return;
        }


        // Every path that starts a raid first turns on the HUD background, disables the search and
        // hides the grid; RaidRefused undoes the last two.
        var hud1 = ScreenController.Instance.GetPanel<HUDPanel>();
        hud1.ShowBackground = true;
        nextButton.interactable = false;
        grid.gameObject.SetActive(false);

        StartCoroutine(StartRaid(raidPlayer));
    }

    #endregion

    // A refused raid shows the opponents and the search again in the open panel.
    private void RaidRefused(RawResponce raw)
    {
        // This is the failure callback of both requests in StartRaid.
        grid.gameObject.SetActive(true);
        nextButton.interactable = true;
        MainController.Instance.RequestErrorHappened(raw);
    }

    public IEnumerator StartRaid(RaidPlayer raidPlayer, float delay = 2.0f)
    {
        // By default the raid waits two seconds after the grid was hidden.
        yield return new WaitForSeconds(delay);

        // The auto raid is used when the toggle is on or the opponent has no guard pet; otherwise
        // a manual battle starts.
        if (autobattle.isOn || raidPlayer.guardPet == null)
        {
            MyGAWrapper.NewDesignEvent("RAID_START:" + ((raidPlayer.guardPet == null) ? "NO GUARD" : "AUTO:" + Account.Instance.Level));
            // The handler is registered before the request is sent, so it is in place when the
            // fight data arrives.
            ConnectionManager.Instance.RegisterAnytimeResponce(ServerRequestsCodes.AsyncFightData, AutoRaidInterapted);
            // This path passes the resolved pet's ID, while the manual path below passes the
            // stored petId.
            BattleManagement.StarAutoRaid(playerPet.ID, raidPlayer.id, () =>
            {
                Debug.Log("StarAutoRaid started");
            }, RaidRefused);
        }
        else
        {
            var hud = ScreenController.Instance.GetPanel<HUDPanel>();
            hud.ShowBackground = true;
            MyGAWrapper.NewDesignEvent("RAID_START:ENEMY:" + Account.Instance.Level);
            // On success the returned fight id starts a raid battle.
            BattleManagement.StartRaid(petId, raidPlayer.id, (string fightId) => { BattleController.Instance.StartBattle(fightId, BattleType.Raid); }, RaidRefused);
        }
    }

    private void OnApplicationPause(bool paused)
    {
        // Going to the background restarts the countdown from its full length when opponents are
        // listed.
        if (paused) StartCountDown();
    }

    private void RaidToRandomPlayer()
    {
        // Random.Range with ints excludes the upper bound, so the index runs from 0 to Count - 1.
        int rnd = UnityEngine.Random.Range(0, raidOponentsItems.Count);
        var player = raidOponentsItems[rnd].player;
        DoRaid(player);
    }

    private void Refresh()
    {
        nextOppontntsButtonLabel.text = string.Format(LocalizationProvider.GetString(StringKey.RAID_PANEL_NEXT_OPPONENTS) + "\n", priceToSearch.ToString());
        nextOppontntsButtonLabel.color = priceToSearch > Account.Instance.Cash ? Color.red : Color.white;
    }

    private void Update()
    {
        if (doCooldown)
        {
            if (timeToClose > 0)
            {
                timeToClose -= Time.deltaTime;
                // Shows whole seconds, truncated, so 4.7 seconds left shows 4.
                timeLeftToAutostart.text = ((int)timeToClose).ToString();
            }
            else
            {
                doCooldown = false;
                // On expiry the custom close action runs and then Close closes this panel.
                CustomClose(true);
            }

            // The poll timer advances only while the countdown runs, so stopping the countdown
            // also stops polling.
            timeToRefresh += Time.deltaTime;
            if (timeToRefresh > raidRefreshTimeout)
            {
                timeToRefresh = 0;
                CheckRaidPlayer();
            }
        }
    }

    private void CheckRaidPlayer()
    {
        // The response maps opponent id to availability. False disables the item, true enables it,
        // and an id missing from the response leaves its item unchanged.
        BattleManagement.CheckAvailableForRaid(seenRaidOponentsId,
            (responce) =>
            {
                foreach (var raidPlayerItem in raidOponentsItems)
                {
                    if (responce.ContainsKey(raidPlayerItem.player.id))
                    {
                        if (!responce[raidPlayerItem.player.id])
                        {
                            raidPlayerItem.DisablePlayer();
                        }
                        else
                        {
                            raidPlayerItem.EnablePlayer();
                        }
                    }

                }
            }, (RawResponce raw) => { MainController.Instance.RequestErrorHappened(raw); });
    }

    public override void OnLocalizationUpdated()
    {
        title.text = LocalizationProvider.GetString(StringKey.RAID_PANEL_TITLE);
        autoBattleTitle.text = LocalizationProvider.GetString(StringKey.RAID_PANEL_AUTO_BATTLE);
        timeLeftToAutostartLabel.text = LocalizationProvider.GetString(StringKey.RAID_PANEL_RAID_STARTS_IN);
        raidPlayerButtonText.text = LocalizationProvider.GetString(StringKey.RAID_PLAYER_BUTTON);
        InfoTitleText.text = LocalizationProvider.GetString(StringKey.RAID_INFO_TITLE);
        InfoDescriptionText.text = LocalizationProvider.GetString(StringKey.RAID_INFO_DESCRIPTION);
    }

    public void CustomClose(bool back)
    {
        // closeAction runs on both paths; back closes only this panel, otherwise all panels close.
        if (closeAction != null)
        {
            closeAction();
        }
        if (back)
        {
            Close();
        }
        else
        {
            CloseAll();
        }
    }

    public override void CloseByInputButton()
    {
        // The back input also runs the custom close action before the base behaviour.
        if (closeAction != null)
        {
            closeAction();
        }

        base.CloseByInputButton();
    }
}
