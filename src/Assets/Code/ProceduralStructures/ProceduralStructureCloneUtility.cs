/*
 * Deep-copies the procedural structure models. Every clone gets new node, edge, strand, sample and
 * point objects and new index lists, so changing a clone leaves the source untouched. Parent,
 * child, node and strand indices are copied as plain numbers. They still refer to the same items
 * because the lists are rebuilt in source order. A null source gives null, and CopyBranchGraph
 * writes a cloned graph into an asset while resetting its strands and path to empty.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.ProceduralStructures
{
    public static class ProceduralStructureCloneUtility
    {
        public static ProceduralBranchGraph CloneBranchGraph(ProceduralBranchGraph source)
        {
            if (source == null)
            {
                return null;
            }

            var clone = new ProceduralBranchGraph
            {
                WidthSettings = source.WidthSettings?.Clone() ?? new ProceduralBranchWidthSettings()
            };

            foreach (var node in source.Nodes)
            {
                // ChildIndices is copied into a new list, so adding children to the clone does not
                // change the source node.
                clone.Nodes.Add(new ProceduralBranchNode
                {
                    Position = node.Position,
                    Tangent = node.Tangent,
                    Rotation = node.Rotation,
                    ParentIndex = node.ParentIndex,
                    ChildIndices = new List<int>(node.ChildIndices),
                    GenerationStep = node.GenerationStep,
                    DepthFromRoot = node.DepthFromRoot,
                    DepthToLeaf = node.DepthToLeaf,
                    DistanceFromRoot = node.DistanceFromRoot,
                    SubtreeMass = node.SubtreeMass,
                    SupportedDemand = node.SupportedDemand,
                    StructuralRadius = node.StructuralRadius,
                    Radius = node.Radius,
                    Color = node.Color
                });
            }

            foreach (var edge in source.Edges)
            {
                // StartNodeIndex and EndNodeIndex index the node list, which keeps its source
                // order above.
                clone.Edges.Add(new ProceduralBranchEdge
                {
                    StartNodeIndex = edge.StartNodeIndex,
                    EndNodeIndex = edge.EndNodeIndex,
                    GenerationStep = edge.GenerationStep,
                    Length = edge.Length,
                    RadiusStart = edge.RadiusStart,
                    RadiusEnd = edge.RadiusEnd,
                    Color = edge.Color
                });
            }

            return clone;
        }

        public static ProceduralBranchStrandSet CloneBranchStrands(ProceduralBranchStrandSet source)
        {
            if (source == null)
            {
                return null;
            }

            var clone = new ProceduralBranchStrandSet();

            foreach (var strand in source.Strands)
            {
                // ChildStrandIndices gets its own list, just like the node children in
                // CloneBranchGraph.
                var strandClone = new ProceduralBranchStrand
                {
                    StrandIndex = strand.StrandIndex,
                    ParentStrandIndex = strand.ParentStrandIndex,
                    StartNodeIndex = strand.StartNodeIndex,
                    EndNodeIndex = strand.EndNodeIndex,
                    Length = strand.Length,
                    ChildStrandIndices = new List<int>(strand.ChildStrandIndices)
                };

                foreach (var sample in strand.Samples)
                {
                    // Samples are copied one by one in order.
                    strandClone.Samples.Add(new ProceduralBranchStrandSample
                    {
                        NodeIndex = sample.NodeIndex,
                        Position = sample.Position,
                        Tangent = sample.Tangent,
                        Rotation = sample.Rotation,
                        Radius = sample.Radius,
                        GenerationStep = sample.GenerationStep,
                        DistanceFromStrandStart = sample.DistanceFromStrandStart,
                        DistanceFromRoot = sample.DistanceFromRoot,
                        Color = sample.Color
                    });
                }

                clone.Strands.Add(strandClone);
            }

            return clone;
        }

        public static ProceduralPointPath ClonePointPath(ProceduralPointPath source)
        {
            if (source == null)
            {
                return null;
            }

            var clone = new ProceduralPointPath
            {
                Closed = source.Closed
            };

            foreach (var point in source.Points)
            {
                clone.Points.Add(new ProceduralPathPoint
                {
                    Position = point.Position,
                    Tangent = point.Tangent,
                    Rotation = point.Rotation,
                    OrderIndex = point.OrderIndex,
                    GenerationStep = point.GenerationStep,
                    Radius = point.Radius,
                    Color = point.Color
                });
            }

            return clone;
        }

        public static void CopyBranchGraph(ProceduralBranchGraph source, ProceduralStructureAsset targetAsset)
        {
            if (targetAsset == null)
            {
                return;
            }

            // A null source becomes an empty graph instead of null. The strands and point path are
            // replaced with new empty sets, so after the call the asset holds only the copied
            // graph. A null asset is ignored.
            targetAsset.BranchGraph = CloneBranchGraph(source) ?? new ProceduralBranchGraph();
            targetAsset.BranchStrands = new ProceduralBranchStrandSet();
            targetAsset.PointPath = new ProceduralPointPath();
        }
    }
}
