/// <summary>
/// The pet a particle effect stays on (serialized in effect prefabs).
/// </summary>
public enum EffectType
{
	Player = 0,
	Enemy = 1
}
