using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A pet card of the pet shop: picture, name, class and price (red while the player cannot pay
/// it). Tapping the card opens the pet, the buy button buys it.
/// </summary>
public class PetItem : MonoBehaviour
{
	[SerializeField]
	private Image image;

	[SerializeField]
	private Image background;

	[SerializeField]
	private Image classIcon;

	[SerializeField]
	private TMPro.TextMeshProUGUI nameText;

	[SerializeField]
	private TMPro.TextMeshProUGUI classText;

	[SerializeField]
	private TMPro.TextMeshProUGUI costText;

	public event Action<PetItem> Click;

	public event Action<PetItem, bool> BuyClick;

	public Pet Pet { get; private set; }

	public void Init(Pet pet)
	{
		Pet = pet;
		Refresh();
	}

	public void ReInit(Pet pet)
	{
		Init(pet);
	}

	public void Refresh()
	{
		image.overrideSprite = Pet.ImageBig;
		background.overrideSprite = Pet.BackgroundBig;
		classIcon.overrideSprite = Pet.PetClass.ClassIcon;
		nameText.text = Pet.Name;
		classText.text = Pet.PetClass.ClassName;
		costText.text = Pet.Cost.ToString();
		costText.color = Pet.Cost > Account.Instance.Cash ? Color.red : Color.white;
	}

	public void OnClick()
	{
		if (Click != null)
			Click(this);
	}

	public void OnBuyClick()
	{
		if (BuyClick != null)
			BuyClick(this, false);
	}
}
