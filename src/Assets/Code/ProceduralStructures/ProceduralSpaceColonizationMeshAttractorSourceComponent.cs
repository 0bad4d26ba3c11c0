/*
 * Supplies space-colonization attractor points, sampled either on a mesh surface or inside a
 * collider. Depending on the growth constraint mode, it also checks points and segments against
 * that shape and snaps segment ends back onto the mesh. CollectAttractors picks the surface or
 * volume sampler by placement mode. The validation and adjustment methods use the same mesh or
 * collider, taken from the serialized reference or, when that is unset, from a component on the
 * same GameObject. Surface checks find the closest point by testing every triangle of the mesh in
 * world space, and volume checks treat a point as inside when Collider.ClosestPoint returns it
 * unchanged. Sampling draws from UnityEngine.Random, so results vary between calls unless its seed
 * is set.
 */
using System.Collections.Generic;
using EasyButtons;
using global::ProceduralStructures.Core;
using UnityEngine;

namespace Assets.Code.ProceduralStructures
{
    public class ProceduralSpaceColonizationMeshAttractorSourceComponent : MonoBehaviour, IProceduralSpaceColonizationAttractorSource, IProceduralSpaceColonizationConstraintSource, IProceduralSpaceColonizationSegmentAdjustmentSource
    {
        /// <summary>
        /// When false, CollectAttractors adds nothing; point and segment validation and end
        /// adjustment do not read this flag.
        /// </summary>
        [SerializeField] private bool _include = true;
        [SerializeField] private ProceduralSpaceColonizationPlacementMode _placementMode = ProceduralSpaceColonizationPlacementMode.Surface;
        [SerializeField] private ProceduralSpaceColonizationGrowthConstraintMode _growthConstraintMode = ProceduralSpaceColonizationGrowthConstraintMode.None;
        [SerializeField] private MeshFilter _meshFilter;
        [SerializeField] private Collider _volumeCollider;
        /// <summary>
        /// Density for surface sampling, per square world unit.
        /// ProceduralSpaceColonizationPreparation turns it and the scaled mesh area into a sample
        /// count; the volume density below is used the same way with a box volume.
        /// </summary>
        [SerializeField] private float _surfaceDensityPerSquareUnit = 2f;
        [SerializeField] private float _volumeDensityPerCubicUnit = 1f;
        /// <summary>
        /// Largest world distance from the mesh surface at which a point still counts as on it;
        /// values below 0.0001 are raised to 0.0001.
        /// </summary>
        [SerializeField] private float _surfaceConstraintDistance = 0.15f;
        /// <summary>
        /// Number of points checked along a surface segment. At 2 or less only the end point is
        /// tested; at 3 or more, evenly spaced points between start and end are tested too.
        /// </summary>
        [SerializeField] private int _surfaceSegmentSampleCount = 2;
        /// <summary>
        /// Largest allowed jump when snapping a segment end onto the mesh, applied only when the
        /// start is already on the surface; 0 or less turns the limit off.
        /// </summary>
        [SerializeField] private float _surfaceProjectionMaxDistance = 0f;
        /// <summary>
        /// Random tries per volume attractor before that attractor is skipped; treated as at least
        /// 1.
        /// </summary>
        [SerializeField] private int _maxVolumeSampleAttempts = 12;
        /// <summary>
        /// Number of random surface spheres drawn while selected; at least one is drawn.
        /// </summary>
        [SerializeField] private int _debugPreviewCount = 32;

        public ProceduralSpaceColonizationPlacementMode PlacementMode => _placementMode;
        public ProceduralSpaceColonizationGrowthConstraintMode GrowthConstraintMode => _growthConstraintMode;

        /// <summary>
        /// Switches to surface placement. Here the growth constraint defaults to None, while
        /// ConfigureVolume defaults to StayInside. Fields not passed in keep their serialized
        /// values.
        /// </summary>
        public void ConfigureSurface(MeshFilter meshFilter, float surfaceDensityPerSquareUnit, ProceduralSpaceColonizationGrowthConstraintMode growthConstraintMode = ProceduralSpaceColonizationGrowthConstraintMode.None)
        {
            _placementMode = ProceduralSpaceColonizationPlacementMode.Surface;
            _growthConstraintMode = growthConstraintMode;
            _meshFilter = meshFilter;
            _surfaceDensityPerSquareUnit = surfaceDensityPerSquareUnit;
        }

