/*
 * Derives per-node data for a tree of branch nodes whose only topology input is each node's parent
 * index. It rebuilds child lists, depths, distances, subtree counts, demand, tangents with
 * rotation frames, radii and parent-to-child edges. BakeBranchGraph runs these passes in a fixed
 * order, and each pass writes into the nodes and reads what earlier passes wrote.
 * BakeBranchMeshData and BakeBranchStrands re-bake the graph first. The mesh path then gives each
 * node its connections sorted by angle around its tangent. The strand path cuts the tree into runs
 * between forks, links them into a parent/child strand tree and gives each run its own frames.
 * BuildOrderedPath stands apart and frames a plain list of positions as path points.
 */
using System.Collections.Generic;
using Assets.Code.ProceduralStructures;
using UnityEngine;

namespace Assets.Code.ProceduralStructures
{
    /// <summary>
    /// Holds no state; every method reads and writes only the graph, path or bake data passed to
    /// it.
    /// </summary>
    public static class ProceduralStructureBaker
    {
        /// <summary>
        /// Runs every bake pass on the graph in place. A null graph, a null node list or an empty
        /// node list leaves the graph untouched. Otherwise every node's derived fields and the
        /// graph's edge list are rewritten, so the call can be repeated after positions or parent
        /// indices change.
        /// </summary>
        public static void BakeBranchGraph(ProceduralBranchGraph graph)
        {
            if (graph == null || graph.Nodes == null || graph.Nodes.Count == 0)
                return;

            // Order matters here. Every later pass reads ChildIndices, so the links come first.
            // The radius pass reads SupportedDemand. Edges copy node radii, so they are built
            // last.
            RebuildChildLinks(graph);
            BakeDepthFromRoot(graph);
            BakeDepthToLeaf(graph);
            BakeDistanceFromRoot(graph);
            BakeSubtreeMass(graph);
            // Tip demand comes from the width settings here, and BakeRadius reads it again from
            // the same settings, so both passes use the same value.
            BakeSupportedDemand(graph, graph.WidthSettings.TipDemand);
            BakeTangents(graph);
            BakeRadius(graph, graph.WidthSettings);
            RebuildEdges(graph);
        }

        /// <summary>
        /// Writes the four width values into the graph's settings before baking, so they stay on
        /// the graph for later bakes.
        /// </summary>
        public static void BakeBranchGraph(
            ProceduralBranchGraph graph,
            float minRadius,
            float maxRadius,
            float tipDemand,
            float radiusExponent)
        {
            if (graph == null)
                return;

            // A graph without width settings bakes with the defaults and these values.
            if (graph.WidthSettings == null)
                graph.WidthSettings = new ProceduralBranchWidthSettings();

            graph.WidthSettings.MinStructuralRadius = minRadius;
            graph.WidthSettings.MaxStructuralRadius = maxRadius;
            graph.WidthSettings.TipDemand = tipDemand;
            graph.WidthSettings.DemandRadiusExponent = radiusExponent;
            BakeBranchGraph(graph);
        }

        /// <summary>
        /// Changes only the radius range. Tip demand and exponent keep their current values, or
        /// become 1 and 2 when the graph has no width settings yet; in that case the overload above
        /// creates the settings.
        /// </summary>
        public static void BakeBranchGraph(
            ProceduralBranchGraph graph,
            float minRadius,
            float maxRadius)
        {
            if (graph == null)
                return;

            BakeBranchGraph(
                graph,
                minRadius,
                maxRadius,
                graph.WidthSettings != null ? graph.WidthSettings.TipDemand : 1f,
                graph.WidthSettings != null ? graph.WidthSettings.DemandRadiusExponent : 2f);
        }

        /// <summary>
        /// Frames an ordered list of positions as path points without any graph. Each point gets a
        /// tangent from its neighbours, a rotation looking along that tangent, the same radius and
        /// white colour. Its list index serves as both order and generation step. A null list
        /// returns an empty path that still carries the Closed flag.
        /// </summary>
        public static ProceduralPointPath BuildOrderedPath(
            IReadOnlyList<Vector3> positions,
            bool closed = false,
            float radius = 0.025f)
        {
            ProceduralPointPath path = new ProceduralPointPath
            {
                Closed = closed
            };

            if (positions == null)
                return path;

            for (int i = 0; i < positions.Count; i++)
            {
                Vector3 tangent = GetPathTangent(positions, i, closed);
                // Coincident neighbours give a near-zero tangent, so forward stands in and
                // LookRotation still gets a usable direction.
                Vector3 direction = tangent.sqrMagnitude > 0.00001f ? tangent.normalized : Vector3.forward;
                // When the direction is within about 8 degrees of vertical (|dot| above 0.99),
                // world up would be nearly parallel to it, so forward is used as the up hint
                // instead.
                Vector3 up = Mathf.Abs(Vector3.Dot(direction, Vector3.up)) > 0.99f ? Vector3.forward : Vector3.up;

                path.Points.Add(new ProceduralPathPoint
                {
                    Position = positions[i],
                    Tangent = direction,
                    Rotation = Quaternion.LookRotation(direction, up),
                    OrderIndex = i,
                    GenerationStep = i,
                    Radius = radius,
                    Color = Color.white
                });
            }

            return path;
        }

