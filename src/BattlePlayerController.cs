/*
 * Shows one pet's battle status: name, level, icons, health, mana and stamina bars with numeric
 * labels, a toggled stats panel, buff icons and floating combat text. SetPet loads a pet and its
 * starting values. After that, UpdateValues, the ShowInfluance overloads and the stamina methods
 * change only the private petHealth, petMana and petStamina targets, and Update eases the bars
 * toward those targets every frame. Health changes made through the HealthUIView property spawn a
 * red or green floating number. ApplyInfluance changes values silently so a caller can show one
 * combined text instead. Critical hits add a camera shake, a sound and a label, and the numbers
 * follow after a delay.
 */
using Assets.TELVONEX.Scripts.UIscreens;
using System.Collections;
using System.Collections.Generic;
using TELVONEX.Economy.StaticData;
using TELVONEX.Localization;
using TELVONEX.Settings;
using UnityEngine.UI;

using TMPro;
using UnityEngine;

public class BattlePlayerController : MonoBehaviour
{
    public Animator CrownAnimator;

    [SerializeField]
    private GameObject statsPanel;

    [SerializeField]
    private TextMeshProUGUI ManaRegenText;
    [SerializeField]
    private TextMeshProUGUI ManaRegenValue;
    [SerializeField]
    private TextMeshProUGUI InitiativeChanceText;
    [SerializeField]
    private TextMeshProUGUI InitiativeChanceValue;
    [SerializeField]
    private TextMeshProUGUI ResistanceChanceText;
    [SerializeField]
    private TextMeshProUGUI ResistanceChanceValue;
    [SerializeField]
    private TextMeshProUGUI CritChanceText;
    [SerializeField]
    private TextMeshProUGUI CritChanceValue;

    [SerializeField]
    private MovableManager movableManager;
    [SerializeField]
    private MovableManager criticalMovableManager;

    [SerializeField]
    private TextMeshProUGUI level;

    [SerializeField]
    public Slider health;
    [SerializeField]
    private Image healthImage;

    [SerializeField]
    public Slider healthBack;
    [SerializeField]
    private Image healthImage2;

    [SerializeField]
    private TextMeshProUGUI healthLabelValue;
    [SerializeField]
    private TextMeshProUGUI healthLabelMaxValue;
    /// <summary>
    /// Target health that the two health sliders animate toward in Update.
    /// </summary>
    private float petHealth;

    private float petMana;
    [SerializeField]
    public Slider mana;
    [SerializeField]
    private Image manaImage;
    [SerializeField]
    public Slider manaBack;
    [SerializeField]
    private Image manaImageBack;
    [SerializeField]
    private TextMeshProUGUI manaLabelValue;
    [SerializeField]
    private TextMeshProUGUI manaLabelMaxValue;

    private float petStamina;
    [SerializeField]
    public Slider stamina;

    [SerializeField]
    private Image staminaImage;
    [SerializeField]
    public Slider staminaBack;
    [SerializeField]
    private Image staminaImageBack;
    [SerializeField]
    private TextMeshProUGUI staminaLabelValue;
    [SerializeField]
    private TextMeshProUGUI staminaLabelMaxValue;
    [SerializeField]
    private GridLayoutGroup buffs;

    [SerializeField]
    private UnityEngine.UI.Text petName;

    [SerializeField]
    private Transform healthDeltaIndicator;
    [SerializeField]
    private Image icon;
    [SerializeField]
    private Image clasIcon;
    [SerializeField]
    private Image petBackground;

    private Pet _pet;
    public Pet Pet { get { return _pet; } }

    public float InitiativeChanse;



