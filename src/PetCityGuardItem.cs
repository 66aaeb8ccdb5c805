using UnityEngine;

/// <summary>
/// A city-guard slot: the guarding pet's name and level over its 3D preview, or a lock.
/// </summary>
public class PetCityGuardItem : MonoBehaviour
{
	public RotateDrag3D renderImage;

	[SerializeField]
	private TMPro.TextMeshProUGUI nameText;

	[SerializeField]
	private TMPro.TextMeshProUGUI levelText;

	[SerializeField]
	private GameObject lockedGO;

	private Pet pet;
	public Pet Pet { get { return pet; } set { pet = value; Refresh(); } }

	public bool Locked
	{
		set
		{
			lockedGO.SetActive(value);
			renderImage.gameObject.SetActive(!value);
		}
	}

	public void Refresh()
	{
		nameText.text = Pet != null ? Pet.Name : string.Empty;
		levelText.text = Pet != null ? Pet.Level.ToString() : string.Empty;
	}
}