        /// <summary>
        /// Re-bakes the graph, then builds one mesh entry per node in node order. Each entry holds
        /// the node's topology kind, a frame around its tangent and its neighbours sorted by angle
        /// around that tangent. A null or empty graph yields empty bake data.
        /// </summary>
        public static ProceduralBranchMeshBakeData BakeBranchMeshData(ProceduralBranchGraph graph)
        {
            ProceduralBranchMeshBakeData meshBakeData = new ProceduralBranchMeshBakeData();

            if (graph == null || graph.Nodes == null || graph.Nodes.Count == 0)
                return meshBakeData;

            BakeBranchGraph(graph);

            for (int nodeIndex = 0; nodeIndex < graph.Nodes.Count; nodeIndex++)
            {
                meshBakeData.Nodes.Add(BakeMeshNode(graph, nodeIndex));
            }

            return meshBakeData;
        }

        /// <summary>
        /// Writes the four width values into the existing settings and then bakes mesh data; the
        /// settings keep the new values afterwards.
        /// </summary>
        public static ProceduralBranchMeshBakeData BakeBranchMeshData(
            ProceduralBranchGraph graph,
            float minRadius,
            float maxRadius,
            float tipDemand,
            float radiusExponent)
        {
            if (graph == null)
                return new ProceduralBranchMeshBakeData();

            graph.WidthSettings.MinStructuralRadius = minRadius;
            graph.WidthSettings.MaxStructuralRadius = maxRadius;
            graph.WidthSettings.TipDemand = tipDemand;
            graph.WidthSettings.DemandRadiusExponent = radiusExponent;
            return BakeBranchMeshData(graph);
        }

        /// <summary>
        /// Cuts the tree into strands: runs that go from a start node through single-child nodes
        /// until they reach a fork or a leaf. Each strand gets samples annotated with distances and
        /// its own frames. Strands are then linked to the strand that ends where they start.
        /// </summary>
        public static ProceduralBranchStrandSet BakeBranchStrands(ProceduralBranchGraph graph)
        {
            ProceduralBranchStrandSet strandSet = new ProceduralBranchStrandSet();
            if (graph == null || graph.Nodes == null || graph.Nodes.Count == 0)
                return strandSet;

            BakeBranchGraph(graph);
            // Filled during the first pass and only read in the second, after every strand exists.
            Dictionary<int, int> strandByStartNode = new Dictionary<int, int>();

            for (int nodeIndex = 0; nodeIndex < graph.Nodes.Count; nodeIndex++)
            {
                ProceduralBranchNode node = graph.Nodes[nodeIndex];

                // A lone node with no parent and no children becomes a single-sample strand of
                // length zero, because the start-node rule below would skip it.
                if (node.ParentIndex < 0 && node.ChildIndices.Count == 0)
                {
                    ProceduralBranchStrand isolatedStrand = CreateStrand(strandSet.Strands.Count, -1, nodeIndex, nodeIndex);
                    isolatedStrand.Samples.Add(CreateSample(graph, nodeIndex, 0f, 0f));
                    isolatedStrand.Length = 0f;
                    strandSet.Strands.Add(isolatedStrand);
                    strandByStartNode[nodeIndex] = isolatedStrand.StrandIndex;
                    continue;
                }

                // Start nodes are roots with children, forks and leaves. A leaf has no children,
                // so the loop below creates nothing for it.
                if (!IsStrandStartNode(node))
                    continue;

                // One strand per child, so a fork with three children starts three strands.
                // Example: for 0→1→2 with node 2 forking to 3 and 4, node 0 yields the strand
                // 0,1,2, and node 2 yields 2,3 and 2,4.
                foreach (int childIndex in node.ChildIndices)
                {
                    ProceduralBranchStrand strand = BuildStrand(graph, strandSet.Strands.Count, nodeIndex, childIndex);
                    strandSet.Strands.Add(strand);
                    // The map is keyed by the strand's end node, where its child strands start.
                    strandByStartNode[strand.EndNodeIndex] = strand.StrandIndex;
                }
            }

            // Linking runs as a separate pass because strands are created in node-index order. A
            // child strand can therefore exist before the strand that ends at its start node.
            for (int strandIndex = 0; strandIndex < strandSet.Strands.Count; strandIndex++)
            {
                ProceduralBranchStrand strand = strandSet.Strands[strandIndex];
                if (strand.StartNodeIndex < 0 || strand.StartNodeIndex >= graph.Nodes.Count)
                    continue;

                ProceduralBranchNode startNode = graph.Nodes[strand.StartNodeIndex];
                // Strands starting at a root keep the parent strand index of -1 set by
                // CreateStrand.
                if (startNode.ParentIndex < 0)
                    continue;

                // In the example above, strands 2,3 and 2,4 look up node 2 and find the strand
                // 0,1,2 as their parent.
                if (!strandByStartNode.TryGetValue(strand.StartNodeIndex, out int parentStrandIndex))
                    continue;

                strand.ParentStrandIndex = parentStrandIndex;
                // The Contains check keeps each child strand listed at most once under its parent.
                if (parentStrandIndex >= 0 &&
                    parentStrandIndex < strandSet.Strands.Count &&
                    !strandSet.Strands[parentStrandIndex].ChildStrandIndices.Contains(strand.StrandIndex))
                {
                    strandSet.Strands[parentStrandIndex].ChildStrandIndices.Add(strand.StrandIndex);
                }
            }

            return strandSet;
        }