    /// <summary>
    /// The setter spawns floating text for the raw difference before clamping. Setting health 30 to
    /// -10 shows a delta of -40 in red, then stores 0. The getter truncates to whole points.
    /// </summary>
    private float HealthUIView
    {
        get
        {
            return (int)petHealth;
        }
        set
        {
            if (petHealth != value)
                ShowMovable(new PetStatsInfluance((int)(value - petHealth), 0, 0, 0, false), (value - petHealth) < 0 ? Color.red : Color.green, string.Empty);
            petHealth = Mathf.Max(0, Mathf.Min(health.maxValue, value));
        }
    }
    /// <summary>
    /// The mana and stamina views only clamp to zero through the slider maximum; unlike health,
    /// they spawn no floating text.
    /// </summary>
    private float ManaUIView
    {
        get
        {
            return (int)petMana;
        }
        set
        {
            petMana = Mathf.Max(0, Mathf.Min(mana.maxValue, value));
        }
    }
    /// <summary>
    /// Uses the truncated getter, so any health below 1, such as 0.6, counts as dead.
    /// </summary>
    public bool isDead
    {
        get
        {
            return HealthUIView == 0;
        }
    }

    private float StaminaUIView
    {
        get
        {
            return (int)petStamina;
        }
        set
        {
            petStamina = Mathf.Max(0, Mathf.Min(stamina.maxValue, value));
        }
    }

    /// <summary>
    /// Rate factor for the eased bar: each frame the moving slider covers 2 × remaining gap ×
    /// deltaTime.
    /// </summary>
    private const float REDUCE_SPEED_SLIDER = 2;
    /// <summary>
    /// Seconds since Start, accumulated in Update; StateChanged uses it to hold back connection
    /// messages right after the screen opens.
    /// </summary>
    private float timeSinceStart = 0;

    void Start()
    {
        timeSinceStart = 0;

        ManaRegenText.text = "Mana regen :";
        InitiativeChanceText.text = " Initiative chance:";
        ResistanceChanceText.text = "Resistance chance:";
        CritChanceText.text = "Crit. chance:";

        // The stats panel starts hidden; OnShowStats toggles it.
        statsPanel.SetActive(false);
    }

    /// <summary>
    /// Keeps a reference to the pet in _pet and fills the name, level, icons and stat labels. Both
    /// slider layers of each bar are set straight to the current values, so no animation plays on
    /// load.
    /// </summary>
    public void SetPet(Pet pet)
    {
        _pet = pet;

        petName.text = pet.Name;
        level.text = pet.Level.ToString();

        icon.overrideSprite = pet.ImageSmall;
        // The class icon is cleared when the settings entry for this pet's SettingsID is null.
        if (SettingsProvider.Instance.Pets[pet.SettingsID] != null)
            clasIcon.overrideSprite = SettingsProvider.Instance.Pets[pet.SettingsID].PetClass.ClassIcon;
        else
            clasIcon.overrideSprite = null;
        petBackground.overrideSprite = pet.BackgroundSmall;


        health.maxValue = pet.Stats.MaxHealth;
        health.value = pet.Stats.Health;
        healthBack.maxValue = pet.Stats.MaxHealth;
        healthBack.value = pet.Stats.Health;
        // Writing the backing field before the HealthUIView assignment below makes the setter see
        // no change, so loading a pet spawns no floating number; the property write then only
        // clamps.
        petHealth = pet.Stats.Health;
        mana.maxValue = pet.Stats.MaxMana;
        mana.value = pet.Stats.Mana;
        manaBack.maxValue = pet.Stats.MaxMana;
        manaBack.value = pet.Stats.Mana;
        petMana = pet.Stats.Mana;
        stamina.maxValue = pet.Stats.MaxEndurance;
        stamina.value = pet.Stats.Endurance;
        staminaBack.maxValue = pet.Stats.MaxEndurance;
        staminaBack.value = pet.Stats.Endurance;
        petStamina = pet.Stats.Endurance;
        HealthUIView = pet.Stats.Health;
        ManaUIView = pet.Stats.Mana;
        StaminaUIView = pet.Stats.Endurance;

        ManaRegenValue.text = pet.Stats.ManaRegenValue.ToString();
        CritChanceValue.text = pet.Stats.CritChanceValue.ToString();
        InitiativeChanceValue.text = pet.Stats.InitiativeChanceValue.ToString();
        ResistanceChanceValue.text = pet.Stats.ResistanceChanceValue.ToString();

        InitiativeChanse = pet.Stats.InitiativeChanceValue;

        // Labels start at the resting size; UpdateUISlider enlarges them while a bar moves.
        healthLabelValue.fontSize = textSize;
        healthLabelMaxValue.fontSize = textSize;
        manaLabelValue.fontSize = textSize;
        manaLabelMaxValue.fontSize = textSize;
        staminaLabelValue.fontSize = textSize;
        staminaLabelMaxValue.fontSize = textSize;

        healthLabelValue.text = _pet.Stats.Health.ToString();
        healthLabelMaxValue.text = "/" + _pet.Stats.MaxHealth.ToString();
        manaLabelValue.text = _pet.Stats.Mana.ToString();
        manaLabelMaxValue.text = "/" + _pet.Stats.MaxMana.ToString();
        staminaLabelValue.text = _pet.Stats.Endurance.ToString();
        staminaLabelMaxValue.text = "/" + _pet.Stats.MaxEndurance.ToString();
    }

