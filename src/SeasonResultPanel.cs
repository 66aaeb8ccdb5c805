/*
 * Shows the player's end-of-season standing and then leads on to the reward panel. Init stores the
 * name and the SeasonReward, looks up the division by reward.DivisionId in SettingsProvider, and
 * fills the fields in Refresh. Close is overridden to open SeasonRewardPanel with
 * reward.RewardCash, so any close of this panel chains into the reward screen.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SeasonResultPanel : BasePanel
{
    [SerializeField]
    private TextMeshProUGUI title;

    [SerializeField]
    private TextMeshProUGUI continueButtonTitle;

    [SerializeField]
    private Image rankIcon;

    [SerializeField]
    private Text playerNameText;

    [SerializeField]
    private TextMeshProUGUI globalRankText;

    [SerializeField]
    private TextMeshProUGUI globalRankValue;

    [SerializeField]
    private TextMeshProUGUI rankingPointsText;

    [SerializeField]
    private TextMeshProUGUI rankingPointsValue;

    [SerializeField]
    private TextMeshProUGUI rankingTitleText;

    [SerializeField]
    private TextMeshProUGUI rankingTitleValue;

    [SerializeField]
    private GameObject buttonOk;

    [SerializeField]
    private GameObject buttonClose;

    private string playerName;

    private RatingDivision division;

    public SeasonReward reward;

    protected override void Awake()
    {
        base.Awake();
        _isPopup = true;
        _isUnique = true;
    }

    /// <summary>
    /// Init must run before Close, because Close reads reward.RewardCash.
    /// </summary>
    public void Init(string playerName, SeasonReward reward)
    {
        this.playerName = playerName;
        this.reward = reward;
        // The lookup requires reward.DivisionId to be a valid key of RatingDivisions. The division
        // supplies both the badge sprite and the name shown.
        division = SettingsProvider.Instance.RatingDivisions[reward.DivisionId];
        Refresh();
    }

    private void Refresh()
    {
        rankIcon.overrideSprite = division.Image;
        rankIcon.material = ResourcesManager.GetDivisionBadgesUIMaterial();
        playerNameText.text = playerName;
        globalRankValue.text = reward.Rank.ToString();
        // Shows the rating from before the reset, followed by an inline TextMeshPro sprite tag.
        // For example, a RatingBefore of 1500 becomes "1500<sprite=8>".
        rankingPointsValue.text = reward.RatingBefore.ToString() + "<sprite=8>";
        rankingTitleValue.text = division.Name;
    }

    public override void OnLocalizationUpdated()
    {
        base.OnLocalizationUpdated();
        title.text = LocalizationProvider.GetString(StringKey.SEASON_RESULT_PANEL_TITLE);
        continueButtonTitle.text = LocalizationProvider.GetString(StringKey.SEASON_RESULT_PANEL_BUTTON);
        globalRankText.text = LocalizationProvider.GetString(StringKey.SEASON_RESULT_PANEL_GLOBAL_RANK_TEXT);
        rankingPointsText.text = LocalizationProvider.GetString(StringKey.SEASON_RESULT_PANEL_RANKING_POINTS_TEXT);
        rankingTitleText.text = LocalizationProvider.GetString(StringKey.SEASON_RESULT_PANEL_DIVISION_TITLE_TEXT);
    }

    /// <summary>
    /// The button only calls Close, and the reward hand-off lives there.
    /// </summary>
    public void OnButtonClicked()
    {
        Close();
    }

    public override void Close()
    {
        base.Close();
        // This runs after base.Close, so the reward panel opens once this panel has been closed.
        ScreenController.Instance.Show<SeasonRewardPanel>(false).Init(reward.RewardCash);
    }
}
