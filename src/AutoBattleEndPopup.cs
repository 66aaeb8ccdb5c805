/*
 * Shows the outcome of a finished auto battle from one TurnFightData. Init checks that the data
 * marks the end of the fight, then Refresh fills in names, levels, HP, rating change, rewards and
 * a victory rank, plays a sound and sends analytics events for each reward. After that, Init may
 * open a received-pet panel and a rank-change panel. Closing through Close stores the fight in the
 * fight log; OkButton also reloads the account, while RematchButton goes back to the last beast
 * fight.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AutoBattleEndPopup : BasePanel
{
    [SerializeField] private TextMeshProUGUI title;
    [SerializeField] private TextMeshProUGUI vs;
    
    [SerializeField] private TextMeshProUGUI startValueStr;
    [SerializeField] private TextMeshProUGUI battleResultDescription;
    [SerializeField] private TextMeshProUGUI gainedLabel;
    [SerializeField] private TextMeshProUGUI petLevelLabel;
    [SerializeField] private TextMeshProUGUI enemyPetLevelLabel;
    [SerializeField] private TextMeshProUGUI noEnemyGuardLabel;
    [SerializeField] private TextMeshProUGUI playerPetName;
    [SerializeField] private TextMeshProUGUI enemyPetName;
    [SerializeField] private TextMeshProUGUI ranking;
    [SerializeField] private TextMeshProUGUI buttonLabel;
    
    [SerializeField] private Image playerPetImage;
    [SerializeField] private Image playerPetCover;
    [SerializeField] private Image enemyPetImage;
    [SerializeField] private Image enemyPetCover;
    [SerializeField] private Image enemyPetLevelCover;
    
    [SerializeField] private Slider playerPetHP;
    [SerializeField] private Slider enemyPetHP;
    [SerializeField] private Slider startSlider;

    [SerializeField] private GameObject rematchButton;
    
    /// <summary>
    /// Set by Init and read by Refresh and Close, so Init must run before either of them.
    /// </summary>
    private TurnFightData data;
    
    protected override void Awake()
    {
        base.Awake();
        // Marks this panel as a popup for BasePanel.
        _isPopup = true;
    }
    
    public BasePanel Init(TurnFightData data)
    {
        this.data = data;

        // Data that does not mark the end of the fight is rejected. The panel closes, which still
        // adds a fight log entry, and a confirm popup is returned in its place.
        if (!data.endOfFight)
        {
            Close();
            return MainController.Instance.ShowConfirmPopup("!!!", "no the endOfFight in message");
        }
        
        Refresh();

        // A positive awardPetId means a pet was won; the received-pet panel is stacked on top of
        // this one.
        if (data.awardPetId > 0)
        {
            ScreenController.Instance.Show<PetReceivedPanel>(false).Init(data.awardPetId);
        }

        // data.rating is treated as the rating before the fight and the account rating as the
        // rating after it. The rank panel receives the new division id first, then the old one.
        int oldRating = LeaderboardsProvider.Instance.GetDivisionIdBasedOnRating(data.rating);
        int newRating = LeaderboardsProvider.Instance.GetDivisionIdBasedOnRating(Account.Instance.Info.rating);

        if (oldRating != newRating)
        {
            ScreenController.Instance.Show<NewRankReseivedPanel>(false).Init(newRating, oldRating);
        }
        
        // Rematch is offered only for beast fights.
        rematchButton.SetActive(data.logType == FightLogType.Beasts);
        
        return this;
    }

    public override void Close()
    {
        // Every close through this method records the fight, whatever path led to it.
        FightLogProvider.Instance.AddLog(new FightLog(data));
        base.Close();
    }

    public void OkButton()
    {
        Close();
        Account.Instance.Reload(null);
    }
    
    public void RematchButton()
    {
        // Calls base.Close directly, so this path adds no fight log entry. The account reload gets
        // the new panel's OnAutoBattleClick as its callback.
        base.Close();
        ScreenController.Instance.CloseAll();
        var panel = ScreenController.Instance.Show<PetDetailsPanel>(true).Init(BattleController.Instance.LastBeastChapterNumber, BattleController.Instance.LastBeastNumber);
        Account.Instance.Reload(panel.OnAutoBattleClick);
    }

    private void Refresh()
    {
        // The localization key is the enum member's name, picked by the fight result.
        title.text = LocalizationProvider.GetString((data.playerIsWinner ? StringKey.AUTOBATTLE_VICTORY : StringKey.AUTOBATTLE_DEFEAT).ToString());
        // Shows data.rating and, in parentheses, data.rating minus the current account rating,
        // with a "+" sign added only when the difference is positive. For example, 1200 and 1180
        // shows "(+20)". A zero difference shows "(0)".
        ranking.text = string.Format("{0}{1}\n<size=-5>({2})</size>",
            data.rating, "<sprite=8>",
            data.rating - Account.Instance.Info.rating > 0 ? "+" + (data.rating - Account.Instance.Info.rating) : (data.rating - Account.Instance.Info.rating).ToString());
        // The key is built by joining names: the FIGHT_ENDS_REASON_ member name, then
        // completeReasonStr, then RESULT_VICTORY or RESULT_DEFEAT.
        battleResultDescription.text = LocalizationProvider.GetString(StringKey.FIGHT_ENDS_REASON_ + data.completeReasonStr + (data.playerIsWinner? StringKey.RESULT_VICTORY:StringKey.RESULT_DEFEAT).ToString());
        gainedLabel.text = data.awardCash.ToString() +" "+data.awardXp+"<sprite=5>";
        playerPetName.text = data.player.pet.AccountName;
        enemyPetName.text = data.enemy.pet.AccountName;
        petLevelLabel.text = data.player.pet.Level.ToString();
        enemyPetLevelLabel.text = data.enemy.pet.Level.ToString();
        playerPetHP.maxValue = data.player.pet.Stats.MaxHealth;
        playerPetHP.value = data.player.pet.Stats.Health;
        playerPetImage.overrideSprite = data.player.pet.ImageSmall;
        enemyPetImage.overrideSprite =  data.enemy.pet.ImageSmall;
        playerPetCover.overrideSprite = data.player.pet.BackgroundSmall;
        enemyPetCover.overrideSprite = data.enemy.pet.BackgroundSmall;
        enemyPetHP.maxValue = data.enemy.pet.Stats.MaxHealth;
        enemyPetHP.value = data.enemy.pet.Stats.Health;
        // The star slider runs from 0 to 3. A win shows data.victoryRank stars, and a loss shows
        // none.
        startSlider.maxValue = 3;

        if (data.playerIsWinner)
        {
            startSlider.value = data.victoryRank;
            // The damage fraction is multiplied by 100 and shown with a percent sign.
            startValueStr.text = string.Format("{0:#.}%",data.damagePersantage*100);
            EnviromentSoundProvider.Instance.OnVictorySoundAutobattle();
        }
        else
        {
            startSlider.value = 0;
            startValueStr.text = string.Empty;
            EnviromentSoundProvider.Instance.OnDefeatSoundAutobattle();
        }

        // Level 0 is treated as having no guard: the enemy HP and level cover are hidden and a "no
        // guard" label is shown.
        if (data.enemy.pet.Level == 0)
        {
            enemyPetHP.gameObject.SetActive(false);
            enemyPetLevelCover.gameObject.SetActive(false);
            noEnemyGuardLabel.gameObject.SetActive(true);
            noEnemyGuardLabel.text = LocalizationProvider.GetString(StringKey.GUARD_3D_TITLE_NOGUARD);
        }
        else
        {
            noEnemyGuardLabel.gameObject.SetActive(false);
        }

        // The ranking text is built above for every fight but kept only for arena fights.
        if (data.logType!=FightLogType.Arena)
        {
            ranking.text = string.Empty;
        }

        // Each reward currency above zero sends one design event, keyed by fight type, result and
        // account level, and one resource source event.
        if (data.awardCash.Gold > 0)
        {
            MyGAWrapper.NewDesignEvent("GOLD_RECEIVED:" + data.logType + ":" + (data.playerIsWinner ? "Winner" : "Loser") +":"+Account.Instance.Level, data.awardCash.Gold);
            MyGAWrapper.NewResourceEvent(MyGAWrapper.GAResourceFlowType.Source, "gold", data.awardCash.Gold,
                "get in "+data.logType, Account.Instance.Level.ToString());
        }
        if (data.awardCash.Diamonds > 0)
        {
            MyGAWrapper.NewDesignEvent("DIAMONDS_RECEIVED:" + data.logType + ":" + (data.playerIsWinner ? "Winner" : "Loser") +":"+Account.Instance.Level, data.awardCash.Diamonds);
            MyGAWrapper.NewResourceEvent(MyGAWrapper.GAResourceFlowType.Source, "diamonds", data.awardCash.Diamonds,
                "get in "+data.logType, Account.Instance.Level.ToString());
        }

        if (data.awardCash.PED > 0)
        {
            MyGAWrapper.NewDesignEvent("PEDS_RECEIVED:" + data.logType + ":" + (data.playerIsWinner ? "Winner" : "Loser") +":"+Account.Instance.Level, data.awardCash.PED);
            MyGAWrapper.NewResourceEvent(MyGAWrapper.GAResourceFlowType.Source, "peds", data.awardCash.PED,
                "get in "+data.logType, Account.Instance.Level.ToString());
        }

        if (data.awardXp > 0)
        {
            MyGAWrapper.NewDesignEvent("XP_RECEICVED:" + data.logType + ":" + data.player.pet.SettingsID, data.awardXp);
        }

        if (data.awardPetId > 0)
        {
            MyGAWrapper.NewDesignEvent("PET_RECEICVED:FIGHT:" + data.logType+":"+data.player.pet.SettingsID, data.awardPetId);
        }

        if (data.logType == FightLogType.Beasts)
        {
            MyGAWrapper.NewDesignEvent("RAID_RESULT:" + (data.playerIsWinner?"Winner":"Loser")+":AUTO");
        }
    }
}
