/*
 * Settings popup binding nine notification toggles to the current profile's flags. Awake loads
 * each flag into its toggle, and every change writes all nine back through UpdateProfile. The
 * master toggle copies its state to the eight individual ones, and changing any individual toggle
 * clears the master. The Update*Toggle methods set a toggle without firing its handler, which
 * keeps this cascade from recursing or saving more than once.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class NotificationSettingsPanel : BasePanel {

      [SerializeField]
    TMPro.TextMeshProUGUI title;

    [SerializeField]
    TMPro.TextMeshProUGUI allNotificationsText;
    [SerializeField]
    TMPro.TextMeshProUGUI buildingUpgradeText;
    [SerializeField]
    TMPro.TextMeshProUGUI buildingConstructedText;
    [SerializeField]
    TMPro.TextMeshProUGUI abilityResearchText;
    [SerializeField]
    TMPro.TextMeshProUGUI petRestoresFullHpText;
    [SerializeField]
    TMPro.TextMeshProUGUI questCompletionText;
    [SerializeField]
    TMPro.TextMeshProUGUI newQuestGeneratedText;
    [SerializeField]
    TMPro.TextMeshProUGUI beastFightsRestoredText;
    [SerializeField]
    TMPro.TextMeshProUGUI seasonEndedText;

    [SerializeField]
    Toggle allNotificationsToggle;
    [SerializeField]
    Toggle buildingUpgradeToggle;
    [SerializeField]
    Toggle buildingConstructedToggle;
    [SerializeField]
    Toggle abilityResearchToggle;
    [SerializeField]
    Toggle petRestoresFullHpToggle;
    [SerializeField]
    Toggle questCompletionToggle;
    [SerializeField]
    Toggle newQuestGeneratedToggle;
    [SerializeField]
    Toggle beastFightsRestoredToggle;
    [SerializeField]
    Toggle seasonEndedToggle;



    protected override void Awake() {
        base.Awake();
        _isPopup = true;


        // Flags are applied exactly as stored. Loading does not reconcile the master with the
        // others, and because the Update methods detach handlers while setting, nothing is saved
        // during Awake.
        UpdateAllNotificationsToggle(Profile.ProfileManager.GetCurrentProfile().AllNotifications);
        UpdateBuildingUpgradeToggle(Profile.ProfileManager.GetCurrentProfile().BuildingUpgrade);
        UpdateBuildingConstructedToggle(Profile.ProfileManager.GetCurrentProfile().BuildingConstructed);
        UpdateAbilityResearchToggle(Profile.ProfileManager.GetCurrentProfile().AbilityResearch);
        UpdatePetRestoresFullHpToggle(Profile.ProfileManager.GetCurrentProfile().PetRestoresFullHp);
        UpdateQuestCompletionToggle(Profile.ProfileManager.GetCurrentProfile().QuestCompletion);
        UpdateNewQuestGeneratedToggle(Profile.ProfileManager.GetCurrentProfile().NewQuestGenerated);
        UpdateBeastFightsRestoredToggle(Profile.ProfileManager.GetCurrentProfile().BeastFightsRestored);
        UpdateSeasonEndedToggle(Profile.ProfileManager.GetCurrentProfile().SeasonEnded);

    }

    public void UpdateAllNotificationsToggle(bool isOn) {
        // Listeners are removed before isOn is set so the programmatic change raises no handler,
        // then reattached so user clicks still do. Without this, setting a child from the master's
        // cascade would fire that child's handler, which clears the master and saves again.
        allNotificationsToggle.onValueChanged.RemoveAllListeners();
        allNotificationsToggle.isOn = isOn;
        // The delegate ignores the passed value; the handler reads isOn directly.
        allNotificationsToggle.onValueChanged.AddListener(delegate (bool value) { OnAllNotificationsToggleChanged(); } );
    }

    public void UpdateBuildingUpgradeToggle(bool isOn) {
        buildingUpgradeToggle.onValueChanged.RemoveAllListeners();
        buildingUpgradeToggle.isOn = isOn;
        buildingUpgradeToggle.onValueChanged.AddListener(delegate (bool value) { OnBuildingUpgradeToggleChanged(); });
    }

    public void UpdateBuildingConstructedToggle(bool isOn) {
        buildingConstructedToggle.onValueChanged.RemoveAllListeners();
        buildingConstructedToggle.isOn = isOn;
        buildingConstructedToggle.onValueChanged.AddListener(delegate (bool value) { OnBuildingConstructedToggleChanged(); });
    }

    public void UpdateAbilityResearchToggle(bool isOn) {
        abilityResearchToggle.onValueChanged.RemoveAllListeners();
        abilityResearchToggle.isOn = isOn;
        abilityResearchToggle.onValueChanged.AddListener(delegate (bool value) { OnAbilityResearchToggleChanged(); });
    }

    public void UpdatePetRestoresFullHpToggle(bool isOn) {
        petRestoresFullHpToggle.onValueChanged.RemoveAllListeners();
        petRestoresFullHpToggle.isOn = isOn;
        petRestoresFullHpToggle.onValueChanged.AddListener(delegate (bool value) { OnPetRestoresFullHpToggleChanged(); });
    }

    public void UpdateQuestCompletionToggle(bool isOn) {
        questCompletionToggle.onValueChanged.RemoveAllListeners();
        questCompletionToggle.isOn = isOn;
        questCompletionToggle.onValueChanged.AddListener(delegate (bool value) { OnQuestCompletionToggleChanged(); });
    }

    public void UpdateNewQuestGeneratedToggle(bool isOn) {
        newQuestGeneratedToggle.onValueChanged.RemoveAllListeners();
        newQuestGeneratedToggle.isOn = isOn;
        newQuestGeneratedToggle.onValueChanged.AddListener(delegate (bool value) { OnNewQuestGeneratedToggleChanged(); });
    }

    public void UpdateBeastFightsRestoredToggle(bool isOn) {
        beastFightsRestoredToggle.onValueChanged.RemoveAllListeners();
        beastFightsRestoredToggle.isOn = isOn;
        beastFightsRestoredToggle.onValueChanged.AddListener(delegate (bool value) { OnBeastFightsRestoredToggleChanged(); });
    }

    public void UpdateSeasonEndedToggle(bool isOn) {
        seasonEndedToggle.onValueChanged.RemoveAllListeners();
        seasonEndedToggle.isOn = isOn;
        seasonEndedToggle.onValueChanged.AddListener(delegate (bool value) { OnSeasonEndedToggleChanged(); });
    }

    public void OnAllNotificationsToggleChanged() {
        // Each child is set through its Update method, so its handler stays silent. Turning the
        // master on switches all eight on; turning it off switches all eight off.
        UpdateBuildingUpgradeToggle(allNotificationsToggle.isOn);
        UpdateBuildingConstructedToggle(allNotificationsToggle.isOn);
        UpdateAbilityResearchToggle(allNotificationsToggle.isOn);
        UpdatePetRestoresFullHpToggle(allNotificationsToggle.isOn);
        UpdateQuestCompletionToggle(allNotificationsToggle.isOn);
        UpdateNewQuestGeneratedToggle(allNotificationsToggle.isOn);
        UpdateBeastFightsRestoredToggle(allNotificationsToggle.isOn);
        UpdateSeasonEndedToggle(allNotificationsToggle.isOn);

        // Saved once, after every child is updated, so the profile receives the complete new set
        // in a single call.
        UpdateProfile();
    }

    public void OnBuildingUpgradeToggleChanged() {
        // The master is cleared on any individual change, including switching one on. It stays off
        // even if all eight end up on, until the master itself is turned on.
        UpdateAllNotificationsToggle(false);

        UpdateProfile();
    }

    public void OnBuildingConstructedToggleChanged() {
        UpdateAllNotificationsToggle(false);

        UpdateProfile();
    }

    public void OnAbilityResearchToggleChanged() {
        UpdateAllNotificationsToggle(false);

        UpdateProfile();
    }

    public void OnPetRestoresFullHpToggleChanged() {
        UpdateAllNotificationsToggle(false);

        UpdateProfile();
    }

    public void OnQuestCompletionToggleChanged() {
        UpdateAllNotificationsToggle(false);

        UpdateProfile();
    }

    public void OnNewQuestGeneratedToggleChanged() {
        UpdateAllNotificationsToggle(false);

        UpdateProfile();
    }

    public void OnBeastFightsRestoredToggleChanged() {
        UpdateAllNotificationsToggle(false);

        UpdateProfile();
    }

    public void OnSeasonEndedToggleChanged() {
        UpdateAllNotificationsToggle(false);

        UpdateProfile();
    }

    public void UpdateProfile() {
        // The booleans are positional in this fixed order: master, building upgrade, building
        // constructed, ability research, pet full HP, quest completion, new quest, beast fights,
        // season ended.
        Profile.ProfileManager.UpdateNotifications(allNotificationsToggle.isOn, buildingUpgradeToggle.isOn, buildingConstructedToggle.isOn, abilityResearchToggle.isOn, petRestoresFullHpToggle.isOn, questCompletionToggle.isOn, newQuestGeneratedToggle.isOn, beastFightsRestoredToggle.isOn, seasonEndedToggle.isOn);
    }

    public override void OnLocalizationUpdated() {
       
        // Only the title and row labels are refreshed; toggle states are left as they are.
        title.text = LocalizationProvider.GetString(StringKey.NOTIFICATION_SETTINGS_TITLE);

        allNotificationsText.text = LocalizationProvider.GetString(StringKey.NOTIFICATION_SETTINGS_ALL);
        buildingUpgradeText.text = LocalizationProvider.GetString(StringKey.NOTIFICATION_SETTINGS_BUILDING_UPGRADE);
        buildingConstructedText.text = LocalizationProvider.GetString(StringKey.NOTIFICATION_SETTINGS_BUILDING_CONSTRUCTED);
        abilityResearchText.text = LocalizationProvider.GetString(StringKey.NOTIFICATION_SETTINGS_ABILITY_RESEARCH);
        petRestoresFullHpText.text = LocalizationProvider.GetString(StringKey.NOTIFICATION_SETTINGS_PET_RESTORES_FULL_HP);
        questCompletionText.text = LocalizationProvider.GetString(StringKey.NOTIFICATION_SETTINGS_QUEST_COMPLETETION);
        newQuestGeneratedText.text = LocalizationProvider.GetString(StringKey.NOTIFICATION_SETTINGS_NEW_QUEST_GENERATED);
        beastFightsRestoredText.text = LocalizationProvider.GetString(StringKey.NOTIFICATION_SETTINGS_BEAST_FIGHTS_RESTORED);
        seasonEndedText.text = LocalizationProvider.GetString(StringKey.NOTIFICATION_SETTINGS_SEASON_ENDED);
    }
}