        public void ConfigureVolume(Collider volumeCollider, float volumeDensityPerCubicUnit, ProceduralSpaceColonizationGrowthConstraintMode growthConstraintMode = ProceduralSpaceColonizationGrowthConstraintMode.StayInside)
        {
            _placementMode = ProceduralSpaceColonizationPlacementMode.Volume;
            _growthConstraintMode = growthConstraintMode;
            _volumeCollider = volumeCollider;
            _volumeDensityPerCubicUnit = volumeDensityPerCubicUnit;
        }

        /// <summary>
        /// Appends to the caller's list without clearing it. Any placement mode other than Surface
        /// is sampled as a volume.
        /// </summary>
        public void CollectAttractors(List<ProceduralSpaceColonizationAttractorPoint> attractors)
        {
            if (!_include || attractors == null)
            {
                return;
            }

            if (_placementMode == ProceduralSpaceColonizationPlacementMode.Surface)
            {
                CollectSurfaceAttractors(attractors);
            }
            else
            {
                CollectVolumeAttractors(attractors);
            }
        }

        /// <summary>
        /// With no constraint, every point passes. Volume mode requires the point to be inside the
        /// collider; every other placement mode tests distance to the mesh surface. A missing mesh
        /// or collider fails the check.
        /// </summary>
        public bool TryValidatePoint(Vector3 point)
        {
            if (_growthConstraintMode == ProceduralSpaceColonizationGrowthConstraintMode.None)
            {
                return true;
            }

            if (_placementMode == ProceduralSpaceColonizationPlacementMode.Volume)
            {
                var volumeCollider = _volumeCollider != null ? _volumeCollider : GetComponent<Collider>();
                return volumeCollider != null && IsPointInsideCollider(volumeCollider, point);
            }

            var meshFilter = _meshFilter != null ? _meshFilter : GetComponent<MeshFilter>();
            return meshFilter != null && meshFilter.sharedMesh != null
                && IsPointNearMeshSurface(meshFilter.sharedMesh, meshFilter.transform, point, _surfaceConstraintDistance);
        }

        /// <summary>
        /// Unlike TryValidatePoint, here placement modes other than Surface and Volume accept any
        /// segment.
        /// </summary>
        public bool TryValidateSegment(Vector3 start, Vector3 end)
        {
            if (_growthConstraintMode == ProceduralSpaceColonizationGrowthConstraintMode.None)
            {
                return true;
            }

            if (_placementMode == ProceduralSpaceColonizationPlacementMode.Surface)
            {
                return TryValidateSurfaceSegment(start, end);
            }

            if (_placementMode != ProceduralSpaceColonizationPlacementMode.Volume)
            {
                return true;
            }

            var volumeCollider = _volumeCollider != null ? _volumeCollider : GetComponent<Collider>();
            if (volumeCollider == null)
            {
                return false;
            }

            // Twelve evenly spaced samples at t = 0, 1/11, ..., 1, so both ends are included. The
            // evaluation helper chosen by the constraint mode decides from their inside and
            // outside flags.
            var samples = SampleSegmentContainment(volumeCollider, start, end, 12);
            switch (_growthConstraintMode)
            {
                case ProceduralSpaceColonizationGrowthConstraintMode.StayInside:
                    return ProceduralSpaceColonizationConstraintEvaluation.ValidateStayInside(samples);
                case ProceduralSpaceColonizationGrowthConstraintMode.EnterAndExitAllowed:
                    return ProceduralSpaceColonizationConstraintEvaluation.ValidateEnterAndExitAllowed(samples);
                case ProceduralSpaceColonizationGrowthConstraintMode.PreferInside:
                    return ProceduralSpaceColonizationConstraintEvaluation.ValidatePreferInside(samples);
                // Any constraint mode without a case here accepts the segment.
                default:
                    return true;
            }
        }