    /// <summary>
    /// Label font sizes: textSize while a bar is still, textScale while it is animating.
    /// </summary>
    private const float textSize = 11.5F;
    private const float textScale = 15;

    public void Update()
    {
        UpdateUISlider(health, healthBack, healthLabelValue, petHealth);
        UpdateUISlider(mana, manaBack, manaLabelValue, petMana);
        UpdateUISlider(stamina, staminaBack, staminaLabelValue, petStamina);

        timeSinceStart += Time.deltaTime;
    }

    /// <summary>
    /// Copies only endurance from the given pet into the held pet and moves the stamina target,
    /// with no floating text.
    /// </summary>
    public void UpdateUIStamina(Pet pet)
    {
        _pet.Stats.Endurance = pet.Stats.Endurance;
        StaminaUIView = _pet.Stats.Endurance;
    }

    /// <summary>
    /// Copies health, mana and endurance into the held pet rather than replacing it, and ignores a
    /// null pet. A health change spawns a floating number through HealthUIView.
    /// </summary>
    public void UpdateValues(Pet pet)
    {
        if (pet == null)
            return;

        _pet.Stats.Health = pet.Stats.Health;
        _pet.Stats.Mana = pet.Stats.Mana;
        _pet.Stats.Endurance = pet.Stats.Endurance;

        HealthUIView = _pet.Stats.Health;
        ManaUIView = _pet.Stats.Mana;
        StaminaUIView = _pet.Stats.Endurance;

        ManaRegenValue.text = pet.Stats.ManaRegenValue.ToString();
        // "0.%" multiplies by 100 and rounds to a whole percent, so 0.153 shows "15%". SetPet
        // writes these same values with plain ToString.
        CritChanceValue.text = pet.Stats.CritChanceValue.ToString("0.%");
        InitiativeChanceValue.text = pet.Stats.InitiativeChanceValue.ToString("0.%");
        ResistanceChanceValue.text = pet.Stats.ResistanceChanceValue.ToString("0.%");
    }
    /// <summary>
    /// Grace period in seconds after Start during which StateChanged shows nothing.
    /// </summary>
    [SerializeField]
    private float TimeDoNotShowPlayerStateChanged = 3.0f;
    /// <summary>
    /// Shows a cyan disconnect or reconnect message; calls made before the grace period ends are
    /// dropped.
    /// </summary>
    public void StateChanged(bool isDisconnected)
    {
        if (timeSinceStart < TimeDoNotShowPlayerStateChanged)
            return;
        movableManager.ShowNewMovableText(LocalizationProvider.GetString(isDisconnected ? StringKey.BATTLE_PLAYER_CONTROLLER_DISCONECTED : StringKey.BATTLE_PLAYER_CONTROLLER_RECONECTED), Color.cyan);
    }

