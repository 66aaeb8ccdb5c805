/*
 * Once at start, raises this object's world position to at least a given point on each axis whose
 * mask component is non-zero. For example, y 0.2 with a floor of 0.5 becomes 0.5, while y 1 stays
 * 1.
 */
using UnityEngine;

public class SetMaxOffsetInWorld : MonoBehaviour
{
    [SerializeField]
    private Vector3 position;

    [SerializeField]
    private Vector3 mask;

	void Start ()
	{
	    transform.position = new Vector3(mask.x == 0 ? transform.position.x : Mathf.Max(position.x, transform.position.x),
            mask.y == 0 ? transform.position.y : Mathf.Max(position.y, transform.position.y),
            mask.z == 0 ? transform.position.z : Mathf.Max(position.z, transform.position.z));
	}
}
