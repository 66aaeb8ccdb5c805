/*
 * Every frame, pins this object to a fixed offset and rotation. In local mode these are in the
 * parent's local space; otherwise the offset is in world space from the parent's position and the
 * rotation is a world rotation. Start disables the component when there is no parent.
 */
using UnityEngine;

public class OffsetParticlesByPoint : MonoBehaviour
{
    [SerializeField]
    private bool useLocalOffset;
    [SerializeField]
    private Vector3 offset;
    [SerializeField]
    private Vector3 rotation;

    private Transform parent;
    private Transform cachedTransform;
    void Start ()
    {
        cachedTransform = transform;

        if (cachedTransform.parent != null)
        {
            parent = cachedTransform.parent;
        }
        else
        {
            enabled = false;
            Debug.Log("Parent not found");
        }
	}

    void Update()
    {
        if (useLocalOffset)
        {
            cachedTransform.localPosition = offset;
            cachedTransform.localEulerAngles = rotation;
        }
        else
        {
            // World mode ignores the parent's rotation and scale, so an offset of (0,1,0) always
            // lands one unit above the parent.
            cachedTransform.position = parent.position + offset;
            cachedTransform.eulerAngles = rotation;
        }
    }
}
