using System;
using System.Collections.Generic;
using Assets.Code.ProceduralStructures;
using UnityEngine;

namespace ProceduralStructures.Core
{
    /// <summary>
    /// Picks the edges visible in a growth window and measures them with the growth and thickness
    /// rules of ProceduralBranchMeshGenerator, so particles placed along the samples follow the
    /// branch mesh grown to the same step.
    /// </summary>
    public static class ProceduralBranchVfxEdgeSampler
    {
        /// <summary>
        /// Normalized growth maps to a generation step as the mesh component does: 0 is step -1,
        /// where nothing is grown, and 1 is the graph's last step. An edge is visible when it has
        /// begun to grow by the max step and its own generation step is not below the min step, so
        /// the window 0..1 shows the whole graph. A growing edge ends at its growth front, with the
        /// end thicknesses interpolated as the mesh interpolates its tip ring.
        /// </summary>
        public static List<ProceduralBranchVfxEdgeSample> SampleVisibleEdges(
            ProceduralBranchVfxGraphData graph,
            float normalizedGrowthMin,
            float normalizedGrowthMax,
            ProceduralBranchVfxSamplingSettings settings)
        {
            var samples = new List<ProceduralBranchVfxEdgeSample>();
            if (graph == null || graph.Nodes.Count == 0)
            {
                return samples;
            }

            int nodeCount = graph.Nodes.Count;
            // Starts at 0 like ProceduralBranchGraph.MaxGenerationStep, so unset steps never give
            // a negative last step.
            int graphMaxStep = 0;
            foreach (ProceduralBranchVfxNodeData node in graph.Nodes)
            {
                graphMaxStep = Math.Max(graphMaxStep, node.GenerationStep);
            }

            float minStep = Mathf.Lerp(-1f, graphMaxStep, Mathf.Clamp01(normalizedGrowthMin));
            float maxStep = Mathf.Lerp(-1f, graphMaxStep, Mathf.Clamp01(normalizedGrowthMax));

            // The core nodes carry no child lists, so children are read from the edges; edges
            // with an index outside the node list are skipped.
            var children = new List<int>[nodeCount];
            for (int i = 0; i < nodeCount; i++)
            {
                children[i] = new List<int>();
            }

            foreach (ProceduralBranchVfxEdgeData edge in graph.Edges)
            {
                if (IsValidEdge(edge, nodeCount))
                {
                    children[edge.StartNodeIndex].Add(edge.EndNodeIndex);
                }
            }

            float[] visibleMassCache = new float[nodeCount];
            for (int i = 0; i < nodeCount; i++)
            {
                visibleMassCache[i] = -1f;
            }

            foreach (ProceduralBranchVfxEdgeData edge in graph.Edges)
            {
                if (!IsValidEdge(edge, nodeCount))
                {
                    continue;
                }

                ProceduralBranchVfxNodeData startNode = graph.Nodes[edge.StartNodeIndex];
                ProceduralBranchVfxNodeData endNode = graph.Nodes[edge.EndNodeIndex];

                float progress = GetEdgeProgress(startNode, endNode, maxStep);
                if (progress <= 0f || edge.GenerationStep < minStep)
                {
                    continue;
                }

                bool grown = progress >= ProceduralBranchMeshGenerator.FullVisibilityThreshold;
                float t = grown ? 1f : progress;

                float startRadius = GetVisibleRadius(graph, children, edge.StartNodeIndex, maxStep, graphMaxStep, visibleMassCache, settings);
                float endRadius = GetVisibleRadius(graph, children, edge.EndNodeIndex, maxStep, graphMaxStep, visibleMassCache, settings);
                float startMaxRadius = Math.Max(0f, startNode.StructuralRadius);
                float endMaxRadius = Math.Max(0f, endNode.StructuralRadius);

                samples.Add(new ProceduralBranchVfxEdgeSample
                {
                    Start = startNode.Position,
                    End = new Float3(
                        Mathf.Lerp(startNode.Position.X, endNode.Position.X, t),
                        Mathf.Lerp(startNode.Position.Y, endNode.Position.Y, t),
                        Mathf.Lerp(startNode.Position.Z, endNode.Position.Z, t)),
                    StartMaxThickness = startMaxRadius,
                    EndMaxThickness = Mathf.Lerp(startMaxRadius, endMaxRadius, t),
                    StartCurrentThickness = startRadius,
                    EndCurrentThickness = Mathf.Lerp(startRadius, endRadius, t),
                    // A growing edge is a tip by itself; a grown one is a tip until an edge leaves
                    // its end node.
                    IsLeafNow = !grown || !HasGrowingChild(graph, children, edge.EndNodeIndex, maxStep) ? 1u : 0u,
                    IsLeafFinal = children[edge.EndNodeIndex].Count == 0 ? 1u : 0u,
                    Color = edge.Color
                });
            }

            return samples;
        }

