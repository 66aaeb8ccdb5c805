/*
 * Pans and zooms the city camera from touch input. Dragging moves it in the ground plane inside an
 * ellipse around its start position, and releasing a short drag lets it coast to a stop. Pinching
 * raises or lowers it within a distance range, measured by a ray from screen centre to the Ground
 * layer. Start fixes the screen-size values and pulls the camera into that range; Update then runs
 * only while ScreenController reports just the HUD. IsActive also switches between city and battle
 * music.
 */
using UnityEngine;

public class MainCameraController : MonoBehaviour
{
    #region Inspector
    [SerializeField]
    private float swipeSensitivity = 5.0f;
    [SerializeField]
    private float zoomSensitivity = 5.0f;
    [SerializeField]
    private float zoomSensitivityMobile = 0.5f;
    [SerializeField]
    private float minDistance;
    [SerializeField]
    private float maxDistance;
    [SerializeField]
    private float elipseX = 5.0f;
    [SerializeField]
    private float elipseZ = 10.0f;
    [SerializeField]
    private Vector4 bounds;
    
    [SerializeField]
    private float fustrumModiferFar;
    [SerializeField]
    private float fustrumModiferNear;
    #endregion

    #region Members
    private float currentDistance;
    private float CurrentDistance { get { return currentDistance; } set { currentDistance = value; } }

    private float lastPinchDistance;
    private Vector2 currentFrustum;
    private Vector2 middleScreenPoint = (Vector2)Vector3.zero;

    private Vector2 lastTouchPosition;
    private Vector2 lastZoomScreenPosition;
    #endregion

    #region Link
    public Transform camTransform;
    public Camera cameraController;
    public AudioListener audioListener;
    #endregion

    public bool IsActive
    {
        get
        {
            return cameraController.enabled;
        }
        set
        {
            cameraController.enabled = value;
            if (value)
                EnviromentSoundProvider.Instance.StartEnviromentMusic();
            else
                EnviromentSoundProvider.Instance.StartBattleMusic();
        }
    }

    public void GetFrustumOnGround(out Vector3 topRight, out Vector3 bottomLeft)
    {
        float yCoord = transform.position.y;
        // Corners of the view at depths proportional to camera height: top-right uses the far
        // modifier and bottom-left uses the near one.
        topRight = cameraController.ViewportToWorldPoint(new Vector3(1,1, yCoord * fustrumModiferFar));
        bottomLeft = cameraController.ViewportToWorldPoint(new Vector3(0,0,yCoord * fustrumModiferNear));
    }

    public static MainCameraController Instance;
    private Vector2 cameraBeenMovedDistance;
    private Vector2 moveSpeed;
    private float movementTime;
    public Vector3 center;

    /// <summary>
    /// One over the screen size, so a pan delta in pixels becomes a fraction of the screen; it is
    /// static and set in Start.
    /// </summary>
    private static Vector2 relativeScreenScale = Vector2.zero;
    private float pinchDistance;
    private float pinch;

    private float autoMovementTime;
    private float autoPinchingTime;

    public float timeToMove = 1.0f;
    public float timeToSkipAutoMove = 2.5f;
    public float powerToSaveMovement = -10.0f;
    public float powerToSaveMovementMobile = -10.0f;

    public float timeToStopPinching = 0.5f;
    public float savedPinchPower = 0.1f;
    public float savedPinchPowerMobile = 0.01f;

    private Vector2 touchPosition = new Vector2();
    private Vector2 deltaMovement = new Vector2();
    private Vector2 startMovementPosition = new Vector2();

    private void Awake() {
        Instance = this;
        camTransform = transform;
        cameraController = GetComponent<Camera>();
        audioListener = GetComponent<AudioListener>();
    }

    private void Start() {
        middleScreenPoint = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
        relativeScreenScale = new Vector2(1.0f / Screen.width, 1.0f / Screen.height);
        lastTouchPosition = new Vector2(camTransform.position.x, camTransform.position.z);
        center = camTransform.position;
        CalculateStartPosition();
    }

    void Update()
    {
        if (!ScreenController.Instance.OnlyHUD) { return; }
        if (InputController.Instance.IsTouchMoving && !InputController.Instance.IsHoverUI) {
            // A movementTime of zero marks the first frame of a drag, where the start point is
            // saved for the release momentum.
            if (movementTime == 0) {
                startMovementPosition = InputController.Instance.CurrentTouchPosition;
            }
            movementTime += Time.deltaTime;
            touchPosition = InputController.Instance.CurrentTouchPosition;
            // Pan speed grows with camera height: with sensitivity 5, height 20 and maxDistance
            // 40, one pixel of drag becomes 2.5 units before screen scaling.
            deltaMovement = (touchPosition - lastTouchPosition) * swipeSensitivity * (camTransform.position.y / maxDistance);
        } else if (movementTime > 0 && movementTime < timeToSkipAutoMove) {
            cameraBeenMovedDistance = startMovementPosition - touchPosition;
            moveSpeed = cameraBeenMovedDistance * powerToSaveMovementMobile;
            movementTime = 0;
            autoMovementTime = 0;
            deltaMovement = Vector2.zero;
        } else if (autoMovementTime < timeToMove && movementTime < timeToSkipAutoMove){
            autoMovementTime += Time.deltaTime;
            deltaMovement = Vector2.Lerp(moveSpeed, Vector2.zero, autoMovementTime / timeToMove) * Time.deltaTime;
        } else {
            movementTime = 0;
            autoMovementTime = timeToMove;
            deltaMovement = Vector2.zero;
        }

        if (deltaMovement.x != 0 || deltaMovement.y != 0)
        { 
            DoCameraMovement(deltaMovement); 
        }
        CheckForPinch();
        lastTouchPosition = InputController.Instance.CurrentTouchPosition;

        DynamicShadowCamera.Instance.UpdatePosition();
    }

