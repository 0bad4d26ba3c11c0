/*
 * Turns a branch graph into one VFX connection record per edge, holding the positions, steps,
 * depths, subtree masses and supported demand of both end nodes. It bakes a copy from
 * ProceduralStructureCloneUtility rather than the source graph. Small helpers report an asset's
 * node count and max generation step, with 0 for anything missing.
 */
using Assets.Code.ProceduralStructures;
using UnityEngine;

namespace Assets.Code.VFX
{
    public static class ProceduralBranchVFXDataAssetBuilder
    {
        public static ProceduralBranchVFXConnectionRecord[] BuildConnections(ProceduralStructureAsset sourceAsset)
        {
            if (sourceAsset == null)
            {
                return new ProceduralBranchVFXConnectionRecord[0];
            }

            return BuildConnections(sourceAsset.BranchGraph);
        }

        public static ProceduralBranchVFXConnectionRecord[] BuildConnections(ProceduralBranchGraph sourceGraph)
        {
            // The null and empty checks run on the cloned result, after cloning.
            ProceduralBranchGraph graph = ProceduralStructureCloneUtility.CloneBranchGraph(sourceGraph);

            if (graph == null ||
                graph.Nodes == null ||
                graph.Nodes.Count == 0)
            {
                return new ProceduralBranchVFXConnectionRecord[0];
            }

            ProceduralStructureBaker.BakeBranchGraph(graph);

            // The array has one slot per edge, at the edge's own index, even if some slots stay
            // unfilled.
            ProceduralBranchVFXConnectionRecord[] result =
                new ProceduralBranchVFXConnectionRecord[graph.Edges.Count];

            for (int i = 0; i < graph.Edges.Count; i++)
            {
                ProceduralBranchEdge edge = graph.Edges[i];

                ProceduralBranchNode startNode;
                ProceduralBranchNode endNode;

                // An edge whose node index is out of range leaves its slot unassigned, without
                // shifting later records.
                if (!TryGetNode(graph, edge.StartNodeIndex, out startNode) ||
                    !TryGetNode(graph, edge.EndNodeIndex, out endNode))
                {
                    continue;
                }

                result[i] = new ProceduralBranchVFXConnectionRecord
                {
                    StartPosition = startNode.Position,
                    EndPosition = endNode.Position,

                    StartGenerationStep = startNode.GenerationStep,
                    EndGenerationStep = endNode.GenerationStep,

                    StartDepthFromRoot = startNode.DepthFromRoot,
                    EndDepthFromRoot = endNode.DepthFromRoot,

                    StartSubtreeMass = startNode.SubtreeMass,
                    EndSubtreeMass = endNode.SubtreeMass,

                    StartSupportedDemand = startNode.SupportedDemand,
                    EndSupportedDemand = endNode.SupportedDemand
                };
            }

            return result;
        }

        public static int GetSourceNodeCount(
            ProceduralStructureAsset sourceAsset)
        {
            // A null asset, graph or node list gives 0.
            return sourceAsset?.BranchGraph?.Nodes?.Count ?? 0;
        }

        public static int GetSourceMaxGenerationStep(
            ProceduralStructureAsset sourceAsset)
        {
            if (sourceAsset?.BranchGraph == null)
            {
                return 0;
            }

            // A negative max step is reported as 0.
            return Mathf.Max(
                0,
                sourceAsset.BranchGraph.MaxGenerationStep);
        }

        private static bool TryGetNode(
            ProceduralBranchGraph graph,
            int nodeIndex,
            out ProceduralBranchNode node)
        {
            if (nodeIndex >= 0 && nodeIndex < graph.Nodes.Count)
            {
                node = graph.Nodes[nodeIndex];
                return true;
            }

            node = null;
            return false;
        }
    }
}
