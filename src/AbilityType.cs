/// <summary>
/// Names are compared with the filter texts.
/// </summary>
public enum AbilityType
{
	All,
	Deffensive,
	Offensive,
	Utility
}
