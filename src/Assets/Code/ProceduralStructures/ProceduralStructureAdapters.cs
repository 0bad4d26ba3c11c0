/*
 * Converts other data into the procedural structure types: a list of SCNode becomes a baked branch
 * graph, and an ordered point list becomes a point path built by ProceduralStructureBaker.
 */
using System.Collections.Generic;
using Assets.TheDemo.Scripts.SpaceColonization;
using UnityEngine;

namespace Assets.Code.ProceduralStructures
{
    public static class ProceduralStructureAdapters
    {
        public static ProceduralBranchGraph FromSpaceColonizationNodes(IReadOnlyList<SCNode> nodes)
        {
            var graph = new ProceduralBranchGraph();
            // A null list gives an empty graph that is not baked.
            if (nodes == null)
            {
                return graph;
            }

            // Nodes are added in source order, so each ParentIndex still points at the same node
            // position in the new list.
            for (var i = 0; i < nodes.Count; i++)
            {
                var sourceNode = nodes[i];
                // Depth fills both GenerationStep and DepthFromRoot, while DepthToLeaf, Radius and
                // Color start at 0, 0 and white before baking.
                graph.Nodes.Add(new ProceduralBranchNode
                {
                    Position = sourceNode.Position,
                    ParentIndex = sourceNode.ParentIndex,
                    GenerationStep = sourceNode.Depth,
                    DepthFromRoot = sourceNode.Depth,
                    DepthToLeaf = 0,
                    Radius = 0f,
                    Color = Color.white
                });
            }

            ProceduralStructureBaker.BakeBranchGraph(graph);
            return graph;
        }

        public static ProceduralPointPath FromOrderedPoints(IReadOnlyList<Vector3> positions, bool closed = false, float radius = 0.025f)
        {
            return ProceduralStructureBaker.BuildOrderedPath(positions, closed, radius);
        }
    }
}
