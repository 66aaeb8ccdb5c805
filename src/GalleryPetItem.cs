/*
 * Draws one pet tile in two layouts, a horizontal one with big images and a vertical one with
 * small images, and shows one layout at a time. Init stores the pet and its gallery state, fills
 * both layouts once through UpdateUI, and starts in the vertical layout. Show can switch layouts
 * later without refilling. The state decides the look: obtained pets are full color with clickable
 * buttons, discovered pets are grayscale, and undiscovered pets are grayscale with black pet and
 * class icons and a localized unknown-pet name. ShowPetDetails opens the details panel for the
 * stored pet.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GalleryPetItem : MonoBehaviour
{
    [SerializeField]
    private Image horizontalPetImage;
    [SerializeField]
    private Image horizontalPetClass;
    [SerializeField]
    private Image horizontalbackground;
    [SerializeField]
    private Button horizontalbutton;
    [SerializeField]
    private Image verticalPetImage;
    [SerializeField]
    private Image verticalPetClass;
    [SerializeField]
    private Image verticalBackground;
    [SerializeField]
    private Button verticalbutton;
    [SerializeField]
    private GameObject horizontalObj;
    [SerializeField]
    private GameObject verticalObj;
    [SerializeField]
    private TextMeshProUGUI petName;

    private BookOfCompetPanel.GalleryPetItemType type;
    private Pet pet;

    public Pet Pet
    {
        get
        {
            return this.pet;
        }
    }

    public void Init(Pet pet, BookOfCompetPanel.GalleryPetItemType type)
    {
        this.pet = pet;
        this.type = type;
        UpdateUI(pet);
        // Both layouts are filled in UpdateUI, so switching with Show needs no refresh.
        Show(BookOfCompetPanel.GridType.Vartical);
    }

    public void ShowPetDetails()
    {
        ScreenController.Instance.Show<PetDetailsPanel>(true).Init(this.Pet, true);
    }

    public void Show(BookOfCompetPanel.GridType gridType)
    {
        // Each layout is active only when gridType names it.
        verticalObj.SetActive(gridType == BookOfCompetPanel.GridType.Vartical);
        horizontalObj.SetActive(gridType == BookOfCompetPanel.GridType.Horizontal);
    }

    private void UpdateUI(Pet pet)
    {
        // Each state sets the big images on the horizontal layout and the small images on the
        // vertical layout, with the same class icon on both.
        switch (type)
        {
            case BookOfCompetPanel.GalleryPetItemType.Obtained:
                petName.text = pet.Name;
                this.horizontalPetImage.overrideSprite = pet.ImageBig;
                this.horizontalPetClass.overrideSprite = pet.PetClass.ClassIcon;
                this.horizontalbackground.overrideSprite = pet.BackgroundBig;

                this.verticalPetImage.overrideSprite = pet.ImageSmall;
                this.verticalPetClass.overrideSprite = pet.PetClass.ClassIcon;
                this.verticalBackground.overrideSprite = pet.BackgroundSmall;
                // Only the Obtained case sets the buttons interactable. The other states leave
                // that flag as it already was.
                this.horizontalbutton.interactable = true;
                this.verticalbutton.interactable = true;
                break;
            case BookOfCompetPanel.GalleryPetItemType.Discovered:
                petName.text = pet.Name;

                this.horizontalPetImage.overrideSprite = pet.ImageBig;
                this.horizontalPetClass.overrideSprite = pet.PetClass.ClassIcon;
                this.horizontalbackground.overrideSprite = pet.BackgroundBig;

                // The chained assignment gives the pet image, background and class icon the same
                // grayscale material.
                this.horizontalPetImage.material = this.horizontalbackground.material = this.horizontalPetClass.material = ResourcesManager.GetGrayscale();


                this.verticalPetImage.overrideSprite = pet.ImageSmall;
                this.verticalPetClass.overrideSprite = pet.PetClass.ClassIcon;
                this.verticalBackground.overrideSprite = pet.BackgroundSmall;
                this.verticalPetImage.material = this.verticalBackground.material = this.verticalPetClass.material = ResourcesManager.GetGrayscale();
                break;
            // The real name is replaced with a localized placeholder, so the pet stays unnamed
            // until discovered.
            case BookOfCompetPanel.GalleryPetItemType.NotDiscrovered:
                petName.text = LocalizationProvider.GetString(StringKey.BOOK_OF_COMPET_UNKNOWN_PET);

                this.horizontalPetImage.overrideSprite = pet.ImageBig;
                this.horizontalPetClass.overrideSprite = pet.PetClass.ClassIcon;
                // Tinting the pet image and class icon black keeps only their shapes visible. The
                // background keeps its color and only turns grayscale.
                this.horizontalPetImage.color = this.horizontalPetClass.color = Color.black;
                this.horizontalbackground.overrideSprite = pet.BackgroundBig;

                this.horizontalPetImage.material = this.horizontalbackground.material = this.horizontalPetClass.material = ResourcesManager.GetGrayscale();

                this.verticalPetImage.overrideSprite = pet.ImageSmall;
                this.verticalPetClass.overrideSprite = pet.PetClass.ClassIcon;
                this.verticalPetImage.color = this.verticalPetClass.color = Color.black;
                this.verticalBackground.overrideSprite = pet.BackgroundSmall;

                this.verticalPetImage.material = this.verticalBackground.material = this.verticalPetClass.material = ResourcesManager.GetGrayscale();
                break;
        }
    }
}