        /// <summary>
        /// Rebuilds every node's child list from the parent indices. Children are appended in
        /// ascending node index, which fixes the order in which strands and mesh connections see
        /// them. A parent index past the end of the list links the node to no parent, although the
        /// node keeps that ParentIndex value.
        /// </summary>
        private static void RebuildChildLinks(ProceduralBranchGraph graph)
        {
            foreach (ProceduralBranchNode node in graph.Nodes)
            {
                node.ChildIndices.Clear();
            }

            for (int childIndex = 0; childIndex < graph.Nodes.Count; childIndex++)
            {
                ProceduralBranchNode childNode = graph.Nodes[childIndex];
                if (childNode.ParentIndex < 0 || childNode.ParentIndex >= graph.Nodes.Count)
                    continue;

                graph.Nodes[childNode.ParentIndex].ChildIndices.Add(childIndex);
            }
        }

        /// <summary>
        /// Walks breadth-first from every node with a negative parent index, giving each child a
        /// depth one more than its parent's. A GenerationStep below zero counts as unset and is
        /// filled: roots get 0 and other nodes their depth. A chain root→a→b with unset steps gets
        /// 0, 1 and 2.
        /// </summary>
        private static void BakeDepthFromRoot(ProceduralBranchGraph graph)
        {
            Queue<int> queue = new Queue<int>();
            bool[] visited = new bool[graph.Nodes.Count];

            for (int nodeIndex = 0; nodeIndex < graph.Nodes.Count; nodeIndex++)
            {
                if (graph.Nodes[nodeIndex].ParentIndex >= 0)
                    continue;

                graph.Nodes[nodeIndex].DepthFromRoot = 0;
                if (graph.Nodes[nodeIndex].GenerationStep < 0)
                {
                    graph.Nodes[nodeIndex].GenerationStep = 0;
                }

                queue.Enqueue(nodeIndex);
                visited[nodeIndex] = true;
            }

            while (queue.Count > 0)
            {
                int index = queue.Dequeue();
                ProceduralBranchNode node = graph.Nodes[index];

                foreach (int childIndex in node.ChildIndices)
                {
                    ProceduralBranchNode child = graph.Nodes[childIndex];
                    child.DepthFromRoot = node.DepthFromRoot + 1;
                    if (child.GenerationStep < 0)
                    {
                        child.GenerationStep = child.DepthFromRoot;
                    }

                    // The visited flags make sure each node is enqueued at most once.
                    if (visited[childIndex])
                        continue;

                    visited[childIndex] = true;
                    queue.Enqueue(childIndex);
                }
            }

            // Nodes never reached from a root fall back to depth 0, and to step 0 when their step
            // is unset. One example is a node whose parent index lies past the end of the list.
            for (int nodeIndex = 0; nodeIndex < graph.Nodes.Count; nodeIndex++)
            {
                if (visited[nodeIndex])
                    continue;

                graph.Nodes[nodeIndex].DepthFromRoot = 0;
                if (graph.Nodes[nodeIndex].GenerationStep < 0)
                {
                    graph.Nodes[nodeIndex].GenerationStep = 0;
                }
            }
        }

        /// <summary>
        /// Stores, for each node, the number of edges on its longest path down to a leaf: a leaf
        /// gets 0, and the top node of a three-node chain gets 2. The cache uses -1 for not yet
        /// computed, so each node is computed once while the outer loop visits nodes in any order.
        /// </summary>
        private static void BakeDepthToLeaf(ProceduralBranchGraph graph)
        {
            int[] cache = new int[graph.Nodes.Count];
            for (int index = 0; index < cache.Length; index++)
            {
                cache[index] = -1;
            }

            for (int nodeIndex = 0; nodeIndex < graph.Nodes.Count; nodeIndex++)
            {
                graph.Nodes[nodeIndex].DepthToLeaf = CalculateDepthToLeaf(graph, nodeIndex, cache);
            }
        }

        /// <summary>
        /// Memoised recursion: the result is one more than the deepest child, or 0 for a node
        /// without children.
        /// </summary>
        private static int CalculateDepthToLeaf(ProceduralBranchGraph graph, int nodeIndex, int[] cache)
        {
            if (cache[nodeIndex] >= 0)
                return cache[nodeIndex];

            ProceduralBranchNode node = graph.Nodes[nodeIndex];
            int depth = 0;
            foreach (int childIndex in node.ChildIndices)
            {
                depth = Mathf.Max(depth, CalculateDepthToLeaf(graph, childIndex, cache) + 1);
            }

            cache[nodeIndex] = depth;
            return depth;
        }

        /// <summary>
        /// Uses the same breadth-first order as the depth pass and sums straight-line segment
        /// lengths from the root. For a root at the origin, a child at (0,3,0) and a grandchild at
        /// (4,3,0), the distances are 0, 3 and 7. Unreached nodes get 0.
        /// </summary>
        private static void BakeDistanceFromRoot(ProceduralBranchGraph graph)
        {
            Queue<int> queue = new Queue<int>();
            bool[] visited = new bool[graph.Nodes.Count];

            for (int nodeIndex = 0; nodeIndex < graph.Nodes.Count; nodeIndex++)
            {
                if (graph.Nodes[nodeIndex].ParentIndex >= 0)
                    continue;

                graph.Nodes[nodeIndex].DistanceFromRoot = 0f;
                queue.Enqueue(nodeIndex);
                visited[nodeIndex] = true;
            }

            while (queue.Count > 0)
            {
                int index = queue.Dequeue();
                ProceduralBranchNode node = graph.Nodes[index];

                foreach (int childIndex in node.ChildIndices)
                {
                    ProceduralBranchNode child = graph.Nodes[childIndex];
                    child.DistanceFromRoot = node.DistanceFromRoot + Vector3.Distance(node.Position, child.Position);

                    if (visited[childIndex])
                        continue;

                    visited[childIndex] = true;
                    queue.Enqueue(childIndex);
                }
            }

            for (int nodeIndex = 0; nodeIndex < graph.Nodes.Count; nodeIndex++)
            {
                if (visited[nodeIndex])
                    continue;

                graph.Nodes[nodeIndex].DistanceFromRoot = 0f;
            }
        }

