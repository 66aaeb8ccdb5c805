/*
 * Shows one BattleAbility as a library card and routes its button actions to the owning
 * LibraryPanel. Init stores the ability and panel, then Refresh fills the name, art, stats and
 * localized captions, and turns on exactly one of four state panels. While the ability is being
 * researched, FixedUpdate reads the matching Account.Instance.AbilityList entry each physics step
 * to move the progress bar and speed-up price. When little time is left, it hands control back to
 * the panel to rebuild.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LibraryAbilityCard : MonoBehaviour, IDeepGridItem
{
    [SerializeField]
    TextMeshProUGUI abilityName;
    [SerializeField]
    TextMeshProUGUI state;
    [SerializeField]
    Image image;
    [SerializeField]
    TextMeshProUGUI costText;
    [SerializeField]
    TextMeshProUGUI cooldownText;
    [SerializeField]
    TextMeshProUGUI petLevelRequiredText;
    [SerializeField]
    TextMeshProUGUI costValue;
    [SerializeField]
    TextMeshProUGUI cooldownValue;
    [SerializeField]
    TextMeshProUGUI petLevelRequiredValue;
    [SerializeField]
    TextMeshProUGUI description;
    [SerializeField]
    private GameObject StateResearched;
    [SerializeField]
    private GameObject StateUnlocked;
    [SerializeField]
    private GameObject StateLocked;
    [SerializeField]
    private GameObject StateResearching;
    [SerializeField]
    private Slider learningSlider;
    [SerializeField]
    private TextMeshProUGUI learningSliderLabel;
    [SerializeField]
    private TextMeshProUGUI AbilityRequirementsLabel;
    [SerializeField]
    private TextMeshProUGUI SpeedUpLabel;
    [SerializeField]
    private TextMeshProUGUI learningButtonLabel;
    [SerializeField]
    private TextMeshProUGUI learningTimeLabel;
    [SerializeField]
    private Button speedUpButton;
    [SerializeField]
    private Button learnButton;
    /// <summary>
    /// Set only by Init. FixedUpdate checks it for null, but Refresh and the panel-forwarding
    /// methods assume Init has already run.
    /// </summary>
    private BattleAbility seletctedAbility;
    private LibraryPanel panel;

    public Button LearnButton { get { return learnButton; } }

    public Button SpeedUpButton { get { return speedUpButton; } }
    /// <summary>
    /// Call this before any of the action methods. Refresh runs at once, so the card shows its data
    /// as soon as it is initialised.
    /// </summary>
    public void Init(BattleAbility seletctedAbility, LibraryPanel panel)
    {
        this.seletctedAbility = seletctedAbility;
        this.panel = panel;
        Refresh();
    }

    /// <summary>
    /// Rewrites every field from the current ability data, so calling it again after a state change
    /// fully redraws the card.
    /// </summary>
    public void Refresh()
    {
        abilityName.text = seletctedAbility.Name;
        image.overrideSprite = seletctedAbility.Image;
        description.text = seletctedAbility.Description;
        // The localization key is the enum name ABILITY_STATE_ followed by the state's name, for
        // example ABILITY_STATE_Locked.
        state.text = LocalizationProvider.GetString(StringKey.ABILITY_STATE_.ToString() + seletctedAbility.State.ToString());

        costText.text = LocalizationProvider.GetString(StringKey.LIBRARY_MANA_COST);
        cooldownText.text = LocalizationProvider.GetString(StringKey.LIBRARY_COOLDOWN);
        petLevelRequiredText.text = LocalizationProvider.GetString(StringKey.LIBRARY_PET_LEVEL_REQUIRED);
        
        costValue.text = seletctedAbility.RequireMana.ToString();
        cooldownValue.text = seletctedAbility.Cooldown.ToString();
        petLevelRequiredValue.text = seletctedAbility.PetLevelRequired.ToString();
        // Each case switches on its own state object and switches off the other three. Any other
        // state changes no panels, so the last visible panel stays.
        switch (seletctedAbility.State)
        {
            case AbilityState.Researched:
                StateResearched.SetActive(true);
                StateUnlocked.SetActive(false);
                StateLocked.SetActive(false);
                StateResearching.SetActive(false);
                break;
            case AbilityState.Researching:
                StateResearched.SetActive(false);
                StateUnlocked.SetActive(false);
                StateLocked.SetActive(false);
                StateResearching.SetActive(true);
                // The slider runs from zero to the full research time and shows elapsed seconds.
                // For example, ReserchTime 600 and SecondsLeft 150 give a value of 450.
                learningSlider.maxValue = (float)Account.Instance.AbilityList[seletctedAbility.AbilityId].ReserchTime;
                learningSlider.value = (float)(Account.Instance.AbilityList[seletctedAbility.AbilityId].ReserchTime - Account.Instance.AbilityList[seletctedAbility.AbilityId].SecondsLeft);
                learningSliderLabel.text = TimeUtil.StringTimeFromSeconds((int)learningSlider.value);
                break;
            case AbilityState.Unlocked:
                StateResearched.SetActive(false);
                StateUnlocked.SetActive(true);
                StateLocked.SetActive(false);
                StateResearching.SetActive(false);
                string text = TimeUtil.StringTimeFromSecondsShort(seletctedAbility.ReserchTime);
                // Spaces are removed from the short time text before the inline TextMeshPro sprite
                // tag is added.
                text = text.Replace(" ", string.Empty);
                learningTimeLabel.text = text + "<sprite=4>";
                learningButtonLabel.text = seletctedAbility.ReserchCost.ToString();
                // The price turns red only when it is strictly greater than the player's cash.
                // Equal cash keeps it white.
                learningButtonLabel.color = seletctedAbility.ReserchCost > Account.Instance.Cash ? Color.red : Color.white;

                break;
            case AbilityState.Locked:
                StateResearched.SetActive(false);
                StateUnlocked.SetActive(false);
                StateLocked.SetActive(true);
                StateResearching.SetActive(false);
                AbilityRequirementsLabel.text = Account.Instance.GetAbilityRequerements(seletctedAbility.AbilityId);
                // An empty or null requirements string falls back to the generic upgrade-level
                // message.
                if (string.IsNullOrEmpty(AbilityRequirementsLabel.text))
                {
                    AbilityRequirementsLabel.text = LocalizationProvider.GetString(StringKey.LIBRARY_UPGRADE_TO_REQUIRE_LEVEL);
                }

                break;
            default:
                break;
        }
    }

    private void Reinit()
    {
        panel.Reinit();
    }

    public void LearnAbility()
    {
        panel.LearnAbility(seletctedAbility);
    }

    public void SpeedUpAbility()
    {
        panel.SpeedUpAbility(seletctedAbility);
    }

    public void CancelAbility()
    {
        panel.CancelAbility(seletctedAbility);
    }

    public void OnSelected()
    {
        panel.SelectAbility(seletctedAbility);
    }

    /// <summary>
    /// Runs only while the ability is researching, and reads the live account entry rather than the
    /// cached ability.
    /// </summary>
    private void FixedUpdate()
    {
        if (seletctedAbility != null && seletctedAbility.State == AbilityState.Researching)
        {
            learningSlider.value = (float)(Account.Instance.AbilityList[seletctedAbility.AbilityId].ReserchTime - Account.Instance.AbilityList[seletctedAbility.AbilityId].SecondsLeft);
            learningSliderLabel.text = TimeUtil.StringTimeFromSeconds((int)Account.Instance.AbilityList[seletctedAbility.AbilityId].SecondsLeft);
            SpeedUpLabel.text = TimeUtil.TimeToCash((long)Account.Instance.AbilityList[seletctedAbility.AbilityId].SecondsLeft, TimeToCashCoefs.Library).ToString();
            // Speed-up is available only while more than two seconds remain.
            speedUpButton.interactable = (Account.Instance.AbilityList[seletctedAbility.AbilityId].SecondsLeft > 2);
            // At one second or less, the stored completion moment is moved one second earlier and
            // the panel rebuilds through Reinit.
            if (Account.Instance.AbilityList[seletctedAbility.AbilityId].SecondsLeft <= 1)
            {
                Account.Instance.AbilityList[seletctedAbility.AbilityId].ComlitedAt = Account.Instance.AbilityList[seletctedAbility.AbilityId].ComlitedAt.AddSeconds(-1);
                Reinit();
            }
        }
    }
}
