/*
 * Plays one battle effect on a pet and reports back when it is done. Init gathers the move, base
 * and look particle lists into one list and stops them all, so Init must run before Use. Use
 * handles blocked or skipped effects at once; otherwise it starts the animation and a timeout.
 * Control then runs from the attack animation, which LateUpdate polls, to the particles, sound and
 * shake, then the influence text and the target's get-hit animation, again polled.
 * EffectPlayFinished is the single exit, and the timeout forces it if no other path reaches it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BaseBattleEffect : MonoBehaviour
{
    /// <summary>
    /// Threshold for the animator floats "attackDone" and "geHitDone": LateUpdate treats a value at
    /// or below 0.5 as the point where the next stage may start.
    /// </summary>
    private const float ANIMATOR_ATTACK_STAGE_READY_TO_PLAY_ANIMATION = 0.5f;
    public event Action effectWasPlayedEvent;
    public event Action effectWasStopedEvent;

    public CastPosition CastPosition = CastPosition.Body;
    public BasePet parentPet { get; private set; }
    public List<Core.Graphics.ParticleEffect.ParticleEffects> baseEffectParticles;
    public List<Core.Graphics.ParticleEffect.MoveToEnemyPE> moveEffectParticles;
    public List<Core.Graphics.ParticleEffect.LookAtEnemyPE> lookEffectParticles;

    /// <summary>
    /// Holds, in order, every MoveToEnemyPE, then every base effect, then every LookAtEnemyPE;
    /// EPlayParticleDelay depends on this order because it reads element 0 first.
    /// </summary>
    private List<Core.Graphics.ParticleEffect.ParticleEffects> effectParticles;
    protected BattleEffect effect;
    private AudioClip sound;
    private float shakeEffectDelay;
    private AudioSource audioSource;
    /// <summary>
    /// Each of these three flags arms one check in LateUpdate and is cleared there, so each stage
    /// fires only once.
    /// </summary>
    private bool playingAttackAnimation;
    private bool playingEnemyGetHitAnimation;
    private bool playingCurrentPetGetHitAnimation;

    public int EffectLocalId { get { return effect.localId; } }

    public void Init(BattleEffect effect, BasePet parentPet, AudioSource audioSource)
    {
        this.effectParticles = new List<Core.Graphics.ParticleEffect.ParticleEffects>();
        foreach (var MviEffect in moveEffectParticles)
        {
            this.effectParticles.Add(MviEffect);
        }
        foreach (var baseEffect in baseEffectParticles)
        {
            this.effectParticles.Add(baseEffect);
        }
        foreach (var LookEffect in lookEffectParticles)
        {
            this.effectParticles.Add(LookEffect);
        }

        this.playingAttackAnimation = false;
        this.playingEnemyGetHitAnimation = false;
        this.playingCurrentPetGetHitAnimation = false;

        this.effect = effect;
        this.parentPet = parentPet;
        foreach (var particle in this.effectParticles)
        {
            particle.Init(parentPet);
            // Particles start stopped, so nothing shows until PlayEffects runs.
            particle.StopNow();
        }

        this.audioSource = audioSource;
        this.sound = effect.Sound;
        // Fixed delay passed to ShakeCamera, whatever the effect.
        this.shakeEffectDelay = 0.8f;
    }

    public virtual void Use(BattleEffect effect, List<BattleEffect> effectsLeft, Callbacks.FightEffectsCallback callback)
    {
        this.effect = effect;
        // Kept so that EffectPlayFinished can hand the remaining effects to the callback however
        // playback ends.
        _effectsLeft = effectsLeft;
        _callback = callback;


        if (effect.BeenBlocked)
        {
            ShowResistedText(effect);
            if (effectWasPlayedEvent != null) effectWasPlayedEvent();
            // Blocked and skipped effects still raise the played event and finish at once, so the
            // caller's chain of effects keeps moving.
            EffectPlayFinished();
            return;
        }

        if (effect.Skipped)
        {
            Logger.Log(LogMode.Normal, LoggerLogType.AbilityCasting, effect.id, " skipped", TimeUtil.Now);
            if (effectWasPlayedEvent != null) effectWasPlayedEvent();
            EffectPlayFinished();
            return;
        }
        StartCoroutine(PlayEffectAnimation(effect.animationId));
        // Started by its string name so that StopCoroutine("FinishEffectAutomaticly") in
        // EffectPlayFinished can cancel it; Unity's string overload only stops coroutines started
        // by name.
        StartCoroutine("FinishEffectAutomaticly");
    }
    /// <summary>
    /// Can be reached more than once, for example by the timeout and by LateUpdate. Nulling
    /// _callback makes the caller get control back only once. StopEffects and StartSelectedEffect
    /// still run on every call.
    /// </summary>
    protected virtual void EffectPlayFinished()
    {

        StopEffects();

        StopCoroutine("FinishEffectAutomaticly");

        if (_callback != null)
        {
            Logger.Log(LogMode.Normal, LoggerLogType.AbilityCasting, "EffectPlayFinished", TimeUtil.Now);
            _callback(_effectsLeft);
            _callback = null;
        }

        // Runs even for blocked or skipped effects; for delayed effects StopEffects has left the
        // particles running.
        DelayedEffectsManager.Instance.StartSelectedEffect(effect);
    }
    /// <summary>
    /// Safety timeout: if no animation or influence path ever calls EffectPlayFinished, the effect
    /// ends after DELAY_AutoSkipEffect seconds.
    /// </summary>
    IEnumerator FinishEffectAutomaticly()
    {
        yield return new WaitForSeconds(BattleController.Instance.DELAY_AutoSkipEffect);
        Logger.Log(LogMode.Error, LoggerLogType.AbilityCasting, "autoskip effect", TimeUtil.Now);
        EffectPlayFinished();
    }

    #region Playing animations and effects
    /// <summary>
    /// A positive animationId plays the pet's attack animation and defers the particles to
    /// LateUpdate; zero or negative skips straight to the particles.
    /// </summary>
    protected virtual IEnumerator PlayEffectAnimation(int animationId)
    {
        yield return new WaitForSeconds(BattleController.Instance.DELAY_BeforePlayingPetAnimations);

        Logger.Log(LogMode.Warning, LoggerLogType.AbilityCasting, "effect id =", this.effect.id, "effect particle id =", this.effect.particleId, "PlayEffectAnimation ", animationId, TimeUtil.Now);
        if (animationId > 0)
        {
            // Only runs when a TutorialManager exists and the offline tutorial is not running.
            if (TutorialManager.Instance != null && !TutorialManager.Instance.TutorialOfflineInProcess())
            {
                parentPet.PetsMove(false);
            }
            parentPet.petAnimatorController.StartAttack(animationId);
            playingAttackAnimation = true;
        }
        else
        {
            StartCoroutine(PlayeEffectArt());
        }
    }

    public void ShowResistedText(BattleEffect effect)
    {
        if (effect.applyTo == BattleEffectApplyTo.Current)
        {
            parentPet.uiController.ShowCriticalMovable(LocalizationProvider.GetString(StringKey.BATTLE_EFFECT_RESISTED), Color.yellow);
        }
        else
        {
            parentPet.enemy.uiController.ShowCriticalMovable(LocalizationProvider.GetString(StringKey.BATTLE_EFFECT_RESISTED), Color.yellow);
        }
        EnviromentSoundProvider.Instance.OnResisted();
    }

    protected virtual bool ShouldShakeCamera()
    {
        return false;
    }

    public virtual void PlayEffects()
    {
        foreach (var particle in effectParticles)
        {
            particle.Play(this);
        }
        if (effectWasPlayedEvent != null)
        {
            effectWasPlayedEvent();
        }
    }

    public virtual void StopEffects()
    {
        // Delayed effects keep their particles playing and do not raise the stopped event, because
        // they stay on screen after the turn.
        if (!effect.IsDelayed)
        {
            foreach (var particle in effectParticles)
            {
                particle.Stop(this);
            }
            if (effectWasStopedEvent != null)
            {
                effectWasStopedEvent();
            }
        }
        else
        {
            Logger.Log(LogMode.Normal, LoggerLogType.AbilityCasting, "effect id =", this.effect.id, "effect particle id ", this.effect.particleId, " is delayed do not stop it", TimeUtil.Now);
        }
    }
    /// <summary>
    /// Unlike StopEffects, this ignores IsDelayed and cuts every particle off at once.
    /// </summary>
    public virtual void StopEffectsNow()
    {
        foreach (var particle in effectParticles)
        {
            particle.StopNow();
        }
        if (effectWasStopedEvent != null)
        {
            effectWasStopedEvent();
        }
    }

    IEnumerator PlayeEffectArt()
    {
        yield return new WaitForSeconds(BattleController.Instance.DELAY_BeforePlayingParticles);

        Logger.Log(LogMode.Warning, LoggerLogType.AbilityCasting, "effect id =", this.effect.id, "effect particle id =", this.effect.particleId, "PlayeEffectArt ", effect.particleId, TimeUtil.Now);
        // A negative particleId means the effect has no particles. With an influence it goes
        // straight to the enemy get-hit, whatever applyTo is; without one it finishes.
        if (effect.particleId < 0)
        {
            if (effect.Influance == null)
            {
                Logger.Log(LogMode.Error, LoggerLogType.AbilityCasting, "particle < 0 && influance == null");
                EffectPlayFinished();
                yield break;
            }

            Logger.Log(LogMode.Error, LoggerLogType.AbilityCasting, "particle < 0 && influance != null");
            ApplyEnemyPetInfluance(effect.Influance);
            yield break;
        }

        PlayEffects();
        PlayeSounds();
        BattleCameraController.Instance.ShakeCamera(ShouldShakeCamera(), shakeEffectDelay);
        ShowInfluance();

    }
    public virtual void ShowInfluance()
    {
        // The branch below runs only after the particles' flight time and the after-particles
        // delay. If Influance is set and applyTo is neither Opponent nor Current, none of the
        // branches finishes the effect, and the timeout has to end it.
        StartCoroutine(EPlayParticleDelay(() =>
        {
            if (effect.Influance == null)
            {
                Logger.Log(LogMode.Error, LoggerLogType.AbilityCasting, "influance == null");
                EffectPlayFinished();
            }
            else if (effect.applyTo == BattleEffectApplyTo.Opponent)
            {
                ShowEnemyInfluanceText(effect);
                ApplyEnemyPetInfluance(effect.Influance);
            }
            else if (effect.applyTo == BattleEffectApplyTo.Current)
            {
                ShowPlayerInfluanceText(effect);
                ApplyPlayerPetInfluance(effect.Influance);
            }
        }));
    }
    void PlayeSounds()
    {
        // Plays nothing when the sound setting is 0. When it is above 0, that value is also used
        // as the volume, and any clip still playing is stopped so the new one starts from the
        // beginning.
        if (audioSource != null && sound != null && Profile.ProfileManager.PlaySounds > 0f)
        {
            if (audioSource.isPlaying)
            {
                audioSource.Stop();
            }
            audioSource.clip = sound;
            audioSource.volume = Profile.ProfileManager.PlaySounds;
            audioSource.Play();
        }
    }

    protected virtual void ShowEnemyInfluanceText(BattleEffect effect)
    {
        // A blocked effect shows the resisted text and still shows its influence.
        if (effect.BeenBlocked) { ShowResistedText(effect); }
        parentPet.enemy.uiController.ShowInfluance(effect, string.Empty);
    }

    protected virtual void ShowPlayerInfluanceText(BattleEffect effect)
    {
        if (effect.BeenBlocked) { ShowResistedText(effect); }
        parentPet.uiController.ShowInfluance(effect, string.Empty);
    }

    protected virtual void ApplyPlayerPetInfluance(PetStatsInfluance influance)
    {
        // Only a dealable influence plays a get-hit animation, and LateUpdate then finishes the
        // effect when the animation ends. Any other influence finishes it here.
        if (influance.Dealable)
        {
            parentPet.petAnimatorController.StartGetHit();
            playingCurrentPetGetHitAnimation = true;
        }
        else
        {
            EffectPlayFinished();
        }
    }

    protected virtual void ApplyEnemyPetInfluance(PetStatsInfluance influance)
    {
        if (influance.Dealable)
        {
            parentPet.enemy.petAnimatorController.StartGetHit();
            playingEnemyGetHitAnimation = true;
        }
        else
        {
            EffectPlayFinished();
        }
    }

    /// <summary>
    /// Waits the shortest flyingToEnemyTime among move and look particles, plus
    /// DELAY_AfterPlayingParticles, then runs the callback. Example: look particles at 0.6 and 0.4
    /// give a wait of 0.4. If element 0 is a base effect, the start stays 0.3, so the wait is never
    /// above 0.3. An empty list also waits 0.3.
    /// </summary>
    private IEnumerator EPlayParticleDelay(Callbacks.EmptyCallback callback)
    {
        var flyingToEnemyTime = 0.3f;

        if (this.effectParticles.Count > 0)
        {
            flyingToEnemyTime = this.effectParticles[0] is Core.Graphics.ParticleEffect.LookAtEnemyPE || this.effectParticles[0] is Core.Graphics.ParticleEffect.MoveToEnemyPE ? (this.effectParticles[0] as Core.Graphics.ParticleEffect.LookAtEnemyPE).flyingToEnemyTime : flyingToEnemyTime;
            foreach (var effect in this.effectParticles)
            {
                if (effect is Core.Graphics.ParticleEffect.MoveToEnemyPE || effect is Core.Graphics.ParticleEffect.LookAtEnemyPE)
                {
                    flyingToEnemyTime = Mathf.Min(flyingToEnemyTime, (effect as Core.Graphics.ParticleEffect.LookAtEnemyPE).flyingToEnemyTime);
                }
            }
        }

        yield return new WaitForSeconds(flyingToEnemyTime);
        yield return new WaitForSeconds(BattleController.Instance.DELAY_AfterPlayingParticles);
        if (callback != null)
        {
            callback();
        }
    }

    #endregion
    #region Playing animations and effects
    protected List<BattleEffect> _effectsLeft;
    protected Callbacks.FightEffectsCallback _callback;
    #endregion
    /// <summary>
    /// Polls the animators each frame instead of using animation events. An attack that reaches its
    /// threshold starts the particles, and a finished get-hit on either pet ends the effect.
    /// </summary>
    void LateUpdate()
    {
        if (playingAttackAnimation && parentPet.petAnimatorController.Animator.GetFloat("attackDone") <= ANIMATOR_ATTACK_STAGE_READY_TO_PLAY_ANIMATION)
        {
            playingAttackAnimation = false;
            StartCoroutine(PlayeEffectArt());
        }
        if (playingEnemyGetHitAnimation && parentPet.enemy.petAnimatorController.Animator.GetFloat("geHitDone") <= ANIMATOR_ATTACK_STAGE_READY_TO_PLAY_ANIMATION)
        {
            playingEnemyGetHitAnimation = false;
            EffectPlayFinished();
        }
        if (playingCurrentPetGetHitAnimation && parentPet.petAnimatorController.Animator.GetFloat("geHitDone") <= ANIMATOR_ATTACK_STAGE_READY_TO_PLAY_ANIMATION)
        {
            playingCurrentPetGetHitAnimation = false;
            EffectPlayFinished();
        }
    }
}
