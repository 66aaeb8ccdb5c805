/// <summary>
/// Three kinds of achievement, valued by declaration order: Regular 0, Building 1, Pet 2.
/// </summary>
public enum AchievementType
{
	Regular,
	Building,
	Pet
}
