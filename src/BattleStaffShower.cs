/*
 * Shows the info panel for one battle ability: Show builds a header from the round, who acted and,
 * for an unusable own ability, why it is disabled, then loads the ability into the preview button
 * and plays the show animation. Abilities, AbilityButtonsState and Data must be set first, since
 * the disabled-reason branch reads the button dictionary and the player's mana. ShowAbilityused
 * skips the text and plays show then move-to-history.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class BattleStaffShower : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI header;

    [SerializeField]
    private BattleAbilityButton abilityButton;

    [SerializeField]
    private BattleAbilityAnimator animatorWrapper;

    private Dictionary<int, BattleAbilityButton> abilities;
    private TurnFightData data;

    private ButtonsState buttonsState = ButtonsState.None;

    public Dictionary<int, BattleAbilityButton> Abilities { set { this.abilities = value; } }

    public ButtonsState AbilityButtonsState { set { this.buttonsState = value; } }

    public TurnFightData Data { set { this.data = value; } }

    public void Hide()
    {
        header.text = string.Empty;
        this.animatorWrapper.Hide();
    }

    public void Show(BattleAbility ability)
    {
        header.text = string.Empty;
        // A round prefix appears only for turn numbers above zero, so round 3 by the player reads
        // as the round label, "3 - " and the your-turn text.
        if (ability.turnNumber > 0)
        {
            header.text = LocalizationProvider.GetString(StringKey.ABILITY_INFO_ROUND) + " " + ability.turnNumber + " - ";
            if (ability.playerIsOwner)
            {
                header.text += LocalizationProvider.GetString(StringKey.ABILITY_INFO_YOUR_TURN);
            }
            else
            {
                header.text += LocalizationProvider.GetString(StringKey.ABILITY_INFO_OPPONENT_TURN);
            }
        }

        if (ability.AbilityId > 0)
        {
            // A non-empty ownerName marks a logged action, so the text says who used it, then the
            // name and description.
            if (!string.IsNullOrEmpty(ability.ownerName))
            {
                if (ability.playerIsOwner)
                {
                    header.text += "\n" + LocalizationProvider.GetString(StringKey.ABILITY_INFO_YOU_USED);
                }
                else
                {
                    header.text += "\n" + LocalizationProvider.GetString(StringKey.ABILITY_INFO_OPPONENT_USED);
                }

                header.text += " " + ability.Name + "\n" + ability.description;
            }
            else if (abilities.ContainsKey(ability.MetaId) && !abilities[ability.MetaId].Interactable)
            {
                switch (this.buttonsState)
                {
                    case ButtonsState.EnemyTurn:
                        header.text = LocalizationProvider.GetString(StringKey.ABILITY_DISABLE_INFO_ENEMY_TURN);
                        break;
                    case ButtonsState.PlayerTurn:
                    case ButtonsState.None:
                        header.text = LocalizationProvider.GetString(StringKey.ABILITY_DISABLE_INFO_CAN_NOT_USE);

                        // These checks run in order and each overwrites the last, so a mana
                        // shortage wins over a lock and a lock over cooldown; the generic
                        // can't-use text stays only when none apply.
                        if (abilities[ability.MetaId].Ability.Cooldown > 0)
                        {
                            header.text = LocalizationProvider.GetString(StringKey.ABILITY_DISABLE_INFO_IS_COOLDOWN);
                        }

                        if (abilities[ability.MetaId].AffectedAbility != null)
                        {
                            header.text = LocalizationProvider.GetString(StringKey.ABILITY_DISABLE_INFO_IS_LOCKED) + " " + abilities[ability.MetaId].AffectedAbility.DelayedName + ".";
                        }

                        if (abilities[ability.MetaId].Ability.RequireMana > data.player.pet.Stats.Mana)
                        {
                            header.text = LocalizationProvider.GetString(StringKey.ABILITY_DISABLE_INFO_YOU_HAVE_NOT_MANE);
                        }

                        break;
                    case ButtonsState.StunDebuff:
                        header.text = LocalizationProvider.GetString(StringKey.ABILITY_DISABLE_INFO_ACTIVE_STUN);
                        break;
                    case ButtonsState.SleepDebuff:
                        header.text = LocalizationProvider.GetString(StringKey.ABILITY_DISABLE_INFO_ACTIVE_SLEEP);
                        break;
                }
            }

            // Any ability with a positive id is loaded into the preview button and shown, whether
            // or not a reason was written.
            abilityButton.Init(ability.AbilityId);
            this.animatorWrapper.Show();
        }
        else if (!string.IsNullOrEmpty(ability.ownerName))
        {
            if (ability.playerIsOwner)
            {
                header.text += "\n" + LocalizationProvider.GetString(StringKey.ABILITY_INFO_YOU_SKIPPED_TURN);
            }
            else
            {
                header.text += "\n" + LocalizationProvider.GetString(StringKey.ABILITY_INFO_OPPONENT_SKIPPED_TURN);
            }
        }
    }

    public void ShowAbilityused(BattleAbility ability)
    {
        abilityButton.Init(ability.AbilityId);
        this.animatorWrapper.Show();
        this.animatorWrapper.MoveToHistory();
    }
}
