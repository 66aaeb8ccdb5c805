/*
 * Drives the battle camera. It is a singleton that starts inactive and lets the player orbit the
 * camera holder by dragging in the middle of the screen. It also runs scripted pieces, such as the
 * pet reveal and a delayed shake, through an Animator. The static IsActive switches between this
 * camera and the main city camera. Drag rotation is skipped while IsWorking is false or while a
 * scripted animation has set IsAnimationPlaying.
 */
using System.Collections;
using UnityEngine;

public class BattleCameraController : MonoBehaviour
{
    #region Inspector
    [SerializeField]
    private Animator cameraAnimator;
    [SerializeField]
    private Transform cameraHolder;
    #endregion

    [SerializeField]
    private ShowPetAnimation showPetAnimation;
    public bool CanSkip { get; set; }

    public static BattleCameraController Instance;
    [SerializeField]
    private float minXAngle;
    [SerializeField]
    private float maxXAngle = 30.0f;
    [SerializeField]
    private float minYAngle = 90.0f;
    [SerializeField]
    private float maxYAngle = 270.0f;
    private float swipeSensitivity = 0.01f;
    private Vector2 lastTouchPosition;
    private float xToMoveMin;
    private float xToMoveMax;
    private float yToMoveMin;
    private float yToMoveMax;
    private bool IsAnimationPlaying = false;

    public bool IsWorking;
    private float waitBeforPlayShowPetAnimation = 2.0f;
    private float targetHolderCameraRotationY;

    /// <summary>
    /// Setting it turns the main camera the opposite way, which also switches the music, and shows
    /// or hides this object; reading it gives false when no instance exists.
    /// </summary>
    public static bool IsActive {
        get {
            
            if (Instance == null) { return false; }
            return Instance.gameObject.activeInHierarchy;
        }

        set {
            MainCameraController.Instance.IsActive = !value;
            if (Instance != null) {
                Instance.IsWorking = value;
                Instance.gameObject.SetActive(value);
            }
        }
    }

    void Awake() {
        Instance = this;
        // The object hides itself right after registering, so the battle camera stays off until
        // IsActive is set to true.
        gameObject.SetActive(false);
        IsWorking = true;
        CanSkip = false;
        IsAnimationPlaying = false;
        lastTouchPosition = new Vector2(Screen.width / 2, Screen.height / 2);
        // The drag area is the central 60% of the screen: on a 1000-pixel-wide screen only x from
        // 200 to 800 rotates the camera.
        xToMoveMin = Screen.width * 0.2f;
        xToMoveMax = Screen.width * 0.8f;
        yToMoveMin = Screen.height * 0.2f;
        yToMoveMax = Screen.height * 0.8f;
    }

    public void IntroStartPlay() {
        IsAnimationPlaying = true;
        cameraAnimator.enabled = false;
    }

    public void IntroWasPlayed() {
        IsAnimationPlaying = false;
        cameraAnimator.enabled = true;
    }

    bool MoveCamera(Vector2 touchPos)
    {
        if (touchPos.x > xToMoveMax || touchPos.x < xToMoveMin || touchPos.y > yToMoveMax || touchPos.y < yToMoveMin)
        { return false; }
        return true;
    }

    void Update()
    {
        if (!IsWorking)
            return;
        if (IsAnimationPlaying)
            return;

        if (InputController.Instance.IsTouchMoving)
        {
            Vector2 currentTouchPosition = InputController.Instance.CurrentTouchPosition;
            // Returning here leaves lastTouchPosition unchanged, so the next delta inside the area
            // is measured from the last position recorded.
            if (!MoveCamera(currentTouchPosition))
            { return; }
            
            // A sensitivity of 0.01 turns a 100-pixel drag into 1 degree. Yaw is always applied,
            // but pitch only when the resulting angle stays strictly between minXAngle and
            // maxXAngle; yaw is then clamped into minYAngle..maxYAngle.
            Vector2 delta = (currentTouchPosition - lastTouchPosition) * swipeSensitivity;
            cameraHolder.transform.Rotate(Vector2.up, delta.x);
            if (cameraHolder.transform.eulerAngles.x - delta.y < maxXAngle)
            {
                if (cameraHolder.transform.eulerAngles.x - delta.y > minXAngle)
                {
                    cameraHolder.transform.Rotate(Vector2.right, -delta.y);
                }
            }
            cameraHolder.transform.eulerAngles = new Vector3(cameraHolder.transform.eulerAngles.x, Mathf.Clamp(cameraHolder.transform.eulerAngles.y, minYAngle, maxYAngle ), 0.0f);
        }

        // Recorded every frame, even without a drag, so the first moving frame measures from the
        // previous frame's position.
        lastTouchPosition = InputController.Instance.CurrentTouchPosition;
    }

    public IEnumerator ShowPlayerPet()
    {
       
        yield return new WaitForSeconds(waitBeforPlayShowPetAnimation);
        CanSkip = true;
        showPetAnimation.Play(BattleController.Instance.scene.PlayerPet);
    }

    /// <summary>
    /// Disables the camera Animator and starts both coroutines by name; after the two-second wait,
    /// ShowPlayerPet allows skipping and plays the reveal on the player's pet.
    /// </summary>
    public void ShowPets() {
        IsAnimationPlaying = true;
        cameraAnimator.enabled = false;
        showPetAnimation.StartCoroutine("StartAnimation");
        StartCoroutine("ShowPlayerPet");
    }

    public void ShakeCamera(bool shouldShakeCamera, float delay)
    {
        if (!shouldShakeCamera)
            return;

        // Invoke calls StartCameraShake by name after delay seconds, and the Animator's Shake
        // trigger does the shaking.
        Invoke("StartCameraShake", delay);
    }

    private void StartCameraShake()
    {
        cameraAnimator.SetTrigger("Shake");
    }
}