    private void DoCameraMovement(Vector2 delta) {
        // Example: on a 1920-wide screen, a 192-pixel delta becomes 0.1 world units.
        delta.Scale(relativeScreenScale);
        // A step that would leave the ellipse is dropped entirely rather than trimmed.
        if (PointInEllipse(camTransform.position + new Vector3(delta.x, 0, delta.y), center, elipseX, elipseZ))
        {
            camTransform.position += new Vector3(delta.x, 0, delta.y);
        }
    }

    private bool PointInEllipse(Vector3 newPos, Vector3 center, float width, float height)
    {
        //ellipse parametrization
        float posX = newPos.x - center.x;
        float posY = newPos.z - center.z;
        float w2 = width * width;
        float h2 = height * height;

        // Example with semi-axes 5 and 10: an offset of (3, 8) gives 0.36 + 0.64 = 1, so the step
        // is still allowed.
        return ((posX * posX) / w2 + (posY * posY) / h2) <= 1;
    }

    private void CheckForPinch() {
        // The first pinch frame after coasting restarts the accumulated value, and each pinching
        // frame adds its scaled pinch to it.
        if (InputController.Instance.IsPincing) {
            if (autoPinchingTime > 0)
            {
                pinchDistance = 0;
            }
            autoPinchingTime = 0; 
            pinch = InputController.Instance.Pinch * zoomSensitivityMobile;
            pinchDistance += pinch * savedPinchPowerMobile;
        }
        else if(autoPinchingTime < timeToStopPinching)
        {
            autoPinchingTime += Time.deltaTime;
            pinch = Mathf.Lerp(pinchDistance, 0, autoPinchingTime / timeToStopPinching);
        }
        else
        {
            pinchDistance = 0;
            pinch = 0;
            autoPinchingTime = timeToStopPinching;
        }

        if (pinch != 0)
        {
            ZoomCamera(pinch);
        }
    }

    /// <summary>
    /// Positive deltas move the camera up, away from the ground. The delta is trimmed so the ray
    /// distance ends on the limit: at distance 38 with max 40, a delta of 5 becomes 2. If the
    /// distance is already past the limit, nothing moves. The final check also needs the camera
    /// height to stay strictly between minDistance and maxDistance.
    /// </summary>
    private void ZoomCamera(float aZoomDelta) {
        var dist = GetCameraDistance();

        var moveDir = Vector3.up;
        if (aZoomDelta < 0) {
            if (dist < minDistance) {
                dist = minDistance;
                return;
            }
            if (dist - aZoomDelta < minDistance) {
                aZoomDelta = dist - minDistance;
            }
        } else {
            if (dist > maxDistance) {
                dist = maxDistance;
                return;
            }
            if (dist + aZoomDelta > maxDistance) {
                aZoomDelta = maxDistance - dist;
            }
        }

        var translation = moveDir * aZoomDelta;
        if ((camTransform.position.y + translation.y > minDistance) && (camTransform.position.y + translation.y < maxDistance))
        {
            camTransform.Translate(translation, Space.World);
        }
    }

    /// <summary>
    /// Pulls the camera along the line between it and the ground point at screen centre. At
    /// distance 50 with max 40 the delta is -10, which moves it 10 units toward the ground; within
    /// range the delta is 0 and nothing moves.
    /// </summary>
    void CalculateStartPosition() {
        currentDistance = GetCameraDistance();
        float neededTranslationDelta = 0;
        if (currentDistance > maxDistance) {
            neededTranslationDelta = maxDistance - currentDistance;
            CurrentDistance = maxDistance;
        } else if (currentDistance < minDistance) { 
            neededTranslationDelta = minDistance - currentDistance;
            CurrentDistance = minDistance;
        }
        RaycastHit centerPoint = InputController.Instance.RaycastWorld(middleScreenPoint, 1 << LayerMask.NameToLayer("Ground")); ;
        Vector3 cameraRotation = (camTransform.position - centerPoint.point).normalized;
        camTransform.Translate(cameraRotation * neededTranslationDelta, Space.World);
    }

    private float GetCameraDistance() {
        return GetDistanceToCameraMiddlePointOnLocation(camTransform.position);
    }

    private float GetDistanceToCameraMiddlePointOnLocation(Vector3 aWorldPoint) {
        var hitInfo = InputController.Instance.RaycastWorld(middleScreenPoint, 1 << LayerMask.NameToLayer("Ground"));

        // A ray that hits no Ground collider gives 0, so a miss reads as a distance of 0.
        if (hitInfo.transform == null) return 0.0f;

        return Vector3.Distance(aWorldPoint, hitInfo.point);
    }
}
