/*
 * Renders one fight log entry: both pets with their levels and health bars, the names, time since
 * the fight, rating change, result, reward and a raid role line. It also has a panel that can be
 * toggled to explain why the fight ended. Init stores the FightLog and Refresh copies its values
 * into the widgets. A pet level of "0" replaces that side's pet details with a no-guard label.
 * Presses on the player or the opponent open a player details panel built from the log's ids.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FightLogItem : MonoBehaviour
{
    [SerializeField]
    private Sprite defeatSprite;
    [SerializeField]
    private Image playerPetImage;
    [SerializeField]
    private Image enemyPetImage;
    [SerializeField]
    private Image winDefeatImage;
    [SerializeField]
    private TextMeshProUGUI playerPetLevel;
    [SerializeField]
    private TextMeshProUGUI enemyPetLevel;
    [SerializeField]
    private Slider playerPetHP;
    [SerializeField]
    private Slider enemyPetHP;
    [SerializeField]
    private TextMeshProUGUI playerName;
    [SerializeField]
    private TextMeshProUGUI enemyName;
    [SerializeField]
    private TextMeshProUGUI raidResult;
    [SerializeField]
    private TextMeshProUGUI vs;
    [SerializeField]
    private TextMeshProUGUI timeAgo;
    [SerializeField]
    private TextMeshProUGUI rank;
    [SerializeField]
    private TextMeshProUGUI fightResultText;
    [SerializeField]
    private TextMeshProUGUI fightResultPercents;
    [SerializeField]
    private System.Collections.Generic.List<Image> stars;
    [SerializeField]
    private TextMeshProUGUI fightReward;

    [SerializeField]
    private GameObject infoPanel;
    [SerializeField]
    private GameObject enemyPetLevelCover;
    [SerializeField]
    private GameObject playerPetLevelCover;
    [SerializeField]
    private TextMeshProUGUI infoHeader;
    [SerializeField]
    private TextMeshProUGUI infoBody;
    [SerializeField]
    private TextMeshProUGUI noEnemyGuard;
    [SerializeField]
    private TextMeshProUGUI noPlayerGuard;

    public FightLog fightLog;

    public void Init(FightLog fightLog)
    {
        this.fightLog = fightLog;
        Refresh();
    }

    public void Refresh()
    {
        playerPetImage.overrideSprite = fightLog.PlayerPetSprite;
        enemyPetImage.overrideSprite = fightLog.EnemyPetSprite;
        playerPetLevel.text = fightLog.PlayerPetLevel;
        enemyPetLevel.text = fightLog.EnemyPetLevel;
        playerPetHP.maxValue = fightLog.PlayerPetHPMax;
        playerPetHP.value = fightLog.PlayerPetHP;
        enemyPetHP.maxValue = fightLog.EnemyPetHPMax;
        enemyPetHP.value = fightLog.EnemyPetHP;
        playerName.text = LocalizationProvider.GetString(StringKey.FIGHT_LOG_YOU);
        enemyName.text = fightLog.EnemyName;
        vs.text = LocalizationProvider.GetString(StringKey.FIGHT_LOG_VS);
        // Elapsed time is the current time minus FitghTime, placed into the localized "time ago"
        // template.
        timeAgo.text = string.Format(LocalizationProvider.GetString(StringKey.FIGHT_LOG_TIME_AGO), TimeUtil.StringTimeFromTimeSpan(TimeUtil.Now - fightLog.FitghTime));
        // A positive delta gets an explicit plus: rating 1200 with delta 15 gives 1200 and the
        // sprite tag, then "(+15)" on a smaller second line; -7 prints as "(-7)" and 0 as "(0)".
        rank.text = string.Format("{0}{1}\n<size=-5>({2})</size>", fightLog.rating, "<sprite=8>", fightLog.ratingDelta > 0 ? "+" + fightLog.ratingDelta : fightLog.ratingDelta.ToString());

        // Any result other than Victory shows the defeat sprite and 0% and leaves the stars
        // untouched.
        if (fightLog.resultType != FightResultType.Victory)
        {
            winDefeatImage.overrideSprite = defeatSprite;
            fightResultText.text = fightLog.resultType.ToString();
            fightResultPercents.text = "0%";
        }
        else
        {
            fightResultText.text = fightLog.resultType.ToString();
            fightResultPercents.text = fightLog.ResultInPercents + "%";
            // The first ResultInStars star images lose their material, so 2 clears stars[0] and
            // stars[1]; the count must not exceed the list length.
            for (int i = 0; i < fightLog.ResultInStars; i++)
            {
                stars[i].GetComponent<Image>().material = null;
            }
        }

        fightReward.text = fightLog.Reward;
        // For raids the line depends on the result and the gold change. Victory with gold gained,
        // or defeat with no gold change, reads as attack. Victory with no gold change, or defeat
        // with gold lost, reads as defence. Any other combination leaves the text as it was.
        if (fightLog.logType == FightLogType.Raid)
        {
            if (fightLog.resultType == FightResultType.Victory && fightLog.rewardCash.Gold > 0)
            {
                raidResult.text = LocalizationProvider.GetString(StringKey.RAID_ATTACK);
            }
            if (fightLog.resultType == FightResultType.Victory && fightLog.rewardCash.Gold == 0)
            {
                raidResult.text = LocalizationProvider.GetString(StringKey.RAID_DEFENCE);
            }

            if (fightLog.resultType == FightResultType.Defeat && fightLog.rewardCash.Gold < 0)
            {
                raidResult.text = LocalizationProvider.GetString(StringKey.RAID_DEFENCE);
            }
            if (fightLog.resultType == FightResultType.Defeat && fightLog.rewardCash.Gold == 0)
            {
                raidResult.text = LocalizationProvider.GetString(StringKey.RAID_ATTACK);
            }
        }

        infoHeader.text = LocalizationProvider.GetString(StringKey.BATTLE_RESULT);
        // The key text joins the name FIGHT_ENDS_REASON_, the completion reason, and the full name
        // of the victory or defeat key.
        infoBody.text = LocalizationProvider.GetString(StringKey.FIGHT_ENDS_REASON_.ToString() +
            fightLog.completeReason + (fightLog.resultType == FightResultType.Victory ?
            StringKey.FIGHT_ENDS_REASON__VICTORY : StringKey.FIGHT_ENDS_REASON__DEFEAT).ToString());

        // Levels arrive as strings, so "0" marks a side with no guard pet; its level, cover and
        // health bar are hidden.
        if (fightLog.EnemyPetLevel.Equals("0"))
        {
            enemyPetLevel.gameObject.SetActive(false);
            enemyPetLevelCover.SetActive(false);
            enemyPetHP.gameObject.SetActive(false);
            noEnemyGuard.gameObject.SetActive(true);
        }
        if (fightLog.PlayerPetLevel.Equals("0"))
        {
            playerPetLevel.gameObject.SetActive(false);
            playerPetLevelCover.SetActive(false);
            playerPetHP.gameObject.SetActive(false);
            noPlayerGuard.gameObject.SetActive(true);
        }
    }

    public void OnInfoClicked()
    {
        // Uses activeInHierarchy, so under an inactive parent the panel is switched on.
        infoPanel.SetActive(!infoPanel.activeInHierarchy);
    }

    public void OnPlayerCliked()
    {
        var panel = ScreenController.Instance.Show<PlayerDetailsPanel>(true);
        // The player's record takes its name and tag from the account and its id from the log; the
        // other fields are zero, empty or null.
        panel.Init(new LeaderboardRecord(0, fightLog.playerId, Account.Instance.Name, Account.Instance.Tag, string.Empty, 0, false, null), 0, 0);
    }

    public void OnOpponentClicked()
    {
        var panel = ScreenController.Instance.Show<PlayerDetailsPanel>(true);
        panel.Init(new LeaderboardRecord(0, fightLog.opponentId, fightLog.EnemyName, string.Empty, string.Empty, 0, false, null), 0, 0);
    }

    /// <summary>
    /// The rank text is shown only for raid logs.
    /// </summary>
    public void SetActive(bool state, bool isRaidLog)
    {
        gameObject.SetActive(state);
        rank.gameObject.SetActive(isRaidLog);
    }
}
