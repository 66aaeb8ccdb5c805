using UnityEngine;

/// <summary>
/// One arena rating division from the settings: ids run from 1 up, and a rating belongs to the
/// highest division whose minimum it reaches.
/// </summary>
public class RatingDivision
{
	public int id;
	public int minPointsNeeded;

	public RatingDivision(int id, int minPointsNeeded)
	{
		this.id = id;
		this.minPointsNeeded = minPointsNeeded;
	}

	public string Name
	{
		get { return LocalizationProvider.GetString(StringKey.RATING_DIVISION_NAME_.ToString() + id); }
	}

	public Sprite Image
	{
		get { return ResourcesManager.GetSprite("Sprites/RatingDivisions/" + id); }
	}
}
