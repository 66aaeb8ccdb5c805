/// <summary>
/// What is sped up; each kind has its own price per second.
/// </summary>
public enum TimeToCashCoefs
{
	Building,
	Library,
	Gym,
	PetHealth,
	Questing
}
