/*
 * Wraps a ParticleSystem placed on a pet anchor, together with its child systems and companion
 * objects, and controls how the effect starts and stops. Init must run first. It records the loop
 * flag, gathers the child systems, derives the delayed-stop time from stopType, mirrors hand
 * anchors for the enemy pet and parents the effect to its anchor. Play can detach the effect into
 * the battle scene and restarts everything. Stop either ends the effect at once or schedules
 * StopNow on a coroutine of the given MonoBehaviour, and Play cancels any such pending stop so
 * that a restart is not cut short.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

//Different types of effect stopping
public enum StopType
{
    /// <summary>
    /// Immediate stops at once. The other types delay the stop by a time that Init derives from the
    /// systems' durations or lifetimes.
    /// </summary>
    Immediate,
    MaxLifeTime,
    MinLifeType,
    MainDuration
}

namespace Core.Graphics.ParticleEffect
{
    [Serializable]
    public class ParticleEffects
    {
        /// <summary>
        /// Particle system to be played
        /// </summary>
        public ParticleSystem effectParticle;
        
        /// <summary>
        /// Effect position
        /// </summary>
        public CastPosition position;
        
        /// <summary>
        /// Effect target "player" or "enemy"
        /// </summary>
        public EffectType stayOn;
        
        /// <summary>
        /// When set, Play moves the effect out of its anchor into the battle scene, and StopNow
        /// puts it back.
        /// </summary>
        public bool removeFromParent;
        
        /// <summary>
        /// Effect stop type
        /// </summary>
        public StopType stopType;

        /// <summary>
        /// Other gameobjects that will need to be activable\deactivable at the same time with this particle
        /// </summary>
        public List<GameObject> otherActivatableObjects;

        protected Transform effectTransform;
        protected Transform parentTransform;

        protected Vector3 localScale;

        /// <summary>
        /// Init captures the loop setting here. Stop clears loop on the system, so Play restores it
        /// from this field.
        /// </summary>
        private bool _looped;

        private float effectLifeTime;

        private Coroutine _stopRoutine;
        private MonoBehaviour _stopMono;

        private ParticleSystem[] childEffects;

        public ParticleEffects()
        {
            
        }

        /// <summary>
        /// Copies the five settings that the main constructor takes.
        /// </summary>
        public ParticleEffects(ParticleEffects origin) : this(origin.effectParticle, origin.position, origin.stayOn, origin.removeFromParent, origin.stopType)
        {
            
        }
        
        public ParticleEffects(ParticleSystem effectParticle, CastPosition position, EffectType stayOn, bool removeFromParent, StopType stopType)
        {
            this.effectParticle = effectParticle;
            this.position = position;
            this.stayOn = stayOn;
            this.removeFromParent = removeFromParent;
            this.stopType = stopType;
        }      
        
        public virtual void Play(MonoBehaviour mono)
        {
            // Cancelling first stops a stop scheduled by an earlier Stop call from ending this new
            // playback.
            CancelPendingStop();
            if (effectParticle.isPlaying)
                StopNow();
            if (removeFromParent)
            {
                // Assigning Transform.parent keeps the world position, so the effect stays where
                // the anchor was but no longer follows it. The object is inactive while it moves.
                // The local scale read before reparenting is written back afterwards so the new
                // parent does not change it, and a zero scale is not written back.
                effectParticle.gameObject.SetActive(false);

                // Kept so that StopNow can return the effect to its anchor.
                if (parentTransform == null) parentTransform = effectTransform.parent;

                effectTransform.localPosition = Vector3.zero;
                localScale = effectParticle.transform.localScale;
                effectParticle.transform.localPosition = Vector3.zero;
                effectParticle.transform.localEulerAngles = Vector3.zero;
                effectTransform.parent = BattleController.Instance.scene.transform;

                if (localScale.magnitude != 0f)
                {
                    effectParticle.transform.localScale = localScale;
                }

                effectParticle.gameObject.SetActive(true);
            }
            effectParticle.loop = _looped;
            effectParticle.Play();

            for (int i = 0; i < childEffects.Length; i++)
                childEffects[i].Play();

            for (var i = 0; i < otherActivatableObjects.Count; i++)
                if(otherActivatableObjects[i])
                    otherActivatableObjects[i].SetActive(true);
        }
        
        public virtual void Init(BasePet playersPet)
        {
            if (effectParticle == null)
            {
                Logger.Log(LogMode.Error, LoggerLogType.Battle,"BAD EFFECT");
                return;
            }

            _looped = effectParticle.loop;

            // The list includes inactive children and the root system itself.
            childEffects = effectParticle.GetComponentsInChildren<ParticleSystem>(true);

            if (stopType != StopType.Immediate)
            {
                if (stopType == StopType.MainDuration)
                {
                    effectLifeTime = effectParticle.duration;
                }
                else
                {
                    // Example: a root lifetime of 1 with delay 0.5 and a child lifetime of 2 with
                    // no delay give 2 for MaxLifeTime and 1.5 for MinLifeType. Immediate leaves
                    // effectLifeTime at 0.
                    effectLifeTime = effectParticle.startLifetime + effectParticle.startDelay;

                    foreach (ParticleSystem system in childEffects)
                    {
                        if (stopType == StopType.MaxLifeTime)
                        {
                            effectLifeTime = Mathf.Max(effectLifeTime, (system.startLifetime + system.startDelay));
                        }
                        else if (stopType == StopType.MinLifeType)
                        {
                            effectLifeTime = Mathf.Min(effectLifeTime, (system.startLifetime + system.startDelay));
                        }
                    }
                }
            }

            // This runs before parenting so that the swapped hand is the one used.
            ChangeHands(playersPet);

            if (stayOn == EffectType.Player)
            {
                effectParticle.transform.parent = playersPet.GetCustobjectPosition(position);
                effectParticle.transform.localPosition = Vector3.zero;
                effectParticle.transform.localRotation = Quaternion.identity;
            }
            else
            {
                effectParticle.transform.parent = playersPet.enemy.GetCustobjectPosition(position);
                effectParticle.transform.localPosition = Vector3.zero;
                effectParticle.transform.localRotation = Quaternion.identity;
            }

            
            effectTransform = effectParticle.transform;
            // Play and StopNow read both of these fields, and so does LookAtEnemyPE.
            parentTransform = effectTransform.parent;            
        }
        
        private void ChangeHands(BasePet playersPet)
        {
            // Swaps the left and right hand anchors for the scene's enemy pet. The field itself
            // changes, so a second Init for that pet swaps it back.
            if(BattleController.Instance.scene.EnemyPet == playersPet)
            {
                if (position == CastPosition.LHand)
                    position = CastPosition.RHand;
                else if (position == CastPosition.RHand)
                    position = CastPosition.LHand;
            }
        }        
        
        public void Stop(MonoBehaviour mono)
        {
            // Clearing loop lets a looping system run down during a delayed stop.
            effectParticle.loop = false;
            switch (stopType)
            {
                case StopType.Immediate:
                    StopNow();
                    break;
                default:
                    CancelPendingStop();
                    _stopMono = mono;
                    // The MonoBehaviour is stored because only the one that started the coroutine
                    // can stop it.
                    _stopRoutine = mono.StartCoroutine(StopOverTime (effectLifeTime));
                    break;
            }

            return;

        }
        
        public void StopNow()
        {
            if (effectParticle == null)
            {
                Logger.Log(LogMode.Error, LoggerLogType.Battle, "BAD EFFECT");
                return;
            }

            if (removeFromParent)
            {
                effectParticle.transform.parent = parentTransform;
                effectParticle.transform.localPosition = Vector3.zero;       
            }
            effectParticle.loop = false;
            // Stop(true) stops the child systems too. Clear then removes particles that are
            // already alive, so the effect disappears at once.
            effectParticle.Stop(true);

            for (int i = 0; i < childEffects.Length; i++)
                childEffects[i].Clear();
                       
            for (var i = 0; i < otherActivatableObjects.Count; i++)
                if(otherActivatableObjects[i])
                    otherActivatableObjects[i].SetActive(false);
        }

        private void CancelPendingStop()
        {
            if (_stopRoutine != null && _stopMono != null)
                _stopMono.StopCoroutine(_stopRoutine);
            _stopRoutine = null;
        }

        private IEnumerator StopOverTime(float delay)
        {
            yield return new WaitForSeconds(delay);
            StopNow();
        }
    }
}
