/*
 * Moves the object toward random points inside the box between minPoint and maxPoint, in local or
 * world space. Each frame it eases toward the current target and picks a new one once within
 * stopDistance.
 */
using UnityEngine;

public class RandomMover : MonoBehaviour {

    [SerializeField] Vector3 minPoint;
    [SerializeField] Vector3 maxPoint;
    [SerializeField] bool isLocal;
    [SerializeField] float speed;
    [SerializeField] float stopDistance;

    Vector3 newPoint;

    void Start()
    {
        newPoint = GetRandomPoint();
        // Squared once so Update can compare it with sqrMagnitude; a stopDistance of 0.5 becomes
        // 0.25.
        stopDistance *= stopDistance;
    }

	// Update is called once per frame
	void Update () {
         
        if (stopDistance > ((isLocal ? transform.localPosition : transform.position) - newPoint).sqrMagnitude)
        {
            newPoint = GetRandomPoint();           
        }

        if (isLocal)
        {
            // Lerp covers deltaTime * speed of the remaining gap each frame, clamped at the whole
            // gap.
            transform.localPosition = Vector3.Lerp(transform.localPosition, newPoint, Time.deltaTime * speed);
        }
        else
        {
            transform.position = Vector3.Lerp(transform.position, newPoint, Time.deltaTime * speed);
        }
    }

    Vector3 GetRandomPoint()
    {
        return new Vector3(Random.Range(minPoint.x, maxPoint.x), Random.Range(minPoint.y, maxPoint.y), Random.Range(minPoint.z, maxPoint.z));
    }
}
