/// <summary>
/// A point on a pet model where an effect is cast (serialized in prefabs); None means not set.
/// </summary>
public enum CastPosition
{
	None,
	Body,
	Head,
	LHand,
	RHand,
	Pivot
}
