/// <summary>
/// Kinds of requirement, where None is the default 0 and Building is the other.
/// </summary>
public enum RequirementType
{
	None,
	Building
}
