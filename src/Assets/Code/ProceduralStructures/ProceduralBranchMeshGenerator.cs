/*
 * Builds a tube mesh from a branch graph, showing only the growth reached by a cutoff step.
 * Generate bakes the graph, then gives each node an activation and a visible radius, and adds a
 * ring of vertices for every fully grown node. It then walks the edges, stitching the two rings of
 * each finished edge; a partly grown edge gets an interpolated ring and a closing cap instead. A
 * last pass caps the base of nodes with no finished incoming edge and the tip of nodes with no
 * outgoing edge. The vertex, normal and UV lists grow together, so one index addresses all three.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Assets.Code.ProceduralStructures
{
    /// <summary>
    /// Бэйк-данные для меша — что использовать при генерации сетки.
    /// </summary>
    [System.Serializable]
    public class ProceduralBranchMeshNodeBakeData
    {
        public int NodeIndex;

        /// <summary>
        /// Read by ShouldAlignByOffset: stitching skips the ring-offset search only when both ends
        /// of an edge are Chain nodes.
        /// </summary>
        public ProceduralBranchNodeTopologyKind TopologyKind;

        public Vector3 FrameNormal = Vector3.right;

        public Vector3 FrameBinormal = Vector3.up;

        public List<int> ConnectionNeighborIndices = new List<int>();

        public List<Vector3> ConnectionDirections = new List<Vector3>();
    }

    /// <summary>
    /// Generate indexes Nodes by graph node index, so this list has to run parallel to graph.Nodes.
    /// </summary>
    [System.Serializable]
    public class ProceduralBranchMeshBakeData
    {
        public List<ProceduralBranchMeshNodeBakeData> Nodes =
            new List<ProceduralBranchMeshNodeBakeData>();
    }

    public class ProceduralBranchMeshGenerator
    {
        /// <summary>
        /// Activations and edge progress within 0.001 of 1 count as fully grown, so float rounding
        /// near the end of a step still completes a node.
        /// </summary>
        internal const float FullVisibilityThreshold = 0.999f;

        /// <summary>
        /// The default maxGenerationStep of float.MaxValue passes the int.MaxValue test in
        /// GetNodeActivation, so every node is fully active and the whole graph is built.
        /// </summary>
        public void Generate(
            Mesh targetMesh,
            ProceduralBranchGraph graph,
            float maxGenerationStep = float.MaxValue,
            int radialSegments = 10,
            float sproutThickness = 0.001f,
            float localThicknessWeight = 0.2f,
            float downstreamThicknessExponent = 2.5f,
            float globalThicknessExponent = 1.75f)
        {
            if (targetMesh == null)
            {
                Debug.LogWarning("ProceduralBranchMeshGenerator: target mesh is null");
                return;
            }

            // The mesh is cleared before the graph is checked, so a null or empty graph leaves an
            // empty mesh rather than the previous one.
            targetMesh.Clear();

            if (graph == null || graph.Nodes == null || graph.Nodes.Count == 0)
            {
                Debug.LogWarning("ProceduralBranchMeshGenerator: graph has no nodes");
                return;
            }

            // The graph is baked first, and the mesh bake data (topology kinds used for stitching)
            // is then read from the baked graph.
            ProceduralStructureBaker.BakeBranchGraph(graph);
            ProceduralBranchMeshBakeData meshBakeData =
                ProceduralStructureBaker.BakeBranchMeshData(graph);

            // Fewer than three points cannot form a closed ring, so smaller counts are raised to
            // 3.
            radialSegments = Mathf.Max(3, radialSegments);

            List<Vector3> vertices = new List<Vector3>();
            List<Vector3> normals = new List<Vector3>();
            List<int> triangles = new List<int>();
            List<Vector2> uvs = new List<Vector2>();

            // A value of -1 in ringStartByNode means the node has no ring. A value of -1 in
            // visibleMassCache means the mass is not computed yet; real masses are never negative.
            int[] ringStartByNode = new int[graph.Nodes.Count];
            bool[] nodeIsComplete = new bool[graph.Nodes.Count];
            float[] activationByNode = new float[graph.Nodes.Count];
            float[] visibleRadiusByNode = new float[graph.Nodes.Count];
            int[] completedIncomingEdgesCount = new int[graph.Nodes.Count];
            int[] outgoingEdgesCount = new int[graph.Nodes.Count];
            float[] visibleMassCache = new float[graph.Nodes.Count];

            for (int i = 0; i < ringStartByNode.Length; i++)
            {
                ringStartByNode[i] = -1;
                visibleMassCache[i] = -1f;
            }

            for (int nodeIndex = 0; nodeIndex < graph.Nodes.Count; nodeIndex++)
            {
                ProceduralBranchNode node = graph.Nodes[nodeIndex];

                activationByNode[nodeIndex] = GetNodeActivation(
                    node.GenerationStep,
                    maxGenerationStep);

                visibleRadiusByNode[nodeIndex] = GetVisibleRadius(
                    graph,
                    nodeIndex,
                    maxGenerationStep,
                    visibleMassCache,
                    sproutThickness,
                    localThicknessWeight,
                    downstreamThicknessExponent,
                    globalThicknessExponent);

                // Only complete nodes get a ring. A partly active node is drawn only as the
                // interpolated tip of its incoming edge.
                nodeIsComplete[nodeIndex] = activationByNode[nodeIndex] >= FullVisibilityThreshold;

                if (!nodeIsComplete[nodeIndex])
                {
                    continue;
                }

                ringStartByNode[nodeIndex] = AddRing(
                    node,
                    visibleRadiusByNode[nodeIndex],
                    radialSegments,
                    vertices,
                    normals,
                    uvs);
            }

            foreach (ProceduralBranchEdge edge in graph.Edges)
            {
                ProceduralBranchNode startNode = graph.Nodes[edge.StartNodeIndex];
                ProceduralBranchNode endNode = graph.Nodes[edge.EndNodeIndex];

                float edgeProgress = GetEdgeProgress(startNode, endNode, maxGenerationStep);

                // An edge gets no geometry until its start node has passed its own step (see
                // GetEdgeProgress).
                if (edgeProgress <= 0f)
                {
                    continue;
                }

                int startRing = ringStartByNode[edge.StartNodeIndex];

                // The start node has no ring when it is not complete, so there is nothing to
                // stitch from.
                if (startRing < 0)
                {
                    continue;
                }

                // Partial edges are counted too, so a node with a growing child does not also get
                // a tip cap.
                outgoingEdgesCount[edge.StartNodeIndex]++;

                // A full stitch needs both the edge to be finished and the end node to own a ring.
                if (edgeProgress >= FullVisibilityThreshold &&
                    ringStartByNode[edge.EndNodeIndex] >= 0)
                {
                    // This counts completed edges arriving at the end node. A
                    // node with none gets the inverted cap at its base below.
                    completedIncomingEdgesCount[edge.EndNodeIndex]++;

                    StitchRings(
                        startNode,
                        endNode,
                        meshBakeData.Nodes[edge.StartNodeIndex],
                        meshBakeData.Nodes[edge.EndNodeIndex],
                        startRing,
                        ringStartByNode[edge.EndNodeIndex],
                        radialSegments,
                        triangles);
                }
                else
                {
                    // For example, progress 0.4 places the new ring 40% of the way from start to
                    // end. Its radius is taken 40% of the way between the two visible radii.
                    ProceduralBranchNode interpolatedNode = InterpolateNode(
                        startNode,
                        endNode,
                        edgeProgress);

                    float interpolatedRadius = Mathf.Lerp(
                        visibleRadiusByNode[edge.StartNodeIndex],
                        visibleRadiusByNode[edge.EndNodeIndex],
                        edgeProgress);

                    int interpolatedRingStart = AddRing(
                        interpolatedNode,
                        interpolatedRadius,
                        radialSegments,
                        vertices,
                        normals,
                        uvs);

                    // The end node's bake data stands in for the interpolated ring, so the
                    // alignment choice matches what the finished edge will use.
                    StitchRings(
                        startNode,
                        interpolatedNode,
                        meshBakeData.Nodes[edge.StartNodeIndex],
                        meshBakeData.Nodes[edge.EndNodeIndex],
                        startRing,
                        interpolatedRingStart,
                        radialSegments,
                        triangles);

                    // The growing tip is open, so it is closed with a forward-facing cap at the
                    // interpolated ring.
                    AddCap(
                        interpolatedNode,
                        interpolatedRingStart,
                        radialSegments,
                        false,
                        vertices,
                        normals,
                        uvs,
                        triangles);
                }
            }

            for (int nodeIndex = 0; nodeIndex < graph.Nodes.Count; nodeIndex++)
            {
                if (!nodeIsComplete[nodeIndex])
                {
                    continue;
                }

                int ringStart = ringStartByNode[nodeIndex];

                if (ringStart < 0)
                {
                    continue;
                }

                // Roots, and nodes whose parent edge is still growing, get an inverted cap facing
                // back along -Tangent at their base.
                if (completedIncomingEdgesCount[nodeIndex] == 0)
                {
                    AddCap(
                        graph.Nodes[nodeIndex],
                        ringStart,
                        radialSegments,
                        true,
                        vertices,
                        normals,
                        uvs,
                        triangles);
                }

                // Nodes with no visible outgoing edge get a forward cap as their tip.
                if (outgoingEdgesCount[nodeIndex] == 0)
                {
                    AddCap(
                        graph.Nodes[nodeIndex],
                        ringStart,
                        radialSegments,
                        false,
                        vertices,
                        normals,
                        uvs,
                        triangles);
                }
            }

            if (vertices.Count == 0 || triangles.Count == 0)
            {
                Debug.LogWarning("ProceduralBranchMeshGenerator: empty mesh output");
                return;
            }

            // 16-bit indices reach only vertex 65535, so larger meshes switch to 32-bit indices.
            targetMesh.indexFormat = vertices.Count > 65535
                ? IndexFormat.UInt32
                : IndexFormat.UInt16;

            targetMesh.SetVertices(vertices);
            targetMesh.SetNormals(normals);
            targetMesh.SetUVs(0, uvs);
            targetMesh.SetTriangles(triangles, 0);
            targetMesh.RecalculateBounds();
            targetMesh.RecalculateTangents();
        }

        /// <summary>
        /// Maps a node's step to a 0..1 activation that ramps over the unit interval before that
        /// step. For generationStep 5, a cutoff of 4 or less gives 0, 4.3 gives 0.3, and 5 or more
        /// gives 1. An infinite cutoff, or one at or above int.MaxValue, shows everything.
        /// </summary>
        internal static float GetNodeActivation(
            int generationStep,
            float maxGenerationStep)
        {
            if (float.IsPositiveInfinity(maxGenerationStep) ||
                maxGenerationStep >= int.MaxValue)
            {
                return 1f;
            }

            float appearStep = generationStep - 1f;

            if (maxGenerationStep <= appearStep)
            {
                return 0f;
            }

            if (maxGenerationStep >= generationStep)
            {
                return 1f;
            }

            return Mathf.Clamp01(maxGenerationStep - appearStep);
        }

        /// <summary>
        /// Returns how far along an edge growth has reached, from the start node's step to the end
        /// node's step. With start 3, end 5 and cutoff 4, the result is (4-3)/(5-3)=0.5. An edge
        /// only starts once the cutoff exceeds the start step, which is when the start node is
        /// fully active.
        /// </summary>
        private static float GetEdgeProgress(
            ProceduralBranchNode startNode,
            ProceduralBranchNode endNode,
            float maxGenerationStep)
        {
            float startActivation = GetNodeActivation(
                startNode.GenerationStep,
                maxGenerationStep);

            if (startActivation <= 0f)
            {
                return 0f;
            }

            int startStep = startNode.GenerationStep;
            // An end step equal to or below the start step is raised to start+0.0001. This avoids
            // dividing by zero and makes such an edge jump to 1 almost at once.
            float endStep = Mathf.Max(
                startStep + 0.0001f,
                endNode.GenerationStep);

            if (maxGenerationStep <= startStep)
            {
                return 0f;
            }

            return Mathf.Clamp01(
                (maxGenerationStep - startStep) /
                (endStep - startStep));
        }

        /// <summary>
        /// Interpolates from the smaller of sproutThickness and the structural radius up to the
        /// structural radius, by the thickness growth. With radius 0.2, sprout 0.001 and growth
        /// 0.5, the result is 0.1005.
        /// </summary>
        private static float GetVisibleRadius(
            ProceduralBranchGraph graph,
            int nodeIndex,
            float maxGenerationStep,
            float[] visibleMassCache,
            float sproutThickness,
            float localThicknessWeight,
            float downstreamThicknessExponent,
            float globalThicknessExponent)
        {
            ProceduralBranchNode node = graph.Nodes[nodeIndex];

            // A negative structural radius is treated as 0, and then the sprout term is also 0.
            float baseRadius = Mathf.Max(0f, node.StructuralRadius);
            float visibleMass = CalculateVisibleSubtreeMass(
                graph,
                nodeIndex,
                maxGenerationStep,
                visibleMassCache);

            float selfGrowth = GetNodeActivation(
                node.GenerationStep,
                maxGenerationStep);

            float thicknessGrowth = CalculateThicknessGrowth(
                graph,
                node,
                visibleMass,
                selfGrowth,
                maxGenerationStep,
                localThicknessWeight,
                downstreamThicknessExponent,
                globalThicknessExponent);

            return Mathf.Lerp(
                Mathf.Min(sproutThickness, baseRadius),
                baseRadius,
                thicknessGrowth);
        }

        /// <summary>
        /// Blends the node's own timeline growth with how much of its downstream subtree is
        /// visible, then scales by global growth. With weight 0.2, selfGrowth 1 and half the
        /// subtree visible: 0.5^2.5≈0.177, then 0.2+0.8*0.177≈0.34, times the global factor.
        /// </summary>
        private static float CalculateThicknessGrowth(
            ProceduralBranchGraph graph,
            ProceduralBranchNode node,
            float visibleMass,
            float selfGrowth,
            float maxGenerationStep,
            float localThicknessWeight,
            float downstreamThicknessExponent,
            float globalThicknessExponent)
        {
            // A weight outside 0..1 is clamped, so the two blend weights always sum to 1.
            float localWeight = Mathf.Clamp01(localThicknessWeight);
            float downstreamWeight = 1f - localWeight;

            // Базовый рост ветки по времени.
            float timelineGrowth = selfGrowth;

            // The exponent is floored at 0.01, so a zero or negative value cannot turn the curve
            // flat or inverted.
            float globalGrowth = Mathf.Pow(
                GetGlobalGrowth(graph, maxGenerationStep),
                Mathf.Max(0.01f, globalThicknessExponent));

            // Концевая ветка всегда начинает с sprout и растёт до своей базы.
            if (node.SubtreeMass <= 1.0001f)
            {
                return timelineGrowth * globalGrowth;
            }

            // The node's own activation is removed from its visible subtree mass. SubtreeMass
            // minus 1 is the full amount it is compared against, floored at 0.0001 to avoid
            // dividing by zero.
            float visibleDownstreamMass = Mathf.Max(
                0f,
                visibleMass - selfGrowth);

            float fullDownstreamMass = Mathf.Max(
                0.0001f,
                node.SubtreeMass - 1f);

            float subtreeProgress = Mathf.Clamp01(
                visibleDownstreamMass / fullDownstreamMass);

            // An exponent above 1 keeps the branch thin until most of its subtree has appeared.
            subtreeProgress = Mathf.Pow(
                subtreeProgress,
                Mathf.Max(0.01f, downstreamThicknessExponent));

            return Mathf.Clamp01(
                timelineGrowth * localWeight +
                subtreeProgress * downstreamWeight) * globalGrowth;
        }

        /// <summary>
        /// Overall growth fraction: (cutoff+1)/(graph max+1). With a graph max of 9, a cutoff of 4
        /// gives 0.5, and a cutoff of -1 gives 0. A graph with no positive max step gives 1 or 0
        /// depending only on the cutoff's sign.
        /// </summary>
        private static float GetGlobalGrowth(
            ProceduralBranchGraph graph,
            float maxGenerationStep)
        {
            if (graph == null || graph.MaxGenerationStep <= 0)
            {
                return maxGenerationStep >= 0f ? 1f : 0f;
            }

            return Mathf.Clamp01(
                (maxGenerationStep + 1f) /
                (graph.MaxGenerationStep + 1f));
        }

        /// <summary>
        /// Sums the activations of a node and all nodes reachable through ChildIndices. Results are
        /// memoised in the cache that Generate shares across all nodes, so each subtree is summed
        /// once per mesh build.
        /// </summary>
        private static float CalculateVisibleSubtreeMass(
            ProceduralBranchGraph graph,
            int nodeIndex,
            float maxGenerationStep,
            float[] cache)
        {
            if (cache[nodeIndex] >= 0f)
            {
                return cache[nodeIndex];
            }

            ProceduralBranchNode node = graph.Nodes[nodeIndex];

            float result = GetNodeActivation(
                node.GenerationStep,
                maxGenerationStep);

            foreach (int childIndex in node.ChildIndices)
            {
                result += CalculateVisibleSubtreeMass(
                    graph,
                    childIndex,
                    maxGenerationStep,
                    cache);
            }

            cache[nodeIndex] = result;
            return result;
        }

        /// <summary>
        /// Builds a temporary node with only Position, Tangent, Rotation and GenerationStep set.
        /// These are the fields that AddRing, AddCap and FindBestRingOffset read.
        /// </summary>
        private static ProceduralBranchNode InterpolateNode(
            ProceduralBranchNode startNode,
            ProceduralBranchNode endNode,
            float progress)
        {
            return new ProceduralBranchNode
            {
                Position = Vector3.Lerp(
                    startNode.Position,
                    endNode.Position,
                    progress),

                Tangent = Vector3.Slerp(
                    startNode.Tangent,
                    endNode.Tangent,
                    progress).normalized,

                Rotation = Quaternion.Slerp(
                    startNode.Rotation,
                    endNode.Rotation,
                    progress),

                GenerationStep = Mathf.RoundToInt(
                    Mathf.Lerp(
                        startNode.GenerationStep,
                        endNode.GenerationStep,
                        progress))
            };
        }

        /// <summary>
        /// Appends radialSegments vertices evenly spaced on a circle in the plane of the node's
        /// rotated right and up axes. Each normal points radially outward. U runs step/segments
        /// with no duplicated seam vertex; V is the node's generation step. Returns the index of
        /// the ring's first vertex.
        /// </summary>
        private static int AddRing(
            ProceduralBranchNode node,
            float radius,
            int radialSegments,
            List<Vector3> vertices,
            List<Vector3> normals,
            List<Vector2> uvs)
        {
            Vector3 frameRight = node.Rotation * Vector3.right;
            Vector3 frameUp = node.Rotation * Vector3.up;

            int ringStart = vertices.Count;

            for (int step = 0; step < radialSegments; step++)
            {
                float angle = Mathf.PI * 2f * step / radialSegments;

                Vector3 normal =
                    (frameRight * Mathf.Cos(angle) +
                     frameUp * Mathf.Sin(angle)).normalized;

                vertices.Add(node.Position + normal * radius);
                normals.Add(normal);
                uvs.Add(new Vector2(
                    (float)step / radialSegments,
                    node.GenerationStep));
            }

            return ringStart;
        }

        /// <summary>
        /// Joins two rings with two triangles per segment, wrapping the last segment back to index
        /// 0. The start ring is read rotated by ringOffset. With 10 segments and an offset of 3,
        /// end vertex 0 pairs with start vertex 3, and end vertex 9 pairs with start vertex 2.
        /// </summary>
        private static void StitchRings(
            ProceduralBranchNode startNode,
            ProceduralBranchNode endNode,
            ProceduralBranchMeshNodeBakeData startMeshNode,
            ProceduralBranchMeshNodeBakeData endMeshNode,
            int startRing,
            int endRing,
            int radialSegments,
            List<int> triangles)
        {
            int ringOffset = ShouldAlignByOffset(startMeshNode, endMeshNode)
                ? FindBestRingOffset(startNode, endNode, radialSegments)
                : 0;

            for (int step = 0; step < radialSegments; step++)
            {
                int nextStep = (step + 1) % radialSegments;

                int endCurrent = endRing + step;
                int endNext = endRing + nextStep;

                int startCurrent = startRing + (step + ringOffset) % radialSegments;
                int startNext = startRing + (nextStep + ringOffset) % radialSegments;

                triangles.Add(endCurrent);
                triangles.Add(startCurrent);
                triangles.Add(startNext);

                triangles.Add(endCurrent);
                triangles.Add(startNext);
                triangles.Add(endNext);
            }
        }

        private static bool ShouldAlignByOffset(
            ProceduralBranchMeshNodeBakeData startMeshNode,
            ProceduralBranchMeshNodeBakeData endMeshNode)
        {
            return !(startMeshNode.TopologyKind == ProceduralBranchNodeTopologyKind.Chain &&
                     endMeshNode.TopologyKind == ProceduralBranchNodeTopologyKind.Chain);
        }

        /// <summary>
        /// Finds how many segments the end ring's right axis is turned around the start tangent,
        /// measured against the start ring's right axis. With 10 segments, 72° gives 2, and -36°
        /// gives -1, which wraps to 9.
        /// </summary>
        private static int FindBestRingOffset(
            ProceduralBranchNode startNode,
            ProceduralBranchNode endNode,
            int radialSegments)
        {
            Vector3 startRight = startNode.Rotation * Vector3.right;

            Vector3 projectedEndRight = Vector3.ProjectOnPlane(
                endNode.Rotation * Vector3.right,
                startNode.Tangent);

            // An end right axis almost parallel to the start tangent has no usable direction in
            // that plane, so no rotation is applied.
            if (projectedEndRight.sqrMagnitude < 0.00001f)
            {
                return 0;
            }

            projectedEndRight.Normalize();

            float signedAngle = Vector3.SignedAngle(
                startRight,
                projectedEndRight,
                startNode.Tangent);

            int offset = Mathf.RoundToInt(
                signedAngle / 360f * radialSegments);

            offset %= radialSegments;

            if (offset < 0)
            {
                offset += radialSegments;
            }

            return offset;
        }

        /// <summary>
        /// Adds one centre vertex and fans radialSegments triangles from it to the existing ring
        /// vertices. The centre normal is the tangent, or its negative when invert is set, and
        /// invert also reverses the winding so the cap faces the other way.
        /// </summary>
        private static void AddCap(
            ProceduralBranchNode node,
            int ringStart,
            int radialSegments,
            bool invert,
            List<Vector3> vertices,
            List<Vector3> normals,
            List<Vector2> uvs,
            List<int> triangles)
        {
            Vector3 capNormal = invert ? -node.Tangent : node.Tangent;

            int capVertexIndex = vertices.Count;

            vertices.Add(node.Position);
            normals.Add(capNormal);
            uvs.Add(new Vector2(0.5f, 0.5f));

            for (int step = 0; step < radialSegments; step++)
            {
                int nextStep = (step + 1) % radialSegments;

                int current = ringStart + step;
                int next = ringStart + nextStep;

                if (invert)
                {
                    triangles.Add(capVertexIndex);
                    triangles.Add(next);
                    triangles.Add(current);
                }
                else
                {
                    triangles.Add(capVertexIndex);
                    triangles.Add(current);
                    triangles.Add(next);
                }
            }
        }
    }
}
