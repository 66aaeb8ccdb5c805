using UnityEngine;

/// <summary>
/// A texture projected down onto the ground under an object (a blob shadow); SetToMaterial hands
/// its placement to the object's material.
/// </summary>
public class ProjectedTexture : MonoBehaviour
{
	public Transform cachedTransform { get; private set; }

	private void Awake()
	{
		cachedTransform = transform;
	}

	public void SetToMaterial(MeshRenderer renderer, Transform target)
	{
		renderer.material.SetVector("_ProjectorPosition", cachedTransform.position - target.position);
	}
}
