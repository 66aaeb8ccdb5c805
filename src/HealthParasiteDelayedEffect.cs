/*
 * Completes only once two or fewer rounds are left; earlier calls do nothing.
 */
using UnityEngine;

public class HealthParasiteDelayedEffect : SympleDelayedEffect {

    public override void CompleteDelayedEffect()
    {
        if (_effect.roundsLeft <= 2)
        {
            base.CompleteDelayedEffect();
        }
    }
}
