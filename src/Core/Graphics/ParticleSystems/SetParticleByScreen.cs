/*
 * Keeps this effect at a fixed point of the screen while its BaseBattleEffect plays. Each played
 * event restarts a coroutine that converts the viewport position and depth to a world point every
 * frame. The stop event ends the coroutine, as does the absence of a BattleCameraController.
 */
using System.Collections;
using UnityEngine;

namespace Core.Graphics.ParticleSystems
{
    [RequireComponent(typeof(BaseBattleEffect))]
    public class SetParticleByScreen : MonoBehaviour
    {
        /// <summary>
        /// Viewport fractions, where (0,0) is the camera's bottom-left and (1,1) its top-right.
        /// depth is the distance in world units from the camera.
        /// </summary>
        [SerializeField]
        private Vector2 screenPrcent;

        [SerializeField]
        private float depth;

        private BaseBattleEffect baseBattleEffect;

        void Start()
        {
            baseBattleEffect = GetComponent<BaseBattleEffect>();
            baseBattleEffect.effectWasPlayedEvent += EffectWasPlayedEvent;
            baseBattleEffect.effectWasStopedEvent += EffectWasStopedEvent;
        }

        void EffectWasStopedEvent()
        {
            StopAllCoroutines();
        }

        void EffectWasPlayedEvent()
        {
            // Stopping first keeps a repeated played event from running two updaters at once.
            StopAllCoroutines();
            StartCoroutine("UpdatePosition");

        }
        IEnumerator UpdatePosition()
        {

            while (true)
            {
                // The controller's presence is checked every frame, but the position comes from
                // the first entry of Camera.allCameras.
                if (BattleCameraController.Instance)
                {
                    var mainCamera = Camera.allCameras[0];
                    transform.position = mainCamera.ViewportToWorldPoint(new Vector3(screenPrcent.x, screenPrcent.y, depth));

                    yield return null;
                }
                else
                {
                    yield break;
                }
            }
        }
	

        void OnDestroy()
        {
            baseBattleEffect.effectWasPlayedEvent -= EffectWasPlayedEvent;
            baseBattleEffect.effectWasStopedEvent -= EffectWasStopedEvent;
        }
    }
}