        /// <summary>
        /// Acts only for surface placement with a constraint set. On false, adjustedEnd holds the
        /// original requestedEnd, because it is assigned before requestedEnd is rewritten below.
        /// </summary>
        public bool TryAdjustSegmentEnd(Vector3 start, Vector3 requestedEnd, out Vector3 adjustedEnd)
        {
            adjustedEnd = requestedEnd;
            if (_growthConstraintMode == ProceduralSpaceColonizationGrowthConstraintMode.None
                || _placementMode != ProceduralSpaceColonizationPlacementMode.Surface)
            {
                return false;
            }

            var meshFilter = _meshFilter != null ? _meshFilter : GetComponent<MeshFilter>();
            if (meshFilter == null || meshFilter.sharedMesh == null)
            {
                return false;
            }

            // Whether start counts as on the surface decides both the tangent redirection and the
            // projection limit below.
            var startOnSurface = IsPointNearMeshSurface(meshFilter.sharedMesh, meshFilter.transform, start, _surfaceConstraintDistance);
            if (!TryGetClosestPointAndNormalOnMeshSurface(meshFilter.sharedMesh, meshFilter.transform, start, out var startPointOnSurface, out var surfaceNormal))
            {
                return false;
            }

            var moveDelta = requestedEnd - start;
            var moveLength = moveDelta.magnitude;
            // Removes the part of the move that runs along the normal of the triangle nearest to
            // start, then restores the original length. Example: normal (0,1,0) and move (1,1,0),
            // length about 1.414, leave tangent (1,0,0), so the end becomes start + (1.414,0,0). A
            // move almost exactly along the normal keeps its original direction.
            if (startOnSurface && moveLength > 0.0001f && surfaceNormal.sqrMagnitude > 0.0001f)
            {
                var tangentMove = moveDelta - surfaceNormal.normalized * Vector3.Dot(moveDelta, surfaceNormal.normalized);
                if (tangentMove.sqrMagnitude > 0.000001f)
                {
                    requestedEnd = start + tangentMove.normalized * moveLength;
                }
            }

            // The possibly redirected end is then pulled to the nearest point on any triangle; on
            // a curved mesh this may lie off the tangent line.
            if (!TryGetClosestPointOnMeshSurface(meshFilter.sharedMesh, meshFilter.transform, requestedEnd, out var projectedEnd))
            {
                return false;
            }

            var projectionDistance = Vector3.Distance(requestedEnd, projectedEnd);
            // When start is off the surface, the snap distance is not limited.
            if (startOnSurface && _surfaceProjectionMaxDistance > 0f && projectionDistance > _surfaceProjectionMaxDistance)
            {
                return false;
            }

            adjustedEnd = projectedEnd;
            return true;
        }

        /// <summary>
        /// Inspector buttons from EasyButtons that store this GameObject's own component as the
        /// explicit reference.
        /// </summary>
        [Button]
        private void UseOwnMeshFilter()
        {
            _meshFilter = GetComponent<MeshFilter>();
        }

        [Button]
        private void UseOwnCollider()
        {
            _volumeCollider = GetComponent<Collider>();
        }

        private void CollectSurfaceAttractors(List<ProceduralSpaceColonizationAttractorPoint> attractors)
        {
            var meshFilter = _meshFilter != null ? _meshFilter : GetComponent<MeshFilter>();
            if (meshFilter == null || meshFilter.sharedMesh == null)
            {
                return;
            }

            var mesh = meshFilter.sharedMesh;
            // Area comes from local vertices scaled by lossyScale, so the object's rotation and
            // position do not change it.
            var surfaceArea = CalculateSurfaceArea(mesh, meshFilter.transform.lossyScale);
            var sampleCount = ProceduralSpaceColonizationPreparation.CalculateSurfaceSampleCount(surfaceArea, _surfaceDensityPerSquareUnit);
            if (sampleCount <= 0)
            {
                return;
            }

            for (var i = 0; i < sampleCount; i++)
            {
                // Each attractor is a random point on a random triangle of the same mesh.
                attractors.Add(new ProceduralSpaceColonizationAttractorPoint
                {
                    Position = SamplePointOnMeshSurface(mesh, meshFilter.transform)
                });
            }
        }

