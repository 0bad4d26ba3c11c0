/*
 * Turns generated branch graphs into GraphicsBuffer data for a Visual Effect Graph. The graphs
 * come from three kinds of provider: a fixed demo space colonization, an L-system, and a space
 * colonization fed by root, attractor, constraint and segment-adjustment source components.
 * ProceduralBranchVFXDataProvider.Refresh gets a graph from a provider component or from a
 * serialized asset, converts the chosen growth range into a buffer and binds it to the effect.
 * Each provider builds its graph lazily on the first TryGetBranchGraph call and caches it. Editor
 * changes only queue a refresh, which Update runs later. The data provider owns its buffer and
 * releases it before every rebuild and on disable.
 */
using System;
using System.Collections.Generic;
using Assets.Code.VFX;
using Assets.TheDemo.Scripts.SpaceColonization;
using Assets.TheDemo.Scripts.LSystems;
using UnityEngine;
using UnityEngine.VFX;
using ProceduralStructures.Core;

namespace Assets.Code.ProceduralStructures
{
    /// <summary>
    /// Owns the GraphicsBuffer bound to the effect, so it must release that buffer before replacing
    /// or dropping it.
    /// </summary>
    public class ProceduralBranchVFXDataProvider : MonoBehaviour
    {
        [SerializeField]
        private MonoBehaviour _graphSource;
        [SerializeField]
        private ProceduralStructureAsset _asset;
        [SerializeField]
        private VisualEffect _vfx;

        /// <summary>
        /// Name of the buffer property that receives the node data on the effect.
        /// </summary>
        [SerializeField]
        private string _bufferName = "NodeConnections";
        /// <summary>
        /// Lower end of the growth window passed to the buffer builder. Refresh reorders the two
        /// ends, so the window still works if they are reversed.
        /// </summary>
        [SerializeField]
        [Range(0f, 1f)]
        private float _normalizedGrowthMin;
        [SerializeField]
        [Range(0f, 1f)]
        private float _normalizedGrowthMax = 1f;
        /// <summary>
        /// These four values are copied into new sampling settings on every Refresh. What they mean
        /// is up to the buffer builder.
        /// </summary>
        [SerializeField]
        private float _sproutThickness = 1e-3f;
        [SerializeField]
        [Range(0f, 1f)]
        private float _localThicknessWeight = 0.2f;
        [SerializeField]
        private float _downstreamThicknessExponent = 2.5f;
        [SerializeField]
        private float _globalThicknessExponent = 1.75f;

        [SerializeField]
        private string _lineColorPropertyName = "LineColor";
        [SerializeField]
        private Color _lineColor = new Color(0.7f, 0.9f, 1f, 1f);
        [SerializeField]
        private string _trunkColorPropertyName = "TrunkColor";
        [SerializeField]
        private Color _trunkColor = new Color(0.45f, 0.30f, 0.18f, 1f);
        /// <summary>
        /// Only the trunk color needs this flag. The line color and both size multipliers are set
        /// whenever the effect exposes a property with that name.
        /// </summary>
        public bool ApplyTrunkColor = false;
        
        [SerializeField]
        private string _leafSizeMultiplierPropertyName = "LeafSizeMultiplier";
        [SerializeField]
        private float _leafSizeMultiplier = 1.5f;
        
        [SerializeField]
        private string _trunkSizeMultiplierPropertyName = "TrunkSizeMultiplier";
        [SerializeField]
        private float _trunkSizeMultiplier = 1f;

        /// <summary>
        /// Created on the first successful Refresh and reused afterwards. Only its sampling
        /// settings are replaced each time.
        /// </summary>
        private NodeGraphToGraphicsBuffer _bufferBuilder;
        private GraphicsBuffer _buffer;
        /// <summary>
        /// Set by QueueRefresh and cleared by Update, so several edits in one frame lead to a
        /// single Refresh.
        /// </summary>
        private bool _refreshQueued;

