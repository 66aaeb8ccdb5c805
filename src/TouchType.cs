/// <summary>
/// The two kinds of touch target: a building or a pet.
/// </summary>
public enum TouchType
{
	Building,
	Pet
}
