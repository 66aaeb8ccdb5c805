/// <summary>
/// Kinds of guardian change: new pet, removal, swap, none, or undefined.
/// </summary>
public enum PetSetGuardianState
{
	notDefined,
	setNewPet,
	unsetPet,
	changePet,
	notChanged
}
