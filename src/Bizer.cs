using UnityEngine;

/// <summary>
/// Control points of a Bezier path set in the scene; the path runs from the object's own
/// position through pointMiddle1 to pointEnd.
/// </summary>
public class Bizer : MonoBehaviour
{
	public Transform pointMiddle1;

	public Transform pointEnd;
}
