/*
 * Marks a transform as the attach point for one cast position.
 */
using UnityEngine;

public class CustOjbect : MonoBehaviour {
	public CastPosition position;
}
