using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A line of the achievements-unlocked list: icon, name and level.
/// </summary>
public class AchievementItem : MonoBehaviour
{
	[SerializeField]
	private Image image;

	[SerializeField]
	private TMPro.TextMeshProUGUI label;

	[SerializeField]
	private TMPro.TextMeshProUGUI level;

	public void Init(AchievementComponent achievement)
	{
		image.overrideSprite = achievement.Image;
		label.text = achievement.Label;
		level.text = achievement.Level;
	}
}
