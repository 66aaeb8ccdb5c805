/*
 * Extends Rotator by keeping the rotated local Euler angle inside angleRange after each turn.
 * Whenever the angle leaves the range, it is turned back by the range's width.
 */
using UnityEngine;

namespace Core.Graphics.ParticleSystems
{
    /// <summary>
    /// Разрешает вращение в определенном диапазоне
    /// </summary>
    public class RotationInRange : Rotator
    {
        [SerializeField]
        private Vector2 angleRange;

        private Vector3 newAngle;

        void Start()
        {
            
        }

        void LateUpdate()
        {
            base.LateUpdate();

            // Each axis set in the mask is checked, and every correction rotates about the whole
            // mask vector.
            if (rotationMask.y != 0)
            {
                ClampValueInRange(cachedTransform.localEulerAngles.y);
            }
            if (rotationMask.x != 0)
            {
                ClampValueInRange(cachedTransform.localEulerAngles.x);
            }
            if (rotationMask.z != 0)
            {
                ClampValueInRange(cachedTransform.localEulerAngles.z);
            }
        }

        void ClampValueInRange(float value)
        {
            // localEulerAngles runs from 0 to 360. For example, with range (10, 50) an angle of 55
            // is above 50, so it is rotated by -40, to about 15.
            if (value > angleRange.y)
            {
                cachedTransform.Rotate(rotationMask, -(angleRange.y - angleRange.x));
            }
            else if(value < angleRange.x)
            {
                cachedTransform.Rotate(rotationMask, angleRange.y - angleRange.x);
            }
        }
    }
}