    /// <summary>
    /// One-shot flag. AddStaminaAtStart raises the stamina target by 1 on its first call only,
    /// still capped at the bar maximum, and leaves _pet.Stats unchanged.
    /// </summary>
    private bool addStaminaAtStart = true;
    public void AddStaminaAtStart()
    {
        if (addStaminaAtStart == true)
        {
            StaminaUIView++;
            addStaminaAtStart = false;
        }
    }

    public void OnShowStats()
    {
        // Toggles from activeInHierarchy, so while a parent is inactive this always activates the
        // panel.
        statsPanel.SetActive(!statsPanel.activeInHierarchy);
    }

    #region BuffPart

    /// <summary>
    /// Seconds between the critical label and the numbers that follow it.
    /// </summary>
    [SerializeField]
    private float delayAfterCritical;

    public Animator CritAnimator;

    public bool IsCurrentMoveNow { get { return _isCurrentMove; } }

    /// <summary>
    /// Drives the crown animator's "Showed" bool and records whether this pet is the one acting
    /// now.
    /// </summary>
    public void IsCurrentMove(bool isActive)
    {
        CrownAnimator.SetBool("Showed", isActive);
        _isCurrentMove = isActive;
    }

    private bool _isCurrentMove = false;

    /// <summary>
    /// Buff icons created by AddNewEffectToDelayed. Entries compare equal to null once their
    /// objects are destroyed elsewhere.
    /// </summary>
    private List<BuffEffectImage> delayedBuffs = new List<BuffEffectImage>();
    /// <summary>
    /// Add new Effect/Buff and return its image
    /// </summary>
    public BuffEffectImage AddNewEffectToDelayed(BattleEffect effect)
    {
        // Drops destroyed entries during the scan, stepping i back so the next item is not
        // skipped. At the first icon with the same ability id, it destroys that icon and stops, so
        // a reapplied ability replaces its old icon instead of stacking.
        for (int i = 0; i < delayedBuffs.Count; i++)
        {
            if (delayedBuffs[i] == null)
            {
                delayedBuffs.RemoveAt(i);
                i--;
                continue;
            }
            if (delayedBuffs[i].AbilityId == effect.abilityId)
            {
                delayedBuffs[i].SelfDestroy();
                delayedBuffs.RemoveAt(i);
                break;
            }
        }

        GameObject prefab = ResourcesManager.GetUIPrefab("BuffEffectImage"); ;

        GameObject newBuffImage = Instantiate(prefab);
		// worldPositionStays false keeps the prefab's local layout so the grid can place it.
		newBuffImage.transform.SetParent(buffs.transform, false);

		BuffEffectImage buff = newBuffImage.GetComponent<BuffEffectImage>();
		buff.Init(effect);
		delayedBuffs.Add(buff);
		return buff;
    }

    /// <summary>
    /// Goes through the view properties, so a health change spawns its own floating number while
    /// mana and stamina change silently.
    /// </summary>
    public void ShowInfluance(PetStatsInfluance influance)
    {
        HealthUIView += influance.DeltaHealth;
        ManaUIView += influance.DeltaMana;
        StaminaUIView += influance.DeltaStamina;
    }

    /// <summary>
    /// Changes the targets directly, skipping the HealthUIView text, then clamps each to its bar
    /// range.
    /// </summary>
    private void ApplyInfluance(PetStatsInfluance influance)
    {
        petHealth += influance.DeltaHealth;
        petMana += influance.DeltaMana;
        petStamina += influance.DeltaStamina;

        petHealth = Mathf.Max(0, Mathf.Min(health.maxValue, petHealth));
        petMana = Mathf.Max(0, Mathf.Min(mana.maxValue, petMana));
        petStamina = Mathf.Max(0, Mathf.Min(stamina.maxValue, petStamina));
    }

    /// <summary>
    /// Applies the change silently, then shows the full influence text once in the effect's color;
    /// the next overload uses the given color instead.
    /// </summary>
    public void ShowInfluance(BattleEffect effect, string comment = "")
    {
        ApplyInfluance(effect.Influance);
        ShowMovable(effect.Influance, effect.TextColor, comment);
    }

