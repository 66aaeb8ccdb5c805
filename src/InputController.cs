using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Reads touches from its input component (a MouseInputComponent unless the object carries
/// another), gives the cameras the touch, drag and pinch values, and turns a tap (a press
/// released without dragging, not over the UI) into OnPress(false) on the world object under it.
/// </summary>
public class InputController : MonoBehaviour, IInputController
{
	public static InputController Instance;

	[SerializeField]
	private float beginSwipeDistance = 100f;

	private IInputComponent input;

	private bool pressed;

	private bool dragged;

	private Vector2 lastTouchDownPosition;

	private Vector2 lastTouchPosition;

	public bool Pressed
	{
		get { return pressed; }
	}

	public Vector2 LastTouchDownPosition
	{
		get { return lastTouchDownPosition; }
	}

	public float BeginSwipeDistance
	{
		get { return beginSwipeDistance; }
	}

	public bool IsTouchMoving
	{
		get { return input.IsTouchMoving; }
	}

	public Vector2 CurrentTouchPosition
	{
		get { return input.CurrentTouchPosition; }
	}

	public bool IsHoverUI
	{
		get { return EventSystem.current != null && EventSystem.current.IsPointerOverGameObject(); }
	}

	public bool IsPincing
	{
		get { return input.IsPincing; }
	}

	public float Pinch
	{
		get { return input.Pinch; }
	}

	private void Awake()
	{
		Instance = this;
		input = GetComponent<IInputComponent>();
		if (input == null)
			input = gameObject.AddComponent<MouseInputComponent>();
		input.SetInputController(this);
	}

	private void Update()
	{
		if (input.IsTouchDown)
		{
			pressed = true;
			dragged = IsHoverUI;
			lastTouchDownPosition = input.CurrentTouchPosition;
		}
		if (pressed)
		{
			if (input.IsTouchMoving)
				dragged = true;
			if (input.IsTouchReleased)
			{
				pressed = false;
				if (!dragged)
					Tap(lastTouchPosition);
				return;
			}
			lastTouchPosition = input.CurrentTouchPosition;
		}
	}

	private void Tap(Vector2 screenPoint)
	{
		RaycastHit hit;
		// The town is touched only while its camera is on (a fight turns it off).
		if (Camera.main == null || !MainCameraController.Instance.IsActive || !Physics.Raycast(Camera.main.ScreenPointToRay(screenPoint), out hit))
			return;
		ITouchable touchable = hit.collider.GetComponentInParent<ITouchable>();
		if (touchable != null)
			touchable.OnPress(false);
	}

	public RaycastHit RaycastWorld(Vector2 screenPoint, int layerMask)
	{
		RaycastHit hit;
		Physics.Raycast(Camera.main.ScreenPointToRay(screenPoint), out hit, Mathf.Infinity, layerMask);
		return hit;
	}
}