        /// <summary>
        /// Values set from code skip the inspector Range attribute, so the growth ends are clamped
        /// here. Nothing is rebuilt until Refresh runs, either from OnEnable or from a direct call.
        /// </summary>
        public void Configure(MonoBehaviour graphSource, VisualEffect vfx, float normalizedGrowthMin, float normalizedGrowthMax)
        {
            _graphSource = graphSource;
            _vfx = vfx;
            _normalizedGrowthMin = Mathf.Clamp01(normalizedGrowthMin);
            _normalizedGrowthMax = Mathf.Clamp01(normalizedGrowthMax);
        }

        [EasyButtons.Button]
        public void Refresh()
        {
            // The old buffer is freed before any check, so a refresh that finds no effect or no
            // graph leaves this component holding no buffer.
            Release();

            if (_vfx == null || !TryGetGraph(out var graph))
                return;

            if (_bufferBuilder == null)
                _bufferBuilder = new NodeGraphToGraphicsBuffer();

            _bufferBuilder.SamplingSettings = new ProceduralBranchVfxSamplingSettings
            {
                SproutThickness = _sproutThickness,
                LocalThicknessWeight = _localThicknessWeight,
                DownstreamThicknessExponent = _downstreamThicknessExponent,
                GlobalThicknessExponent = _globalThicknessExponent
            };
            // A reversed window still gives a valid range. For example, min 0.8 and max 0.2 become
            // the range 0.2 to 0.8.
            var min = Mathf.Min(_normalizedGrowthMin, _normalizedGrowthMax);
            var max = Mathf.Max(_normalizedGrowthMin, _normalizedGrowthMax);
            _buffer = _bufferBuilder.LoadVFXNodes(graph, min, max);
            _vfx.SetGraphicsBuffer(_bufferName, _buffer);

            // The Has checks let one component drive effects that lack some of these properties.
            // The Color is passed through Unity's implicit conversion to Vector4.
            if (_vfx.HasVector4(_lineColorPropertyName))
                _vfx.SetVector4(_lineColorPropertyName, _lineColor);

            if (ApplyTrunkColor && _vfx.HasVector4(_trunkColorPropertyName))
                _vfx.SetVector4(_trunkColorPropertyName, _trunkColor);

            if (_vfx.HasFloat(_leafSizeMultiplierPropertyName))
                _vfx.SetFloat(_leafSizeMultiplierPropertyName, _leafSizeMultiplier);

            if (_vfx.HasFloat(_trunkSizeMultiplierPropertyName))
                _vfx.SetFloat(_trunkSizeMultiplierPropertyName, _trunkSizeMultiplier);

            // Reinit restarts the effect so the new buffer and properties apply from its first
            // frame.
            _vfx.Reinit();
        }

        private void OnEnable()
        {
            Debug.Log("ProceduralBranchVFXDataProvider OnEnable called");
            Refresh();
            Debug.Log("ProceduralBranchVFXDataProvider OnEnable done");
        }

        private void OnDisable()
        {
            Release();
        }

        private void Update()
        {
            // A refresh queued by OnValidate is done here, outside that callback.
            if (!_refreshQueued)
                return;

            // The flag is cleared before Refresh, so a request queued during the refresh is not
            // lost.
            _refreshQueued = false;
            Refresh();
        }

        /// <summary>
        /// Lookup order is the provider component first, then the asset. If the provider returns
        /// true with a null graph, the result is false and the asset is not tried. The asset is
        /// tried only when the provider returns false or is missing.
        /// </summary>
        private bool TryGetGraph(out ProceduralBranchGraph graph)
        {
            if (_graphSource == null)
            {
                // The first match in GetComponents order wins, and it is stored in the serialized
                // field. Adding another provider later does not change the choice.
                var providers = GetComponents<MonoBehaviour>();
                for (var i = 0; i < providers.Length; i++)
                {
                    if (providers[i] is IProceduralBranchGraphProvider)
                    {
                        _graphSource = providers[i];
                        break;
                    }
                }
            }

            if (_graphSource is IProceduralBranchGraphProvider graphProvider &&
                graphProvider.TryGetBranchGraph(out graph))
            {
                return graph != null;
            }

            if (_asset != null && _asset.BranchGraph != null && _asset.BranchGraph.Nodes.Count > 0)
            {
                graph = _asset.BranchGraph;
                return true;
            }

            graph = null;
            return false;
        }

