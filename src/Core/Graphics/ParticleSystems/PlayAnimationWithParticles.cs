/*
 * Plays the attached legacy Animation and a set of particle systems in step with a
 * BaseBattleEffect's played and stopped events. Start finds the effect and the particles,
 * subscribes to both events, and records the parent and local pose. A played event either starts
 * everything at once or, with a positive delay, waits, plays the animation, and turns the
 * particles on a frame later. While playing, the object can be moved out of its parent to a scene
 * root. A coroutine then waits for the animation to end plus one particle lifetime before hiding
 * the particles and restoring the parent and pose.
 */
using UnityEngine;
using System.Collections;

namespace Core.Graphics.ParticleSystems
{
    [RequireComponent(typeof(Animation))]
    public class PlayAnimationWithParticles : MonoBehaviour
    {
        [SerializeField]
        private BaseBattleEffect effect;

        [SerializeField]
        private float delay;

        [SerializeField]
        private ParticleSystem[] particleSystemsInAnimation;

        [SerializeField]
        private bool useWorldSpace;

        [SerializeField]
        private bool removeFromParent;

        [SerializeField]
        private float playAnimationSpeed = 1.0f;

        [SerializeField]
        private bool stopImmediately = true;

        private Animation _animation;

        /// <summary>
        /// Parent and local pose captured in Start. PlayAnimation uses them to place the detached
        /// object at the same world pose, and StopParticlesPlaying uses them to put it back.
        /// </summary>
        private Transform parentTransform;
        private Vector3 originalLocalPosition;
        private Quaternion originallocalRotation;
        // Use this for initialization
        void Start()
        {
            _animation = GetComponent<Animation>();

            // When no effect is assigned, falls back to the nearest BaseBattleEffect on this
            // object or its ancestors.
            if (effect == null)
            {
                effect = GetComponentInParent<BaseBattleEffect>();
            }

            if (effect == null)
            {
                Debug.LogWarning("Can't find BaseBattleEffect component in " + gameObject.name);
                // Returning here also skips the subscriptions, so this component never reacts to
                // any effect.
                enabled = false;

                return;
            }

            // An empty serialized array means collect every active ParticleSystem on this object
            // and its children.
            if (particleSystemsInAnimation.Length == 0)
            {
                particleSystemsInAnimation = GetComponentsInChildren<ParticleSystem>();
            }

            effect.effectWasPlayedEvent += EffectStartPlay;
            effect.effectWasStopedEvent += EffectStopPlay;

            // Stop halts any automatic playback until the effect starts. The speed is set on the
            // state of the default clip, so a playAnimationSpeed of 2 plays it twice as fast.
            _animation.Stop();
            _animation[_animation.clip.name].speed = playAnimationSpeed;

            parentTransform = transform.parent;
            originalLocalPosition = transform.localPosition;
            originallocalRotation = transform.localRotation;
        }

        private void EffectStopPlay()
        {
            // With stopImmediately false, the effect's stop event is ignored, and the particles
            // keep running until StopParticlesInFinish hides them.
            if (!stopImmediately)
                return;

            StopParticlesPlaying();
        }

        private void StopParticlesPlaying()
        {
            for (int i = 0; i < particleSystemsInAnimation.Length; i++)
            {
                particleSystemsInAnimation[i].gameObject.SetActive(false);
                particleSystemsInAnimation[i].Stop();
            }

            // Reattaches to the parent recorded in Start and restores the local pose, undoing the
            // detach done in PlayAnimation.
            if (removeFromParent)
            {
                transform.parent = parentTransform;
                transform.localPosition = originalLocalPosition;
                transform.localRotation = originallocalRotation;
            }
        }

        private void EffectStartPlay()
        {
            _animation.Stop();

            // With a delay, particles are hidden first so that any still running from a previous
            // play don't show during the wait.
            if (delay > 0)
            {
                for (int i = 0; i < particleSystemsInAnimation.Length; i++)
                {
                    particleSystemsInAnimation[i].gameObject.SetActive(false);
                    particleSystemsInAnimation[i].Stop();
                }

                // Started by name. StopAllCoroutines in OnDestroy ends it if the object is
                // destroyed during the wait.
                StartCoroutine("DelayedStart");
                return;
            }

            PlayAnimation(true);
        }

        private IEnumerator DelayedStart()
        {
            // Ждем дилей 
            yield return new WaitForSeconds(delay);

            // Воспроизводим анимацию
            PlayAnimation(false);

            // Ждем кадр
            yield return null;

            // On the delayed path, particles start one frame after the animation. On the immediate
            // path, both start in the same call.
            PlayParticles();
        }


        private void PlayAnimation(bool withParticles)
        {
            _animation.Play();

            if (removeFromParent)
            {
                if (BattleController.Instance)
                {
                    transform.parent = BattleController.Instance.scene.transform;
                }
                else
                {
                    transform.parent = null;
                }
                // The world pose is recomputed from the original parent so the object stays where
                // it was. For example, localPosition (0,1,0) under an unrotated, unscaled parent
                // at (5,0,0) lands at (5,1,0).
                transform.position = parentTransform.TransformPoint(originalLocalPosition);
                transform.rotation = parentTransform.rotation * originallocalRotation;

            }

            if (withParticles)
                PlayParticles();

            // Runs only when the object still has a parent after detaching, that is, when a
            // BattleController exists or removeFromParent is false.
            if (useWorldSpace && transform.parent != null)
            {
                StartCoroutine(EUpdateAnimationTransform());
            }

            StartCoroutine(StopParticlesInFinish());
        }

        private IEnumerator EUpdateAnimationTransform()
        {
            while (_animation.isPlaying)
            {
                yield return new WaitForEndOfFrame();
                // At the end of each frame while the animation plays, the parent's world rotation
                // is reset to identity.
                transform.parent.rotation = Quaternion.identity;
            }
        }

        private IEnumerator StopParticlesInFinish()
        {
            while (_animation.isPlaying)
            {
                yield return null;
            }
            // After the animation ends, only the first system's start lifetime is waited out
            // before every system is hidden.
            if (particleSystemsInAnimation.Length > 0)
                yield return new WaitForSeconds(particleSystemsInAnimation[0].startLifetime);

            StopParticlesPlaying();
        }

        private void PlayParticles()
        {
            for (int i = 0; i < particleSystemsInAnimation.Length; i++)
            {
                particleSystemsInAnimation[i].gameObject.SetActive(true);
                particleSystemsInAnimation[i].Play();
            }
        }

        private void OnDestroy()
        {
            if (effect != null)
            {
                effect.effectWasPlayedEvent -= EffectStartPlay;
                effect.effectWasStopedEvent -= EffectStopPlay;
            }

            StopAllCoroutines();
        }
    }
}