        private void CollectVolumeAttractors(List<ProceduralSpaceColonizationAttractorPoint> attractors)
        {
            var volumeCollider = _volumeCollider != null ? _volumeCollider : GetComponent<Collider>();
            if (volumeCollider == null)
            {
                return;
            }

            // Collider bounds are a world-space axis-aligned box, so the count follows the box
            // volume rather than the shape's own; a rotated or thin shape gets a larger box than
            // its volume.
            var bounds = volumeCollider.bounds;
            var boundsVolume = bounds.size.x * bounds.size.y * bounds.size.z;
            var sampleCount = ProceduralSpaceColonizationPreparation.CalculateVolumeSampleCount(boundsVolume, _volumeDensityPerCubicUnit);
            if (sampleCount <= 0)
            {
                return;
            }

            // A failed rejection sample is dropped, not retried, so fewer than sampleCount
            // attractors can be added.
            for (var i = 0; i < sampleCount; i++)
            {
                if (TrySamplePointInsideCollider(volumeCollider, out var point))
                {
                    attractors.Add(new ProceduralSpaceColonizationAttractorPoint
                    {
                        Position = point
                    });
                }
            }
        }

        /// <summary>
        /// Rejection sampling inside the bounds box. Example: a sphere fills about 52% of its box,
        /// so all 12 default tries miss with probability about 0.476^12, roughly 0.0001.
        /// </summary>
        private bool TrySamplePointInsideCollider(Collider collider, out Vector3 point)
        {
            var bounds = collider.bounds;
            var attempts = Mathf.Max(1, _maxVolumeSampleAttempts);
            for (var attempt = 0; attempt < attempts; attempt++)
            {
                var candidate = new Vector3(
                    Random.Range(bounds.min.x, bounds.max.x),
                    Random.Range(bounds.min.y, bounds.max.y),
                    Random.Range(bounds.min.z, bounds.max.z));

                if (IsPointInsideCollider(collider, candidate))
                {
                    point = candidate;
                    return true;
                }
            }

            point = default;
            return false;
        }

