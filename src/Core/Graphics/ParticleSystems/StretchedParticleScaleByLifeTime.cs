/*
 * Stretches a particle renderer's length over the system's playback and shifts the emitter so the
 * stretched particles grow from a fixed point. The played event records the world anchor. Each
 * LateUpdate while playing maps the elapsed time through the curve into scaleRange.
 */
using UnityEngine;

namespace Core.Graphics.ParticleSystems
{
    [RequireComponent(typeof(ParticleSystem))]
    public class StretchedParticleScaleByLifeTime : MonoBehaviour
    {
        [SerializeField]
        private BaseBattleEffect baseEffect;

        [SerializeField]
        private Vector2 scaleRange;

        [SerializeField]
        private Vector3 maskOffset;

        [SerializeField]
        private AnimationCurve curve;

        private ParticleSystemRenderer particleRenderer;

        private ParticleSystem _particleSystem;

        private Transform cachedTransform;

        private Vector3 position;

        void Start()
        {
            _particleSystem = GetComponent<ParticleSystem>();
            particleRenderer = GetComponent<ParticleSystemRenderer>();
            cachedTransform = transform;

            baseEffect.effectWasPlayedEvent += EffectWasPlayed;
        }

        void EffectWasPlayed()
        {
            // Resetting the local position before sampling the world position puts the anchor at
            // the parent's origin.
            cachedTransform.localPosition = Vector3.zero;
            position = cachedTransform.position;
        }

        void LateUpdate()
        {
            if (_particleSystem.isPlaying)
            {
                // Elapsed fraction of one start lifetime. For example, time 0.5 with a lifetime of
                // 2 gives 0.25, which is then evaluated on the curve.
                var t = _particleSystem.time/_particleSystem.startLifetime;
                particleRenderer.lengthScale = Mathf.Lerp(scaleRange.x, scaleRange.y, curve.Evaluate(t));
                // Moves the emitter by half the stretched length along maskOffset. For example,
                // lengthScale 4, start size 0.5 and mask (0,1,0) shift it 1 unit up.
                var newPosition = position + (maskOffset*particleRenderer.lengthScale*_particleSystem.startSize*0.5f);
                cachedTransform.position = newPosition;
            }
        }

        void OnDestroy()
        {
            if (baseEffect != null)
                baseEffect.effectWasPlayedEvent -= EffectWasPlayed;
        }
    }
}
