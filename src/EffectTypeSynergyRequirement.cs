/*
 * Synergy condition that holds when delayed effects of one chosen kind (buff, debuff or normal)
 * are present on the side named by ApplyTo; Parse reads that kind from JSON after the shared base
 * fields.
 */
using UnityEngine;
using LitJson;
using System;

[Serializable]
public class EffectTypeSynergyRequirement : SympleSynergyRequirement
{
    /// <summary>
    /// Stays Normal when the JSON has no effectType or holds a value other than the three
    /// recognised names.
    /// </summary>
    DelayedEffectType delayedEffectType = DelayedEffectType.Normal;

    public override bool IsSynergyActive(BattlePanel battlePanel)
    {
        if (this.ApplyTo == SynergyApplyTo.none)
        {
            return false;
        }
        // The flag is true for PlayerPet and false for EnemyPet.
        return 
            DelayedEffectsManager.Instance.ContainsDelayedEffectsType(
                this.delayedEffectType, this.ApplyTo == SynergyApplyTo.PlayerPet);
    }

    public override SympleSynergyRequirement Parse(JsonData jSynergy)
    {
        base.Parse(jSynergy);

        if (jSynergy["effectType"] != null)
        {
            switch ((string)jSynergy["effectType"])
            {
                case "Buff":
                    this.delayedEffectType = DelayedEffectType.Buff;
                    break;

                case "Debuff":
                    this.delayedEffectType = DelayedEffectType.Debuff;
                    break;

                case "Normal":
                    this.delayedEffectType = DelayedEffectType.Normal;
                    break;
            }
        }

        return this;
    }
}
