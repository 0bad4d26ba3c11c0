/*
 * Samples a strange attractor into an ordered list of points and turns each point into a
 * CustomParticleData with a finite-difference velocity and an algorithm-chosen UV. It caches that
 * list and uploads it to a structured GraphicsBuffer bound to the VFX Graph as "SourceParticles".
 * Calculate is the single entry point, run from OnEnable, OnValidate, the inspector button, the
 * provider's OnValuesChanged event and, lazily, TryGetPointPath. When CalculateOnlyOnce is set,
 * the _isCalculated flag makes every call after the first completed one return early. The cached
 * list also feeds position queries and point-path construction for procedural structures.
 */
using System.Collections.Generic;
using Assets.Code.ProceduralStructures;
using Assets.TheDemo.Scripts.StrangeAttractors;
using EasyButtons;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.VFX;

namespace Assets.Code.StrangeAttractors.ComputeAttractors
{
    public class StrangeAttractorProvider : MonoBehaviour, IProceduralPointPathProvider
    {
        [SerializeField, Tooltip("VFX Graph that will use the attractor data")]
        private VisualEffect _vfx;
        /// <summary>
        /// Number of points requested from the attractor; also the element count of the
        /// GraphicsBuffer and the divisor for the iteration-index gradient.
        /// </summary>
        [SerializeField] private int _numParticles = 5000000;
        /// <summary>
        /// Passed to the attractor call together with the particle count.
        /// </summary>
        [SerializeField] private int _skipInitialParticles = 10000;

        [SerializeField] public ColorAlgorithmSettings colorSettings = new ColorAlgorithmSettings();

        private GraphicsBuffer _particleBuffer;
        private List<CustomParticleData> _cachedParticles = new List<CustomParticleData>();
        [SerializeField] private StrangeAttractorPointCloudProviderBase AttractorProvider;
        public AttractorColorAlgorithm ColorAlgorithm;

        //events
        [Header("Events")]
        public UnityEvent OnParticleDataCalculated;


        private bool _refreshRequested;
        public bool CalculateOnlyOnce = true;
        private bool _isCalculated;

        void Start()
        {
            // The listener is added here and removed in OnDestroy, so provider changes request a
            // recalculation while this component lives; with CalculateOnlyOnce set, those requests
            // return early after the first result.
            AttractorProvider.OnValuesChanged.AddListener(Calculate);
        }

        void OnEnable()
        {
            Calculate();
        }

        void OnValidate()
        {
            Debug.Log("OnValidate called");
            // Inspector edits recalculate immediately, subject to the same once-only guard.
            Calculate();
        }

        /// <summary>
        /// Runs Calculate only while _refreshRequested is set, and clears the flag afterwards so
        /// one request gives one calculation.
        /// </summary>
        private void Refresh()
        {
            if (_refreshRequested)
            {
                Calculate();
                _refreshRequested = false;
            }
        }

        [Button()]
        private void Calculate()
        {
            // Nothing to calculate until a provider is assigned in the inspector.
            if (AttractorProvider == null)
            {
                return;
            }

            // After one completed calculation, later calls are ignored while this is true;
            // unticking it in the inspector fires OnValidate, whose Calculate call then runs
            // again.
            if (CalculateOnlyOnce)
            {
                if (_isCalculated)
                {
                    return;
                }
            }

            Debug.Log("Calculate");
            List<Vector4> positions = new List<Vector4>();
            // The loop below treats positions as an ordered trajectory: each velocity is the
            // difference from the previous entry, so the order of the filled list matters.
            AttractorProvider.GetAttractor().StrangeAttractors(_numParticles, positions, true, _skipInitialParticles);

            List<CustomParticleData> data = new List<CustomParticleData>();
            CustomParticleData? previousParticle = null;

            for (int i = 0; i < positions.Count; i++)
            {
                Vector4 pos = positions[i];
                // The first point has no predecessor and gets a unit forward velocity; e.g. points
                // (0,0,0) then (1,2,0) give velocities (0,0,1) and (1,2,0).
                Vector3 velocity = Vector3.forward;
                if (i > 0)
                {
                    // Subtracting two Vector4s and assigning the result to a Vector3 drops the w
                    // component.
                    velocity = pos - positions[i - 1];
                }

                var particleData = new CustomParticleData
                {
                    Position = new Vector3(pos.x, pos.y, pos.z),
                    Velocity = new Vector3(velocity.x, velocity.y, velocity.z),
                    UV = CalculateUV(pos, velocity, i, previousParticle)
                };

                data.Add(particleData);
                // Kept so the curvature algorithm can compare this particle's velocity with the
                // next one's.
                previousParticle = particleData;
            }

            // Store cached copy
            _cachedParticles = new List<CustomParticleData>(data);

            if (_vfx != null)
            {
                _vfx.SetGraphicsBuffer("SourceParticles", _particleBuffer);
                _particleBuffer?.Release();

                // A new buffer is created on every calculation, sized from _numParticles with the
                // 32-byte stride from GetSize; the previous one has just been released.
                _particleBuffer = new GraphicsBuffer(
                    GraphicsBuffer.Target.Structured,
                    _numParticles,
                    CustomParticleData.GetSize()
                );

                _particleBuffer.SetData(data);
                // Binding again after creation points the VFX Graph at the new buffer.
                _vfx.SetGraphicsBuffer("SourceParticles", _particleBuffer);
            }
            
            
            // Listeners run after the cache and buffer are updated, so they can read
            // GetParticleData straight away.
            OnParticleDataCalculated?.Invoke();
            _isCalculated = true;
        }

        /// <summary>
        /// Returns a copy so callers can change the list without touching the cache.
        /// </summary>
        public List<CustomParticleData> GetParticleData()
        {
            return new List<CustomParticleData>(_cachedParticles);
        }

