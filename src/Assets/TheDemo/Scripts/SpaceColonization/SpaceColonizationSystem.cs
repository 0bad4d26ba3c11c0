/*
 * Grows a branching node graph toward a cloud of attractor points. Initialize fills the attractor
 * and node lists, either from the subclass generators or from given sequences. Each step assigns
 * attractors to the nodes in their influence range and lets each influenced node propose one child
 * a fixed step toward the mean of its attractors. That end is resolved through the optional
 * adjuster, the validator and a cone of fallback directions. Accepted children are then appended,
 * attractors near them are deleted, and child depths are recomputed. Simulate repeats steps under
 * node, attractor and stall limits and records why it stopped.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.TheDemo.Scripts.SpaceColonization
{
    [System.Serializable]
    public abstract class SpaceColonizationSystem
    {
        protected List<SCAttractor> _attractors = new List<SCAttractor>();
        protected List<SCNode> _nodes = new List<SCNode>();

        /// <summary>
        /// In code this flag only changes assignment in UpdateInfluencingAttractors. When open,
        /// each attractor goes only to its closest in-range node; when closed, it goes to every
        /// in-range node. Removal by distance happens in AddNode in both modes.
        /// </summary>
        [SerializeField, Tooltip("Open systems remove attractors as soon as we get to certain distance from them, causing more open branching structures such as trees")]
        protected bool _isOpenSystem;

        /// <summary>
        /// New nodes delete attractors within this distance, inclusive. A value of zero or less
        /// turns removal off.
        /// </summary>
        [SerializeField]
        protected float _attractorKillDistance = 0.5f;

        [SerializeField]
        protected float _attractorInfluenceDistance = 3;

        [Tooltip("Node step is the distance between the spawned nodes")]
        [SerializeField]
        private float _nodeStep = 0.1f;

        /// <summary>
        /// 0 keeps the pure attractor direction and 1 repeats the parent-to-node direction.
        /// ApplySettings also clamps it to this range.
        /// </summary>
        [SerializeField, Tooltip("Allows to blend with angle of previous branch segment, so that we have smoother angle transitions"), Range(0, 1)]
        private float _previousBranchAngleBlendWeight;

        [Tooltip("Runtime: when constraints reject the preferred step, search a small cone of nearby directions before giving up.")]
        [SerializeField, Range(0, 90)]
        private float _constraintFallbackAngleDegrees = 30f;

        /// <summary>
        /// Candidates per ring of the fallback cone. A value of 0 disables the fallback, and so
        /// does an angle of 0.
        /// </summary>
        [SerializeField, Range(0, 16)]
        private int _constraintFallbackDirectionSamples = 8;

        /// <summary>
        /// Checked only by Simulate, before and after each step, so one step can overshoot it by up
        /// to _maxNewNodesPerStep.
        /// </summary>
        [SerializeField]
        private int _maxNodeCount = 20000;

        /// <summary>
        /// Caps the children accepted in one step, in SimulateStep as well as in Simulate. Nodes
        /// later in the list get no child in a step that hits the cap.
        /// </summary>
        [SerializeField]
        private int _maxNewNodesPerStep = 1024;

        [SerializeField]
        private int _maxStalledSteps = 8;

        /// <summary>
        /// When true, a step counts as progress only if it both adds nodes and removes attractors.
        /// When false, adding nodes is enough.
        /// </summary>
        [SerializeField]
        private bool _stopWhenAttractorsUnchanged = true;

        [SerializeField]
        private bool _isInitialized;

        /// <summary>
        /// Returns false to reject a segment from start to end; null accepts every segment.
        /// </summary>
        private System.Func<Vector3, Vector3, bool> _segmentValidator;
        /// <summary>
        /// Maps a start and a requested end to the end actually used; null keeps the request.
        /// </summary>
        private System.Func<Vector3, Vector3, Vector3> _segmentEndAdjuster;
        /// <summary>
        /// Highest Depth seen. AddNode raises it, and only the list overload of Initialize
        /// recomputes it.
        /// </summary>
        private int _maxDepth;
        /// <summary>
        /// Written by FinishSimulation and cleared by Initialize; SimulateStep leaves it untouched.
        /// </summary>
        private SCSimulationResult _lastSimulationResult;

        private struct SCSimulationStepSummary
        {
            public int NewNodesAdded;
            public int AttractorsRemoved;
            public bool ClampedNewNodesPerStep;
        }

        protected abstract void GenerateAttractors();

        protected abstract void GenerateInitialNodes();

        public List<SCNode> Nodes => _nodes;

        public IEnumerable<SCAttractor> Attractors => _attractors;

        public int MaxDepth => _maxDepth;

        public bool IsInitialized => _isInitialized;

        public SCSimulationResult LastSimulationResult => _lastSimulationResult;

        /// <summary>
        /// Only the blend weight is clamped; the distances and the step are stored as given.
        /// </summary>
        public void ApplySettings(bool isOpenSystem, float attractorKillDistance, float attractorInfluenceDistance, float nodeStep, float previousBranchAngleBlendWeight)
        {
            _isOpenSystem = isOpenSystem;
            _attractorKillDistance = attractorKillDistance;
            _attractorInfluenceDistance = attractorInfluenceDistance;
            _nodeStep = nodeStep;
            _previousBranchAngleBlendWeight = Mathf.Clamp01(previousBranchAngleBlendWeight);
        }

        /// <summary>
        /// Each limit is raised to at least 1. For example, a maxStalledSteps of 0 becomes 1, so
        /// Simulate stops after the first step that makes no progress.
        /// </summary>
        public void ApplySimulationGuards(int maxNodeCount, int maxNewNodesPerStep, int maxStalledSteps, bool stopWhenAttractorsUnchanged)
        {
            _maxNodeCount = Mathf.Max(1, maxNodeCount);
            _maxNewNodesPerStep = Mathf.Max(1, maxNewNodesPerStep);
            _maxStalledSteps = Mathf.Max(1, maxStalledSteps);
            _stopWhenAttractorsUnchanged = stopWhenAttractorsUnchanged;
        }

        public void SetSegmentValidator(System.Func<Vector3, Vector3, bool> segmentValidator)
        {
            _segmentValidator = segmentValidator;
        }

        public void SetSegmentEndAdjuster(System.Func<Vector3, Vector3, Vector3> segmentEndAdjuster)
        {
            _segmentEndAdjuster = segmentEndAdjuster;
        }

        /// <summary>
        /// Runs the attractor generator before the node generator. Neither list is cleared and
        /// _maxDepth is not reset here, so the state depends on what the generators leave in the
        /// protected lists.
        /// </summary>
        public void Initialize()
        {
            GenerateAttractors();
            GenerateInitialNodes();
            _isInitialized = true;
            _lastSimulationResult = default;
        }

        /// <summary>
        /// Copies the sequences into fresh lists, so growth does not change the caller's
        /// collections, although the node objects themselves are shared. A null sequence gives an
        /// empty list, and _maxDepth is rebuilt from the given nodes.
        /// </summary>
        public void Initialize(IEnumerable<SCAttractor> attractors, IEnumerable<SCNode> initialNodes)
        {
            _attractors = attractors != null ? new List<SCAttractor>(attractors) : new List<SCAttractor>();
            _nodes = initialNodes != null ? new List<SCNode>(initialNodes) : new List<SCNode>();
            _maxDepth = 0;
            foreach (var node in _nodes)
            {
                if (node.Depth > _maxDepth)
                {
                    _maxDepth = node.Depth;
                }
            }
            _isInitialized = true;
            _lastSimulationResult = default;
        }

        protected virtual void UpdateInfluencingAttractors()
        {
            foreach (var node in _nodes)
            {
                node.ResetInfluencingAttractors();
            }

            foreach (var attractor in _attractors)
            {
                SCNode closestNode = null;
                float closestDistance = float.MaxValue;

                // Scans every node for each attractor, so the cost grows with attractors times
                // nodes. On a tie the earlier node wins, because the comparison is strict.
                foreach (var node in _nodes)
                {
                    if (attractor.IsInInfluenceRange(node.Position))
                    {
                        float distance = Vector3.Distance(attractor.Position, node.Position);
                        if (distance < closestDistance)
                        {
                            closestDistance = distance;
                            closestNode = node;
                        }

                        if (!_isOpenSystem) node.AddInfluencingAttractor(attractor);
                    }
                }
                
                if (_isOpenSystem && closestNode != null)
                {
                    closestNode.AddInfluencingAttractor(attractor);
                }
            }
        }

        /// <summary>
        /// Always returns true.
        /// </summary>
        public bool AddNode(SCNode node)
        {
            _nodes.Add(node);
            if (node.Depth > _maxDepth)
            {
                _maxDepth = node.Depth;
            }

            if (_attractorKillDistance > 0)
            {
                for (int i = 0; i < _attractors.Count; i++)
                {
                    if (Vector3.Distance(_attractors[i].Position, node.Position) <= _attractorKillDistance)
                    {
                        // Decrementing i makes the loop revisit the slot that the next attractor
                        // shifted into, so no attractor is skipped.
                        _attractors.RemoveAt(i--);
                    }
                }
            }

            return true;
        }

        public SCSimulationResult Simulate(int maxSteps)
        {
            // A failed guard returns without running a step but still records the reason in
            // LastSimulationResult.
            if (!_isInitialized)
            {
                return FinishSimulation(SCSimulationStopReason.NotInitialized, 0, 0, false);
            }

            if (_nodes == null || _nodes.Count == 0)
            {
                return FinishSimulation(SCSimulationStopReason.NoNodesAvailable, 0, 0, false);
            }

            if (_attractors == null || _attractors.Count == 0)
            {
                return FinishSimulation(SCSimulationStopReason.NoAttractorsRemaining, 0, 0, false);
            }

            int stalledSteps = 0;
            bool clampedNewNodesPerStep = false;
            // A negative request runs no steps and reports CompletedRequestedSteps with 0 executed
            // steps.
            var stepLimit = Mathf.Max(0, maxSteps);
            for (int step = 0; step < stepLimit; step++)
            {
                // Checked first, so a graph that is already at the cap does not grow further.
                if (_nodes.Count >= _maxNodeCount)
                {
                    return FinishSimulation(SCSimulationStopReason.MaxNodeCountReached, step, stalledSteps, clampedNewNodesPerStep);
                }

                var stepSummary = SimulateStepInternal();
                // Stays set across steps, so it is reported if any step hit the per-step cap.
                clampedNewNodesPerStep |= stepSummary.ClampedNewNodesPerStep;

                bool progressed = stepSummary.NewNodesAdded > 0;
                if (_stopWhenAttractorsUnchanged)
                {
                    progressed &= stepSummary.AttractorsRemoved > 0;
                }

                if (progressed)
                {
                    stalledSteps = 0;
                }
                else
                {
                    stalledSteps++;
                }

                // The checks run in this order: node cap, then no attractors left, then stalls.
                // ExecutedSteps includes the step just run. Example: with _maxStalledSteps at 8
                // and no progress from the start, the call returns after the 8th step and reports
                // 8 executed steps.
                if (_nodes.Count >= _maxNodeCount)
                {
                    return FinishSimulation(SCSimulationStopReason.MaxNodeCountReached, step + 1, stalledSteps, clampedNewNodesPerStep);
                }

                if (_attractors.Count == 0)
                {
                    return FinishSimulation(SCSimulationStopReason.NoAttractorsRemaining, step + 1, stalledSteps, clampedNewNodesPerStep);
                }

                if (stalledSteps >= _maxStalledSteps)
                {
                    return FinishSimulation(SCSimulationStopReason.MaxStalledStepsReached, step + 1, stalledSteps, clampedNewNodesPerStep);
                }
            }

            return FinishSimulation(SCSimulationStopReason.CompletedRequestedSteps, stepLimit, stalledSteps, clampedNewNodesPerStep);
        }

        /// <summary>
        /// Runs one step without Simulate's node cap or stall checks and does not update
        /// LastSimulationResult. The per-step cap still applies.
        /// </summary>
        public void SimulateStep() => SimulateStepInternal();

        private SCSimulationResult FinishSimulation(SCSimulationStopReason stopReason, int executedSteps, int stalledSteps, bool clampedNewNodesPerStep)
        {
            _lastSimulationResult = new SCSimulationResult
            {
                StopReason = stopReason,
                ExecutedSteps = executedSteps,
                NodeCount = _nodes != null ? _nodes.Count : 0,
                RemainingAttractors = _attractors != null ? _attractors.Count : 0,
                StalledSteps = stalledSteps,
                ClampedNewNodesPerStep = clampedNewNodesPerStep
            };

            return _lastSimulationResult;
        }

        private SCSimulationStepSummary SimulateStepInternal()
        {
            if (!_isInitialized) return default;
            if (_nodes == null || _attractors == null) return default;

            // Saved so the number of removed attractors can be derived after AddNode deletes some.
            int initialAttractorCount = _attractors.Count;
            UpdateInfluencingAttractors();

            List<SCNode> newNodes = new List<SCNode>();
            bool clampedNewNodesPerStep = false;

            foreach (var node in _nodes)
            {
                // A candidate is rejected if Unity's Vector3 equality, which treats nearly
                // identical vectors as equal, matches an existing node or one already accepted
                // this step. Both scans are linear for each candidate.
                SCNode newNode = CalculateNewChildNode(node);
                // Skip if new node position is already occupied
                if (newNode != null
                    && !_nodes.Any(n => n.Position == newNode.Position)
                    && !newNodes.Any(n => n.Position == newNode.Position))
                {
                    // The cap is tested only when another candidate passes. Breaking here drops
                    // that candidate and skips the remaining nodes for this step.
                    if (newNodes.Count >= _maxNewNodesPerStep)
                    {
                        clampedNewNodesPerStep = true;
                        break; // Prevent one step from generating an unbounded node burst.
                    }

                    // Predicts the new node's index as the current count plus the pending count.
                    // The prediction holds because the pending nodes are appended below in this
                    // same order.
                    node.AddChild(Nodes.Count + newNodes.Count);
                    newNodes.Add(newNode);
                }
            }

            // Appending after the loop leaves _nodes unchanged during the foreach, which would
            // otherwise throw. It also means children added this step get no children of their own
            // until the next step.
            foreach (var node in newNodes)
            {
                AddNode(node);
            }

            RecalculateChildDepths();

            return new SCSimulationStepSummary
            {
                NewNodesAdded = newNodes.Count,
                AttractorsRemoved = Mathf.Max(0, initialAttractorCount - _attractors.Count),
                ClampedNewNodesPerStep = clampedNewNodesPerStep
            };
        }

        protected virtual SCNode CalculateNewChildNode(SCNode node)
        {
            Vector3 averageOfAttractors = Vector3.zero;
            int count = 0;
            foreach (var attractor in node.InfluencingAttractors)
            {
                averageOfAttractors += attractor.Position;
                count++;
            }

            if (count > 0)
            {
                averageOfAttractors /= count;
                // If the mean coincides with the node's position, this is zero, and
                // TryResolveConstrainedEndPosition falls back to world up.
                var averageDirection = (averageOfAttractors - node.Position).normalized;
                if (_previousBranchAngleBlendWeight > 0 && node.ParentIndex >= 0)
                {
                    var previousNode = _nodes[node.ParentIndex];
                    var prevDirection = (node.Position - previousNode.Position).normalized;
                    // Example: a weight of 0.25 mixes 75% of the attractor direction with 25% of
                    // the parent-to-node direction, then renormalizes the result.
                    averageDirection = (averageDirection * (1 - _previousBranchAngleBlendWeight) + prevDirection * _previousBranchAngleBlendWeight).normalized;
                }

                Vector3 constrainedEnd;
                if (!TryResolveConstrainedEndPosition(node.Position, averageDirection, out constrainedEnd))
                {
                    return null;
                }

                // Passes the parent's index, found by a linear IndexOf, and the parent's Depth.
                return new SCNode(constrainedEnd, Nodes.IndexOf(node), node.Depth);
            }

            return null;
        }

        private bool TryResolveConstrainedEndPosition(Vector3 startPosition, Vector3 preferredDirection, out Vector3 endPosition)
        {
            // The preferred end is tried first: it must survive the adjuster, be long enough and
            // pass the validator.
            var normalizedPreferredDirection = preferredDirection.sqrMagnitude > 0 ? preferredDirection.normalized : Vector3.up;
            var preferredEnd = AdjustSegmentEnd(startPosition, startPosition + normalizedPreferredDirection * _nodeStep);
            if (IsMeaningfulStep(startPosition, preferredEnd) && (_segmentValidator == null || _segmentValidator(startPosition, preferredEnd)))
            {
                endPosition = preferredEnd;
                return true;
            }

            int directionSamples = Mathf.Max(0, _constraintFallbackDirectionSamples);
            if (_constraintFallbackAngleDegrees <= 0f || directionSamples == 0)
            {
                endPosition = default;
                return false;
            }

            // Builds two unit vectors perpendicular to the direction. If the direction points
            // straight up or down, its cross product with up vanishes, so right is used instead.
            var axis = Vector3.Cross(normalizedPreferredDirection, Vector3.up);
            if (axis.sqrMagnitude <= 0.000001f)
            {
                axis = Vector3.Cross(normalizedPreferredDirection, Vector3.right);
            }

            axis.Normalize();
            var orthogonal = Vector3.Cross(normalizedPreferredDirection, axis).normalized;
            int rings = 2;

            // Tries two rings, first at half the fallback angle and then at the full angle, and
            // takes the first accepted candidate, so smaller deviations win. Example: 30 degrees
            // and 8 samples give 16 candidates, 15 and 30 degrees off the preferred direction and
            // spaced 45 degrees around it.
            for (int ring = 1; ring <= rings; ring++)
            {
                float angle = Mathf.Deg2Rad * (_constraintFallbackAngleDegrees * (ring / (float)rings));
                float cosAngle = Mathf.Cos(angle);
                float sinAngle = Mathf.Sin(angle);

                for (int sampleIndex = 0; sampleIndex < directionSamples; sampleIndex++)
                {
                    float radial = (Mathf.PI * 2f) * (sampleIndex / (float)directionSamples);
                    var radialOffset = axis * Mathf.Cos(radial) + orthogonal * Mathf.Sin(radial);
                    var candidateDirection = (normalizedPreferredDirection * cosAngle + radialOffset * sinAngle).normalized;
                    var candidateEnd = AdjustSegmentEnd(startPosition, startPosition + candidateDirection * _nodeStep);
                    // Ends that the adjuster pulled nearly onto the start are skipped rather than
                    // accepted.
                    if (!IsMeaningfulStep(startPosition, candidateEnd))
                    {
                        continue;
                    }

                    if (_segmentValidator == null || _segmentValidator(startPosition, candidateEnd))
                    {
                        endPosition = candidateEnd;
                        return true;
                    }
                }
            }

            endPosition = default;
            return false;
        }

        private bool IsMeaningfulStep(Vector3 startPosition, Vector3 endPosition)
        {
            // Example: a _nodeStep of 0.1 gives a minimum of 0.005. Below a step of 0.002 the
            // 0.0001 floor applies. Comparing squared lengths avoids a square root.
            float minimumStep = Mathf.Max(0.0001f, _nodeStep * 0.05f);
            return (endPosition - startPosition).sqrMagnitude >= minimumStep * minimumStep;
        }

        private Vector3 AdjustSegmentEnd(Vector3 startPosition, Vector3 requestedEnd)
        {
            if (_segmentEndAdjuster == null)
            {
                return requestedEnd;
            }

            return _segmentEndAdjuster(startPosition, requestedEnd);
        }

        /// <summary>
        /// Recomputes every node's child depth from scratch by recursion, so the cost grows with
        /// the sum of subtree sizes.
        /// </summary>
        public void RecalculateChildDepths()
        {
            foreach (var node in Nodes)
            {
                node.SetChildDepth(CalculateChildDepth(node));
            }
        }

        /// <summary>
        /// Returns the length of the longest chain of descendants: 0 for a leaf, and 2 for a node
        /// whose child has a child. ChildIndices must form a tree, because a cycle would recurse
        /// without end.
        /// </summary>
        public int CalculateChildDepth(SCNode node)
        {
            int maxDepth = 0;
            foreach (int childIndex in node.ChildIndices)
            {
                var child = Nodes[childIndex];
                maxDepth = Mathf.Max(CalculateChildDepth(child) + 1, maxDepth);
            }

            return maxDepth;
        }
    }
}
