using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A pet slot in the gym, guard and level-up lists: the pet (or an empty or locked slot) with its
/// state. The slot keeps the pet's id, so Refresh picks up the account's current data for it.
/// </summary>
public class PetStateItem : MonoBehaviour
{
	[SerializeField]
	private Image image;

	[SerializeField]
	private TMPro.TextMeshProUGUI nameText;

	[SerializeField]
	private TMPro.TextMeshProUGUI levelText;

	[SerializeField]
	private TMPro.TextMeshProUGUI stateText;

	[SerializeField]
	private GameObject lockedGO;

	[SerializeField]
	private GameObject emptyGO;

	[SerializeField]
	private GameObject highlight;

	[SerializeField]
	private Button button;

	public event Action<PetStateItem> Click;

	public string petId;

	private PetState state;

	public Pet Pet { get; private set; }

	/// <summary>
	/// The slot number.
	/// </summary>
	public int ID { get; private set; }

	public bool IsLocked { get; private set; }

	public bool Selected { get; set; }

	public void Init(Pet pet, bool isLocked, int slotId, PetState state)
	{
		Pet = pet;
		petId = pet != null ? pet.ID : string.Empty;
		IsLocked = isLocked;
		ID = slotId;
		this.state = state;
		Selected = false;
		button.interactable = true;
		highlight.SetActive(false);
		Show();
	}

	/// <summary>
	/// Reloads the pet from petId.
	/// </summary>
	public void Refresh()
	{
		Pet = !string.IsNullOrEmpty(petId) && Account.Instance.Pets.ContainsKey(petId) ? Account.Instance.Pets[petId] : null;
		Show();
	}

	public void Clear()
	{
		Pet = null;
		petId = string.Empty;
		Show();
	}

	/// <summary>
	/// Turns the selection highlight on or off.
	/// </summary>
	public void SetActive(bool active)
	{
		highlight.SetActive(active);
	}

	public void Disable()
	{
		button.interactable = false;
	}

	public void OnClick()
	{
		if (Click != null)
			Click(this);
	}

	private void Show()
	{
		lockedGO.SetActive(IsLocked);
		emptyGO.SetActive(!IsLocked && Pet == null);
		image.gameObject.SetActive(Pet != null);
		if (Pet == null)
		{
			nameText.text = levelText.text = stateText.text = string.Empty;
			return;
		}
		image.overrideSprite = Pet.ImageSmall;
		nameText.text = Pet.Name;
		levelText.text = Pet.Level.ToString();
		stateText.text = Pet.State == state ? Pet.StateStr : string.Empty;
	}
}