        /// <summary>
        /// Counts the nodes in each subtree, the node itself included: a leaf has mass 1, and a
        /// node with two leaf children has mass 3. The -1 sentinel marks uncomputed entries; this
        /// works because every real mass is at least 1.
        /// </summary>
        private static void BakeSubtreeMass(ProceduralBranchGraph graph)
        {
            float[] cache = new float[graph.Nodes.Count];
            for (int index = 0; index < cache.Length; index++)
            {
                cache[index] = -1f;
            }

            for (int nodeIndex = 0; nodeIndex < graph.Nodes.Count; nodeIndex++)
            {
                graph.Nodes[nodeIndex].SubtreeMass = CalculateSubtreeMass(graph, nodeIndex, cache);
            }
        }

        private static float CalculateSubtreeMass(ProceduralBranchGraph graph, int nodeIndex, float[] cache)
        {
            if (cache[nodeIndex] >= 0f)
                return cache[nodeIndex];

            ProceduralBranchNode node = graph.Nodes[nodeIndex];
            float mass = 1f;
            foreach (int childIndex in node.ChildIndices)
            {
                mass += CalculateSubtreeMass(graph, childIndex, cache);
            }

            cache[nodeIndex] = mass;
            return mass;
        }

        /// <summary>
        /// Demand flows up from the tips. A leaf carries the tip demand, and every other node
        /// carries the sum of its children's demand but never less than the tip demand. With tip
        /// demand 1, a fork over two leaves carries 2, and a single-child chain above that fork
        /// also carries 2.
        /// </summary>
        private static void BakeSupportedDemand(ProceduralBranchGraph graph, float tipDemand)
        {
            float[] cache = new float[graph.Nodes.Count];
            for (int index = 0; index < cache.Length; index++)
            {
                cache[index] = -1f;
            }

            // Keeps demand strictly positive, so every cached value stays clear of the -1
            // sentinel.
            float resolvedTipDemand = Mathf.Max(0.0001f, tipDemand);
            for (int nodeIndex = 0; nodeIndex < graph.Nodes.Count; nodeIndex++)
            {
                graph.Nodes[nodeIndex].SupportedDemand = CalculateSupportedDemand(graph, nodeIndex, cache, resolvedTipDemand);
            }
        }

        private static float CalculateSupportedDemand(ProceduralBranchGraph graph, int nodeIndex, float[] cache, float tipDemand)
        {
            if (cache[nodeIndex] >= 0f)
                return cache[nodeIndex];

            ProceduralBranchNode node = graph.Nodes[nodeIndex];
            if (node.ChildIndices.Count == 0)
            {
                cache[nodeIndex] = tipDemand;
                return tipDemand;
            }

            float childDemandSum = 0f;
            foreach (int childIndex in node.ChildIndices)
            {
                childDemandSum += CalculateSupportedDemand(graph, childIndex, cache, tipDemand);
            }

            cache[nodeIndex] = Mathf.Max(tipDemand, childDemandSum);
            return cache[nodeIndex];
        }

        /// <summary>
        /// In the first pass, each node's tangent is the sum of its incoming segment from the
        /// parent and its outgoing segments to every child. The segments are summed before
        /// normalising, so longer ones weigh more. Example: parent at the origin, node at (0,1,0)
        /// and children at (1,2,0) and (-1,2,0) sum to (0,3,0), which normalises to up. A near-zero
        /// sum, as for a lone node, falls back to up.
        /// </summary>
        private static void BakeTangents(ProceduralBranchGraph graph)
        {
            for (int nodeIndex = 0; nodeIndex < graph.Nodes.Count; nodeIndex++)
            {
                ProceduralBranchNode node = graph.Nodes[nodeIndex];
                Vector3 tangent = Vector3.zero;

                if (node.ParentIndex >= 0 && node.ParentIndex < graph.Nodes.Count)
                {
                    tangent += node.Position - graph.Nodes[node.ParentIndex].Position;
                }

                foreach (int childIndex in node.ChildIndices)
                {
                    tangent += graph.Nodes[childIndex].Position - node.Position;
                }

                if (tangent.sqrMagnitude < 0.00001f)
                {
                    tangent = Vector3.up;
                }

                node.Tangent = tangent.normalized;
            }

            // The second pass propagates rotations from the roots, because each child's frame is
            // derived from its parent's already-set rotation. This is why it runs breadth-first
            // and after all tangents exist.
            Queue<int> queue = new Queue<int>();
            bool[] visited = new bool[graph.Nodes.Count];

            for (int nodeIndex = 0; nodeIndex < graph.Nodes.Count; nodeIndex++)
            {
                if (graph.Nodes[nodeIndex].ParentIndex >= 0)
                    continue;

                graph.Nodes[nodeIndex].Rotation = BuildRootRotation(graph.Nodes[nodeIndex].Tangent);
                queue.Enqueue(nodeIndex);
                visited[nodeIndex] = true;
            }

            while (queue.Count > 0)
            {
                int index = queue.Dequeue();
                ProceduralBranchNode node = graph.Nodes[index];

                foreach (int childIndex in node.ChildIndices)
                {
                    ProceduralBranchNode child = graph.Nodes[childIndex];
                    child.Rotation = BuildChildRotation(node.Rotation, child.Tangent);

                    if (visited[childIndex])
                        continue;

                    visited[childIndex] = true;
                    queue.Enqueue(childIndex);
                }
            }

            // Nodes not reached from a root get a rotation built from their own tangent alone.
            for (int nodeIndex = 0; nodeIndex < graph.Nodes.Count; nodeIndex++)
            {
                if (visited[nodeIndex])
                    continue;

                graph.Nodes[nodeIndex].Rotation = BuildRootRotation(graph.Nodes[nodeIndex].Tangent);
            }
        }

