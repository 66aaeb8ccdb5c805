/*
 * Base display object for one delayed effect. Init attaches an icon on the target's side, keeps it
 * hidden and then runs the StartEfect hook. Showing the icon triggers a one-time floating text,
 * updates refresh the rounds counter, and completion stops the matching running effect and
 * destroys the icon. Subclasses override these virtual steps.
 */
using UnityEngine;

public class SympleDelayedEffect
{
    protected BasePet owner;
    protected BattleEffect _effect;
    protected BuffEffectImage effectImage;

    bool descriptionBeenShowed;

    public bool Showed => effectImage != null && effectImage.gameObject.activeInHierarchy;

    public BattleEffect Effect => _effect;

    public virtual void ShowAbilityIcon(bool state)
    {
        if (effectImage != null)
        {
            effectImage.gameObject.SetActive(state);
        }

        if (state)
        {
            (this as SympleDelayedEffect).EnadleEffect();
        }
    }

    public virtual void EnadleEffect()
    {
        // Marked as shown before the blocked check, so a blocked effect never shows its text and
        // never tries again.
        if (descriptionBeenShowed) return;

        descriptionBeenShowed = true;
        if (Effect != null)
        {
            if (Effect.BeenBlocked)     return;

            owner.uiController.ShowMovable(LocalizationProvider.GetString(StringKey.DELAYED_EFFECT_.ToString() + Effect.type), Effect.TextColor);
        }
    }
    public virtual void Init(BattleEffect effect, BattlePanel panel, BattlePlayerController controller, BasePet owner)
    {
        this.owner = owner;
        _effect = effect;
        effectImage = controller.AddNewEffectToDelayed(effect);
        ShowAbilityIcon(false);
        StartEfect();
    }

    public virtual void StartEfect()
    {
    }

    public virtual void CompleteDelayedEffect()
    {
        // The running effect is looked up by id on the owner, or failing that on its enemy, and is
        // stopped only if its localId matches this entry.
        if (owner.battleEffects.ContainsKey(_effect.id) && owner.battleEffects[_effect.id].EffectLocalId == _effect.localId)
        {
            owner.battleEffects[_effect.id].StopEffectsNow();
        }
        else if (owner.enemy.battleEffects.ContainsKey(_effect.id) && owner.enemy.battleEffects[_effect.id].EffectLocalId == _effect.localId)
        {
            owner.enemy.battleEffects[_effect.id].StopEffectsNow();
        }
        else
        {
            Logger.Log(LogMode.Error, LoggerLogType.Battle, "disable effect which no one has " + _effect.id);
        }

        effectImage.SelfDestroy();
    }

    public virtual void EffectUpdated(BattleEffect effect)
    {
        // Replaced with the newest copy from the turn data, so later checks read current values.
        _effect = effect;
        effectImage.Refresh(_effect.roundsLeft);
    }
}
