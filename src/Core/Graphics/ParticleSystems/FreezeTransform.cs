/*
 * When the matching flags are set, overrides this object's world rotation and local scale in every
 * late update, after other scripts have moved it. Rotation becomes fixed Euler angles, and scale
 * becomes a value computed once in Start or a set local scale.
 */
using UnityEngine;

namespace Core.Graphics.ParticleSystems
{
    public class FreezeTransform : MonoBehaviour
    {
        [SerializeField]
        private bool freezeRotation;
        [SerializeField]
        private Vector3 originRotation;

        [SerializeField]
        private bool freezeScale;
        [SerializeField]
        private Vector3 originScale;

        [SerializeField]
        private bool setLocalScale;
        [SerializeField]
        private Vector3 localScale;


        Transform cachedTransform;
        Quaternion rotation;
        Vector3 _localScale;

        void Start()
        {
            cachedTransform = transform;
            rotation = Quaternion.Euler(originRotation);

            if (freezeScale)
            {
                // Each axis is the starting world scale divided by originScale: a lossy scale of 2
                // over an origin of 4 gives a local scale of 0.5 on that axis.
                _localScale = new Vector3(cachedTransform.lossyScale.x / originScale.x, cachedTransform.lossyScale.y / originScale.y, cachedTransform.lossyScale.z / originScale.z);
            }
        }

        void LateUpdate()
        {
            if (freezeRotation)
            {
                cachedTransform.rotation = rotation;
            }

            if (freezeScale)
            {
                cachedTransform.localScale = _localScale;
            }

            // This runs after the frozen scale, so when both flags are on, localScale wins.
            if (setLocalScale)
            {
                cachedTransform.localScale = localScale;
            }
        }
    }
} // namespace Core.Graphics.ParticleSystems
