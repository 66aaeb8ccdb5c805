/*
 * Base for synergy requirements: Parse fills the shared fields from a JSON object and returns the
 * same instance, and each subclass calls it first before reading its own keys. The default
 * IsSynergyActive returns true.
 */
using System;
using LitJson;

[Serializable]
public abstract class SympleSynergyRequirement
{
    protected SympleSynergyRequirement()
    {
    }

    /// <summary>
    /// Setters are internal, so only code in this assembly can change these fields.
    /// </summary>
    public int GroupId { get; internal set; }

    public int MetaId { get; internal set; }

    public int MetaLevel { get; internal set; }

    public SynergyApplyTo ApplyTo { get; internal set; }

    public virtual bool IsSynergyActive(BattlePanel battlepanel)
    {
        return true;
    }

    public virtual SympleSynergyRequirement Parse(JsonData jSynergy)
    {
        // A missing or unrecognised who gives none, which the subclasses shown treat as never
        // active.
        if (jSynergy["who"] != null)
        {
            switch ((string)jSynergy["who"])
            {
                case "PlayerPet":
                    this.ApplyTo = SynergyApplyTo.PlayerPet;
                    break;

                case "EnemyPet":
                    this.ApplyTo = SynergyApplyTo.EnemyPet;
                    break;

                default:
                    this.ApplyTo = SynergyApplyTo.none;
                    break;
            }
        }
        else
        {
            this.ApplyTo = SynergyApplyTo.none;
        }

        // Absent ids and level default to 0.
        this.GroupId = jSynergy["GroupId"] != null ? (int)jSynergy["GroupId"] : 0;
        this.MetaId = jSynergy["MetaId"] != null ? (int)jSynergy["MetaId"] : 0;
        this.MetaLevel = jSynergy["MetaLevel"] != null ? (int)jSynergy["MetaLevel"] : 0;

        return this;
    }
}
