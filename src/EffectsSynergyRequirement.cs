/*
 * Synergy condition met when the delayed-effects manager reports the listed effect types on the
 * side chosen by ApplyTo; only the presence of the effects counts, not their numeric values.
 */
using System.Collections.Generic;
using LitJson;
using System;

/// <summary>
/// Только наложение эффекта без учета числовых характеристик
/// </summary>
[Serializable]
public class EffectsSynergyRequirement : SympleSynergyRequirement
{
    /// <summary>
    /// Parse appends to this list without clearing it, so parsing twice adds the same types again.
    /// </summary>
    List<BattleEffectType> applyedEffect = new List<BattleEffectType>();

    public override bool IsSynergyActive(BattlePanel battlePanel)
    {
        if (this.ApplyTo == SynergyApplyTo.none)
        {
            return false;
        }
        return DelayedEffectsManager.Instance.ContainsDelayedEffects(this.applyedEffect, this.ApplyTo == SynergyApplyTo.PlayerPet);
    }

    public override SympleSynergyRequirement Parse(JsonData jSynergy)
    {
        base.Parse(jSynergy);

        if (jSynergy["effects"] != null)
        {
            foreach (JsonData effect in jSynergy["effects"].List)
            {
                this.applyedEffect.Add(BattleEffect.ParseBattleEffectType((string)effect));
            }
        }

        return this;
    }
}