        /// <summary>
        /// The end is tested first; the loop then checks t = 1/(n-1) up to 1, so the start point
        /// itself is never tested here.
        /// </summary>
        private bool TryValidateSurfaceSegment(Vector3 start, Vector3 end)
        {
            var meshFilter = _meshFilter != null ? _meshFilter : GetComponent<MeshFilter>();
            if (meshFilter == null || meshFilter.sharedMesh == null)
            {
                return false;
            }

            if (!IsPointNearMeshSurface(meshFilter.sharedMesh, meshFilter.transform, end, _surfaceConstraintDistance))
            {
                return false;
            }

            // With the default of 2, only the end check above applies.
            var sampleCount = Mathf.Max(2, _surfaceSegmentSampleCount);
            if (sampleCount <= 2)
            {
                return true;
            }

            for (var i = 1; i < sampleCount; i++)
            {
                // Example: n = 4 gives t = 1/3, 2/3 and 1.
                var t = (float)i / (sampleCount - 1);
                var sample = Vector3.Lerp(start, end, t);
                if (!IsPointNearMeshSurface(meshFilter.sharedMesh, meshFilter.transform, sample, _surfaceConstraintDistance))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Collider.ClosestPoint returns the point itself when it lies inside the collider, so a
        /// squared gap up to 0.000001 (a distance of 0.001) counts as inside.
        /// </summary>
        private static bool IsPointInsideCollider(Collider collider, Vector3 point)
        {
            return (collider.ClosestPoint(point) - point).sqrMagnitude <= 0.000001f;
        }

        private static bool IsPointNearMeshSurface(Mesh mesh, Transform meshTransform, Vector3 point, float maxDistance)
        {
            if (!TryGetClosestPointOnMeshSurface(mesh, meshTransform, point, out var closestPoint))
            {
                return false;
            }

            // Example: the default 0.15 compares the squared gap against 0.0225; a tolerance of 0
            // or less becomes 0.0001.
            var effectiveMaxDistance = Mathf.Max(0.0001f, maxDistance);
            return (closestPoint - point).sqrMagnitude <= effectiveMaxDistance * effectiveMaxDistance;
        }

        private static bool TryGetClosestPointOnMeshSurface(Mesh mesh, Transform meshTransform, Vector3 point, out Vector3 closestPoint)
        {
            return TryGetClosestPointAndNormalOnMeshSurface(mesh, meshTransform, point, out closestPoint, out _);
        }

        /// <summary>
        /// Brute-force search over every triangle that transforms each vertex to world space on
        /// every call, so the cost of each point check grows with triangle count. The normal is the
        /// winning triangle's face normal, following its winding order, and stays Vector3.up when
        /// nothing is found.
        /// </summary>
        private static bool TryGetClosestPointAndNormalOnMeshSurface(Mesh mesh, Transform meshTransform, Vector3 point, out Vector3 closestPoint, out Vector3 surfaceNormal)
        {
            closestPoint = default;
            surfaceNormal = Vector3.up;
            if (mesh == null || meshTransform == null)
            {
                return false;
            }

            var triangles = mesh.triangles;
            var vertices = mesh.vertices;
            if (triangles == null || triangles.Length < 3 || vertices == null || vertices.Length == 0)
            {
                return false;
            }

            var bestDistanceSqr = float.PositiveInfinity;
            for (var i = 0; i < triangles.Length; i += 3)
            {
                var a = meshTransform.TransformPoint(vertices[triangles[i]]);
                var b = meshTransform.TransformPoint(vertices[triangles[i + 1]]);
                var c = meshTransform.TransformPoint(vertices[triangles[i + 2]]);

                var candidate = ClosestPointOnTriangle(point, a, b, c);
                var distanceSqr = (candidate - point).sqrMagnitude;
                if (distanceSqr < bestDistanceSqr)
                {
                    bestDistanceSqr = distanceSqr;
                    closestPoint = candidate;
                    surfaceNormal = Vector3.Cross(b - a, c - a).normalized;
                }
            }

            // Stays infinite, and so returns false, only when no triangle yields a finite
            // distance.
            return !float.IsInfinity(bestDistanceSqr);
        }

        /// <summary>
        /// Tests in turn the regions nearest vertex a, vertex b, edge ab, vertex c, edge ac and
        /// edge bc, using dot products of the edges with the offsets to the point. If none matches,
        /// the point projects inside the triangle and barycentric weights built from the region
        /// values give the result.
        /// </summary>
        private static Vector3 ClosestPointOnTriangle(Vector3 point, Vector3 a, Vector3 b, Vector3 c)
        {
            var ab = b - a;
            var ac = c - a;
            var ap = point - a;

            var d1 = Vector3.Dot(ab, ap);
            var d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0f && d2 <= 0f)
            {
                return a;
            }

            var bp = point - b;
            var d3 = Vector3.Dot(ab, bp);
            var d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0f && d4 <= d3)
            {
                return b;
            }

            var vc = d1 * d4 - d3 * d2;
            if (vc <= 0f && d1 >= 0f && d3 <= 0f)
            {
                var v = d1 / (d1 - d3);
                return a + ab * v;
            }

            var cp = point - c;
            var d5 = Vector3.Dot(ab, cp);
            var d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0f && d5 <= d6)
            {
                return c;
            }

            var vb = d5 * d2 - d1 * d6;
            if (vb <= 0f && d2 >= 0f && d6 <= 0f)
            {
                var w = d2 / (d2 - d6);
                return a + ac * w;
            }

            var va = d3 * d6 - d5 * d4;
            if (va <= 0f && d4 - d3 >= 0f && d5 - d6 >= 0f)
            {
                var w = (d4 - d3) / ((d4 - d3) + (d5 - d6));
                return b + (c - b) * w;
            }

            // Interior example: a=(0,0,0), b=(1,0,0), c=(0,1,0) and point (0.25,0.25,1) give
            // va=0.5, vb=0.25 and vc=0.25, so denom=1 and the result is (0.25,0.25,0).
            var denom = 1f / (va + vb + vc);
            var v2 = vb * denom;
            var w2 = vc * denom;
            return a + ab * v2 + ac * w2;
        }