        public List<Vector3> GetParticlePositions()
        {
            List<Vector3> p = new List<Vector3>();
            foreach (CustomParticleData data in _cachedParticles)
            {
                p.Add(data.Position);
            }

            return p;
        }

        public bool TryGetPointPath(out ProceduralPointPath path)
        {
            // Computes on first use; if no provider is assigned or the once-only guard stops the
            // call, the cache stays empty and the method returns false.
            if (_cachedParticles == null || _cachedParticles.Count == 0)
            {
                Calculate();
            }

            if (_cachedParticles == null || _cachedParticles.Count == 0)
            {
                path = null;
                return false;
            }

            // The particle positions become an ordered point path with a fixed radius of 0.025.
            path = ProceduralStructureAdapters.FromOrderedPoints(
                GetParticlePositions(),
                radius: 0.025f);
            return true;
        }

        /// <summary>
        /// Gradient modes put a scalar in x and leave y at 0, while texture modes fill both axes;
        /// with clamping on, both end in 0..1.
        /// </summary>
        private Vector2 CalculateUV(Vector4 p, Vector3 v, int particleIndex, CustomParticleData? previousParticle)
        {
            Vector3 pos = new Vector3(p.x, p.y, p.z);
            Vector2 uv = Vector2.zero;

            switch (ColorAlgorithm)
            {
                // Gradient-based algorithms
                case AttractorColorAlgorithm.Gradient_Velocity:
                    float velocityMag = v.magnitude;
                    uv = new Vector2(velocityMag * colorSettings.velocityScale, 0);
                    break;

                case AttractorColorAlgorithm.Gradient_DistanceFromOrigin:
                    float distance = pos.magnitude;
                    uv = new Vector2(distance * colorSettings.distanceScale, 0);
                    break;

                case AttractorColorAlgorithm.Gradient_IterationIndex:
                    // Position in the sequence as a fraction; e.g. index 2,500,000 of 5,000,000
                    // gives 0.5.
                    float normalizedIndex = (float)particleIndex / _numParticles;
                    uv = new Vector2(normalizedIndex, 0);
                    break;

                case AttractorColorAlgorithm.Gradient_Curvature:
                    float curvature = 0.0f;
                    if (previousParticle.HasValue)
                    {
                        Vector3 prevVelocity = previousParticle.Value.Velocity;
                        if (prevVelocity.magnitude > 0.001f && v.magnitude > 0.001f)
                        {
                            // Angle in radians between successive velocity directions, 0 for
                            // straight motion up to π for a reversal; e.g. perpendicular steps
                            // give about 1.571, which clamping cuts to 1. Clamping the dot product
                            // keeps Acos from returning NaN when rounding pushes it past ±1, and
                            // velocities of length 0.001 or less leave curvature at 0.
                            curvature = Mathf.Acos(Mathf.Clamp(Vector3.Dot(prevVelocity.normalized, v.normalized), -1f, 1f)) * colorSettings.curvatureScale;
                        }
                    }
                    uv = new Vector2(curvature, 0);
                    break;

                case AttractorColorAlgorithm.Gradient_OrbitalEnergy:
                    float kineticEnergy = 0.5f * v.sqrMagnitude;
                    // The 0.1 offset keeps this finite at the origin, where it peaks at 10; e.g.
                    // speed 1 at the origin gives 0.5 + 10 = 10.5 before scaling.
                    float potentialEnergy = 1f / (pos.magnitude + 0.1f);
                    float totalEnergy = (kineticEnergy + potentialEnergy) * colorSettings.energyScale;
                    uv = new Vector2(totalEnergy, 0);
                    break;

                // Texture-based algorithms
                case AttractorColorAlgorithm.Texture_VelocityXY:
                    // Signed components are centred on 0.5; with scale 0.5, v.x = 0.4 maps to 0.7
                    // and v.x = -1 maps to 0.
                    uv = new Vector2(v.x * colorSettings.velocityTextureScale + 0.5f, 
                                   v.y * colorSettings.velocityTextureScale + 0.5f);
                    break;

                case AttractorColorAlgorithm.Texture_VelocityXZ:
                    uv = new Vector2(v.x * colorSettings.velocityTextureScale + 0.5f, 
                                   v.z * colorSettings.velocityTextureScale + 0.5f);
                    break;

                case AttractorColorAlgorithm.Texture_PhaseSpaceMapping:
                    uv = new Vector2(pos.x * colorSettings.phaseSpacePositionScale + 0.5f, 
                                   v.x * colorSettings.phaseSpaceVelocityScale + 0.5f);
                    break;

                case AttractorColorAlgorithm.Texture_CylindericalCoordinates:
                    float r = Mathf.Sqrt(pos.x * pos.x + pos.z * pos.z);
                    float theta = Mathf.Atan2(pos.z, pos.x);
                    // Atan2 returns -π..π, so adding π and dividing by 2π gives 0..1; e.g. a point
                    // on +z has θ = π/2 and v = 0.75.
                    uv = new Vector2(r * colorSettings.cylindricalRadiusScale, (theta + Mathf.PI) / (2 * Mathf.PI));
                    break;

                default:
                    // Any algorithm value not listed above yields (0,0).
                    uv = Vector2.zero;
                    break;
            }

            // Clamp UV to 0-1 range if enabled
            if (colorSettings.clampUVToZeroOne)
            {
                uv.x = Mathf.Clamp01(uv.x);
                uv.y = Mathf.Clamp01(uv.y);
            }

            return uv;
        }

        void OnDestroy()
        {
            _particleBuffer?.Release();
            // Releases the GPU buffer and removes the listener added in Start.
            AttractorProvider.OnValuesChanged.RemoveListener(Calculate);
        }
    }
}
