/*
 * Shows this object and restarts its chosen particle systems each time a BaseBattleEffect reports
 * that it started playing, either at once or after `delay` seconds. When the effect reports a
 * stop, and `isDeactivateInFinish` is set, it cancels any pending delayed show and hides the
 * object again. Awake records the starting local transform and subscribes to the effect's events,
 * Start hides the object until the first play, and OnDestroy removes the subscriptions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Core.Graphics.ParticleSystems
{
    public class BasicEffectObjectActivator : MonoBehaviour
    {
        [SerializeField]
        private BaseBattleEffect effect;
        [SerializeField]
        private float delay;
        [SerializeField]
        private ParticleSystem[] particlesForActivate;

        Vector3 originLocalPosition;
        Quaternion originLocalRotation;
        Vector3 originLocalScale;

        Transform cachedTransform;

        [SerializeField]
        private Boolean isDeactivateInFinish = true;

        private void Awake()
        {
            cachedTransform = transform;
            originLocalPosition = cachedTransform.localPosition;
            originLocalRotation = cachedTransform.localRotation;
            originLocalScale = cachedTransform.localScale;

            // With no effect assigned in the Inspector, this object is checked first, then each
            // ancestor in turn.
            if (effect == null)
            {
                Transform parentTransform = cachedTransform.parent;

                effect = GetComponent<BaseBattleEffect>();

                // The loop checks what the previous step found before querying the next parent, so
                // the nearest effect up the hierarchy wins.
                while (parentTransform != null)
                {
                    if (effect != null)
                        break;

                    effect = parentTransform.gameObject.GetComponent<BaseBattleEffect>();

                    parentTransform = parentTransform.parent;
                }
            }

            effect.effectWasPlayedEvent += EffectStartedPlaying;
            effect.effectWasStopedEvent += EffectStoped;
        }

        private void Start()
        {
            // Subscriptions made in Awake still deliver events to this hidden object, and those
            // events are what show it again.
            gameObject.SetActive(false);
        }

        //BasicEffect events
        void EffectStartedPlaying()
        {
            // A zero delay shows the object within the same event call.
            if (delay == 0)
            {
                ResetObject();
            }
            else
            {
                // Invoked by name so that the stop handler can cancel a pending delayed show with
                // the same name.
                Invoke("ResetObject", delay);
            }
        }

        void ResetObject()
        {
            // Restoring the transform recorded in Awake undoes any changes made while it was last
            // shown.
            cachedTransform.localPosition = originLocalPosition;
            cachedTransform.localRotation = originLocalRotation;
            cachedTransform.localScale = originLocalScale;

            gameObject.SetActive(true);

            for (int i = 0; i < particlesForActivate.Length; i++)
            {
                particlesForActivate[i].Play();
            }
        }

        void EffectStoped()
        {
            // When this flag is false, the object stays visible after the stop, and a pending
            // delayed show still runs.
            if (isDeactivateInFinish)
            {
                CancelInvoke("ResetObject");
                gameObject.SetActive(false);
            }
        }

        private void OnDestroy()
        {
            effect.effectWasPlayedEvent -= EffectStartedPlaying;
            effect.effectWasStopedEvent -= EffectStoped;
        }
    }
}