        /// <summary>
        /// The sample count is raised to at least 2, so start and end are always both included.
        /// </summary>
        private static ProceduralSpaceColonizationSegmentSample[] SampleSegmentContainment(Collider collider, Vector3 start, Vector3 end, int sampleCount)
        {
            var count = Mathf.Max(2, sampleCount);
            var samples = new ProceduralSpaceColonizationSegmentSample[count];
            for (var i = 0; i < count; i++)
            {
                var t = count == 1 ? 0f : (float)i / (count - 1);
                var point = Vector3.Lerp(start, end, t);
                samples[i] = new ProceduralSpaceColonizationSegmentSample
                {
                    Containment = IsPointInsideCollider(collider, point)
                        ? ProceduralSpaceColonizationPointContainment.Inside
                        : ProceduralSpaceColonizationPointContainment.Outside
                };
            }
            return samples;
        }

        /// <summary>
        /// Sums half the cross-product length of each triangle after scaling its local vertices by
        /// lossyScale.
        /// </summary>
        private static float CalculateSurfaceArea(Mesh mesh, Vector3 lossyScale)
        {
            var triangles = mesh.triangles;
            var vertices = mesh.vertices;
            var area = 0f;

            for (var i = 0; i < triangles.Length; i += 3)
            {
                var a = Vector3.Scale(vertices[triangles[i]], lossyScale);
                var b = Vector3.Scale(vertices[triangles[i + 1]], lossyScale);
                var c = Vector3.Scale(vertices[triangles[i + 2]], lossyScale);
                area += Vector3.Cross(b - a, c - a).magnitude * 0.5f;
            }

            return area;
        }

        /// <summary>
        /// Picks a triangle with equal chance whatever its size, then a uniform point within it
        /// using the square-root barycentric mapping. Example: r1 = 0.25 and r2 = 0.5 give weights
        /// (0.5, 0.25, 0.25); the weights always sum to 1.
        /// </summary>
        private static Vector3 SamplePointOnMeshSurface(Mesh mesh, Transform meshTransform)
        {
            var triangles = mesh.triangles;
            var vertices = mesh.vertices;
            var triangleIndex = Random.Range(0, triangles.Length / 3) * 3;
            var a = vertices[triangles[triangleIndex]];
            var b = vertices[triangles[triangleIndex + 1]];
            var c = vertices[triangles[triangleIndex + 2]];

            var r1 = Random.value;
            var r2 = Random.value;
            var sqrtR1 = Mathf.Sqrt(r1);
            var barycentric = new Vector3(1f - sqrtR1, sqrtR1 * (1f - r2), sqrtR1 * r2);
            var localPoint = a * barycentric.x + b * barycentric.y + c * barycentric.z;
            return meshTransform.TransformPoint(localPoint);
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = _placementMode == ProceduralSpaceColonizationPlacementMode.Surface
                ? new Color(0.2f, 0.7f, 1f, 0.7f)
                : new Color(1f, 0.55f, 0.15f, 0.35f);

            if (_placementMode == ProceduralSpaceColonizationPlacementMode.Volume)
            {
                var volumeCollider = _volumeCollider != null ? _volumeCollider : GetComponent<Collider>();
                if (volumeCollider != null)
                {
                    // Identity matrix, because collider bounds are already in world space.
                    Gizmos.matrix = Matrix4x4.identity;
                    Gizmos.DrawWireCube(volumeCollider.bounds.center, volumeCollider.bounds.size);
                }
                return;
            }

            var meshFilter = _meshFilter != null ? _meshFilter : GetComponent<MeshFilter>();
            if (meshFilter == null || meshFilter.sharedMesh == null)
            {
                return;
            }

            // New random points are drawn on each repaint, and each draw advances the shared
            // UnityEngine.Random state.
            for (var i = 0; i < Mathf.Max(1, _debugPreviewCount); i++)
            {
                Gizmos.DrawSphere(SamplePointOnMeshSurface(meshFilter.sharedMesh, meshFilter.transform), 0.04f);
            }
        }
    }
}
