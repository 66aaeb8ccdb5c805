/*
 * Draws one slot in the stables pet list and routes its clicks. A caller picks the slot kind
 * through Init or one of the InitX helpers. Each of these stores State and calls Refresh, which
 * switches on State to turn on one of the normal, ready-for-pet, next-level or buy-extra panels
 * and fill it. Pet data comes from the Pet property, which reads the account's current copy by
 * petId and falls back to the pet passed to Init. After Init, a coroutine waits a few frames,
 * zeroes the anchored positions of the slot's widgets and attaches the pet's rarity effect.
 * FixedUpdate keeps the health bar of a Normal slot current.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using TMPro;
using System;
using DG.Tweening;
using I2.Loc;

/// <summary>
/// Slot states run from 0 to 8; the last four names are aliases, so Default equals Normal, and
/// LowHealth, SelectProtection and NotHealthy all share LowHP's value 6 and take the same switch
/// cases.
/// </summary>
public enum PetItemStablesEnum
{
    Normal = 0,
    ReadyForPet = 1,
    AvaibleOnNextLevel = 2,
    ExtraPetSlot = 3,
    BuyExtraPetSlot = 4,
    NonAvaibleToSelect = 5,
    LowHP = 6,
    RaidLevelRequired = 7,
    ArenaLevelRequired = 8,
    Default = Normal,
    LowHealth = LowHP,
    SelectProtection = LowHP,
    NotHealthy = LowHP
}

public class PetItemStables : MonoBehaviour
{
    [SerializeField]
    private Image petImage;
    [SerializeField]
    private Image petClass;
    [SerializeField]
    private Image normalImage;
    [SerializeField]
    private Image fillArea;
    [SerializeField]
    private Image handle;
    [SerializeField]
    private Image background;
    [SerializeField]
    private TextMeshProUGUI petName;
    [SerializeField]
    private TextMeshProUGUI petLevel;
    [SerializeField]
    private TextMeshProUGUI petState;
    [SerializeField]
    private TextMeshProUGUI extraText;
    [SerializeField]
    private TextMeshProUGUI extraPriceText;
    [SerializeField]
    private Slider healthSlider;
    [SerializeField]
    private GameObject selectedLight;
    [SerializeField]
    private GameObject normal;
    [SerializeField]
    private GameObject readyForPet;
    [SerializeField]
    private GameObject avaibleOnNextLevel;
    [SerializeField]
    private GameObject buyExtra;
    [SerializeField]
    private GameObject buyExtraButton;
    [SerializeField]
    private TextMeshProUGUI buyPet;
    [SerializeField]
    private TextMeshProUGUI availableOnNextLevel;
    /// <summary>
    /// Root of the level-up effect; it is shown whenever the pet is ready to level up, and the
    /// greyed states tint it and its child systems grey.
    /// </summary>
    [SerializeField]
    private ParticleSystem levelUpParticles;

    /// <summary>
    /// Cache behind the Button getter; it holds the last button looked up, and that is what the
    /// getter returns for states it has no case for.
    /// </summary>
    protected Button button;

    /// <summary>
    /// Prefers the live entry in Account.Instance.Pets under petId, so the slot shows changes made
    /// after Init. If the account no longer holds that id, it falls back to the pet given to Init,
    /// which is null if only ReInit was ever called.
    /// </summary>
    public Pet Pet
    {
        get
        {
            if (!Account.Instance.Pets.ContainsKey(petId))
                return _pet;
            return Account.Instance.Pets[petId];
        }
    }

    /// <summary>
    /// OnClick invokes this with the slot in every state except LowHP; when both delegates are set,
    /// ClickEmpty fires first.
    /// </summary>
    public Action<PetItemStables> Click;
    public Action ClickEmpty;
    public PetItemStablesEnum State = PetItemStablesEnum.Normal;

    private Pet _pet;

    /// <summary>
    /// Returns the Button component of the panel that the current State shows: the next-level
    /// panel, the ready-for-pet panel, or the normal panel for Normal, LowHP and the three greyed
    /// states. ExtraPetSlot and BuyExtraPetSlot match no case, so they get whatever the cache field
    /// last held, which is null if it was never set.
    /// </summary>
    public Button Button
    {
        get
        {
            switch (State)
            {
                case PetItemStablesEnum.AvaibleOnNextLevel:
                    button = avaibleOnNextLevel.GetComponent<Button>();
                    break;
                case PetItemStablesEnum.NonAvaibleToSelect:
                case PetItemStablesEnum.RaidLevelRequired:
                case PetItemStablesEnum.ArenaLevelRequired:
                    button = normal.GetComponent<Button>();
                    break;
                case PetItemStablesEnum.LowHP:
                    button = normal.GetComponent<Button>();
                    break;
                case PetItemStablesEnum.Normal:
                    button = normal.GetComponent<Button>();
                    break;
                case PetItemStablesEnum.ReadyForPet:
                    button = readyForPet.GetComponent<Button>();
                    break;
            }
            return button;
        }
    }

    public void SelectedLightState(bool state)
    {
        selectedLight.SetActive(state);
    }

    /// <summary>
    /// Points the slot at another pet id and redraws it in the current State. Unlike Init, it
    /// leaves the fallback pet, the selection light and State unchanged, and it starts no layout
    /// coroutine.
    /// </summary>
    public void ReInit(Pet pet)
    {
        petId = pet.ID;
        Refresh();
    }

    /// <summary>
    /// Empty slot that offers to add a pet; Refresh only switches panels for it and reads no pet
    /// data.
    /// </summary>
    public void InitEmpty()
    {
        State = PetItemStablesEnum.ReadyForPet;
        Refresh();
    }

    /// <summary>
    /// Shows the locked slot with a fixed localized next-level text.
    /// </summary>
    public void InitAvailbeOnNextLevel(int nextLevel)
    {
        State = PetItemStablesEnum.AvaibleOnNextLevel;
        Refresh();
    }

    /// <summary>
    /// Shows the buy-extra panel with the slot count left blank and the buy-pet label in the price
    /// field.
    /// </summary>
    public void InitExtraPetSlot()
    {
        State = PetItemStablesEnum.ExtraPetSlot;
        Refresh();
    }

    /// <summary>
    /// Shows the buy-extra panel with the next slot number and its price.
    /// </summary>
    public void InitBuyExtraPetSlot()
    {
        State = PetItemStablesEnum.BuyExtraPetSlot;
        Refresh();
    }

    string petId;
    /// <summary>
    /// Full setup: caches the pet as the fallback for the Pet property, stores its id and state,
    /// sets the selection light and draws at once. It then starts RefreshInOneFrame for the delayed
    /// position reset and the rarity effect. Because it calls StartCoroutine, the GameObject must
    /// be active.
    /// </summary>
    public void Init(Pet pet, PetItemStablesEnum itemState, bool selected = false)
    {
        _pet = pet;
        petId = pet.ID;
        State = itemState;
        selectedLight.SetActive(selected);
        Refresh();
        StartCoroutine(RefreshInOneFrame());
    }

    /// <summary>
    /// Moves the pet's rarity card effect, if there is one, under the pet image at unit scale and
    /// restarts it together with its children. It reads _pet directly, so it depends on Init having
    /// set it.
    /// </summary>
    private void AddEffect()
    {
        var effect = _pet.RarityCardEffect;

        if (effect)
        {
            var old = effect.transform.position;
            effect.transform.SetParent(petImage.transform);
            effect.transform.localScale = new Vector3(1f, 1f, 1f);
            effect.transform.localPosition = old;
            var particle = effect.GetComponent<ParticleSystem>();
            particle.Play(true);
        }
    }

    /// <summary>
    /// A LowHP slot asks the pet to speed up its healing; on success it re-inits itself as Normal,
    /// which clears the grayscale materials and re-enables the button. Every other state forwards
    /// the click to ClickEmpty and then Click, skipping whichever is unset.
    /// </summary>
    public void OnClick()
    {
        if (State == PetItemStablesEnum.LowHP)
        {
            this.Pet.SpeedUpHealth(() =>
            {
                Init(this.Pet, PetItemStablesEnum.Normal);
            }, null);
        }
        else
        {
            if (ClickEmpty != null)
                ClickEmpty();
            if (Click != null)
                Click(this);
        }
    }

    private ParticleSystem[] childrenLevelUpParticles;
    /// <summary>
    /// Caches the level-up effect's particle systems so the greyed states can tint each one. If
    /// Refresh runs before Awake, the array is still null and the null checks in Refresh skip the
    /// tinting.
    /// </summary>
    private void Awake()
    {
        childrenLevelUpParticles = levelUpParticles.GetComponentsInChildren<ParticleSystem>();
    }

    /// <summary>
    /// Despite its name, it waits two frames, snaps the slider, images and texts back to anchored
    /// position zero, then waits two more frames. Only after that does it zero the handle and add
    /// the rarity effect.
    /// </summary>
    IEnumerator RefreshInOneFrame()
    {
        yield return null;
        yield return null;
        ((RectTransform)healthSlider.transform).anchoredPosition = Vector2.zero;
        petImage.rectTransform.anchoredPosition = Vector2.zero;
        petClass.rectTransform.anchoredPosition = Vector2.zero;
        normalImage.rectTransform.anchoredPosition = Vector2.zero;
        fillArea.rectTransform.anchoredPosition = Vector2.zero;
        petName.rectTransform.anchoredPosition = Vector2.zero;
        petLevel.rectTransform.anchoredPosition = Vector2.zero;
        petState.rectTransform.anchoredPosition = Vector2.zero;
        buyPet.rectTransform.anchoredPosition = Vector2.zero;
        availableOnNextLevel.rectTransform.anchoredPosition = Vector2.zero;
        yield return null;
        yield return null;
        handle.rectTransform.anchoredPosition = Vector2.zero;
        AddEffect();
    }

    /// <summary>
    /// Redraws the slot for State. Every case first sets the visibility of all four panels, so
    /// calling it again after a State change never leaves two panels on. The buy-pet label is set
    /// at the end for every state.
    /// </summary>
    public void Refresh()
    {
        switch (State)
        {
            case PetItemStablesEnum.Normal:
                normal.SetActive(true);
                readyForPet.SetActive(false);
                avaibleOnNextLevel.SetActive(false);
                buyExtra.SetActive(false);

                petName.text = Pet.Name;
                petLevel.text = Pet.Level.ToString();
                petImage.overrideSprite = Pet.ImageBig;
                petClass.overrideSprite = Pet.PetClass.ClassIcon;
                background.overrideSprite = Pet.BackgroundBig;
                petState.text = Pet.StateProfileStr;
                healthSlider.maxValue = Pet.Stats.MaxHealth;
                healthSlider.value = Pet.Stats.Health;
                // Clears any grayscale material a greyed state left behind, since OnClick can take
                // a slot from LowHP back to Normal.
                petImage.material = null;
                background.material = null;
                petClass.material = null;
                normalImage.material = null;
                fillArea.material = null;
                handle.material = null;
                Button.interactable = true;

                // Shows the level-up effect only while the pet can level up.
                levelUpParticles.gameObject.SetActive(Pet.ReadyToLevelUp);
                break;
            case PetItemStablesEnum.AvaibleOnNextLevel:
                normal.SetActive(false);
                readyForPet.SetActive(false);
                avaibleOnNextLevel.SetActive(true);
                buyExtra.SetActive(false);

                availableOnNextLevel.text = LocalizationProvider.GetString(StringKey.STABLES_AVAILABLE_ON_NEXT_LEVEL);
                break;
            case PetItemStablesEnum.ReadyForPet:
                normal.SetActive(false);
                readyForPet.SetActive(true);
                avaibleOnNextLevel.SetActive(false);
                buyExtra.SetActive(false);
                break;
            case PetItemStablesEnum.BuyExtraPetSlot:
                normal.SetActive(false);
                readyForPet.SetActive(false);
                avaibleOnNextLevel.SetActive(false);
                buyExtra.SetActive(true);

                // Shows the number the next bought slot would have: with 2 extra slots owned, this
                // shows 3, while the price is looked up for the current count of 2.
                extraText.text = string.Format(LocalizationProvider.GetString(StringKey.EXTRA_SLOT_COUNT), Account.Instance.Info.extraPetSlots + 1);
                extraPriceText.text = StablesPanel.GetPriceForNextExtraSlot(Account.Instance.Info.extraPetSlots).ToString();
                break;
            case PetItemStablesEnum.ExtraPetSlot:
                normal.SetActive(false);
                readyForPet.SetActive(false);
                avaibleOnNextLevel.SetActive(false);
                buyExtra.SetActive(true);

                // Formats the count string with an empty value, so only the localized text
                // remains.
                extraText.text = string.Format(LocalizationProvider.GetString(StringKey.EXTRA_SLOT_COUNT), string.Empty);
                extraPriceText.text = LocalizationProvider.GetString(StringKey.STABLES_BUY_PET_BUTTON);
                break;
            // Greyed card: it fills the same fields as Normal, but every image uses the grayscale
            // material and the level-up effect is tinted grey. The status line shows the pet's
            // usual state text.
            case PetItemStablesEnum.NonAvaibleToSelect:
                normal.SetActive(true);
                readyForPet.SetActive(false);
                avaibleOnNextLevel.SetActive(false);
                buyExtra.SetActive(false);

                petName.text = Pet.Name;
                petLevel.text = Pet.Level.ToString();
                petImage.overrideSprite = Pet.ImageBig;
                petImage.material = ResourcesManager.GetGrayscale();
                background.overrideSprite = Pet.BackgroundBig;
                background.material = ResourcesManager.GetGrayscale();
                petClass.material = ResourcesManager.GetGrayscale();
                normalImage.material = ResourcesManager.GetGrayscale();
                fillArea.material = ResourcesManager.GetGrayscale();
                handle.material = ResourcesManager.GetGrayscale();
                petClass.overrideSprite = Pet.PetClass.ClassIcon;
                petState.text = Pet.StateProfileStr;
                healthSlider.maxValue = Pet.Stats.MaxHealth;
                healthSlider.value = Pet.Stats.Health;
                // The greyed states disable the normal button; Normal enables it again.
                Button.interactable = false;

                levelUpParticles.gameObject.SetActive(Pet.ReadyToLevelUp);
                // Each ParticleSystem has its own start colour, so the root and every cached child
                // are set one by one.
                levelUpParticles.startColor = Color.grey;
                if (childrenLevelUpParticles != null)
                    foreach (var item in childrenLevelUpParticles)
                    {
                        item.startColor = Color.grey;
                    }
                break;
            case PetItemStablesEnum.RaidLevelRequired:
                normal.SetActive(true);
                readyForPet.SetActive(false);
                avaibleOnNextLevel.SetActive(false);
                buyExtra.SetActive(false);

                petName.text = Pet.Name;
                petLevel.text = Pet.Level.ToString();
                petImage.overrideSprite = Pet.ImageBig;
                petImage.material = ResourcesManager.GetGrayscale();
                background.overrideSprite = Pet.BackgroundBig;
                background.material = ResourcesManager.GetGrayscale();
                petClass.material = ResourcesManager.GetGrayscale();
                normalImage.material = ResourcesManager.GetGrayscale();
                fillArea.material = ResourcesManager.GetGrayscale();
                handle.material = ResourcesManager.GetGrayscale();
                petClass.overrideSprite = Pet.PetClass.ClassIcon;
                // Replaces the status line with the raid level requirement read from
                // SettingsProvider.
                petState.text = string.Format(LocalizationProvider.GetString(StringKey.RAID_PET_LEVEL_REQUIRED), SettingsProvider.Instance.MinPetLevelForRaid);
                healthSlider.maxValue = Pet.Stats.MaxHealth;
                healthSlider.value = Pet.Stats.Health;
                Button.interactable = false;

                levelUpParticles.gameObject.SetActive(Pet.ReadyToLevelUp);
                levelUpParticles.startColor = Color.grey;
                if (childrenLevelUpParticles != null)
                    foreach (var item in childrenLevelUpParticles)
                    {
                        item.startColor = Color.grey;
                    }
                break;
            case PetItemStablesEnum.ArenaLevelRequired:
                normal.SetActive(true);
                readyForPet.SetActive(false);
                avaibleOnNextLevel.SetActive(false);
                buyExtra.SetActive(false);

                petName.text = Pet.Name;
                petLevel.text = Pet.Level.ToString();
                petImage.overrideSprite = Pet.ImageBig;
                petImage.material = ResourcesManager.GetGrayscale();
                background.overrideSprite = Pet.BackgroundBig;
                background.material = ResourcesManager.GetGrayscale();
                petClass.material = ResourcesManager.GetGrayscale();
                normalImage.material = ResourcesManager.GetGrayscale();
                fillArea.material = ResourcesManager.GetGrayscale();
                handle.material = ResourcesManager.GetGrayscale();
                petClass.overrideSprite = Pet.PetClass.ClassIcon;
                // Replaces the status line with the arena level requirement read from the arena
                // settings.
                petState.text = string.Format(LocalizationProvider.GetString(StringKey.ARENA_PET_LEVEL_REQUIRED), SettingsProvider.Instance.ArenaSettings.minPetLevelForArena);
                healthSlider.maxValue = Pet.Stats.MaxHealth;
                healthSlider.value = Pet.Stats.Health;
                Button.interactable = false;

                levelUpParticles.gameObject.SetActive(Pet.ReadyToLevelUp);
                levelUpParticles.startColor = Color.grey;
                if (childrenLevelUpParticles != null)
                    foreach (var item in childrenLevelUpParticles)
                    {
                        item.startColor = Color.grey;
                    }
                break;
            // Low-health slot, greyed like the level-required states and with a low-HP status
            // line. This case does not change Button.interactable, and a click takes the healing
            // path in OnClick.
            case PetItemStablesEnum.LowHP:
                normal.SetActive(true);
                readyForPet.SetActive(false);
                avaibleOnNextLevel.SetActive(false);
                buyExtra.SetActive(false);

                petName.text = Pet.Name;
                petLevel.text = Pet.Level.ToString();
                petImage.overrideSprite = Pet.ImageBig;
                petImage.material = ResourcesManager.GetGrayscale();
                background.overrideSprite = Pet.BackgroundBig;
                background.material = ResourcesManager.GetGrayscale();
                petClass.material = ResourcesManager.GetGrayscale();
                normalImage.material = ResourcesManager.GetGrayscale();
                fillArea.material = ResourcesManager.GetGrayscale();
                handle.material = ResourcesManager.GetGrayscale();
                petClass.overrideSprite = Pet.PetClass.ClassIcon;
                petState.text = LocalizationProvider.GetString(StringKey.PET_STATE_LOW_HP);
                healthSlider.maxValue = Pet.Stats.MaxHealth;
                healthSlider.value = Pet.Stats.Health;

                levelUpParticles.gameObject.SetActive(Pet.ReadyToLevelUp);
                levelUpParticles.startColor = Color.grey;
                if (childrenLevelUpParticles != null)
                    foreach (var item in childrenLevelUpParticles)
                    {
                        item.startColor = Color.grey;
                    }
                break;
        }

        buyPet.text = LocalizationProvider.GetString(StringKey.STABLES_BUY_PET_BUTTON);
    }

    /// <summary>
    /// On each physics step, keeps a Normal slot's health bar in step with the live Pet. It writes
    /// the slider only while health differs from the maximum.
    /// </summary>
    void FixedUpdate()
    {
        if (State == PetItemStablesEnum.Normal)
        {
            if (this.Pet.Stats.MaxHealth != this.Pet.Stats.Health)
            {
                healthSlider.maxValue = Pet.Stats.MaxHealth;
                healthSlider.value = Pet.Stats.Health;
            }
        }
    }
}