        private void Release()
        {
            // Calling this on an already released buffer does nothing, because the field is set to
            // null after each release.
            _buffer?.Release();
            _buffer = null;
        }

        private void OnValidate()
        {
            QueueRefresh();
        }

        /// <summary>
        /// A disabled component ignores the request, because OnEnable will refresh anyway. A
        /// request that is already pending is not queued twice.
        /// </summary>
        private void QueueRefresh()
        {
            // Don't rebuild the VFX graph / GraphicsBuffer during OnValidate.
            // Unity's VFX graph rebuild and skinned-mesh bounds updates are
            // not allowed inside that callback.
            if (!isActiveAndEnabled || _refreshQueued)
                return;

            _refreshQueued = true;
        }
    }

    /// <summary>
    /// Grows a graph from fixed demo parameters. The attractors come from UnityEngine.Random, so
    /// each rebuild gives a different shape unless the caller seeds the generator.
    /// </summary>
    public class ProceduralExampleSpaceColonizationGraphProviderComponent : MonoBehaviour, IProceduralBranchGraphProvider
    {
        [SerializeField]
        private Vector3 _rootPosition = Vector3.zero;
        [SerializeField]
        private Bounds _bounds = new Bounds(new Vector3(0f, 2f, 0f), new Vector3(8f, 5f, 8f));
        [SerializeField]
        private int _numAttractors = 250;
        [SerializeField]
        private int _simulationSteps = 120;
        [SerializeField]
        private bool _centerGraph = true;
        [SerializeField]
        private ProceduralBranchWidthSettings _widthSettings = new ProceduralBranchWidthSettings();

        private ProceduralBranchGraph _graph;

        [System.Serializable]
        private sealed class DemoSpaceColonizationSystem : SpaceColonizationSystem
        {
            private readonly Vector3 _rootPosition;
            private readonly Bounds _bounds;
            private readonly int _numAttractors;

            public DemoSpaceColonizationSystem(Vector3 rootPosition, Bounds bounds, int numAttractors)
            {
                _rootPosition = rootPosition;
                _bounds = bounds;
                _numAttractors = numAttractors;
                _isOpenSystem = true;
                _attractorInfluenceDistance = 3.5f;
                _attractorKillDistance = 0.4f;
            }

            /// <summary>
            /// Adds 16 ring points around the root, then _numAttractors points placed uniformly at
            /// random inside the bounds. The ring radius is max(1.5, 3.5 × 0.75) = 2.625. The
            /// height rises linearly from 0.25 at i = 0 to 1.5 at i = 15.
            /// </summary>
            protected override void GenerateAttractors()
            {
                _attractors.Clear();
                var ringRadius = Mathf.Max(1.5f, _attractorInfluenceDistance * 0.75f);
                for (var i = 0; i < 16; i++)
                {
                    var angle = (Mathf.PI * 2f) * i / 16f;
                    var localPosition = new Vector3(
                        Mathf.Cos(angle) * ringRadius,
                        Mathf.Lerp(0.25f, 1.5f, i / 15f),
                        Mathf.Sin(angle) * ringRadius);
                    _attractors.Add(new SCAttractor(_rootPosition + localPosition, _attractorInfluenceDistance));
                }

                for (var i = 0; i < _numAttractors; i++)
                {
                    var position = new Vector3(
                        UnityEngine.Random.Range(_bounds.min.x, _bounds.max.x),
                        UnityEngine.Random.Range(_bounds.min.y, _bounds.max.y),
                        UnityEngine.Random.Range(_bounds.min.z, _bounds.max.z));
                    _attractors.Add(new SCAttractor(position, _attractorInfluenceDistance));
                }
            }

