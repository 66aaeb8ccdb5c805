/*
 * Each time a BaseBattleEffect starts playing, sets a particle system's start rotation from that
 * effect's orientation. Awake finds the effect when none is assigned and subscribes to it, and
 * OnDestroy unsubscribes.
 */
using UnityEngine;

namespace Core.Graphics.ParticleSystems
{
    /// <summary>
    /// Изменяетм вектор старта частиц при начале проигрывания эффекта. Ставится локально на частицу
    /// </summary>
    public class RotateParticlesOnPlay : MonoBehaviour
    {
        [SerializeField]
        private BaseBattleEffect effect;

        private ParticleSystem _particleSystem;
        // Use this for initialization
        void Awake()
        {
            _particleSystem = GetComponent<ParticleSystem>();
            if (effect == null)
            {
                // Checks this object first, then each ancestor upward, stopping at the first
                // BaseBattleEffect found.
                Transform root = transform.parent;
                effect = GetComponent<BaseBattleEffect>();
                while (root != null)
                {
                    if (effect)
                    {
                        break;

                    }
                    effect = root.gameObject.GetComponent<BaseBattleEffect>();
                    root = root.parent;
                }
            }
            effect.effectWasPlayedEvent += EffectStartedPlaying;
        }

        private void EffectStartedPlaying()
        {
            // Takes the angle between the effect's forward and world up, adds 180, and converts
            // the result to radians. A horizontal forward gives 90 + 180 = 270 degrees, about 4.71
            // radians.
            _particleSystem.startRotation = Mathf.Deg2Rad * (Vector3.Angle(effect.transform.forward, Vector3.up) + 180);
        }

        private void OnDestroy()
        {
            effect.effectWasPlayedEvent -= EffectStartedPlaying;
        }
    }
}
