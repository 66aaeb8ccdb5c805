/*
 * Pins the chosen world-space axes of this object to fixed values in each late update, after
 * Update has moved it. Axes that are not chosen pass through unchanged.
 */
using UnityEngine;

public class FreezePosition : MonoBehaviour
{
    [SerializeField]
    private bool isFreezeX;

    [SerializeField]
    private float xValue;

    [SerializeField]
    private bool isFreezeY;

    [SerializeField]
    private float yValue;

    [SerializeField]
    private bool isFreezeZ;

    [SerializeField]
    private float zValue;
    
	void LateUpdate ()
    {
        Vector3 pos = transform.position;

        if (isFreezeX)
        {
            pos.x = xValue;
        }

        if (isFreezeY)
        {
            pos.y = yValue;
        }

        if (isFreezeZ)
        {
            pos.z = zValue;
        }

        transform.position = pos;
	}
}
