/*
 * Draws one leaderboard row: rank, division badge, player name, country flag, rating and an
 * optional avatar. Init stores the record and redraws through Refresh. Clicking the row opens the
 * player's details, and clicking the badge opens the division list.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardItem : MonoBehaviour
{
    [SerializeField]
	private Image background;
    [SerializeField]
    private TextMeshProUGUI rank;
    [SerializeField]
    private Image divisionImage;
    [SerializeField]
    private Text playerName;
    [SerializeField]
    private Image country;
    [SerializeField]
    private TextMeshProUGUI raitingsPoints;
    [SerializeField]
    private RawImage avatar;

    public LeaderboardRecord leaderboardItem;
  
    public void Init(LeaderboardRecord leaderboardItem, Texture2D avatar = null)
    {
        this.leaderboardItem = leaderboardItem;
        // The else belongs to the inner if. With the avatar image assigned, a null texture hides
        // it; with no avatar image nothing happens.
        if (this.avatar != null)
            if (avatar != null)
                this.avatar.texture = avatar;
            else
                this.avatar.gameObject.SetActive(false);
       
        Refresh();
    }

    public void Refresh()
    {
		rank.text = leaderboardItem.RankId.ToString();
		divisionImage.overrideSprite = leaderboardItem.Image;
		divisionImage.material = ResourcesManager.GetDivisionBadgesUIMaterial();
		playerName.text = leaderboardItem.PlayerName;
		country.overrideSprite = leaderboardItem.CountryFlag;
        // The rating is followed by a TextMeshPro inline sprite tag.
        raitingsPoints.text = leaderboardItem.Rating.ToString() + "<sprite=8>";

		// Only the player's own row is recolored. Other rows keep the background color they
		// already had.
		if (leaderboardItem.AccountId == Account.Instance.ID)
        	this.background.color = new Color(0.23f, 0.23f, 0.23f, 0.5f);
    }

    public void OnClicked()
    {
        var panel = ScreenController.Instance.Show<PlayerDetailsPanel>(true);
        // The panel receives the record together with its rank and rating.
        panel.Init(leaderboardItem, leaderboardItem.RankId, leaderboardItem.Rating);
    }

	public void OnBudgeClicked()
	{
		ScreenController.Instance.Show<ListOfDivisionsPanel>(true);
	}
}