    public void ShowInfluance(BattleEffect effect, Color color, string comment = "")
    {
        ApplyInfluance(effect.Influance);
        ShowMovable(effect.Influance, color, comment);
    }

    public void ShowMovable(string strToShow, float lifeTime, Color color, string comment = "")
    {
        movableManager.ShowNewMovableText(strToShow, color);
    }

    /// <summary>
    /// Waits delayAfterCritical seconds, then shows the numbers; as a coroutine it stops if this
    /// object is disabled first.
    /// </summary>
    IEnumerator EShowMovebleAfterCritical(PetStatsInfluance influance, Color color, string comment = "")
    {
        yield return new WaitForSeconds(delayAfterCritical);
        ShowMovable(influance, color, comment);
    }

    public void ShowMovable(PetStatsInfluance influance, Color color, string comment = "")
    {
        // Clearing critical before starting the coroutine makes the delayed call take the normal
        // text path instead of re-entering this branch.
        if (influance.critical)
        {
            BattleCameraController.Instance.ShakeCamera(true, 0f);

            ShowCriticalMovable(LocalizationProvider.GetString(StringKey.CRITICAL), Color.black);
            EnviromentSoundProvider.Instance.OnCritical();
            influance.critical = false;

            StartCoroutine(EShowMovebleAfterCritical(influance, color, comment));
            return;
        }

        // A comment goes on its own line above the influence text.
        if (string.IsNullOrEmpty(comment))
            ShowMovable(influance.ToString(), color);
        else
            ShowMovable(string.Format("{0}\n{1}", comment, influance.ToString()), color);
    }

    public void ShowCriticalMovable(string strToShow, Color color)
    {
        criticalMovableManager.ShowNewMovableText(strToShow, color);
    }

    public void ShowMovable(string strToShow, Color color)
    {
        movableManager.ShowNewMovableText(strToShow, color);
    }

    public void ShowMovable(BattleAbility ability, Color color)
    {
        movableManager.ShowNewMovableText(ability.Name, color);
    }


    /// <summary>
    /// Two-layer bar. On a gain the back slider jumps to the target and the front eases up. On a
    /// loss the front jumps down and the back eases after it, leaving a trailing strip. Gaps of 0.5
    /// or less snap both. The label grows to textScale while moving and returns to textSize once
    /// both sliders match.
    /// </summary>
    private void UpdateUISlider(Slider slider, Slider sliderBack, TextMeshProUGUI labelText, float currentValue)
    {
        if (slider.value != currentValue || sliderBack.value != currentValue)
        {
            labelText.fontSize = textScale;
            // Increase
            if (slider.value < currentValue)
            {
                // Example gain: front 50, target 100, deltaTime 0.02 gives 50 + 2×50×0.02 = 52;
                // the steps shrink as the gap closes.
                if (slider.value + 0.5f < currentValue)
                {
                    sliderBack.value = currentValue;
                    slider.value += REDUCE_SPEED_SLIDER * (currentValue - slider.value) * Time.deltaTime;
                    labelText.text = string.Format("{0}", (int)slider.value);
                }
                else
                {
                    slider.value = sliderBack.value = currentValue;
                    labelText.text = string.Format("{0}", (int)slider.value);
                }
            }
            // Decrease
            else
            {
                // Also reached when the front already equals the target but the back differs.
                // Example loss: back 100, target 60, deltaTime 0.02 gives 100 - 2×40×0.02 = 98.4,
                // and the label reads "98".
                if (sliderBack.value - 0.5f > currentValue)
                {
                    slider.value = currentValue;
                    sliderBack.value -= REDUCE_SPEED_SLIDER * (sliderBack.value - currentValue) * Time.deltaTime;
                    labelText.text = string.Format("{0}", (int)sliderBack.value);
                }
                else
                {
                    slider.value = sliderBack.value = currentValue;
                    labelText.text = string.Format("{0}", (int)sliderBack.value);
                }
            }
        }
        else if (labelText.fontSize == textScale)
            labelText.fontSize = textSize;


    }

    #endregion
}
