/*
 * Shows the season's cash reward. Init stores the Cash value and writes its string form to the
 * reward label. When the reward is empty, Init closes the panel right away, so nothing is left on
 * screen for a zero reward.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SeasonRewardPanel : BasePanel
{
    [SerializeField]
    private TextMeshProUGUI title;

    [SerializeField]
    private TextMeshProUGUI descriptionField;

    [SerializeField]
    private TextMeshProUGUI takeButtonTitle;

    [SerializeField]
    private TextMeshProUGUI reward;

    [SerializeField]
    private GameObject buttonOk;

    [SerializeField]
    private GameObject buttonClose;

    /// <summary>
    /// Starts as a new Cash, so _reward holds an object before Init runs.
    /// </summary>
    private Cash _reward = new Cash();

    protected override void Awake()
    {
        base.Awake();
        _isPopup = true;
        _isUnique = true;
    }

    public void Init(Cash reward)
    {
        _reward = reward;
        Refresh();
        // Refresh runs before this check, so an empty reward is rendered briefly and then the
        // panel is closed.
        if(reward.IsEmpty)
        {
            Close();
        }
    }

    private void Refresh()
    {
        this.reward.text = _reward.ToString();
    }

    public override void OnLocalizationUpdated()
    {
        base.OnLocalizationUpdated();
        title.text = LocalizationProvider.GetString(StringKey.SEASON_REWARD_POPUP_TITLE);
        descriptionField.text = LocalizationProvider.GetString(StringKey.SEASON_REWARD_POPUP_DESCRIPTION);
        takeButtonTitle.text = LocalizationProvider.GetString(StringKey.SEASON_REWARD_POPUP_BUTTON);
    }
}
