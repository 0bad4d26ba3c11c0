/*
 * Finds a branch graph and regenerates this object's MeshFilter mesh from it with
 * ProceduralBranchMeshGenerator. The graph comes from a graph assigned in code first, then a
 * provider component, then the assigned asset. The growth cutoff comes from a fixed step, a
 * normalized slider mapped onto the graph's step range, or a per-frame animation. OnValidate only
 * raises a flag, and Update does the rebuild on the next frame.
 */
using EasyButtons;
using UnityEngine;

namespace Assets.Code.ProceduralStructures
{
    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshRenderer))]
    public class ProceduralBranchMeshGeneratorComponent : MonoBehaviour
    {
        /// <summary>
        /// Typed as MonoBehaviour so it can be assigned in the inspector; it is used only when it
        /// implements IProceduralBranchGraphProvider.
        /// </summary>
        [SerializeField]
        private MonoBehaviour _graphSource;

        [SerializeField]
        private ProceduralStructureAsset _asset;

        /// <summary>
        /// float.MaxValue shows the whole graph; -1 shows nothing.
        /// </summary>
        [SerializeField]
        private float _maxGrowthStep = float.MaxValue;

        [SerializeField, Range(0f, 1f)]
        private float _normalizedGrowth = 1f;

        [SerializeField]
        private bool _useNormalizedGrowth;

        [SerializeField]
        private bool _animateGrowth;

        [SerializeField]
        private float _sproutThickness = 0.001f;

        [SerializeField, Range(0f, 1f)]
        private float _localThicknessWeight = 0.2f;

        [SerializeField]
        private float _downstreamThicknessExponent = 2.5f;

        [SerializeField]
        private float _globalThicknessExponent = 1.75f;

        /// <summary>
        /// Not serialized, so only Configure changes it from 10.
        /// </summary>
        private int _radialSegments = 10;

        [SerializeField]
        private float _stepsPerSecond = 20f;

        private ProceduralBranchGraph _runtimeGraph;
        private ProceduralBranchMeshGenerator _meshGenerator;
        /// <summary>
        /// Grows by stepsPerSecond each second while animating. Starting at -1 means the animation
        /// begins with nothing visible.
        /// </summary>
        private float _animatedStep;
        private bool _refreshQueued;

        public void SetBranchGraph(ProceduralBranchGraph graph)
        {
            _runtimeGraph = graph;
        }

        public void SetGraphSource(MonoBehaviour graphSource)
        {
            _graphSource = graphSource;
        }

        /// <summary>
        /// Clamps weights and exponents to the ranges the generator expects. When animation is on,
        /// both the animated step and the current cutoff restart at -1, so growth replays from
        /// empty.
        /// </summary>
        public void Configure(
            float maxGrowthStep,
            bool useNormalizedGrowth,
            float normalizedGrowth,
            float sproutThickness,
            float localThicknessWeight,
            float downstreamThicknessExponent,
            float globalThicknessExponent,
            int radialSegments,
            bool animateGrowth,
            float stepsPerSecond)
        {
            _maxGrowthStep = maxGrowthStep;
            _useNormalizedGrowth = useNormalizedGrowth;
            _normalizedGrowth = Mathf.Clamp01(normalizedGrowth);
            _sproutThickness = sproutThickness;
            _localThicknessWeight = Mathf.Clamp01(localThicknessWeight);
            _downstreamThicknessExponent = Mathf.Max(0.01f, downstreamThicknessExponent);
            _globalThicknessExponent = Mathf.Max(0.01f, globalThicknessExponent);
            _radialSegments = radialSegments;
            _animateGrowth = animateGrowth;
            _stepsPerSecond = stepsPerSecond;
            _animatedStep = animateGrowth ? -1f : maxGrowthStep;

            if (animateGrowth)
            {
                _maxGrowthStep = -1f;
            }
        }

        /// <summary>
        /// Switches to normalized mode but does not rebuild; the change shows on the next
        /// GenerateMesh call.
        /// </summary>
        public void SetNormalizedGrowth(float normalizedGrowth)
        {
            _useNormalizedGrowth = true;
            _normalizedGrowth = Mathf.Clamp01(normalizedGrowth);
        }

        /// <summary>
        /// The EasyButtons attribute exposes this as an inspector button.
        /// </summary>
        [Button]
        public void GenerateMesh()
        {
            if (!TryGetGraph(out ProceduralBranchGraph graph))
            {
                return;
            }

            MeshFilter meshFilter = GetComponent<MeshFilter>();

            // An existing shared mesh is reused, and the generator clears it before filling it.
            if (meshFilter.sharedMesh == null)
            {
                meshFilter.sharedMesh = new Mesh();
            }

            if (_meshGenerator == null)
            {
                _meshGenerator = new ProceduralBranchMeshGenerator();
            }

            // Бэйк данных топологии
            ProceduralStructureBaker.BakeBranchGraph(graph);

            _meshGenerator.Generate(
                meshFilter.sharedMesh,
                graph,
                ResolveGrowthStep(graph),
                _radialSegments,
                _sproutThickness,
                _localThicknessWeight,
                _downstreamThicknessExponent,
                _globalThicknessExponent);
        }

        private void Update()
        {
            // A refresh queued by OnValidate is done here, outside that callback.
            if (_refreshQueued)
            {
                _refreshQueued = false;
                GenerateMesh();
            }

            if (!_animateGrowth || !TryGetGraph(out ProceduralBranchGraph graph))
            {
                return;
            }

            // At 20 steps per second and 60 fps, the step grows by about 0.33 per frame. Once it
            // is clamped at the graph's max step, the Approximately check stops the rebuilds.
            _animatedStep += Time.deltaTime * _stepsPerSecond;
            float nextStep = Mathf.Clamp(_animatedStep, -1f, graph.MaxGenerationStep);

            if (Mathf.Approximately(nextStep, _maxGrowthStep))
            {
                return;
            }

            _maxGrowthStep = nextStep;
            GenerateMesh();
        }

        /// <summary>
        /// A runtime graph always wins. A provider that reports success with a null graph gives
        /// false without falling back to the asset.
        /// </summary>
        private bool TryGetGraph(out ProceduralBranchGraph graph)
        {
            if (_runtimeGraph != null)
            {
                graph = _runtimeGraph;
                return true;
            }

            if (_graphSource == null)
            {
                // Only a provider is kept, so a provider added later is still found; the scan
                // below is the fallback.
                _graphSource = GetComponent<IProceduralBranchGraphProvider>() as MonoBehaviour;

                if (_graphSource is not IProceduralBranchGraphProvider)
                {
                    MonoBehaviour[] components = GetComponents<MonoBehaviour>();

                    for (int i = 0; i < components.Length; i++)
                    {
                        if (components[i] is IProceduralBranchGraphProvider)
                        {
                            _graphSource = components[i];
                            break;
                        }
                    }
                }
            }

            if (_graphSource is IProceduralBranchGraphProvider provider &&
                provider.TryGetBranchGraph(out graph))
            {
                return graph != null;
            }

            // The asset is used only when its graph has at least one node.
            if (_asset != null &&
                _asset.BranchGraph != null &&
                _asset.BranchGraph.Nodes.Count > 0)
            {
                graph = _asset.BranchGraph;
                return true;
            }

            graph = null;
            return false;
        }

        /// <summary>
        /// Animation and fixed modes return the stored cutoff. Normalized mode maps 0 to -1
        /// (nothing) and 1 to the graph's max step; with a max of 9, 0.5 gives 4.
        /// </summary>
        private float ResolveGrowthStep(ProceduralBranchGraph graph)
        {
            if (graph == null)
            {
                return _maxGrowthStep;
            }

            if (_animateGrowth)
            {
                return _maxGrowthStep;
            }

            if (_useNormalizedGrowth)
            {
                return Mathf.Lerp(
                    -1f,
                    graph.MaxGenerationStep,
                    Mathf.Clamp01(_normalizedGrowth));
            }

            return _maxGrowthStep;
        }

        private void OnValidate()
        {
            QueueRefresh();
        }

        private void QueueRefresh()
        {
            // Inactive components queue nothing, and repeated validations while a refresh is
            // pending collapse into one rebuild.
            if (!isActiveAndEnabled || _refreshQueued)
            {
                return;
            }

            _refreshQueued = true;
        }
    }
}
