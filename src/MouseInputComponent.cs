/*
 * Feeds left mouse button and scroll wheel input through the touch-style IInputComponent
 * interface. Pressed state, the last press position and the swipe threshold come from the
 * controller passed to SetInputController; until then the helper properties log an error and
 * return neutral values, so releases and moves read false.
 */
using UnityEngine;

public class MouseInputComponent : MonoBehaviour, IInputComponent
{

    IInputController controller;

    bool pressed
    {
        get
        {
            if (controller == null)
            {
                Debug.LogError("no inited input component");
                return false;
            }

            return controller.Pressed;
        }
    }

    Vector2 lastTouchDownPosition
    {
        get
        {
            if (controller == null)
            {
                Debug.LogError("no inited input component");
                return CurrentTouchPosition;
            }

            return controller.LastTouchDownPosition;
        }
    }

    float beginSwipeDistance
    {
        get
        {
            if (controller == null)
            {
                Debug.LogError("no inited input component");
                return 0;
            }

            return controller.BeginSwipeDistance;
        }
    }

    #region IInputComponent implementation

    public Vector2 CurrentTouchPosition
    {
        get
        {
            // Reads zero whenever the button is up, not the cursor's real position.
            return Input.GetMouseButton (0) ? (Vector2)Input.mousePosition : Vector2.zero;
        }
    }

    public bool IsTouchDown
    {
        get
        {            
            return Input.GetMouseButtonDown (0);          
        }
    }

    public bool IsTouchReleased
    {
        get
        {
            return Input.GetMouseButtonUp (0) && pressed;
        }
    }

    public bool IsTouchMoving
    {
        get
        {
            // The squared distance is compared with BeginSwipeDistance as is, so the threshold is
            // in squared pixels: a 10-pixel drag gives 100 and counts as moving only when
            // BeginSwipeDistance is below 100.
            return Input.GetMouseButton (0) && pressed && (lastTouchDownPosition - CurrentTouchPosition).sqrMagnitude > beginSwipeDistance;
        }
    }

    public bool IsOneTouchStaying
    {
        get
        {
            return Input.GetMouseButton (0);
        }
    }

    public bool IsPincing
    {
        get
        {
            return Input.GetAxisRaw ("Mouse ScrollWheel") != 0;
        }
    }

    public float Pinch
    {
        get
        {
            // Negated, so scrolling the wheel forward gives a negative pinch value.
            return -Input.GetAxisRaw ("Mouse ScrollWheel");
        }
    }

    #endregion

    #region IInputComponent implementation

    public void SetInputController (InputController controller)
    {
        this.controller = controller;
    }

    #endregion
}
