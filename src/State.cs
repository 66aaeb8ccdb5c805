/// <summary>
/// Two panels compare Pet.State with State.Normal, the free pet.
/// </summary>
public static class State
{
	public const PetState Normal = PetState.Normal;
}
