using UnityEngine;

/// <summary>
/// One source of touches (mouse in the editor, the touch screen on devices).
/// </summary>
public interface IInputComponent
{
	Vector2 CurrentTouchPosition { get; }

	bool IsTouchDown { get; }

	bool IsTouchReleased { get; }

	bool IsTouchMoving { get; }

	bool IsOneTouchStaying { get; }

	bool IsPincing { get; }

	float Pinch { get; }

	void SetInputController(InputController controller);
}
