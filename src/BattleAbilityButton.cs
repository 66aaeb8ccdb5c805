/*
 * Drives one ability slot in the battle UI: Init or InitEmpty stores the ability and selection,
 * then RefreshUI fills caption, cost, cooldown, icon and level, or shows the research state when
 * no ability is set. Interactable greys out the images and gates clicks, and SynergyActive depends
 * on it. Clicks reach the Click callback either directly through OnClick or through the
 * OnDown/OnUp pair, where Update measures how long the press lasts.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BattleAbilityButton : MonoBehaviour
{
    [SerializeField]
    private Image separator;
    [SerializeField]
    private Image lockImage;
    [SerializeField]
    private Image background;
    [SerializeField]
    private Image abilImage;
    [SerializeField]
    private Image manaCostImage;
    [SerializeField]
    private Image coolDownImage;
    [SerializeField]
    private Image highlightImage;
    [SerializeField]
    private TextMeshProUGUI coolDown;
    [SerializeField]
    private TextMeshProUGUI coolDownSmall;
    [SerializeField]
    private TextMeshProUGUI manacost;
    [SerializeField]
    private TextMeshProUGUI caption;
    [SerializeField]
    private TextMeshProUGUI description;
    [SerializeField]
    private TextMeshProUGUI researchAbility;
    [SerializeField]
    private TextMeshProUGUI LevelText;
    [SerializeField]
    private GameObject LevelTextGO;
    [SerializeField]
    private Button button;
    [SerializeField]
    private RectTransform availableState;
    [SerializeField]
    private RectTransform researchState;
    [SerializeField]
    private GameObject SynergyHighlighter;

    private BattleAbility abil;
    private bool isSelected = false;
    private float timeDown;
    private bool pressed = false;
    /// <summary>
    /// Only stored here; BattleStaffShower reads it to name the effect that locks this ability.
    /// </summary>
    private BattleEffect affectedAbility;

    public Action<BattleAbility> Click;

    public BattleEffect AffectedAbility
    {
        get { return affectedAbility; }
        set { affectedAbility = value; }
    }

    public BattleAbility Ability
    {
        get { return this.abil; }
    }

    public Image Background
    {
        get { return this.background; }
    }

    public Image AbilityImage
    {
        get { return this.abilImage; }
    }

    public Image Separator
    {
        get { return this.separator; }
    }

    public Image LockImage
    {
        get { return this.lockImage; }
    }

    public string Caption
    {
        get { return this.caption.text; }
        set { this.caption.text = value; }
    }

    public bool Interactable
    {
        get
        {
            return this.button.interactable;
        }
        set
        {
            // False applies the shared grayscale material to the icon, mana and cooldown images;
            // true assigns null so they fall back to the default UI material.
            if (this.abilImage != null)
                this.abilImage.material = value ? null : ResourcesManager.GetGrayscale();

            if (this.manaCostImage != null)
                this.manaCostImage.material = value ? null : ResourcesManager.GetGrayscale();

            if (this.coolDownImage != null)
                this.coolDownImage.material = value ? null : ResourcesManager.GetGrayscale();

            this.button.interactable = value;
        }
    }

    public bool SynergyActive
    {
        set
        {
            // The highlighter can only turn on while the button is interactable, so Interactable
            // must be set before this; a disabled button always hides it.
            if (Interactable)
            {
                if (SynergyHighlighter != null)
                {
                    SynergyHighlighter.SetActive(value);
                }
            }
            else if (SynergyHighlighter != null)
            {
                SynergyHighlighter.SetActive(false);
            }
        }
    }

    public void InitEmpty()
    {
        this.abil = null;
        this.isSelected = false;
        this.Interactable = false;
        RefreshUI();
        // Zero alpha makes the empty slot's background fully transparent whatever its RGB values.
        this.background.color = new Color(0.9137255f, 0f, 0f, 0f);
        if (coolDownSmall != null)
            coolDownSmall.text = string.Empty;
        if (abilImage != null)
            abilImage.overrideSprite = null;
    }

    public void Init(BattleAbility abil, bool isSelected, bool interactable)
    {
        this.abil = abil;
        this.isSelected = isSelected;
        this.Interactable = interactable;
        RefreshUI();
    }

    /// <summary>
    /// Keeps the current isSelected value and always enables the button; the id indexes
    /// SettingsProvider.Instance.Abilities directly.
    /// </summary>
    public void Init(int abilId)
    {
        this.abil = SettingsProvider.Instance.Abilities[abilId];
        this.Interactable = true;
        RefreshUI();
    }

    /// <summary>
    /// Reads abil without a null check; RefreshUI calls it only when an ability is set.
    /// </summary>
    public void RefreshCooldown()
    {
        if (coolDown != null)
            coolDown.text = this.abil.Cooldown.ToString();
        if (coolDownSmall != null)
            coolDownSmall.text = this.abil.Cooldown > 0 ? this.abil.Cooldown.ToString() : string.Empty;
    }

    private void RefreshUI()
    {
        // Both state panels are hidden first so at most one ends up visible: the available panel
        // when an ability exists, otherwise the research panel if present.
        if (null != this.researchState)
            this.researchState.gameObject.SetActive(false);
        if (null != this.availableState)
            this.availableState.gameObject.SetActive(false);

        if (null != this.highlightImage)
            this.highlightImage.gameObject.SetActive(this.isSelected);

        if (this.abil != null)
        {
            if (null != this.availableState)
                this.availableState.gameObject.SetActive(true);

            if (null != this.caption)
                this.caption.text = this.abil.Name;

            if (this.manacost != null)
                this.manacost.text = this.abil.RequireMana.ToString();

            this.RefreshCooldown();

            if (null != this.description)
                this.description.text = this.abil.Description;

            if (this.abilImage != null)
                this.abilImage.overrideSprite = this.abil.Image;

            if (this.LevelText != null)
                this.LevelText.text = this.abil.Level.ToString();
        }
        else if (null != this.researchState)
            this.researchState.gameObject.SetActive(true);

        if (null != this.researchAbility)
            this.researchAbility.text = LocalizationProvider.GetString(StringKey.SELECT_ABILITY_RESEARCH_BUTTON_TITLE);
    }

    public void OnClick()
    {
        if (false == Interactable)
            return;

        if (null != this.Click)
            this.Click(this.abil);
    }

    public void OnUp ()
    {
        pressed = false;

        // Only presses shorter than half a second count as clicks, so a 0.3 s press fires Click
        // while a 0.7 s hold does not; timeDown is reset in OnDown and grown in Update.
        if ( timeDown < 0.5f && Interactable && null != this.Click )
            this.Click ( this.abil );
    }

    public void OnDown ()
    {
        this.timeDown = 0;
        pressed = true;
    }

    void Update ()
    {
        // Accumulates only between OnDown and OnUp.
        if ( this.pressed )
            this.timeDown += Time.deltaTime;
    }
}
