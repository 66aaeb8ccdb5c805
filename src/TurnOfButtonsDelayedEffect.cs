/*
 * Delayed effect that, when aimed at the local account, marks the listed abilities as locked on
 * the panel once enabled and unlocks them on completion.
 */
using System.Collections.Generic;
using UnityEngine;

public class TurnOfButtonsDelayedEffect : SympleDelayedEffect
{
    protected BattlePanel _panel;
    protected List<int> affectedAbilities;
    protected List<int> affectedEffects;
    public override void Init(BattleEffect effect, BattlePanel panel, BattlePlayerController controller, BasePet owner)
    {
        // Assigned before base.Init, which already calls virtual methods on this object.
        affectedAbilities = effect.affectedAbilities;
        affectedEffects = effect.affectedEffects;
        _panel = panel;
            
        base.Init(effect, panel, controller, owner);
    }

    public override void EnadleEffect()
    {
            if (_panel == null)
            {
                return;
            }

            if (Effect.toId == Account.Instance.ID)
            {
                _panel.ShowLocked(affectedAbilities, Effect, true);
            }

            base.EnadleEffect();
    }

    public override void CompleteDelayedEffect()
    {
        // Read before the base call so that unlocking happens only where locking did, and only
        // after the icon is destroyed.
        bool lockedHere = Effect.toId == Account.Instance.ID;
        base.CompleteDelayedEffect();
        if (_panel == null || !lockedHere)
        {
            return;
        }
        _panel.ShowLocked(affectedAbilities, null, false);
    }
}
