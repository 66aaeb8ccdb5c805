/*
 * Scales this emitter once at start to fit the skinned mesh bounds of the pet it belongs to. The
 * scale is multiplied either by the larger horizontal size of the bounds or per axis by the bounds
 * size. It is then multiplied by multiply and optionally clamped per axis.
 */
using UnityEngine;

namespace Core.Graphics.ParticleSystems
{
    public class ScaleEmiterAroundBound : MonoBehaviour
    {
        public enum EmiterType
        {
            Circle,
            Cilinder
        };

        [SerializeField]
        private EmiterType emitType;

        [SerializeField]
        private float multiply = 1.0f;

        [SerializeField]
        private bool clampValues;

        [SerializeField]
        private Vector3 clampMinSize;

        [SerializeField]
        private Vector3 clampMaxSize;

        Bounds bounds;

        void Start()
        {
            // Requires a BasePet above this object, with a SkinnedMeshRenderer under its animator
            // controller. Renderer bounds are in world space.
            var pet = GetComponentInParent<BasePet>();
            bounds = pet.petAnimatorController.gameObject.GetComponentInChildren<SkinnedMeshRenderer>().bounds;

            switch (emitType)
            {
                case EmiterType.Circle:
                    // Uniform scale from the wider horizontal side. Bounds size (1.2, 2, 0.8)
                    // gives 1.2 on all axes.
                    transform.localScale = transform.localScale * FindScaleForCircle(bounds);
                    break;
                case EmiterType.Cilinder:
                    // Per-axis scale. A local scale of (1,1,1) with bounds size (1.2, 2, 0.8)
                    // becomes (1.2, 2, 0.8).
                    transform.localScale = Vector3.Scale(transform.localScale, bounds.size);
                    break;
            }

            transform.localScale = transform.localScale * multiply;

            if (clampValues)
            {
                transform.localScale = new Vector3(Mathf.Clamp(transform.localScale.x, clampMinSize.x, clampMaxSize.x), Mathf.Clamp(transform.localScale.y, clampMinSize.y, clampMaxSize.y), Mathf.Clamp(transform.localScale.z, clampMinSize.z, clampMaxSize.z));
            }
        }

        float FindScaleForCircle(Bounds bounds)
        {
            return Mathf.Max(bounds.size.x, bounds.size.z);
        }
    }
}
