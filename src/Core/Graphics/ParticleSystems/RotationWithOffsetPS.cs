/*
 * While its particle system plays, orbits this object around its parent's origin at a fixed
 * radius. Awake picks a rotation speed, either fixed or random per axis between two vectors, and a
 * starting angle. Update then advances the angle with time and places the object offset units
 * along the rotated forward axis. Update does this only once the system is playing and past its
 * start delay.
 */
using UnityEngine;

namespace Core.Graphics.ParticleSystems
{
    public class RotationWithOffsetPS : MonoBehaviour
    {
        [SerializeField]
        private Vector3 rotationSpeedEuler;

        [SerializeField]
        private Vector3 rotationSpeedEuler2;

        [SerializeField]
        private float offset;

        [SerializeField]
        private bool isRandomizePosition;

        [SerializeField]
        private ParticleSystem _particleSystem;

        private Transform cachedTransform;

        private Vector3 currentEuler;
        private Vector3 startLocalPosition;

        Vector3 currentSpeedRotation;

        void Awake()
        {
            cachedTransform = transform;

            gameObject.SetActive(false);

            if (_particleSystem == null)
            {
                _particleSystem = GetComponent<ParticleSystem>();
                if (_particleSystem == null)
                {
                    // Without a particle system, the component disables itself and returns before
                    // the reactivation at the end of Awake.
                    enabled = false;
                    return;
                }
            }

            startLocalPosition = cachedTransform.localPosition;

            currentSpeedRotation = rotationSpeedEuler;
            // The second vector counts as set when its components don't sum to zero. Each axis
            // speed is then drawn between the two vectors; for example, x values 10 and 30 give a
            // speed between 10 and 30.
            if (rotationSpeedEuler2.x + rotationSpeedEuler2.y + rotationSpeedEuler2.z != 0)
            {
                currentSpeedRotation = new Vector3(
                    Random.Range(rotationSpeedEuler.x, rotationSpeedEuler2.x),
                    Random.Range(rotationSpeedEuler.y, rotationSpeedEuler2.y),
                    Random.Range(rotationSpeedEuler.z, rotationSpeedEuler2.z));
            }

            if (isRandomizePosition)
            {
                // Random.Range with integers returns 0 to 9, so the start angle is the speed times
                // a whole number of steps.
                currentEuler += currentSpeedRotation * Random.Range(0, 10);
                cachedTransform.localPosition = startLocalPosition + Quaternion.Euler(currentEuler) * new Vector3(0f, 0f, offset);
            }
            else
            {
                currentEuler = cachedTransform.localEulerAngles;
            }
            
            gameObject.SetActive(true);
        }

        void Update()
        {
            if (!_particleSystem.isPlaying || _particleSystem.time < _particleSystem.startDelay)
                return;

            currentEuler += currentSpeedRotation * Time.deltaTime;
            // Angles wrap at 360. The % operator keeps the sign, so negative speeds give values
            // between -360 and 0.
            currentEuler.x %= 360.0f;
            currentEuler.y %= 360.0f;
            currentEuler.z %= 360.0f;

            // Resetting to the parent's origin and then adding a world-space offset places the
            // object offset units from that origin. For example, an offset of 2 with Euler
            // (0,90,0) lands 2 units along world +x.
            cachedTransform.localPosition = Vector3.zero;
            cachedTransform.position += Quaternion.Euler(currentEuler) * new Vector3(0f, 0f, offset);
        }
    }
}