        /// <summary>
        /// Looks along the tangent with world up as the roll hint. It switches to world forward
        /// when the tangent is within about 8 degrees of vertical, where up would give LookRotation
        /// no clear roll.
        /// </summary>
        private static Quaternion BuildRootRotation(Vector3 tangent)
        {
            Vector3 up = Mathf.Abs(Vector3.Dot(tangent, Vector3.up)) > 0.99f ? Vector3.forward : Vector3.up;
            return Quaternion.LookRotation(tangent, up);
        }

        /// <summary>
        /// Carries the parent's roll over to the new tangent by projecting the parent's up onto the
        /// plane perpendicular to that tangent, so a bending branch twists as little as possible.
        /// If the parent's up lies along the new tangent, its right axis is tried instead. If both
        /// vanish, the frame restarts from world axes.
        /// </summary>
        private static Quaternion BuildChildRotation(Quaternion parentRotation, Vector3 tangent)
        {
            Vector3 projectedUp = Vector3.ProjectOnPlane(parentRotation * Vector3.up, tangent);
            if (projectedUp.sqrMagnitude < 0.00001f)
            {
                projectedUp = Vector3.ProjectOnPlane(parentRotation * Vector3.right, tangent);
            }

            if (projectedUp.sqrMagnitude < 0.00001f)
            {
                return BuildRootRotation(tangent);
            }

            return Quaternion.LookRotation(tangent, projectedUp.normalized);
        }

        /// <summary>
        /// Maps supported demand to radius by a power law. Demand is raised to 1/exponent, placed
        /// between the smallest possible value (tip demand alone) and the largest in the graph, and
        /// lerped from the min to the max radius. Example with tip demand 1, exponent 2, min 0.02,
        /// max 0.1, scale 1 and largest demand 9: the range is 1 to 3, a node with demand 4 gives
        /// 2, t is 0.5 and the radius is 0.06, while leaves get 0.02.
        /// </summary>
        private static void BakeRadius(ProceduralBranchGraph graph, ProceduralBranchWidthSettings widthSettings)
        {
            // Inputs are clamped so the min radius is non-negative, the max is at least the min,
            // the scale is non-negative and the exponent stays above zero for the division below.
            float minRadius = Mathf.Max(0f, widthSettings.MinStructuralRadius);
            float maxRadius = Mathf.Max(minRadius, widthSettings.MaxStructuralRadius);
            float radiusScale = Mathf.Max(0f, widthSettings.StructuralRadiusScale);
            float tipDemand = Mathf.Max(0.0001f, widthSettings.TipDemand);
            float radiusExponent = Mathf.Max(0.01f, widthSettings.DemandRadiusExponent);
            float minNormalized = Mathf.Pow(tipDemand, 1f / radiusExponent);
            float maxNormalized = minNormalized;

            foreach (ProceduralBranchNode node in graph.Nodes)
            {
                maxNormalized = Mathf.Max(
                    maxNormalized,
                    Mathf.Pow(Mathf.Max(tipDemand, node.SupportedDemand), 1f / radiusExponent));
            }

            foreach (ProceduralBranchNode node in graph.Nodes)
            {
                float normalized = Mathf.Pow(Mathf.Max(tipDemand, node.SupportedDemand), 1f / radiusExponent);
                // When every node has the same normalised value, as in a single unforked chain,
                // the range is empty and every node takes the minimum radius.
                float t = maxNormalized > minNormalized + 0.00001f
                    ? Mathf.InverseLerp(minNormalized, maxNormalized, normalized)
                    : 0f;

                node.StructuralRadius = Mathf.Lerp(minRadius, maxRadius, t) * radiusScale;
                // Radius is reset to the structural value on every bake, so any earlier per-node
                // radius is overwritten.
                node.Radius = node.StructuralRadius;
            }
        }

        /// <summary>
        /// Replaces the edge list with one edge per node that has an in-range parent, in
        /// child-index order, pointing from parent to child. Each edge's step is the later of the
        /// two node steps, and its radii and length come from the nodes as just baked.
        /// </summary>
        private static void RebuildEdges(ProceduralBranchGraph graph)
        {
            graph.Edges.Clear();
            for (int childIndex = 0; childIndex < graph.Nodes.Count; childIndex++)
            {
                ProceduralBranchNode childNode = graph.Nodes[childIndex];
                if (childNode.ParentIndex < 0 || childNode.ParentIndex >= graph.Nodes.Count)
                    continue;

                ProceduralBranchNode parentNode = graph.Nodes[childNode.ParentIndex];
                graph.Edges.Add(new ProceduralBranchEdge
                {
                    StartNodeIndex = childNode.ParentIndex,
                    EndNodeIndex = childIndex,
                    GenerationStep = Mathf.Max(childNode.GenerationStep, parentNode.GenerationStep),
                    Length = Vector3.Distance(parentNode.Position, childNode.Position),
                    RadiusStart = parentNode.Radius,
                    RadiusEnd = childNode.Radius,
                    Color = childNode.Color
                });
            }
        }

