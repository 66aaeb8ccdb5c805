/// <summary>
/// Default (0) is the free pet, the state a new Pet starts in. Idle, None, Normal and Rest are other
/// names callers use for it; being declared after Default, they leave ToString, which builds the
/// PET_STATE_ keys, giving "Default".
/// </summary>
public enum PetState
{
	Default,
	CityGuard,
	GoldGuard,
	Gyming,
	GymingReadyToCollect,
	Questing,
	Injured,
	Subscribed,
	NoHealth,
	InBattle,
	Idle = Default,
	None = Default,
	Normal = Default,
	Rest = Default
}
