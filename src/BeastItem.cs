/*
 * Displays one beast card within a chapter. Init records the chapter number, beast number and
 * state. It reads the earned stars from the account and the beast definition from the settings. It
 * then attaches the pet's rarity particle effect and fills in the card. The state chooses between
 * two looks: a grayscale locked card with a description, or a colored card with a three-star
 * slider. Presses on locked cards are ignored; other presses raise Click with the item itself.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BeastItem : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI beastName;
    [SerializeField]
    private TextMeshProUGUI level;
    [SerializeField]
    private TextMeshProUGUI description;
    [SerializeField]
    private TextMeshProUGUI winRateText;
    [SerializeField]
    private Image beastImage;
    [SerializeField]
    private Image beastImageBack;
    [SerializeField]
    private Image classImage;
    [SerializeField]
    private Slider stars;
    public Action<BeastItem> Click;

    /// <summary>
    /// Set only by Init; it decides both the visuals in RefreshUI and whether OnClick raises Click.
    /// </summary>
    private BeastItemState currentItemState;
    public int ChapterNumber { get; private set; }
    public int BeastNumber { get; private set; }
    /// <summary>
    /// Init assigns it only for non-locked cards that have an account entry, so on a fresh item it
    /// otherwise stays 0.
    /// </summary>
    public int BeastStarAmount { get; private set; }

    private Beast beast;

    /// <summary>
    /// Serialized, so a value set in the inspector replaces this default.
    /// </summary>
    [SerializeField]
    private Vector3 effectOffset = new Vector3(-60f, -94.3f, -41.2f);

    public void Init(int chapterNumber, int beastNumber, BeastItemState itemState)
    {
        currentItemState = itemState;
        ChapterNumber = chapterNumber;
        BeastNumber = beastNumber;

        // The key is a KeyValuePair of chapter and beast number, a struct compared by value, so a
        // newly built pair matches a stored one with the same numbers.
        if (itemState != BeastItemState.Locked &&
            Account.Instance.Info.beastsStars.ContainsKey(new KeyValuePair<int, int>(chapterNumber, beastNumber)))
        {
            BeastStarAmount = Account.Instance.Info.beastsStars[new KeyValuePair<int, int>(chapterNumber, beastNumber)];
        }

        // Both dictionary levels are checked, so a missing chapter or beast leaves beast null
        // instead of throwing; RefreshUI then logs an error and leaves the card unfilled.
        if (SettingsProvider.Instance.Beasts.ContainsKey(ChapterNumber) &&
            SettingsProvider.Instance.Beasts[ChapterNumber].ContainsKey(BeastNumber))
        {
            beast = SettingsProvider.Instance.Beasts[ChapterNumber][BeastNumber];
        }

        // The effect is attached before the UI is filled; both steps return early when beast is
        // null.
        AddEffect();
        RefreshUI();
    }

    private void AddEffect()
    {
        // A beast missing from the settings has no effect; RefreshUI logs it.
        if (beast == null)
            return;
        // The pet's effect object is reparented under the beast image, reset to unit scale and
        // moved to effectOffset so it sits at the same spot on the card; it must carry a
        // ParticleSystem component for Play to be reached.
        var petEffectObject = beast.pet.RarityCardEffect;
        if (petEffectObject)
        {
            petEffectObject.transform.SetParent(beastImage.transform);
            petEffectObject.transform.localScale = new Vector3(1f, 1f, 1f);
            petEffectObject.transform.localPosition = effectOffset;
            petEffectObject.GetComponent<ParticleSystem>().Play();
        }
    }

    private void RefreshUI()
    {
        if (beast == null)
        {
            Logger.Log(LogMode.Error, LoggerLogType.Settings, "beast not exists");
            return;
        }

        beastName.text = beast.pet.Name;

        beastImage.overrideSprite = beast.pet.ImageBig;
        classImage.overrideSprite = beast.pet.PetClass.ClassIcon;
        beastImageBack.overrideSprite = beast.pet.BackgroundBig;

        level.text = beast.pet.Level.ToString();

        // Unlocked and Passed render the same: the slider is shown with a maximum of 3 and the
        // stored count, so 2 stars fills it to 2 of 3. Clearing the materials removes any
        // grayscale set earlier.
        switch (currentItemState)
        {
            case BeastItemState.Unlocked:
                description.gameObject.SetActive(false);
                beastImage.material = null;
                beastImageBack.material = null;
                stars.gameObject.SetActive(true);
                stars.maxValue = 3f;
                stars.value = BeastStarAmount;
                break;
            // Locked hides the stars, shows the localized locked text and puts the grayscale
            // material on both image layers.
            case BeastItemState.Locked:
                description.gameObject.SetActive(true);
                description.text =
                    string.Format(LocalizationProvider.GetString(StringKey.BEAST_SLOT_LOCKED_DESCRIPTION));
                beastImage.material = ResourcesManager.GetGrayscale();
                beastImageBack.material = ResourcesManager.GetGrayscale();
                stars.gameObject.SetActive(false);
                break;
            case BeastItemState.Passed:
                description.gameObject.SetActive(false);
                beastImage.material = null;
                beastImageBack.material = null;
                stars.gameObject.SetActive(true);
                stars.maxValue = 3f;
                stars.value = BeastStarAmount;
                break;
        }
    }

    /// <summary>
    /// Locked cards ignore presses even when a Click handler is set.
    /// </summary>
    public void OnClick()
    {
        if (currentItemState == BeastItemState.Locked)
        {
            return;
        }
        if (Click != null)
        {
            Click(this);
        }
    }
}
