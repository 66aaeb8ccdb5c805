/*
 * Keeps a pet asleep while this delayed effect is active. Enabling it stuns the affected pet's
 * animator and, when the local account is the target, sets the ability buttons to SleepDebuff.
 * Completing it lifts the stun, runs base completion and resets the buttons to None. Init must run
 * first so that the panel is kept.
 */
using UnityEngine;

public class HibernateDelayedEffect : SympleDelayedEffect 
{
    protected BattlePanel _panel;

    public override void Init(BattleEffect effect, BattlePanel panel, BattlePlayerController controller, BasePet owner)
    {
        _panel = panel;
        base.Init(effect, panel, controller, owner);
    }

    public override void CompleteDelayedEffect()
    {
        // Self stuns the owner's own animator; any other target stuns the owner's enemy.
        if(_effect.applyTo == BattleEffectApplyTo.Self)
        {
            owner.petAnimatorController.Stun(false);
        }
        else
        {
            owner.enemy.petAnimatorController.Stun(false);
        }
        // The buttons were locked only when this account was the target.
        bool lockedHere = Effect.toId == Account.Instance.ID;
        base.CompleteDelayedEffect();
        if(_panel == null || !lockedHere)
        {
            return;
        }

        _panel.AbilityButtonsState(ButtonsState.None);
    }
    public override void EnadleEffect()
    {
        if (_effect.applyTo == BattleEffectApplyTo.Self)
        {
            owner.petAnimatorController.Stun(true);
        }
        else
        {
            owner.enemy.petAnimatorController.Stun(true);
        }
        // Without a panel, base.EnadleEffect is not called.
        if (_panel == null)
        {
            return;
        }
        if(Effect.toId == Account.Instance.ID)
            _panel.AbilityButtonsState(ButtonsState.SleepDebuff);
        base.EnadleEffect();
    }
}
