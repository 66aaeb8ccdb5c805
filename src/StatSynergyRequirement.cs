/*
 * Synergy condition comparing a pet stat ratio against a configured threshold. Parse reads the
 * stat name, comparison sign and value from JSON; IsSynergyActive picks the player or enemy
 * controller from ApplyTo, divides the current stat by its maximum and applies the comparison,
 * logging when it passes. A missing or unknown stat name makes the requirement fail, and any sign
 * other than > or < means equality.
 */
using UnityEngine;
using System;
using LitJson;

[Serializable]
public class StatSynergyRequirement : SympleSynergyRequirement
{


    StatParameter parameter;

    StatSymbol symbol;

    /// <summary>
    /// Threshold compared with the current/max ratio, so it is a fraction such as 0.5 rather than a
    /// percentage; 0 when absent.
    /// </summary>
    float value;


    public StatSynergyRequirement() : base() { }

    public override bool IsSynergyActive(BattlePanel battlePanel)
    {
        BattlePlayerController controller = null;
        switch (ApplyTo)
        {
            case SynergyApplyTo.EnemyPet:
                controller = battlePanel.enemyUIController;
                break;

            case SynergyApplyTo.PlayerPet:
                controller = battlePanel.playerUIController;
                break;
        }

        // ApplyTo of none leaves no controller, so the requirement fails.
        if (controller == null)
            return false;

        float maxValue = 1;
        float currentValue = 1;

        switch (parameter)
        {
            case StatSynergyRequirement.StatParameter.Health:
                maxValue = controller.health.maxValue;
                currentValue = controller.health.value;
                break;

            case StatSynergyRequirement.StatParameter.Initiative:
                // Initiative chance is taken as already a ratio, with a maximum of 1, so it is
                // compared directly with value.
                maxValue = 1;
                currentValue = controller.InitiativeChanse;
                break;

            case StatSynergyRequirement.StatParameter.Mana:
                maxValue = controller.mana.maxValue;
                currentValue = controller.mana.value;
                break;

            case StatSynergyRequirement.StatParameter.Stamina:
                maxValue = controller.stamina.maxValue;
                currentValue = controller.stamina.value;
                break;

            case StatSynergyRequirement.StatParameter.none:
                return false;
        }

        // Example: health 30 of 120 gives 0.25.
        float onePercent = currentValue / maxValue;

        bool passed = false;
        switch (symbol)
        {
            case StatSynergyRequirement.StatSymbol.equal:
                passed = (value == onePercent);
                break;

            // more passes when the pet's ratio exceeds value, e.g. value 0.5 with ratio 0.75; less
            // is the reverse, and equal needs an exact float match.
            case StatSynergyRequirement.StatSymbol.more:
                passed = (value < onePercent);
                break;

            case StatSynergyRequirement.StatSymbol.less:
                passed = (value > onePercent);
                break;
        }

        if (passed)
        {
            Logger.Log(
                LogMode.Normal, LoggerLogType.Synergy,
                "synergy passed for ", this.ApplyTo,
                " parameter = ", this.parameter, " symbol = ", this.symbol, "value ", this.value, "pet values max = ", maxValue, "pet values curr = ", currentValue
            );
        }
        return passed;
    }

    public override SympleSynergyRequirement Parse(JsonData jSynergy)
    {
        base.Parse(jSynergy);

        if (jSynergy["StatParameter"] != null)
        {
            switch ((string)jSynergy["StatParameter"])
            {
                case "Health":
                    parameter = StatSynergyRequirement.StatParameter.Health;
                    break;

                case "Mana":
                    parameter = StatSynergyRequirement.StatParameter.Mana;
                    break;

                case "Initiative":
                    parameter = StatSynergyRequirement.StatParameter.Initiative;
                    break;

                case "Stamina":
                    parameter = StatSynergyRequirement.StatParameter.Stamina;
                    break;

                // Unknown names become none rather than keeping an earlier setting.
                default:
                    parameter = StatSynergyRequirement.StatParameter.none;
                    break;
            }
        }
        else
        {
            parameter = StatSynergyRequirement.StatParameter.none;
        }

        if (jSynergy["StatSymbol"] != null)
        {
            switch ((string)jSynergy["StatSymbol"])
            {
                case ">":
                    symbol = StatSynergyRequirement.StatSymbol.more;
                    break;

                case "<":
                    symbol = StatSynergyRequirement.StatSymbol.less;
                    break;

                default:
                    symbol = StatSynergyRequirement.StatSymbol.equal;
                    break;
            }
        }
        else
        {
            symbol = StatSynergyRequirement.StatSymbol.equal;
        }

        // A missing value gives 0.
        value = jSynergy["value"] != null ? (float)jSynergy["value"] : 0;
        return this;

    }

    /// <summary>
    /// none makes IsSynergyActive fail whatever symbol and value are.
    /// </summary>
    private enum StatParameter
    {
        Health,
        Mana,
        Initiative,
        Stamina,
        none
    }

    private enum StatSymbol
    {
        more,
        less,
        equal
    }
}