            /// <summary>
            /// A single root node whose parent index is -1, meaning it has no parent.
            /// </summary>
            protected override void GenerateInitialNodes()
            {
                _nodes.Clear();
                _nodes.Add(new SCNode(_rootPosition, -1, -1));
            }
        }

        /// <summary>
        /// A null widthSettings keeps the current settings. Non-null settings are cloned, so later
        /// edits by the caller do not leak in. A graph that is already cached stays until
        /// RebuildGraph runs.
        /// </summary>
        public void Configure(Vector3 rootPosition, Bounds bounds, int simulationSteps, int numAttractors, bool centerGraph = true, ProceduralBranchWidthSettings widthSettings = null)
        {
            _rootPosition = rootPosition;
            _bounds = bounds;
            _simulationSteps = simulationSteps;
            _numAttractors = numAttractors;
            _centerGraph = centerGraph;
            if (widthSettings != null)
                _widthSettings = widthSettings.Clone();
        }

        [EasyButtons.Button]
        public void RebuildGraph()
        {
            // Runs exactly _simulationSteps steps with no early stop. Zero steps leaves only the
            // root node.
            var system = new DemoSpaceColonizationSystem(_rootPosition, _bounds, _numAttractors);
            system.Initialize();

            for (var i = 0; i < _simulationSteps; i++)
            {
                system.SimulateStep();
            }

            _graph = ProceduralStructureAdapters.FromSpaceColonizationNodes(system.Nodes);
            // The graph gets its own copy of the width settings, so the graph and this component
            // never share one settings object.
            _graph.WidthSettings = _widthSettings.Clone();
            if (_centerGraph)
                ProceduralStructureGraphUtility.CenterBranchGraph(_graph);
        }

        /// <summary>
        /// Rebuilds only when there is no graph or it is empty. A cached graph is returned as is,
        /// so configuration changes need an explicit RebuildGraph.
        /// </summary>
        public bool TryGetBranchGraph(out ProceduralBranchGraph graph)
        {
            if (_graph == null || _graph.Nodes.Count == 0)
                RebuildGraph();

            graph = _graph;
            return graph != null && graph.Nodes.Count > 0;
        }
    }

    /// <summary>
    /// Expands an L-system string and parses it into a branch graph. With the default rules, the
    /// first iteration turns the axiom X into F[+X][-X]FX, and each later iteration doubles every
    /// F.
    /// </summary>
    public class ProceduralLSystemGraphProviderComponent : MonoBehaviour, IProceduralBranchGraphProvider
    {
        [SerializeField]
        private LSystemConfiguration _configuration = new LSystemConfiguration
        {
            Axiom = "X",
            Iterations = 4,
            Rules = new System.Collections.Generic.List<LSystemRule>
            {
                new LSystemRule { Variable = 'X', Rule = "F[+X][-X]FX" },
                new LSystemRule { Variable = 'F', Rule = "FF" }
            }
        };

        [SerializeField]
        private LSystemVisualisationConfiguration _visualisationConfiguration = new LSystemVisualisationConfiguration
        {
            Angle = 25f,
            Length = 0.35f
        };

        [SerializeField]
        private bool _centerGraph = true;

        [SerializeField]
        private ProceduralBranchWidthSettings _widthSettings = new ProceduralBranchWidthSettings();

        /// <summary>
        /// Both are reused across rebuilds. The graph is read from the parser's BranchGraph after
        /// Build.
        /// </summary>
        private readonly LSystemGenerator _generator = new LSystemGenerator();
        private readonly LSystemParser _parser = new LSystemParser();
        private ProceduralBranchGraph _graph;

        /// <summary>
        /// Both configuration objects are stored by reference, so later changes by the caller
        /// affect the next rebuild. Only the width settings are cloned.
        /// </summary>
        public void Configure(LSystemConfiguration configuration, LSystemVisualisationConfiguration visualisationConfiguration, bool centerGraph = true, ProceduralBranchWidthSettings widthSettings = null)
        {
            _configuration = configuration;
            _visualisationConfiguration = visualisationConfiguration;
            _centerGraph = centerGraph;
            if (widthSettings != null)
                _widthSettings = widthSettings.Clone();
        }

