/*
 * Moves this object from a start point to an end point over a set time whenever the linked battle
 * effect reports it has played. Awake subscribes to that event and builds two axis masks. On each
 * play, EffectStartPlay resolves both endpoints to world space and starts a coroutine. The
 * coroutine hides the renderer through the delay, then lerps only the masked axes while the other
 * axes keep their current values.
 */
using UnityEngine;
using System.Collections;

namespace Core.Graphics.ParticleEffect
{
    public class MoveTransformOnPlayPS : MonoBehaviour
    {
        [SerializeField]
        private BaseBattleEffect baseBattleEffect;

        [SerializeField]
        private Vector3 startPosition;

        [SerializeField]
        private bool isStartPositionLocal;

        [SerializeField]
        private Vector3 endPosition;

        [SerializeField]
        private bool isEndPositionLocal;

        [SerializeField]
        private float time;

        [SerializeField]
        private float delay;

        [SerializeField]
        private Vector3 updateMask;

        Renderer cachedRenderer;
        Transform cachedTransform;
        private Vector3 invertMask;
        private Vector3 originPosition;

        Vector3 realStartPosition;
        Vector3 realEndPosition;

        void Awake()
        {
            if (baseBattleEffect == null)
            {
                Logger.Log(LogMode.Normal, LoggerLogType.None, "need add BaseBattleEffect to GO " + gameObject.name);
                enabled = false;
                return;
            }

            baseBattleEffect.effectWasPlayedEvent += EffectStartPlay;

            cachedRenderer = GetComponent<Renderer>();
            cachedTransform = transform;

            originPosition = cachedTransform.position;

            // Each mask component becomes its sign: 5 gives 1, -3 gives -1, and 0 stays 0 without
            // a division by zero.
            updateMask.x = updateMask.x == 0f ? 0f : updateMask.x / Mathf.Abs(updateMask.x);
            updateMask.y = updateMask.y == 0f ? 0f : updateMask.y / Mathf.Abs(updateMask.y);
            updateMask.z = updateMask.z == 0f ? 0f : updateMask.z / Mathf.Abs(updateMask.z);

            // The inverse mask picks the axes the tween leaves alone: a mask of (1, 0, 0) gives
            // (0, 1, 1), so only x is driven and y and z keep the transform's value.
            invertMask = updateMask;
            invertMask.x = Mathf.Abs(invertMask.x - 1f);
            invertMask.y = Mathf.Abs(invertMask.y - 1f);
            invertMask.z = Mathf.Abs(invertMask.z - 1f);

            RecalculatePosition();
        }

        /// <summary>
        /// A local endpoint becomes a world point by briefly setting the local position, reading
        /// the world position and then restoring the transform, all within one call.
        /// </summary>
        void RecalculatePosition()
        {
            if (isStartPositionLocal)
            {
                originPosition = cachedTransform.position;
                cachedTransform.localPosition = startPosition;
                realStartPosition = cachedTransform.position;
                cachedTransform.position = originPosition;
            }
            else
            {
                realStartPosition = startPosition;
            }

            if (isEndPositionLocal)
            {
                originPosition = cachedTransform.position;
                cachedTransform.localPosition = endPosition;
                realEndPosition = cachedTransform.position;
                cachedTransform.position = originPosition;
            }
            else
            {
                realEndPosition = endPosition;
            }
        }

        void EffectStartPlay()
        {
            RecalculatePosition();
            StartCoroutine(TweenPosition());
        }

        IEnumerator TweenPosition()
        {
            cachedTransform.position = Vector3.Scale(realStartPosition, updateMask) + Vector3.Scale(invertMask, cachedTransform.position); ;
            cachedRenderer.enabled = false;

            if (delay > 0f)
            {
                yield return new WaitForSeconds(delay);
            }

            cachedRenderer.enabled = true;

            var timer = 0f;

            // Endpoints are recomputed each frame so that local endpoints follow a moving parent.
            // On the last frame timer / time can pass 1, which Vector3.Lerp clamps.
            while (timer < time)
            {
                timer += Time.deltaTime;
                float amt = timer / time;

                RecalculatePosition();
                cachedTransform.position = Vector3.Scale(Vector3.Lerp(realStartPosition, realEndPosition, amt), updateMask) + Vector3.Scale(invertMask, cachedTransform.position); ;

                yield return null;
            }
            
			// The masked axes finish exactly on the end point. A time of zero or less skips the
			// loop and jumps straight there.
			cachedTransform.position = Vector3.Scale(realEndPosition, updateMask) + Vector3.Scale(invertMask, cachedTransform.position);
        }

        void OnDestroy()
        {
            baseBattleEffect.effectWasPlayedEvent -= EffectStartPlay;
        }
    }
} // namespace Core.Graphics.ParticleEffect
