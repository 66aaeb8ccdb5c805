/*
 * Shows the arena pre-battle screen for one pet chosen elsewhere and starts an opponent search
 * with it. Show reads the pet id from ScreenController data, rebuilds the 3D model only when the
 * id changed, then calls Refresh. Refresh fills the pet stats, the equipped battle pack, the rank
 * badge and a jackpot figure trimmed to the pack's currency. The search button runs health and
 * ability checks, which may lead to a heal-then-search flow, before StartSerchingOponent opens
 * SearchOpponentPopup. Close runs an optional custom action and clears the shared pet id.
 */
using Callbacks;
using Profile;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ArenaSearchPanel : BasePanel
{
    [SerializeField] private Button searchButton;
    [SerializeField] private Button profileButton;
    /// <summary>
    /// Only ever activated, in Show, when the current profile is an admin; it exposes the rating
    /// cheat below.
    /// </summary>
    [SerializeField] private GameObject cheatButton;
    [SerializeField] private Image petBattlePack;
    [SerializeField] private Image battlePackAltar;
    [SerializeField] private RotateDrag3D pet3D;
    [SerializeField] private Slider hpSlider;
    [SerializeField] private Slider xpSlider;
    [SerializeField] private TextMeshProUGUI title;
    [SerializeField] private TextMeshProUGUI searchButtonLabel;
    [SerializeField] private TextMeshProUGUI changeButtonLabel;
    [SerializeField] private TextMeshProUGUI arenaStatsLabel;
    [SerializeField] private TextMeshProUGUI totalWinsLabel;
    [SerializeField] private TextMeshProUGUI maxRewardLabel;
    [SerializeField] private TextMeshProUGUI winStreakLabel;
    [SerializeField] private TextMeshProUGUI autoBattleLabel;
    [SerializeField] private TextMeshProUGUI totalWinsValue;
    [SerializeField] private TextMeshProUGUI maxRewardValue;
    [SerializeField] private TextMeshProUGUI winStreakValue;
    [SerializeField] private TextMeshProUGUI petLevel;
    [SerializeField] private TextMeshProUGUI petName;
    [SerializeField] private TextMeshProUGUI petClassGlobal;
    [SerializeField] private Image petClassImageGlobal;
    [SerializeField] private TextMeshProUGUI betLabel;
    [SerializeField] private TextMeshProUGUI xpValue;
    [SerializeField] private TextMeshProUGUI infoBody;
    [SerializeField] private TextMeshProUGUI infoHeader;
    [SerializeField] private Toggle autoBattleToggle;
    [SerializeField] private Image rankIcon;
    [SerializeField] private TextMeshProUGUI jackpotPool;
    [SerializeField] private GameObject healthButton;
    [SerializeField] private GameObject infoPanel; 
    /// <summary>
    /// Kept across Show calls so Show can tell whether the pet changed. Close clears only the
    /// ScreenController entry, not this field, so reopening for the same pet skips the 3D rebuild.
    /// </summary>
    private string petId = string.Empty;
    
    /// <summary>
    /// Looked up again on every access, so it returns null when no id is set or the pet is no
    /// longer in Account.Instance.Pets. Each use reads the current account data.
    /// </summary>
    private Pet selectedPet 
    { 
        get 
        { 
            if (string.IsNullOrEmpty(petId) || !Account.Instance.Pets.ContainsKey(petId))
            {
                return null;
            }
            
            return Account.Instance.Pets[petId];
        } 
    }
    
    public override void Show()
    {
        base.Show();
        if (ProfileManager.GetCurrentProfile().IsAdmin)
        {
            cheatButton.SetActive(true);
        }
        
        // The old id is saved before it is overwritten so the comparison below can run.
        var cachedPetId = petId;
        petId = (string) ScreenController.Instance.GetData(DataType.BattlePetID);
        
        // The 3D model and rarity effect are rebuilt only when the id differs from the last Show.
        // This relies on selectedPet resolving to a pet.
        if (cachedPetId != petId)
        {
            pet3D.Init(selectedPet.Pet3D, ResourcesManager.GetPetPad(), true);
            pet3D.AddEffect(ResourcesManager.GetRarityParticles(), selectedPet.GetPetRarityColor());
        }
        
        Refresh();
    }

    private System.Action closeAction; 
    /// <summary>
    /// Only one action is stored, so a later call replaces an earlier one. It runs from both Close
    /// and CloseByInputButton.
    /// </summary>
    public void AddCustomCloseAction(System.Action closeAction)
    {
        this.closeAction = closeAction;
    }

    public override void Close()
    {
        closeAction?.Invoke();
        // Clears the shared pet id so a later screen does not pick up this pet by accident.
        ScreenController.Instance.SetData(DataType.BattlePetID, string.Empty);
        base.Close();
    }

    private void Refresh()
    {
        // The pet-dependent widgets are updated only when a pet resolves. The battle pack, rank
        // and jackpot below are refreshed in every case.
        if (selectedPet != null)
        {
            petClassGlobal.text = LocalizationProvider.GetString(StringKey.PET_RARITY) + selectedPet.rarity;
            petClassImageGlobal.overrideSprite = selectedPet.PetClass.ClassIcon;

            petName.text = selectedPet.Name;
            petLevel.text = selectedPet.Level.ToString();
        
            // The shown count is capped at the level threshold. For example, XP 130 with
            // NextLevelXP 100 shows "100/100". Unity's Slider also clamps its value to maxValue.
            if (selectedPet.XP >= selectedPet.NextLevelXP)
            {
                xpValue.text = selectedPet.NextLevelXP + "/" + selectedPet.NextLevelXP;
            }
            else
            {
                xpValue.text = selectedPet.XP + "/" + selectedPet.NextLevelXP;
            }
        
            xpSlider.maxValue = selectedPet.NextLevelXP;
            xpSlider.value = selectedPet.XP;
        
            hpSlider.maxValue = selectedPet.Stats.MaxHealth;
            hpSlider.value = selectedPet.Stats.Health;

            // Search needs both a selectable pet state and an equipped battle pack id above 0; the
            // &= combines the two conditions.
            searchButton.interactable = selectedPet.GetStateAvailableToSelect;
            searchButton.interactable &= Account.Instance.Info.equippedBattlepack > 0;
            // The heal button is visible only while health is below maximum.
            healthButton.SetActive(!(selectedPet.Stats.Health == selectedPet.Stats.MaxHealth));
        }

        // Looks up the jackpot for the account's rating division. The result of Copy() is what
        // gets trimmed below.
        var jackpot = JackpotProvider.Instance.ProvideJackpotsForDivision(Account.Instance.Info.RatingDivision.id).Copy();
        
        if (SettingsProvider.Instance.BattlePacksSettings.ContainsKey(Account.Instance.Info.equippedBattlepack))
        {
            var battlePack = SettingsProvider.Instance.BattlePacksSettings[Account.Instance.Info.equippedBattlepack];

            // Removes children left by earlier refreshes, such as a previous pack effect, before a
            // new effect is instantiated.
            foreach (Transform child in petBattlePack.transform)
            {
                DestroyImmediate(child.gameObject);
            }
            
            petBattlePack.overrideSprite = battlePack.Image;
            petBattlePack.material = null;
            betLabel.text = string.Format(
                LocalizationProvider.GetString(StringKey.ARENA_SEARCH_BATTLE_PACK_BET), battlePack.cost.ToString());
            if (battlePack.EffectGO != null)
            {
                var effect = Instantiate(battlePack.EffectGO);
                // The new effect is sized to the pack image's rect and given that image and its
                // rect transform, using the Arena panel type.
                effect.GetComponent<BattlePackEffectsHolder>().UpdateEffect(petBattlePack.rectTransform.rect.size,
                    petBattlePack.rectTransform, BattlePackEffectItem.ItemInfo.PanelType.Arena, petBattlePack); 
            }
            
            petBattlePack.gameObject.SetActive(true);
            
            if (battlePack != null)
            {
                // The shown jackpot keeps only the currency the pack costs. For example, a jackpot
                // of 500 gold and 20 PED with a gold-only pack shows just the gold. A pack that
                // costs both currencies, or neither, leaves both amounts.
                if (battlePack.cost.Gold > 0 && battlePack.cost.PED == 0)
                {
                    jackpot.AddPED(-jackpot.PED);
                }
                else if (battlePack.cost.Gold == 0 && battlePack.cost.PED > 0)
                {
                    jackpot.AddGold(-jackpot.Gold);
                }
            }
        }
        else
        {
            // With no known pack, the image is hidden and the bet label shows "None".
            petBattlePack.overrideSprite = null;
            petBattlePack.gameObject.SetActive(false);
            betLabel.text = string.Format(
                LocalizationProvider.GetString(StringKey.ARENA_SEARCH_BATTLE_PACK_BET), "None");
        }
        
        rankIcon.overrideSprite = Account.Instance.Info.RatingDivision.Image;
        rankIcon.material = ResourcesManager.GetDivisionBadgesUIMaterial();
        jackpotPool.text = $"Jackpot pool : \n{(jackpot.IsEmpty ? "none" : jackpot.ToString())}"; 
    }

    private bool HasAbilities(Pet pet)
    {
        // Abilities are required before a search may start; OnSearchButtonPressed checks this
        // first.
        return pet.AssignedAbilities.Count != 0;
    }

    public void OnBattlePackPressed()
    {
        // Opens the pack picker and refreshes this panel when it closes, so the new pack and
        // jackpot appear.
        ScreenController.Instance.Show<PetBattlePackPopup>(true).AddCloseActions(Refresh);
    }

    public void OnChangeButtonPressed()
    {
        // Opens the same picker, but hands Account.Instance.ContinueSubscribeSearch to it as the
        // close action instead of refreshing.
        ScreenController.Instance.Show<PetBattlePackPopup>(true).AddCustomCloseAction(Account.Instance.ContinueSubscribeSearch);
    }

    public void OnProfileButtonPressed()
    {
        ScreenController.Instance.Show<PetDetailsPanel>(true).Init(petId);
    }

    public void OnSearchButtonPressed()
    {
        // The checks run in order: abilities, then health. A pet with no abilities gets a notice.
        // A pet below full health gets a choice. A pet at full health starts the search at once.
        if (HasAbilities(selectedPet))
        {
            if (selectedPet.Stats.Health < selectedPet.Stats.MaxHealth)
            {
                ConfirmPopupPanel confirm = (ConfirmPopupPanel)MainController.Instance.ShowConfirmPopup(
                    LocalizationProvider.GetString(StringKey.POPUP_NOT_MAX_HEALTH_TITLE),
                    LocalizationProvider.GetString(StringKey.POPUP_NOT_MAX_HEALTH_DESCRIPTION),
                    delegate
                    {
                        // Restore option: the search starts only after SpeedUpHealth reports back,
                        // and Refresh runs first so the sliders show the healed pet.
                        selectedPet.SpeedUpHealth(delegate
                        {
                            Refresh();
                            StartSerchingOponent();
                        });
                    },
                    LocalizationProvider.GetString(StringKey.POPUP_NOT_MAX_HEALTH_BUTTON_RESTORE),
                    delegate
                        {
                            // Fight option: a pet flagged HealthLow30percent is blocked with a
                            // notice; otherwise the search starts at the current health.
                            if (selectedPet.Stats.HealthLow30percent)
                            {
                                MainController.Instance.ShowConfirmPopup(
                                    LocalizationProvider.GetString(StringKey.POPUP_NOT_MAX_HEALTH_TITLE),
                                    LocalizationProvider.GetString(StringKey.POPUP_NOT_MAX_HEALTH_DESCRIPTION_BLOCKED),
                                    asNew: false);

                            }
                            else
                            {
                                StartSerchingOponent();
                            }
                        },
                    LocalizationProvider.GetString(StringKey.POPUP_NOT_MAX_HEALTH_BUTTON_FIGHT), false);

                // Turns on the popup's close button so the player can dismiss it without choosing
                // either option.
                confirm.ButtonClose.SetActive(true);
            }
            else
            {
                StartSerchingOponent();
            }
        }
        else
        {
            MainController.Instance.ShowConfirmPopup(
                LocalizationProvider.GetString(StringKey.PET_DETAILS_NOTIF_HAS_NO_ABILITIES_HEADER),
                LocalizationProvider.GetString(StringKey.PET_DETAILS_NOTIF_HAS_NO_ABILITIES_DESCRIPTION),
                asNew: false);
        }
    }
              
    public void OnInfoButtonClicked()
    {
        infoPanel.SetActive(!infoPanel.activeInHierarchy);
    }

    private void StartSerchingOponent()
    {
        if (selectedPet != null)
        {
            // Records an analytics event made of account level, pet settings id and equipped pack
            // id, joined by colons.
            MyGAWrapper.NewDesignEvent(
                "Arena start search:" + Account.Instance.Level + ":" + selectedPet.SettingsID + ":" + Account.Instance.Info.equippedBattlepack);
        }
        
        // The popup takes lists, here each holding one element: the selected pet and the equipped
        // pack. The auto-battle toggle is read at this moment.
        ScreenController.Instance.Show<SearchOpponentPopup>().StartSearch(
            new System.Collections.Generic.List<Pet>(){selectedPet},
            new System.Collections.Generic.List<int>(){Account.Instance.Info.equippedBattlepack}, 
            autoBattleToggle.isOn,
            null);
    }

    // cheat
    public void OnSetAccountRating()
    {
        // The entered text goes through int.Parse, so it must be a plain integer.
        MainController.Instance.ShowInputPopup("Set rating points", "be caresul, but just numbers!",
            delegate(string s)
            {
                // The rating is saved before the server call so the division before and after the
                // change can be compared.
                int prevRating = Account.Instance.Info.rating;
                int ratingPoins = int.Parse(s);

                UserManagement.SetAccountRankingPoints(ratingPoins, delegate
                {
                    int newRating = LeaderboardsProvider.Instance.GetDivisionIdBasedOnRating(Account.Instance.Info.rating);
                    int oldRating = LeaderboardsProvider.Instance.GetDivisionIdBasedOnRating(prevRating);

                    // A rank panel is shown only when the division id changed, and it receives the
                    // old id first, then the new one.
                    if (newRating != oldRating)
                    {
                        ScreenController.Instance.Show<NewRankReseivedPanel>(false).Init(oldRating, newRating);
                    }
                }, null);
            }, "Set", delegate { }, "Cancel", false, string.Empty);
    }

    // cheat end

    private double TimeLeftToFulllHp()
    {
        double value = 0;

        // Time left in the Injured state is counted first; the time to regenerate missing health
        // is added to it.
        if (selectedPet.State == PetState.Injured)
        {
            value = (double) selectedPet.StateSecondsLeft;
        }

        if (selectedPet.Stats.Health != selectedPet.Stats.MaxHealth)
        {
            // Regeneration time is the number of ticks needed, rounded up, times the tick length.
            // For example, health 70 of 100 at 10 per tick and 5 seconds per tick needs 3 ticks,
            // which is 15 seconds.
            value += Mathf.Ceil(
                Mathf.Ceil(
                    Mathf.Ceil(selectedPet.Stats.MaxHealth - selectedPet.Stats.Health) /
                    selectedPet.Stats.healthPerTick) * selectedPet.Stats.tickDuration);
        }

        // The total is rounded up to whole minutes. For example, 30 seconds of injury plus 15
        // seconds of regeneration gives 45 seconds, which becomes 60.
        value = Mathf.Ceil((float) value / 60) * 60;
        return value;
    }

    public void OnHealthSpeedUp()
    {
        // Refresh runs once the heal completes, which updates the HP slider and hides the heal
        // button.
        selectedPet.SpeedUpHealth(delegate
        {
            Refresh();
        });
    }

    public void CustomClose(bool back)
    {
        // A back action uses this panel's Close, which runs the custom action and clears the pet
        // id. Otherwise CloseAll is called.
        if (back)
        {
            Close();
        }
        else
        {
            CloseAll();
        }
    }

    public override void CloseByInputButton()
    {
        // Runs the stored custom action before the base close-by-input handling.
        closeAction?.Invoke();
        base.CloseByInputButton();
    }

    public override void OnLocalizationUpdated()
    {
        // Sets only the static labels. The pet rarity text and bet label are localized inside
        // Refresh and update only when Refresh runs.
        title.text = LocalizationProvider.GetString(StringKey.ARENA_SEARCH_TITLE);
        searchButtonLabel.text = LocalizationProvider.GetString(StringKey.ARENA_SEARCH_BUTTON_SEARCH);
        changeButtonLabel.text = LocalizationProvider.GetString(StringKey.ARENA_SEARCH_BUTTON_CHANGE);
        arenaStatsLabel.text = LocalizationProvider.GetString(StringKey.ARENA_SEARCH_STATS_TITLE);
        totalWinsLabel.text = LocalizationProvider.GetString(StringKey.ARENA_SEARCH_STATS_TOTAL_WINS);
        maxRewardLabel.text = LocalizationProvider.GetString(StringKey.ARENA_SEARCH_STATS_MAX_REWARD);
        winStreakLabel.text = LocalizationProvider.GetString(StringKey.ARENA_SEARCH_STATS_WIN_STREAK);
        autoBattleLabel.text = LocalizationProvider.GetString(StringKey.ARENA_SEARCH_AUTO_BATTLE);
        infoHeader.text = LocalizationProvider.GetString(StringKey.ARENA_SEARCH_JACKPOT_INFO_TITLE);
        infoBody.text = LocalizationProvider.GetString(StringKey.ARENA_SEARCH_JACKPOT_INFO_DESCRIPTION);
    }
}