        [EasyButtons.Button]
        public void RebuildGraph()
        {
            var sequence = _generator.Generate(_configuration);
            _parser.Build(sequence, _visualisationConfiguration);
            _graph = _parser.BranchGraph;
            // The cloned width settings and the centering are applied to the object the parser
            // exposes as BranchGraph.
            _graph.WidthSettings = _widthSettings.Clone();
            if (_centerGraph)
                ProceduralStructureGraphUtility.CenterBranchGraph(_graph);
        }

        public bool TryGetBranchGraph(out ProceduralBranchGraph graph)
        {
            if (_graph == null || _graph.Nodes.Count == 0)
                RebuildGraph();

            graph = _graph;
            return graph != null && graph.Nodes.Count > 0;
        }
    }

    /// <summary>
    /// Space colonization seeded from source components. Attractor sources can also take part as
    /// growth constraints and segment-end adjusters, which are recorded while attractors are
    /// collected.
    /// </summary>
    public class ProceduralSpaceColonizationGraphProviderComponent : MonoBehaviour, IProceduralBranchGraphProvider
    {
        [SerializeField]
        private ProceduralSpaceColonizationSettings _settings = new ProceduralSpaceColonizationSettings();

        [SerializeField]
        private ProceduralBranchWidthSettings _widthSettings = new ProceduralBranchWidthSettings();

        [SerializeField]
        private MonoBehaviour[] _rootSources;

        [SerializeField]
        private MonoBehaviour[] _attractorSources;

        [SerializeField]
        private bool _centerGraph = true;
        private ProceduralBranchGraph _graph;
        /// <summary>
        /// Holds "NotBuilt" before the first build, "MissingRoots" or "MissingAttractors" when
        /// input is missing, and otherwise the name of the simulation's stop reason.
        /// </summary>
        private string _lastBuildStopReason = "NotBuilt";
        private SCSimulationResult _lastSimulationResult;
        /// <summary>
        /// Refilled on every RebuildGraph. The segment delegates passed to the system read these
        /// lists during the simulation.
        /// </summary>
        private readonly List<IProceduralSpaceColonizationConstraintSource> _activeConstraintSources = new List<IProceduralSpaceColonizationConstraintSource>();
        private readonly List<IProceduralSpaceColonizationSegmentAdjustmentSource> _activeSegmentAdjustmentSources = new List<IProceduralSpaceColonizationSegmentAdjustmentSource>();

        public string LastBuildStopReason { get { return _lastBuildStopReason; } }
        public SCSimulationResult LastSimulationResult { get { return _lastSimulationResult; } }

        public void Configure(
            ProceduralSpaceColonizationSettings settings,
            ProceduralBranchWidthSettings widthSettings,
            MonoBehaviour[] rootSources,
            MonoBehaviour[] attractorSources,
            bool centerGraph = true)
        {
            // Both settings objects are cloned, and null becomes defaults. The source arrays are
            // kept by reference.
            _settings = settings != null ? settings.Clone() : new ProceduralSpaceColonizationSettings();
            _widthSettings = widthSettings != null ? widthSettings.Clone() : new ProceduralBranchWidthSettings();
            _rootSources = rootSources;
            _attractorSources = attractorSources;
            _centerGraph = centerGraph;
        }

