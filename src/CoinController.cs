/*
 * Animates a coin each frame: it spins about the up axis and bobs around its starting local
 * position. An optional projected texture is kept at the coin's height plus offset.
 */
using UnityEngine;

public class CoinController : MonoBehaviour 
{
	[SerializeField] private ProjectedTexture projectedTexture;
	[SerializeField] private float offset;

	private Transform _tr;
	private Vector3 startPos;
	private MeshRenderer meshRenderer;

	private float rotateSpeed = 100f;
	private float jumpSpeed = 3.5f;
	private float jumpHight = 0.6f;

	private void Awake ()
	{
		_tr = transform;
		// Captured once, so the bobbing always centres on the initial local position.
		startPos = _tr.localPosition;
		meshRenderer = GetComponent<MeshRenderer>();
	}
	
	private void Update () 
	
	{
		// Spins at 100 degrees per second, independent of frame rate.
		_tr.Rotate(Vector3.up, rotateSpeed * Time.deltaTime);
		// Height swings by up to 0.6 units; the sine of time times 3.5 gives a period of about 2π
		// / 3.5 ≈ 1.8 seconds.
		_tr.localPosition = startPos + Vector3.up * Mathf.Sin(Time.timeSinceLevelLoad * jumpSpeed) * jumpHight;

		// Unity's object check is also false for a destroyed component.
		if (projectedTexture)
		{
			Vector3 newPos = projectedTexture.cachedTransform.position;
			// The projection keeps its own x and z and follows the coin's world height plus
			// offset.
			newPos.y = _tr.position.y + offset;
			projectedTexture.cachedTransform.position = newPos;

			projectedTexture.SetToMaterial(meshRenderer, _tr);
		}

	}
}
