/*
 * Supplies exactly one growth root for space colonization: the position of the chosen transform
 * (or this object's own), a starting direction and a starting segment length. Configure sets all
 * three at once, and the gizmo shows the root and its first segment.
 */
using System.Collections.Generic;
using EasyButtons;
using UnityEngine;

namespace Assets.Code.ProceduralStructures
{
    public class ProceduralSpaceColonizationRootSourceComponent : MonoBehaviour, IProceduralSpaceColonizationRootSource
    {
        [SerializeField] private Transform _rootTransform;
        /// <summary>
        /// Stored as given. CollectRoots passes it on without normalizing, while the gizmo
        /// normalizes it.
        /// </summary>
        [SerializeField] private Vector3 _initialDirection = Vector3.up;
        [SerializeField] private float _initialSegmentLength = 0.5f;

        public void Configure(Transform rootTransform, Vector3 initialDirection, float initialSegmentLength)
        {
            _rootTransform = rootTransform;
            _initialDirection = initialDirection;
            _initialSegmentLength = initialSegmentLength;
        }

        public void CollectRoots(List<ProceduralSpaceColonizationRoot> roots)
        {
            if (roots == null)
            {
                return;
            }

            // The position is read at collection time, so moving the transform later does not
            // change roots already added.
            var rootTransform = _rootTransform != null ? _rootTransform : transform;
            // Negative segment lengths are clamped to 0.
            roots.Add(new ProceduralSpaceColonizationRoot
            {
                Position = rootTransform.position,
                InitialDirection = _initialDirection,
                InitialSegmentLength = Mathf.Max(0f, _initialSegmentLength)
            });
        }

        [Button]
        private void SnapDirectionToUp()
        {
            _initialDirection = Vector3.up;
        }

        private void OnDrawGizmosSelected()
        {
            var rootTransform = _rootTransform != null ? _rootTransform : transform;
            Gizmos.color = Color.green;
            Gizmos.DrawSphere(rootTransform.position, 0.08f);

            // Skips the line when the direction is near zero, where normalizing gives no usable
            // direction, or when the length is not positive.
            if (_initialDirection.sqrMagnitude <= 0.0001f || _initialSegmentLength <= 0f)
            {
                return;
            }

            var normalizedDirection = _initialDirection.normalized;
            Gizmos.DrawLine(rootTransform.position, rootTransform.position + normalizedDirection * _initialSegmentLength);
        }
    }
}
