/*
 * Converts between the Unity-side branch graph types and the engine-independent core types.
 * ToCoreGraph copies a graph's nodes and edges into a new core graph. The ToUnity methods convert
 * core edge samples and connection data back, through private helpers that map vectors and colours
 * component by component. Data goes from Unity to core before building and from core to Unity
 * afterwards, which is how ProceduralBranchVfxConnectionBuilder uses it.
 */
using Assets.Code.ProceduralStructures;
using ProceduralStructures.Core;

namespace Assets.Code.VFX
{
    public static class ProceduralBranchVfxCoreAdapter
    {
        public static global::ProceduralStructures.Core.ProceduralBranchVfxGraphData ToCoreGraph(ProceduralBranchGraph graph)
        {
            var coreGraph = new global::ProceduralStructures.Core.ProceduralBranchVfxGraphData();
            // A null graph gives an empty core graph, so callers can pass the result on without
            // checks.
            if (graph == null)
            {
                return coreGraph;
            }

            // Nodes are appended in the source's enumeration order, so an edge's StartNodeIndex
            // and EndNodeIndex still name the same nodes in the core list.
            foreach (var node in graph.Nodes)
            {
                // Only the listed node fields are carried over.
                coreGraph.Nodes.Add(new global::ProceduralStructures.Core.ProceduralBranchVfxNodeData
                {
                    Position = ToCoreFloat3(node.Position),
                    StructuralRadius = node.StructuralRadius,
                    DistanceFromRoot = node.DistanceFromRoot,
                    GenerationStep = node.GenerationStep,
                    DepthFromRoot = node.DepthFromRoot,
                    SubtreeMass = node.SubtreeMass
                });
            }

            foreach (var edge in graph.Edges)
            {
                // Edge indices are copied unchanged, which depends on the node order kept above.
                coreGraph.Edges.Add(new global::ProceduralStructures.Core.ProceduralBranchVfxEdgeData
                {
                    StartNodeIndex = edge.StartNodeIndex,
                    EndNodeIndex = edge.EndNodeIndex,
                    GenerationStep = edge.GenerationStep,
                    Color = ToCoreColor(edge.Color)
                });
            }

            return coreGraph;
        }

        public static ProceduralBranchVfxEdgeSample ToUnityEdgeSample(
            global::ProceduralStructures.Core.ProceduralBranchVfxEdgeSample sample)
        {
            // Positions and colour are converted, while thicknesses and leaf flags are copied as
            // they are.
            return new ProceduralBranchVfxEdgeSample
            {
                Start = ToUnityVector3(sample.Start),
                End = ToUnityVector3(sample.End),
                StartMaxThickness = sample.StartMaxThickness,
                EndMaxThickness = sample.EndMaxThickness,
                StartCurrentThickness = sample.StartCurrentThickness,
                EndCurrentThickness = sample.EndCurrentThickness,
                IsLeafNow = sample.IsLeafNow,
                IsLeafFinal = sample.IsLeafFinal,
                Color = ToUnityColor(sample.Color)
            };
        }

        public static ProceduralBranchVfxConnectionData ToUnityConnectionData(
            global::ProceduralStructures.Core.ProceduralBranchVfxConnectionData data)
        {
            // Reverses ToCoreGraph's direction for builder output; each field maps one to one.
            return new ProceduralBranchVfxConnectionData
            {
                Start = ToUnityVector3(data.Start),
                End = ToUnityVector3(data.End),
                StartMaxThickness = data.StartMaxThickness,
                EndMaxThickness = data.EndMaxThickness,
                StartCurrentThickness = data.StartCurrentThickness,
                EndCurrentThickness = data.EndCurrentThickness,
                IsLeafNow = data.IsLeafNow,
                IsLeafFinal = data.IsLeafFinal,
                Color = ToUnityColor(data.Color)
            };
        }

        private static global::ProceduralStructures.Core.Float3 ToCoreFloat3(UnityEngine.Vector3 value)
        {
            // Component-wise copy: x, y and z map to X, Y and Z.
            return new global::ProceduralStructures.Core.Float3(value.x, value.y, value.z);
        }

        private static UnityEngine.Vector3 ToUnityVector3(global::ProceduralStructures.Core.Float3 value)
        {
            return new UnityEngine.Vector3(value.X, value.Y, value.Z);
        }

        private static global::ProceduralStructures.Core.Color4 ToCoreColor(UnityEngine.Color value)
        {
            // Channels keep their order: r, g, b and a map to R, G, B and A.
            return new global::ProceduralStructures.Core.Color4(value.r, value.g, value.b, value.a);
        }

        private static UnityEngine.Color ToUnityColor(global::ProceduralStructures.Core.Color4 value)
        {
            return new UnityEngine.Color(value.R, value.G, value.B, value.A);
        }
    }
}
