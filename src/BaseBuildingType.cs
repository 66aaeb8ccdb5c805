/// <summary>
/// Values are building ids.
/// </summary>
public enum BaseBuildingType
{
	PetTraining = 1,
	PetRanch = 5
}
