using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Shows a 3D model (a pet on its pad, with its rarity effect) on the RawImage it sits on: the
/// model is parented under modelRoot, which its own camera renders into the image's texture.
/// Dragging turns the model; a tap runs the select action.
/// </summary>
[RequireComponent(typeof(RawImage))]
public class RotateDrag3D : MonoBehaviour
{
	[SerializeField]
	private Transform modelRoot;

	[SerializeField]
	private Camera renderCamera;

	[SerializeField]
	private float rotateSpeed = 0.5f;

	private GameObject model;

	private GameObject pad;

	private GameObject effect;

	private Action onSelect;

	public Vector3 Rotation
	{
		set { modelRoot.localEulerAngles = value; }
	}

	/// <summary>
	/// Puts the model (null for none) on the pad; with destroyPrevious the objects shown before are
	/// destroyed.
	/// </summary>
	public void Init(GameObject model, GameObject pad, bool destroyPrevious)
	{
		if (destroyPrevious)
		{
			if (this.model != null)
				Destroy(this.model);
			if (this.pad != null)
				Destroy(this.pad);
			if (effect != null)
				Destroy(effect);
		}
		this.model = model;
		this.pad = pad;
		if (pad != null)
			pad.transform.SetParent(modelRoot, false);
		if (model != null)
		{
			model.transform.SetParent(modelRoot, false);
			model.transform.localPosition = Vector3.zero;
			model.transform.localRotation = Quaternion.identity;
		}
	}

	public void AddEffect(GameObject particles, Color rarityColor)
	{
		effect = particles;
		if (particles == null)
			return;
		particles.transform.SetParent(modelRoot, false);
		foreach (ParticleSystem system in particles.GetComponentsInChildren<ParticleSystem>())
			system.startColor = rarityColor;
	}

	public void SetSelectAction(Action onTap)
	{
		onSelect = onTap;
	}

	public void SetRenderTexture(RenderTexture texture)
	{
		GetComponent<RawImage>().texture = texture;
		renderCamera.targetTexture = texture;
	}

	public void OnDrag(BaseEventData data)
	{
		modelRoot.Rotate(Vector3.up, -((PointerEventData)data).delta.x * rotateSpeed);
	}

	public void OnClick()
	{
		if (onSelect != null)
			onSelect();
	}
}
