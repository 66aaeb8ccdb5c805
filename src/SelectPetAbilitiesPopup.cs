/*
 * Lets the player pick the ability for one slot of a pet. Init rebuilds the list: the slot's
 * current ability first, then each completed ability the pet can take and has not assigned, sorted
 * by mana cost, then a last button that opens the library, plus four type filter tabs. A click on
 * an ability removes, sets or swaps it through PetsManagement and closes the popup once the
 * requests succeed, sending failures to the main controller's error handler. TutorialAbilityButton
 * hands out a button by ability id.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SelectPetAbilitiesPopup : BasePanel
{
    [SerializeField] protected GridLayoutGroup gridLayout;
    [SerializeField] protected GridLayoutGroup filerLayout;
    [SerializeField] protected TextMeshProUGUI title;
    [SerializeField] protected PowerScrollRect scroll;

    /// <summary>
    /// Holds only the selectable ability buttons; the current-ability and library buttons are not
    /// in it, so filters never hide them and the sort does not move them.
    /// </summary>
    List<BattleAbilityButton> abilities = new List<BattleAbilityButton>();

    BattleAbility selectedAbil;
    Pet selectedPet;
    int selectedPosition;
    List<ImageItem> filtres;

    /// <summary>
    /// Falls back to the first selectable button when no button has the given ability id.
    /// </summary>
    public BattleAbilityButton TutorialAbilityButton(int abilityId)
    {
        foreach(BattleAbilityButton item in abilities)
        {
            if(item.Ability.AbilityId == abilityId)
            {
                return item;
            }
        }
        return abilities[0];
    }

    public void Init(BattleAbility abil, int position, Pet pet)
    {
        selectedAbil = abil;
        selectedPosition = position;
        selectedPet = pet;
        // The popup is reused: its last opening's buttons and filter tabs go.
        foreach (Transform child in gridLayout.transform)
            Destroy(child.gameObject);
        foreach (Transform child in filerLayout.transform)
            Destroy(child.gameObject);
        abilities.Clear();
        // The current ability's button is made before any other, so it stays the grid's first
        // child.
        if(selectedAbil != null)
        {
            GameObject ability = ResourcesManager.GetUIPrefab("BattleAbilityButton");
            GameObject go1 = Instantiate(ability);
            go1.transform.SetParent(gridLayout.transform, false);
            BattleAbilityButton ui1 = go1.GetComponent<BattleAbilityButton>();
            ui1.Init(selectedAbil, true, true);
            ui1.Click += OnAbilityClick;
        }

        
        // One entry per meta id, holding the pet's own version of that ability; later account
        // entries whose meta id is already present are dropped.
        Dictionary<int, BattleAbility> ownableAbils = new Dictionary<int, BattleAbility>();
        
        foreach (var item in Account.Instance.AbilityList.Values)
        {

            if (selectedAbil != null && selectedAbil.MetaId == item.MetaId)
            {
                continue;
            }

            if (!item.IsCompleted)
            {
                continue;
            }
            if (item.AbilityId < 0)
            {
                continue;
            }
            if (!ownableAbils.ContainsKey(item.MetaId))
            {
                ownableAbils.Add(item.MetaId, pet.GetBattleAbilityForPetByMetaId(item.MetaId));
            }
        }

        // A candidate is shown only if the pet's version is non-null, has a non-zero id, is not
        // already assigned by meta id and fits the pet's level; a pet at level 4 sees no ability
        // needing level 5.
        foreach (var ability in ownableAbils.Values)
        {
            if (ability == null)
            {
                continue;
            }

            if (ability.AbilityId == 0)
            {
                continue;
            }

            if (AlreadyContainsAbility(ability.MetaId))
            {
                continue;
            }

            if (ability.PetLevelRequired > pet.Level)
            {
                continue;
            }

            GameObject ui = ResourcesManager.GetUIPrefab("BattleAbilityButton");
            GameObject go = Instantiate(ui);
            go.transform.SetParent(gridLayout.transform, false);
            BattleAbilityButton uiComponent = go.GetComponent<BattleAbilityButton>();
            uiComponent.Init(ability, false, true);
            uiComponent.Click += OnAbilityClick;
            abilities.Add(uiComponent);
        }

        // List.Sort is not stable, so abilities with equal mana may come out in any order.
        abilities.Sort(delegate (BattleAbilityButton ability1, BattleAbilityButton ability2) {
            return ability1.Ability.RequireMana.CompareTo(ability2.Ability.RequireMana);
        });

        // Moving the sorted buttons to the end one by one makes the grid show them in list order
        // after the current-ability button.
        foreach(BattleAbilityButton ability in abilities)
        {
            ability.transform.SetAsLastSibling();
        }
        GameObject a = ResourcesManager.GetUIPrefab("BattleAbilityButton");
        GameObject g = Instantiate(a);
        g.transform.SetParent(gridLayout.transform, false);
        BattleAbilityButton i = g.GetComponent<BattleAbilityButton>();
        i.Init(null, false, true);
        i.Click += (BattleAbility clickedAbility) =>
        {
            ScreenController.Instance.Show<LibraryPanel>(true);
        };
        List<AbilityType> types = new List<AbilityType>();
        types.Add(AbilityType.All);
        types.Add(AbilityType.Deffensive);
        types.Add(AbilityType.Offensive);
        types.Add(AbilityType.Utility);
        filtres = new List<ImageItem>();
        foreach(AbilityType type in types)
        {
            GameObject ui = ResourcesManager.GetUIPrefab("Image");
            GameObject go = Instantiate(ui);
            go.transform.SetParent(filerLayout.transform, false);
            ImageItem ii = go.GetComponent<ImageItem>();
            ii.InitAll("", type.ToString(), null);
            ii.Click += FilterChanged;
            filtres.Add(ii);

            // Invoking the All tab's click applies the All filter while the tabs are made, so
            // every selectable button starts visible.
            if(type == AbilityType.All)
            {
                ii.Click.Invoke(ii);
            }
        }
        scroll.Refresh();
    }

    /// <summary>
    /// Tabs and abilities are matched by text: a tab's text is an AbilityType name, and a button
    /// stays visible when its ability type's name equals it, or always under All. The scroll is
    /// refreshed once visibility has changed.
    /// </summary>
    protected void FilterChanged(ImageItem imageItem)
    {
        EnviromentSoundProvider.Instance.OnFilterClick();
        imageItem.SetActive(true);
        foreach(ImageItem item in filtres)
        {
            if(item != imageItem)
            {
                item.SetActive(false);
            }
        }
        foreach(BattleAbilityButton abilityButton in abilities)
        {
            if(imageItem.Text == AbilityType.All.ToString())
            {
                abilityButton.gameObject.SetActive(true);
            }
            else
            {
                abilityButton.gameObject.SetActive(abilityButton.Ability.Type.ToString() == imageItem.Text);
            }
        }
        scroll.Refresh();
    }

    /// <summary>
    /// Compares by meta id, not ability id, so any version of an assigned ability counts as
    /// assigned.
    /// </summary>
    private bool AlreadyContainsAbility(int abilityMetaId)
    {
        foreach (var item in selectedPet.AssignedAbilities)
        {
            if (item.Key.MetaId == abilityMetaId)
            {
                return true;
            }
        }
        return false;
    }

    public void OnAbilityClick(BattleAbility abil)
    {        
        // Clicking the slot's current ability removes it unless it is the pet's only assigned
        // ability; then a notice opens instead and nothing changes.
        if (selectedAbil != null && abil.AbilityId == selectedAbil.AbilityId)
        {
            if (selectedPet.AssignedAbilities.Count > 1)
            {
                PetsManagement.RemovePetAbility(abil.MetaId, selectedPet.ID, () => { Close(); }, MainController.Instance.RequestErrorHappened);
            }
            else
            {
                MainController.Instance.ShowConfirmPopup(
                    LocalizationProvider.GetString(StringKey.SELECT_ABILITIES_POPUP_CANT_REMOVE_TITLE),
                    LocalizationProvider.GetString(StringKey.SELECT_ABILITIES_POPUP_CANT_REMOVE_DESCRIPTION),
                    () =>
                    {
                    },
                    null);
            }
            return;
        }
        if (!abil.IsCompleted)
        {
            MainController.Instance.ShowConfirmPopup(
                LocalizationProvider.GetString(StringKey.SELECT_ABILITIES_POPUP_RESEARCHING_TITLE),
                LocalizationProvider.GetString(StringKey.SELECT_ABILITIES_POPUP_RESEARCHING_DESCRIPTION),
                false);
            return;
        }
        // An empty slot gets the ability set directly. An occupied one is cleared first and the
        // new ability is set only in the removal's success callback, so the popup closes only
        // after both requests succeed.
        if (selectedAbil == null)
        {
            PetsManagement.SetPetAbility(abil.MetaId, selectedPosition, selectedPet.ID, () => { Close(); }, MainController.Instance.RequestErrorHappened);
        }
        else
        {
            PetsManagement.RemovePetAbility(selectedAbil.MetaId, selectedPet.ID, () =>
            {
                PetsManagement.SetPetAbility(abil.MetaId, selectedPosition, selectedPet.ID, () => { Close(); }, MainController.Instance.RequestErrorHappened);
            },
            MainController.Instance.RequestErrorHappened);
        }
    }

    public void RemoveAbility()
    {
        // Clears the slot's ability and closes on success, or just closes when the slot was empty.
        if (selectedAbil != null)
        {
            PetsManagement.RemovePetAbility(selectedAbil.MetaId, selectedPet.ID, () => { Close(); }, MainController.Instance.RequestErrorHappened);
        }
        else
        {
            Close();
        }
    }

    public override void OnLocalizationUpdated()
    {
        title.text = LocalizationProvider.GetString(StringKey.SELECT_ABILITIES_TITLE);
        base.OnLocalizationUpdated();
    }
}
