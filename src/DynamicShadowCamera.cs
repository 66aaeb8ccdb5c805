using UnityEngine;

/// <summary>
/// The camera drawing the shadows of moving objects. In the city it follows the main camera's
/// view on the ground; for a battle scene it moves over the battle stage.
/// </summary>
public class DynamicShadowCamera : MonoBehaviour
{
	public static DynamicShadowCamera Instance;

	[SerializeField]
	private Vector3 offset = new Vector3(0f, 20f, 0f);

	[SerializeField]
	private Vector3 battlePosition = new Vector3(-20f, 20f, -5f);

	private void Awake()
	{
		Instance = this;
	}

	public void UpdatePosition()
	{
		Transform cam = MainCameraController.Instance.camTransform;
		transform.position = new Vector3(cam.position.x, 0f, cam.position.z) + offset;
	}

	public void UpdateShadowForScene(BattleType battleType)
	{
		transform.position = battlePosition;
	}
}
