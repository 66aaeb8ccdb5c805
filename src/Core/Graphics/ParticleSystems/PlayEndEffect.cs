/*
 * Hides a set of particle systems when a BaseBattleEffect starts, and shows and plays them when it
 * stops, optionally after a delay and at a given point. Start hides them and subscribes to both
 * events. The stop handler runs Play either at once or through Invoke, and OnDestroy removes both
 * handlers.
 */
using UnityEngine;

namespace Core.Graphics.ParticleSystems
{
    /// <summary>
    /// Скрипт отвечает за запуск эффекта после окончания какого-то другого, к примеру: стрелы полетели и родителю проиграли анимацию попадания, нужно запустить, к примеру пыль при попадании.
    /// </summary>
    public class PlayEndEffect : MonoBehaviour
    {
        [SerializeField]
        private BaseBattleEffect effect;

        [SerializeField]
        private float delay;

        [SerializeField]
        private ParticleSystem[] particlesForActivate;

        [SerializeField]
        private Transform parentPointForPlay;

        void Start()
        {
            // Hidden at start so they only appear after the effect's stop event.
            for (int i = 0; i < particlesForActivate.Length; i++)
            {
                particlesForActivate[i].gameObject.SetActive(false);
            }

            effect.effectWasPlayedEvent += EffectWasPlayedEvent;
            effect.effectWasStopedEvent += EffectWasStopedEvent;

	    }

        void EffectWasPlayedEvent()
        {
            for (int i = 0; i < particlesForActivate.Length; i++)
            {
                particlesForActivate[i].gameObject.SetActive(false);
            }
        }

        void EffectWasStopedEvent()
        {
            // Invoke calls Play by name after delay seconds. A delay of zero or less plays in the
            // same call.
            if (delay > 0)
            {
                Invoke("Play", delay);
                return;
            }

            Play();
        }

        void Play()
        {
            for (int i = 0; i < particlesForActivate.Length; i++)
            {
                // When a point is assigned, each system is moved to its world position before
                // being shown.
                if (parentPointForPlay)
                {
                    particlesForActivate[i].transform.position = parentPointForPlay.position;
                }
                particlesForActivate[i].gameObject.SetActive(true);
                particlesForActivate[i].Play();
            }
        }

        void OnDestroy()
        {
            effect.effectWasPlayedEvent -= EffectWasPlayedEvent;
            effect.effectWasStopedEvent -= EffectWasStopedEvent;
        }
    }
}
