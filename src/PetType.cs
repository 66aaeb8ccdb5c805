/// <summary>
/// Pet categories, where None is the default value 0.
/// </summary>
public enum PetType
{
	None,
	Shop,
	Beast,
	Rare,
	Award
}
