/*
 * List entry that shows a rating division's badge, name, jackpot pool, season reward and minimum
 * points. Init stores the division and calls Refresh, which must have a division to read.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
/// <summary>
/// Ranking division item.
/// </summary>
/// 
public class RankingDivisionItem:MonoBehaviour 
{
    [SerializeField]
    Image divisionImage;
    [SerializeField]
    TextMeshProUGUI title;
    [SerializeField]
    TextMeshProUGUI jackpotPool;
    [SerializeField]
    TextMeshProUGUI seasonReward;
    [SerializeField]
    TextMeshProUGUI raitingsPoints;

    public RatingDivision division;

    public void	Init(RatingDivision division)
    {
        this.division = division;
        this.Refresh();
    }
    public	void	Refresh()
    {
        this.divisionImage.overrideSprite = division.Image;
        // The badge uses the division badge material from ResourcesManager instead of the default
        // UI material.
        this.divisionImage.material = ResourcesManager.GetDivisionBadgesUIMaterial ();
        this.title.text = division.Name;
        // The jackpot and season reward are looked up again by division id on each Refresh, so
        // calling Refresh shows their current values.
        this.jackpotPool.text = "" + JackpotProvider.Instance.ProvideJackpotsForDivision (division.id);
        this.seasonReward.text = "" + SeasonsProvider.Instance.ProvideSeasonRewardForDivision (division.id);
        this.raitingsPoints.text = "" + division.minPointsNeeded;
    }
}
