using UnityEngine;

/// <summary>
/// What an input component reads back from the controller that owns it.
/// </summary>
public interface IInputController
{
	bool Pressed { get; }

	Vector2 LastTouchDownPosition { get; }

	/// <summary>
	/// Squared distance in pixels a touch must travel to count as a drag.
	/// </summary>
	float BeginSwipeDistance { get; }
}