        [EasyButtons.Button]
        public void RebuildGraph()
        {
            var sourceRoots = new List<ProceduralSpaceColonizationRoot>();
            var sourceAttractors = new List<ProceduralSpaceColonizationAttractorPoint>();
            // Cleared before collecting, so sources from an earlier build do not keep constraining
            // this one.
            _activeConstraintSources.Clear();
            _activeSegmentAdjustmentSources.Clear();
            CollectRoots(sourceRoots);
            CollectAttractors(sourceAttractors);

            // Roots are checked first, so missing both gives "MissingRoots". The empty graph makes
            // TryGetBranchGraph return false and try a full rebuild on every call.
            if (sourceRoots.Count == 0 || sourceAttractors.Count == 0)
            {
                _lastBuildStopReason = sourceRoots.Count == 0 ? "MissingRoots" : "MissingAttractors";
                _lastSimulationResult = default(SCSimulationResult);
                _graph = new ProceduralBranchGraph { WidthSettings = _widthSettings.Clone() };
                return;
            }

            var system = new PreparedSpaceColonizationSystem();
            system.ApplySettings(
                _settings.IsOpenSystem,
                _settings.AttractorKillDistance,
                _settings.AttractorInfluenceDistance,
                _settings.NodeStep,
                _settings.PreviousBranchAngleBlendWeight);
            system.ApplySimulationGuards(
                _settings.MaxNodeCount,
                _settings.MaxNewNodesPerStep,
                _settings.MaxStalledSteps,
                _settings.StopWhenAttractorsUnchanged);
            // Both callbacks are bound to this instance, so they use the source lists collected
            // just above.
            system.SetSegmentEndAdjuster(AdjustSegmentEnd);
            system.SetSegmentValidator(TryValidateSegment);

            var nodes = BuildInitialNodes(sourceRoots);
            // Only each point's position is used. Every attractor gets the same influence distance
            // from the settings.
            var attractors = BuildAttractors(sourceAttractors, _settings.AttractorInfluenceDistance);
            system.Initialize(attractors, nodes);
            // SimulationSteps is the step count handed to Simulate. The guards set above may end
            // the run earlier, and the result records why it stopped.
            _lastSimulationResult = system.Simulate(_settings.SimulationSteps);
            _lastBuildStopReason = _lastSimulationResult.StopReason.ToString();

            _graph = ProceduralStructureAdapters.FromSpaceColonizationNodes(system.Nodes);
            _graph.WidthSettings = _widthSettings.Clone();
            if (_centerGraph)
                ProceduralStructureGraphUtility.CenterBranchGraph(_graph);
        }

        public bool TryGetBranchGraph(out ProceduralBranchGraph graph)
        {
            if (_graph == null || _graph.Nodes.Count == 0)
                RebuildGraph();

            graph = _graph;
            return graph != null && graph.Nodes.Count > 0;
        }

        private void CollectRoots(List<ProceduralSpaceColonizationRoot> roots)
        {
            var sources = _rootSources;
            for (var i = 0; i < sources.Length; i++)
            {
                if (sources[i] is IProceduralSpaceColonizationRootSource rootSource)
                    rootSource.CollectRoots(roots);
            }
        }

        private void CollectAttractors(List<ProceduralSpaceColonizationAttractorPoint> attractors)
        {
            var sources = _attractorSources;
            for (var i = 0; i < sources.Length; i++)
            {
                if (sources[i] is IProceduralSpaceColonizationAttractorSource attractorSource)
                    attractorSource.CollectAttractors(attractors);

                if (sources[i] is IProceduralSpaceColonizationConstraintSource constraintSource)
                    _activeConstraintSources.Add(constraintSource);

                if (sources[i] is IProceduralSpaceColonizationSegmentAdjustmentSource segmentAdjustmentSource)
                    _activeSegmentAdjustmentSources.Add(segmentAdjustmentSource);
            }
        }

        /// <summary>
        /// The adjusters are chained: each one receives the end point as left by the one before it.
        /// One that returns false leaves the point unchanged. For example, if A moves the end to P
        /// and B declines, P is returned.
        /// </summary>
        private Vector3 AdjustSegmentEnd(Vector3 start, Vector3 requestedEnd)
        {
            var adjustedEnd = requestedEnd;
            foreach (var segmentAdjustmentSource in _activeSegmentAdjustmentSources)
            {
                Vector3 candidate;
                if (segmentAdjustmentSource.TryAdjustSegmentEnd(start, adjustedEnd, out candidate))
                    adjustedEnd = candidate;
            }

            return adjustedEnd;
        }

