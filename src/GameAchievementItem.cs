/*
 * Fills one achievement row with its localized name and description, its points and a progress
 * bar. Completed achievements show the completed label and a full bar; others show Has/Need
 * progress.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameAchievementItem : MonoBehaviour {
    [SerializeField]
    private TextMeshProUGUI nameText;
    [SerializeField]
    private TextMeshProUGUI descriptionText;
    [SerializeField]
    private TextMeshProUGUI pointsText;
    [SerializeField]
    private TextMeshProUGUI progressText;
    [SerializeField]
    private Slider progressBar;

    public void Init(Achievement achievment, bool completed) {
        // The localization key is the enum's name with the achievement id appended.
        nameText.text = LocalizationProvider.GetString(StringKey.ACHIEVEMENT_NAME_.ToString() + achievment.AchievementId);
        descriptionText.text = LocalizationProvider.GetString(StringKey.ACHIEVEMENT_DESCRIPTION_.ToString() + achievment.AchievementId);
        pointsText.text = achievment.Points.ToString();

        if (completed)
        {
            progressText.text = LocalizationProvider.GetString(StringKey.ACHIEVEMENT_COMPLETED);
            // A maximum of 1 and a value of 1 fill the bar whatever Need is.
            progressBar.maxValue = 1;
            progressBar.value = 1;
        }
        else
        {
            // For example, Has 3 and Need 10 show "3/10" and fill the bar to 3 of 10.
            progressText.text = string.Format("{0}/{1}", achievment.Has, achievment.Need);
            progressBar.maxValue = achievment.Need;
            progressBar.value = achievment.Has;
        }
    }
}
