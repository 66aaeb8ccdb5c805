/*
 * Synergy condition met when the side named by ApplyTo currently has the move, read from that
 * side's UI controller; it logs each pass and uses only the base Parse fields.
 */
using UnityEngine;
using LitJson;
using System;

[Serializable]
public class StartRoundSynergyRequirement : SympleSynergyRequirement
{
    public override bool IsSynergyActive(BattlePanel battlePanel)
    {
        switch (this.ApplyTo)
        {
            case SynergyApplyTo.EnemyPet:
                // The same flag is read for the log and for the result.
                if (battlePanel.enemyUIController.IsCurrentMoveNow)
                {
                    Logger.Log(LogMode.Normal, LoggerLogType.Synergy, "StartRoundSynergyRequirement " + this.ApplyTo + " passed ", this.MetaId);
                }
                return battlePanel.enemyUIController.IsCurrentMoveNow;

            case SynergyApplyTo.PlayerPet:
                if (battlePanel.playerUIController.IsCurrentMoveNow)
                {
                    Logger.Log(LogMode.Normal, LoggerLogType.Synergy, "StartRoundSynergyRequirement " + this.ApplyTo + " passed ", this.MetaId);
                }
                return battlePanel.playerUIController.IsCurrentMoveNow;
        }
        // ApplyTo of none, or any other value, never passes.
        return false;
    }
}