        /// <summary>
        /// Constraint sources are checked in collection order. Every Require-style (any other
        /// non-None) mode must accept the segment or it is refused immediately, whatever the
        /// PreferInside sources say.
        /// </summary>
        private bool TryValidateSegment(Vector3 start, Vector3 end)
        {
            var hasPreferredConstraint = false;
            var preferredAccepted = false;

            foreach (var constraintSource in _activeConstraintSources)
            {
                var mode = constraintSource.GrowthConstraintMode;
                if (mode == ProceduralSpaceColonizationGrowthConstraintMode.None)
                    continue;

                if (mode == ProceduralSpaceColonizationGrowthConstraintMode.PreferInside)
                {
                    hasPreferredConstraint = true;
                    if (constraintSource.TryValidateSegment(start, end))
                        preferredAccepted = true;
                    continue;
                }

                if (!constraintSource.TryValidateSegment(start, end))
                    return false;
            }

            // With no PreferInside source, any segment that passes the required checks is
            // accepted, including when there are no sources at all. For example, one accepting
            // required source plus two PreferInside sources where only one accepts gives true. If
            // neither PreferInside source accepts, the result is false.
            return !hasPreferredConstraint || preferredAccepted;
        }

        /// <summary>
        /// Converts the roots to Core Float3 data and lets BuildSeedNodes expand them into seed
        /// nodes. Each seed is converted back to an SCNode with its parent index and its Depth
        /// minus one. Child links are added afterwards.
        /// </summary>
        private static List<SCNode> BuildInitialNodes(List<ProceduralSpaceColonizationRoot> roots)
        {
            var rootData = new List<ProceduralSpaceColonizationRootData>(roots.Count);
            foreach (var root in roots)
            {
                rootData.Add(new ProceduralSpaceColonizationRootData
                {
                    Position = new global::ProceduralStructures.Core.Float3(root.Position.x, root.Position.y, root.Position.z),
                    InitialDirection = new global::ProceduralStructures.Core.Float3(root.InitialDirection.x, root.InitialDirection.y, root.InitialDirection.z),
                    InitialSegmentLength = root.InitialSegmentLength
                });
            }

            var seedNodes = ProceduralSpaceColonizationPreparation.BuildSeedNodes(rootData);
            var nodes = new List<SCNode>(seedNodes.Count);
            for (var i = 0; i < seedNodes.Count; i++)
            {
                var seed = seedNodes[i];
                nodes.Add(new SCNode(
                    new UnityEngine.Vector3(seed.Position.X, seed.Position.Y, seed.Position.Z),
                    seed.ParentIndex,
                    seed.Depth - 1));
            }

            // The constructor records only the parent, so child lists are filled in a second pass
            // once every node exists. This works whatever order the parents appear in. Parent
            // indices outside the list are skipped.
            for (var i = 0; i < nodes.Count; i++)
            {
                var parentIndex = seedNodes[i].ParentIndex;
                if (parentIndex >= 0 && parentIndex < nodes.Count)
                    nodes[parentIndex].AddChild(i);
            }

            return nodes;
        }

        /// <summary>
        /// The returned list has exactly one attractor per input point, in the same order.
        /// </summary>
        private static List<SCAttractor> BuildAttractors(List<ProceduralSpaceColonizationAttractorPoint> attractors, float influenceDistance)
        {
            var results = new List<SCAttractor>(attractors.Count);
            foreach (var attractor in attractors)
            {
                results.Add(new SCAttractor(attractor.Position, influenceDistance));
            }
            return results;
        }

        /// <summary>
        /// Both generation hooks are empty because RebuildGraph supplies all attractors and seed
        /// nodes through Initialize(attractors, nodes).
        /// </summary>
        private sealed class PreparedSpaceColonizationSystem : SpaceColonizationSystem
        {
            protected override void GenerateAttractors()
            {
            }

            protected override void GenerateInitialNodes()
            {
            }
        }
    }
}