        /// <summary>
        /// Walks down from the first child while the current node has exactly one child, so the
        /// strand ends at the first leaf or fork, which is included as its last node. Because the
        /// start node is added first, a strand always holds at least two nodes.
        /// </summary>
        private static ProceduralBranchStrand BuildStrand(
            ProceduralBranchGraph graph,
            int strandIndex,
            int startNodeIndex,
            int firstChildIndex)
        {
            ProceduralBranchStrand strand = CreateStrand(strandIndex, -1, startNodeIndex, firstChildIndex);
            List<int> nodeIndices = new List<int> { startNodeIndex };
            int currentNodeIndex = firstChildIndex;

            while (true)
            {
                nodeIndices.Add(currentNodeIndex);
                ProceduralBranchNode currentNode = graph.Nodes[currentNodeIndex];
                if (currentNode.ChildIndices.Count != 1)
                    break;

                currentNodeIndex = currentNode.ChildIndices[0];
            }

            strand.EndNodeIndex = nodeIndices[nodeIndices.Count - 1];
            BuildStrandSamples(graph, nodeIndices, strand);
            return strand;
        }

        /// <summary>
        /// Adds one sample per node, with distances measured along the strand and from the root.
        /// The root distance is the start node's parent-chain length plus the distance walked so
        /// far. A strand starting 5 units from the root with segments 2 and 3 gives samples at 5, 7
        /// and 10 and a strand length of 5.
        /// </summary>
        private static void BuildStrandSamples(
            ProceduralBranchGraph graph,
            List<int> nodeIndices,
            ProceduralBranchStrand strand)
        {
            if (nodeIndices.Count == 0)
                return;

            float accumulatedLength = 0f;
            // Found by walking parent links rather than by reading the node's DistanceFromRoot
            // field.
            float distanceFromRootPrefix = GetDistanceFromRoot(graph, nodeIndices[0]);

            for (int sampleIndex = 0; sampleIndex < nodeIndices.Count; sampleIndex++)
            {
                if (sampleIndex > 0)
                {
                    accumulatedLength += Vector3.Distance(
                        graph.Nodes[nodeIndices[sampleIndex - 1]].Position,
                        graph.Nodes[nodeIndices[sampleIndex]].Position);
                }

                strand.Samples.Add(CreateSample(
                    graph,
                    nodeIndices[sampleIndex],
                    accumulatedLength,
                    distanceFromRootPrefix + accumulatedLength));
            }

            strand.Length = accumulatedLength;
            // Frames are rebuilt from the sample positions and replace the tangent and rotation
            // copied from the nodes. At a fork, the first sample therefore follows the strand
            // rather than the node's averaged tangent.
            BakeStrandFrames(strand);
        }

        private static ProceduralBranchStrand CreateStrand(
            int strandIndex,
            int parentStrandIndex,
            int startNodeIndex,
            int endNodeIndex)
        {
            return new ProceduralBranchStrand
            {
                StrandIndex = strandIndex,
                ParentStrandIndex = parentStrandIndex,
                StartNodeIndex = startNodeIndex,
                EndNodeIndex = endNodeIndex
            };
        }

        /// <summary>
        /// Copies a node's baked position, frame, radius, step and colour into a sample with the
        /// given distances.
        /// </summary>
        private static ProceduralBranchStrandSample CreateSample(
            ProceduralBranchGraph graph,
            int nodeIndex,
            float distanceFromStrandStart,
            float distanceFromRoot)
        {
            ProceduralBranchNode node = graph.Nodes[nodeIndex];
            return new ProceduralBranchStrandSample
            {
                NodeIndex = nodeIndex,
                Position = node.Position,
                Tangent = node.Tangent,
                Rotation = node.Rotation,
                Radius = node.Radius,
                GenerationStep = node.GenerationStep,
                DistanceFromStrandStart = distanceFromStrandStart,
                DistanceFromRoot = distanceFromRoot,
                Color = node.Color
            };
        }

        /// <summary>
        /// Gives each sample a tangent along the strand's polyline. The first rotation is built
        /// from world axes, and each later one is carried over from the previous sample, so roll
        /// stays continuous along the strand.
        /// </summary>
        private static void BakeStrandFrames(ProceduralBranchStrand strand)
        {
            if (strand.Samples.Count == 0)
                return;

            for (int sampleIndex = 0; sampleIndex < strand.Samples.Count; sampleIndex++)
            {
                Vector3 tangent = GetStrandSampleTangent(strand.Samples, sampleIndex);
                strand.Samples[sampleIndex].Tangent = tangent;

                if (sampleIndex == 0)
                {
                    strand.Samples[sampleIndex].Rotation = BuildRootRotation(tangent);
                }
                else
                {
                    strand.Samples[sampleIndex].Rotation = BuildChildRotation(
                        strand.Samples[sampleIndex - 1].Rotation,
                        tangent);
                }
            }
        }

