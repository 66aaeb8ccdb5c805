/*
 * Frames a pet with the battle camera while a black overlay fades. Play measures the pet's mesh,
 * pushes the trajectory's end and middle points outward for large pets, restarts the world-space
 * animation, fades the overlay out and starts a per-frame loop that turns the camera to keep the
 * pet's feet in a fixed screen spot. A caller later runs StartAnimation, which after a delay fades
 * the overlay back in and then triggers the enemy walk-away animation. All coroutines share one
 * overlay image and camera transform.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class ShowPetAnimation : MonoBehaviour
{

    /// <summary>
    /// Scaled pet size up to which the trajectory is left unchanged.
    /// </summary>
    [SerializeField]
    float normalPetSize = .75f;

    /// <summary>
    /// Dead zones: smaller horizontal or vertical moves of the feet point keep the previous camera
    /// target, so the camera does not jitter.
    /// </summary>
    [SerializeField]
    float minOffsetXZ = .3f;

    [SerializeField]
    float minOffsetY = .1f;

    float waitBeforeEnemyWalkAwayAnimation = .6f;

    float waitBeforeShowBlackBG = 1f;
    
    [SerializeField]
    WorldSpaceAnimation worldSpaceAnimation;

    [SerializeField]
    PetWorldSpaceAnimation enemyWalkAwayAnimation;

    [SerializeField]
    Bizer trajectory;

    [SerializeField]
    Transform cameraTransform;

    [SerializeField]
    Image bgBlack;

    BasePet pet;

    Camera battleCamera;

    float maxPetSize;

    Vector3 previousPetPosition;

    public void Play(BasePet pet)
    {
        this.pet = pet;
        battleCamera = BattleCameraController.Instance.GetComponent<Camera>();

        Vector3 petSize = pet.petAnimatorController.skinnedMeshRenderer.bounds.size;

        maxPetSize = Mathf.Max(petSize.x, petSize.y, petSize.z) * 1.44f;

        // Example: a largest bounds side of 1.0 scales to 1.44, divided by 0.75 gives 1.92, so the
        // outward offset is 0.92; any pet scaled to 0.75 or less gets 0 and no shift.
        float petSizeCoeff = maxPetSize / normalPetSize;
        petSizeCoeff = Mathf.Max(petSizeCoeff, 1) - 1;

        Vector3 playerPosition = BattleController.Instance.scene.PlayerPet.transform.position;

        Vector3 pointEnd = trajectory.pointEnd.position;
        // Moves the point away from the player pet; y is restored below so its height is
        // unchanged. The transforms are moved in place, so each call starts from where the
        // previous one left them.
        pointEnd += Vector3.Normalize(trajectory.pointEnd.position - playerPosition) * petSizeCoeff;

        pointEnd.y = trajectory.pointEnd.position.y;
        trajectory.pointEnd.position = pointEnd;

        Vector3 pointMiddle = trajectory.pointMiddle1.position;
        pointMiddle += Vector3.Normalize(trajectory.pointMiddle1.position - playerPosition) * petSizeCoeff;

        pointMiddle.y = trajectory.pointMiddle1.position.y;
        trajectory.pointMiddle1.position = pointMiddle;

        // Ends any running fade or camera loop before new ones start, so two fades never change
        // the overlay alpha at once.
        StopAllCoroutines();

        if (gameObject.activeSelf == true)
        {
            worldSpaceAnimation.Play(null);
        }

        StopAllCoroutines();

        // Coroutines are started by method name, so renaming SetWhiteBG, LookAtPet, SetBlackBG or
        // EnemyWalkAway breaks these calls.
        StartCoroutine("SetWhiteBG");
        StartCoroutine("LookAtPet");
    }

    /// <summary>
    /// Play does not start this; the caller must run it as a coroutine afterwards.
    /// </summary>
    public IEnumerator StartAnimation()
    {
        yield return new WaitForSeconds(waitBeforeShowBlackBG);
        StartCoroutine("SetBlackBG");
        StartCoroutine("EnemyWalkAway");
    }

    IEnumerator EnemyWalkAway()
    {
        yield return new WaitForSeconds(waitBeforeEnemyWalkAwayAnimation);
        enemyWalkAwayAnimation.Play();
    }

    IEnumerator SetBlackBG()
    {
        // At 1.4 alpha per second a fade from 0 takes about 0.71 s; the last step can push alpha
        // slightly past 1.
        float deltaAlpha = 1.4f;

        while (bgBlack.color.a < 1f)
        {
            bgBlack.color = new Color(0f, 0f, 0f, bgBlack.color.a + deltaAlpha * Time.deltaTime);
            yield return null;
        }
    }

    IEnumerator SetWhiteBG()
    {
        // At 2.75 per second a fade from full black takes about 0.36 s.
        float deltaAlpha = -2.75f;

        while (bgBlack.color.a > 0f)
        {
            bgBlack.color = new Color(0f, 0f, 0f, bgBlack.color.a + deltaAlpha * Time.deltaTime);
            yield return null;
        }
    }

    /// <summary>
    /// Loops every frame until Stop or a later Play stops it.
    /// </summary>
    IEnumerator LookAtPet()
    {
        while (true)
        {
            // Bottom centre of the mesh bounds, used as the feet point.
            var realLegPoint = pet.petAnimatorController.skinnedMeshRenderer.bounds.center;
            realLegPoint.y -= pet.petAnimatorController.skinnedMeshRenderer.bounds.extents.y;

            // While the world-space animation plays, the raw feet point is followed and the stored
            // position is not updated.
            if (!worldSpaceAnimation.IsPlaying)
            {
                if ((new Vector2(previousPetPosition.x, previousPetPosition.z) - new Vector2(realLegPoint.x, realLegPoint.z)).magnitude < minOffsetXZ) {
                    realLegPoint.x = previousPetPosition.x;
                    realLegPoint.z = previousPetPosition.z;
                }

                if (Mathf.Abs(realLegPoint.y - previousPetPosition.y) < minOffsetY) {
                    realLegPoint.y = previousPetPosition.y;
                }

                previousPetPosition = realLegPoint;
            }

            float lengthToLegs = (realLegPoint - cameraTransform.position).magnitude;

            // The difference between these two points at the feet's depth shifts the aim so the
            // feet appear near viewport (0.75, 0.725) rather than the screen centre.
            Vector3 legCameraPoint = battleCamera.ViewportToWorldPoint(new Vector3(.75f, .725f, lengthToLegs));
            Vector3 centerCameraPoint = battleCamera.ViewportToWorldPoint(new Vector3(.5f, .5f, lengthToLegs));

            Vector3 newForward = Vector3.Normalize(realLegPoint + legCameraPoint - centerCameraPoint - cameraTransform.position);

            // Lerping by three times the frame time turns the camera gradually instead of
            // snapping.
            cameraTransform.forward = Vector3.Lerp(cameraTransform.forward, newForward, Time.deltaTime * 3);

            yield return null;
        }
    }

    void Stop()
    {
        StopAllCoroutines();
    }

    void OnDestroy()
    {
        Stop();
    }
}
