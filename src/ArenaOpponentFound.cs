/*
 * Popup shown when arena matchmaking has found an opponent. Init keeps the matchmaker and fills
 * the opponent's name, city level and division icon. Accept opens BattleConfigurationPopup with
 * the same matchmaker, while Decline stops the search; both then close this popup. Init must run
 * before Accept or Decline, because they use the stored matchmaker.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Arena opponent found dialog.
/// </summary>
/// 
public class ArenaOpponentFound : BasePanel
{
    [SerializeField]
	private TextMeshProUGUI opponentName;
    [SerializeField]
    private TextMeshProUGUI cityLevel;
    [SerializeField]
    private TextMeshProUGUI description;
	[SerializeField]
	private TextMeshProUGUI acceptText;
	[SerializeField]
	private TextMeshProUGUI cancelText;
	[SerializeField]
	private TextMeshProUGUI title;
    [SerializeField]
    private Image rankIcon;

    private ArenaMatchMaker arenaMatchMaker;

    protected override void Awake()
    {
        base.Awake ();
        // These flags are set after base.Awake, so they hold these values once Awake finishes.
        this._isPopup = true;
        this.blockInputClose = true;
    }

    public	void	Init(ArenaMatchMaker arenaMatchMaker)
    {
        this.arenaMatchMaker = arenaMatchMaker;

        this.opponentName.text = arenaMatchMaker.ArenaMatch.OpponentName;
        this.rankIcon.sprite = this.GetDivisionImage (arenaMatchMaker.ArenaMatch.OpponentRating);
        // Concatenating with "" turns the integer level into text.
        this.cityLevel.text = "" + arenaMatchMaker.ArenaMatch.OpponentCityLevel;
    }
    private Sprite GetDivisionImage(int rating)
    {
        int divisionId = LeaderboardsProvider.Instance.GetDivisionIdBasedOnRating(rating);
        // A rating whose division is missing from the settings gives a null sprite instead of a
        // failed dictionary lookup.
        if (!SettingsProvider.Instance.RatingDivisions.ContainsKey(divisionId))
        {
            return null;
        }
        return SettingsProvider.Instance.RatingDivisions[divisionId].Image;
    }
    public void Accept()
    {
        // Show returns the new popup, which receives the same matchmaker so the found match
        // carries over into battle setup.
        ScreenController.Instance.Show<BattleConfigurationPopup> (true).Init (this.arenaMatchMaker);
        this.Close ();
    }
    public void Decline()
    {
        // Declining stops the matchmaker's search before the popup closes.
        this.arenaMatchMaker.OnStopSearch (null);
        this.Close ();
    }
    public  override    void    OnLocalizationUpdated()
    {
        // string.Format is called with no arguments, so it only turns doubled braces in the
        // localized text into single ones.
        this.description.text = string.Format(LocalizationProvider.GetString(StringKey.SUBSCRIBE_SEARCH_FOUNDED_DESCRIPTION));
        this.acceptText.text = string.Format(LocalizationProvider.GetString(StringKey.POPUP_YES));
        this.cancelText.text = string.Format(LocalizationProvider.GetString(StringKey.POPUP_NO));
        this.title.text = string.Format(LocalizationProvider.GetString(StringKey.SUBSCRIBE_SEARCH_FOUNDED_TITLE));
    }
}