        /// <summary>
        /// End samples use their single segment. Interior samples add the incoming and outgoing
        /// unit directions, which bisects the bend. A full reversal cancels to zero, so the
        /// outgoing direction is used, or the incoming one if that is also zero. A lone sample gets
        /// up.
        /// </summary>
        private static Vector3 GetStrandSampleTangent(List<ProceduralBranchStrandSample> samples, int sampleIndex)
        {
            if (samples.Count == 1)
                return Vector3.up;

            if (sampleIndex == 0)
            {
                return GetSafeDirection(samples[0].Position, samples[1].Position);
            }

            if (sampleIndex == samples.Count - 1)
            {
                return GetSafeDirection(samples[sampleIndex - 1].Position, samples[sampleIndex].Position);
            }

            Vector3 previousDirection = GetSafeDirection(samples[sampleIndex - 1].Position, samples[sampleIndex].Position);
            Vector3 nextDirection = GetSafeDirection(samples[sampleIndex].Position, samples[sampleIndex + 1].Position);
            Vector3 blended = previousDirection + nextDirection;
            if (blended.sqrMagnitude < 0.00001f)
            {
                blended = nextDirection.sqrMagnitude > 0.00001f ? nextDirection : previousDirection;
            }

            return blended.sqrMagnitude > 0.00001f ? blended.normalized : Vector3.up;
        }

        /// <summary>
        /// Returns the unit direction between two points, or the zero vector when they coincide, so
        /// callers can detect a degenerate segment.
        /// </summary>
        private static Vector3 GetSafeDirection(Vector3 from, Vector3 to)
        {
            Vector3 delta = to - from;
            return delta.sqrMagnitude > 0.00001f ? delta.normalized : Vector3.zero;
        }

        /// <summary>
        /// Sums segment lengths up the parent chain until it meets a root or a parent index outside
        /// the list.
        /// </summary>
        private static float GetDistanceFromRoot(ProceduralBranchGraph graph, int nodeIndex)
        {
            float distance = 0f;
            int currentNodeIndex = nodeIndex;

            while (currentNodeIndex >= 0 && currentNodeIndex < graph.Nodes.Count)
            {
                ProceduralBranchNode currentNode = graph.Nodes[currentNodeIndex];
                if (currentNode.ParentIndex < 0 || currentNode.ParentIndex >= graph.Nodes.Count)
                    break;

                ProceduralBranchNode parentNode = graph.Nodes[currentNode.ParentIndex];
                distance += Vector3.Distance(parentNode.Position, currentNode.Position);
                currentNodeIndex = currentNode.ParentIndex;
            }

            return distance;
        }

        /// <summary>
        /// A root starts strands only if it has children. Any other node starts strands unless it
        /// has exactly one child, which makes it an interior point of a strand.
        /// </summary>
        private static bool IsStrandStartNode(ProceduralBranchNode node)
        {
            if (node.ParentIndex < 0)
                return node.ChildIndices.Count > 0;

            return node.ChildIndices.Count != 1;
        }

        /// <summary>
        /// Connections list the parent first and then the children in stored order; SortConnections
        /// later reorders them by angle around the tangent. A zero-length tangent falls back to up.
        /// </summary>
        private static ProceduralBranchMeshNodeBakeData BakeMeshNode(ProceduralBranchGraph graph, int nodeIndex)
        {
            ProceduralBranchNode node = graph.Nodes[nodeIndex];
            ProceduralBranchMeshNodeBakeData meshNode = new ProceduralBranchMeshNodeBakeData
            {
                NodeIndex = nodeIndex,
                TopologyKind = ClassifyTopology(node)
            };

            Vector3 tangent = node.Tangent.sqrMagnitude > 0.00001f ? node.Tangent.normalized : Vector3.up;
            Vector3 referenceDirection = GetReferenceConnectionDirection(graph, nodeIndex, tangent);
            BuildFrame(tangent, referenceDirection, out Vector3 frameNormal, out Vector3 frameBinormal);

            meshNode.FrameNormal = frameNormal;
            meshNode.FrameBinormal = frameBinormal;

            if (node.ParentIndex >= 0 && node.ParentIndex < graph.Nodes.Count)
            {
                meshNode.ConnectionNeighborIndices.Add(node.ParentIndex);
                meshNode.ConnectionDirections.Add((graph.Nodes[node.ParentIndex].Position - node.Position).normalized);
            }

            foreach (int childIndex in node.ChildIndices)
            {
                if (childIndex < 0 || childIndex >= graph.Nodes.Count)
                    continue;

                meshNode.ConnectionNeighborIndices.Add(childIndex);
                meshNode.ConnectionDirections.Add((graph.Nodes[childIndex].Position - node.Position).normalized);
            }

            SortConnections(meshNode, tangent);
            return meshNode;
        }

        /// <summary>
        /// A root with one child counts as Root, and a non-root with one child counts as Chain. Any
        /// node with two or more children is a Fork, whether or not it has a parent. Only the sign
        /// of ParentIndex is checked, not whether it is in range.
        /// </summary>
        private static ProceduralBranchNodeTopologyKind ClassifyTopology(ProceduralBranchNode node)
        {
            bool hasParent = node.ParentIndex >= 0;
            int childCount = node.ChildIndices.Count;

            if (!hasParent && childCount == 0)
                return ProceduralBranchNodeTopologyKind.Isolated;

            if (!hasParent)
                return childCount <= 1 ? ProceduralBranchNodeTopologyKind.Root : ProceduralBranchNodeTopologyKind.Fork;

            if (childCount == 0)
                return ProceduralBranchNodeTopologyKind.Leaf;

            return childCount <= 1 ? ProceduralBranchNodeTopologyKind.Chain : ProceduralBranchNodeTopologyKind.Fork;
        }