        private static bool IsValidEdge(ProceduralBranchVfxEdgeData edge, int nodeCount)
        {
            return edge.StartNodeIndex >= 0 && edge.StartNodeIndex < nodeCount &&
                   edge.EndNodeIndex >= 0 && edge.EndNodeIndex < nodeCount;
        }

        private static bool HasGrowingChild(
            ProceduralBranchVfxGraphData graph,
            List<int>[] children,
            int nodeIndex,
            float maxStep)
        {
            foreach (int childIndex in children[nodeIndex])
            {
                if (GetEdgeProgress(graph.Nodes[nodeIndex], graph.Nodes[childIndex], maxStep) > 0f)
                {
                    return true;
                }
            }

            return false;
        }

        private static float GetEdgeProgress(
            ProceduralBranchVfxNodeData startNode,
            ProceduralBranchVfxNodeData endNode,
            float maxStep)
        {
            if (ProceduralBranchMeshGenerator.GetNodeActivation(startNode.GenerationStep, maxStep) <= 0f)
            {
                return 0f;
            }

            int startStep = startNode.GenerationStep;
            float endStep = Math.Max(startStep + 0.0001f, endNode.GenerationStep);
            if (maxStep <= startStep)
            {
                return 0f;
            }

            return Mathf.Clamp01((maxStep - startStep) / (endStep - startStep));
        }

        private static float GetVisibleRadius(
            ProceduralBranchVfxGraphData graph,
            List<int>[] children,
            int nodeIndex,
            float maxStep,
            int graphMaxStep,
            float[] visibleMassCache,
            ProceduralBranchVfxSamplingSettings settings)
        {
            ProceduralBranchVfxNodeData node = graph.Nodes[nodeIndex];
            float baseRadius = Math.Max(0f, node.StructuralRadius);
            float visibleMass = CalculateVisibleSubtreeMass(graph, children, nodeIndex, maxStep, visibleMassCache);
            float selfGrowth = ProceduralBranchMeshGenerator.GetNodeActivation(node.GenerationStep, maxStep);

            float localWeight = Mathf.Clamp01(settings.LocalThicknessWeight);
            float globalGrowth = MathF.Pow(
                GetGlobalGrowth(graphMaxStep, maxStep),
                Math.Max(0.01f, settings.GlobalThicknessExponent));

            float thicknessGrowth;
            if (node.SubtreeMass <= 1.0001f)
            {
                thicknessGrowth = selfGrowth * globalGrowth;
            }
            else
            {
                // The visible mass of the descendants against their full mass, held back by the
                // downstream exponent, blended with the node's own growth.
                float subtreeProgress = Mathf.Clamp01(
                    Math.Max(0f, visibleMass - selfGrowth) / Math.Max(0.0001f, node.SubtreeMass - 1f));
                subtreeProgress = MathF.Pow(subtreeProgress, Math.Max(0.01f, settings.DownstreamThicknessExponent));
                thicknessGrowth = Mathf.Clamp01(selfGrowth * localWeight + subtreeProgress * (1f - localWeight)) * globalGrowth;
            }

            return Mathf.Lerp(Math.Min(settings.SproutThickness, baseRadius), baseRadius, thicknessGrowth);
        }

        private static float GetGlobalGrowth(int graphMaxStep, float maxStep)
        {
            if (graphMaxStep <= 0)
            {
                return maxStep >= 0f ? 1f : 0f;
            }

            return Mathf.Clamp01((maxStep + 1f) / (graphMaxStep + 1f));
        }

        private static float CalculateVisibleSubtreeMass(
            ProceduralBranchVfxGraphData graph,
            List<int>[] children,
            int nodeIndex,
            float maxStep,
            float[] cache)
        {
            if (cache[nodeIndex] >= 0f)
            {
                return cache[nodeIndex];
            }

            float result = ProceduralBranchMeshGenerator.GetNodeActivation(graph.Nodes[nodeIndex].GenerationStep, maxStep);
            foreach (int childIndex in children[nodeIndex])
            {
                result += CalculateVisibleSubtreeMass(graph, children, childIndex, maxStep, cache);
            }

            cache[nodeIndex] = result;
            return result;
        }
    }
}
