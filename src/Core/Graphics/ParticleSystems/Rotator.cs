/*
 * Spins this object about rotationMask at a speed picked once in Awake from rotationSpeedRange,
 * applying the turn in each LateUpdate.
 */
using UnityEngine;

namespace Core.Graphics.ParticleSystems
{
    public class Rotator : MonoBehaviour
    {
        [SerializeField]
        protected Vector3 rotationMask;

        [SerializeField]
        protected Vector2 rotationSpeedRange;

        [SerializeField]
        protected Space space;

        protected Transform cachedTransform;

        protected float rotationSpeed;
        // Use this for initialization
        void Awake()
        {
            cachedTransform = transform;

            // Speed is in degrees per second. A range of (20, 40) gives each instance one value
            // between 20 and 40.
            rotationSpeed = Random.Range(rotationSpeedRange.x, rotationSpeedRange.y);
            
        }

        protected void LateUpdate()
        {
            // Rotate with an axis and an angle turns in local space. For example, a speed of 30 at
            // 0.02 seconds per frame turns 0.6 degrees.
            cachedTransform.Rotate(rotationMask, rotationSpeed * Time.deltaTime);
        }
    }
}
