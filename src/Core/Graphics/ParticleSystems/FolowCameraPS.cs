/*
 * Each LateUpdate, places this object at its parent's position moved `offset` units toward the
 * first listed camera, and optionally turns it along that line. Running in LateUpdate uses the
 * parent's position after this frame's Update movement.
 */
using UnityEngine;
using System;

namespace Core.Graphics.ParticleSystems
{
    public class FolowCameraPS : MonoBehaviour {

        [SerializeField]
        private float offset;
        [SerializeField]
        private Boolean lookAtCamera;

        Transform cachedTransform;
        Transform parent;

        void Awake()
        {
            cachedTransform = transform;
        }

        void Start()
        {
            parent = cachedTransform.parent;
        }

        void LateUpdate()
        {
            Transform cameraTransform = Camera.allCameras[0].transform;

            // Without a parent the object is left where it is.
            if (cachedTransform.parent != null)
            {
                parent = cachedTransform.parent;

                cachedTransform.position = parent.position;

                // With offset 2 and the camera 10 units from the parent, the object ends 8 units
                // from the camera.
                Vector3 direction = Vector3.Normalize(cameraTransform.position - parent.position);

                cachedTransform.position += direction * offset;

                if (lookAtCamera)
                {
                    // Forward points away from the camera, along the line from the camera through
                    // the parent.
                    cachedTransform.forward = -direction;
                }
            }
        }
    }
}
