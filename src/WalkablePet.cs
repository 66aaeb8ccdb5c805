/*
 * Shows a health bar over a village pet and opens its details panel when tapped. Init binds the
 * pet id, transforms and bar. FixedUpdate copies current health into the bar, hides it at full
 * health, and otherwise keeps it at the pet's position.
 */
using UnityEngine;

public class WalkablePet : MonoBehaviour, ITouchable
{
	UnityEngine.UI.Slider petHp;
	string petId;
	GameObject petUI;
	Transform petUITr;
	Transform petTr;

	Pet pet
	{
		get{
			// When the id is no longer on the account, the id is logged and this object is queued
			// for destruction.
			if(Account.Instance.Pets.ContainsKey(petId))
			{
				return Account.Instance.Pets[petId];
			}
			else
			{
				Debug.Log(petId);
				GameObject.Destroy(gameObject);
			}
			return Account.Instance.Pets[petId];
		}
	}

	public void Init(string petId, Transform petTr, GameObject petUI)
	{
		this.petId = petId;
		this.petTr = petTr.transform;
		this.petUITr = petUI.transform;
		this.petHp = petUI.GetComponentInChildren<UnityEngine.UI.Slider>();
		this.petHp.maxValue = pet.Stats.MaxHealth;
		this.petHp.value = pet.Stats.Health;
		this.petUI = petUI;
		// The bar starts visible only when health is below the maximum.
		this.petUI.SetActive(petHp.maxValue != petHp.value);
	}

	void FixedUpdate () 
	{	
		// The value is refreshed every frame, and the bar is shown only while the pet is
		// hurt.
		petHp.value = pet.Stats.Health;
		if(petHp.maxValue == petHp.value)
		{
			if(petUI.activeInHierarchy)
			{
				petUI.SetActive(false);
			}
			return;			
		}

		if(!petUI.activeInHierarchy)
		{
			petUI.SetActive(true);
		}

		petUITr.position = petTr.position;					
	}

	#region ITouchable implementation
	
	public void OnPress (bool isDown)
	{	
		// The panel opens on release, not on press.
		if(!isDown)
		{
			var panel = ScreenController.Instance.Show<PetDetailsPanel>(true);
			panel.Init(pet.ID);
		}
	}

	public TouchType TouchType {
		get {
			return TouchType.Pet;
		}
	}
	#endregion
}