        /// <summary>
        /// Picks the direction that becomes the frame's zero angle. It prefers the direction toward
        /// the parent when the parent sits at a distinct position, then toward the first child at a
        /// distinct position. Failing both, it uses a direction perpendicular to the tangent built
        /// from world up, or from world right when the tangent is near vertical.
        /// </summary>
        private static Vector3 GetReferenceConnectionDirection(ProceduralBranchGraph graph, int nodeIndex, Vector3 tangent)
        {
            ProceduralBranchNode node = graph.Nodes[nodeIndex];

            if (node.ParentIndex >= 0 && node.ParentIndex < graph.Nodes.Count)
            {
                Vector3 parentDirection = graph.Nodes[node.ParentIndex].Position - node.Position;
                if (parentDirection.sqrMagnitude > 0.00001f)
                {
                    return parentDirection.normalized;
                }
            }

            foreach (int childIndex in node.ChildIndices)
            {
                if (childIndex < 0 || childIndex >= graph.Nodes.Count)
                    continue;

                Vector3 childDirection = graph.Nodes[childIndex].Position - node.Position;
                if (childDirection.sqrMagnitude > 0.00001f)
                {
                    return childDirection.normalized;
                }
            }

            return Vector3.Cross(
                Mathf.Abs(Vector3.Dot(tangent, Vector3.up)) > 0.99f ? Vector3.right : Vector3.up,
                tangent).normalized;
        }

        /// <summary>
        /// Builds an orthonormal pair perpendicular to the tangent. The normal is the reference
        /// direction with its along-tangent part removed, and the binormal completes a frame with
        /// the tangent. A reference parallel to the tangent falls back to world up or right.
        /// </summary>
        private static void BuildFrame(
            Vector3 tangent,
            Vector3 referenceDirection,
            out Vector3 frameNormal,
            out Vector3 frameBinormal)
        {
            frameNormal = Vector3.ProjectOnPlane(referenceDirection, tangent);
            if (frameNormal.sqrMagnitude < 0.00001f)
            {
                Vector3 fallback = Mathf.Abs(Vector3.Dot(tangent, Vector3.up)) > 0.99f ? Vector3.right : Vector3.up;
                frameNormal = Vector3.ProjectOnPlane(fallback, tangent);
            }

            frameNormal.Normalize();
            frameBinormal = Vector3.Cross(tangent, frameNormal).normalized;
        }

        /// <summary>
        /// Orders connections by their angle around the tangent, measured from the frame normal
        /// toward the binormal, in the range -π to π. A neighbour along the normal gets 0, one
        /// along the binormal gets π/2 and one along the negative binormal gets -π/2, so it sorts
        /// first. Directions lying along the tangent are treated as pointing along the normal.
        /// </summary>
        private static void SortConnections(ProceduralBranchMeshNodeBakeData meshNode, Vector3 tangent)
        {
            List<(int neighborIndex, Vector3 direction, float angle)> sortedConnections =
                new List<(int neighborIndex, Vector3 direction, float angle)>(meshNode.ConnectionNeighborIndices.Count);

            for (int i = 0; i < meshNode.ConnectionNeighborIndices.Count; i++)
            {
                Vector3 projected = Vector3.ProjectOnPlane(meshNode.ConnectionDirections[i], tangent);
                if (projected.sqrMagnitude < 0.00001f)
                {
                    projected = meshNode.FrameNormal;
                }
                else
                {
                    projected.Normalize();
                }

                float angle = Mathf.Atan2(
                    Vector3.Dot(projected, meshNode.FrameBinormal),
                    Vector3.Dot(projected, meshNode.FrameNormal));

                sortedConnections.Add((
                    meshNode.ConnectionNeighborIndices[i],
                    meshNode.ConnectionDirections[i],
                    angle));
            }

            // List.Sort is not stable, so connections with equal angles may come out in either
            // order.
            sortedConnections.Sort((a, b) => a.angle.CompareTo(b.angle));

            // Both lists are rebuilt together, so index i in each still describes the same
            // neighbour.
            meshNode.ConnectionNeighborIndices.Clear();
            meshNode.ConnectionDirections.Clear();

            foreach (var connection in sortedConnections)
            {
                meshNode.ConnectionNeighborIndices.Add(connection.neighborIndex);
                meshNode.ConnectionDirections.Add(connection.direction);
            }
        }

        /// <summary>
        /// Returns a central difference over the neighbours, unnormalised. Closed paths wrap: with
        /// four points, index 0 uses points 3 and 1, and index 3 uses points 2 and 0. Open ends use
        /// a one-sided difference, and a single point returns forward.
        /// </summary>
        private static Vector3 GetPathTangent(IReadOnlyList<Vector3> positions, int index, bool closed)
        {
            if (positions.Count == 1)
                return Vector3.forward;

            if (closed)
            {
                Vector3 previous = positions[(index - 1 + positions.Count) % positions.Count];
                Vector3 next = positions[(index + 1) % positions.Count];
                return next - previous;
            }

            if (index == 0)
                return positions[1] - positions[0];

            if (index == positions.Count - 1)
                return positions[index] - positions[index - 1];

            return positions[index + 1] - positions[index - 1];
        }
    }
}
