/*
 * Moves a branch graph so its bounds are centered in x and z and its lowest node sits at y=0. For
 * example, nodes spanning x -2..4 and y 1..5 shift to x -3..3 and y 0..4. Null or empty graphs are
 * left alone.
 */
using UnityEngine;

namespace Assets.Code.ProceduralStructures
{
    public static class ProceduralStructureGraphUtility
    {
        public static void CenterBranchGraph(ProceduralBranchGraph graph)
        {
            if (graph == null || graph.Nodes == null || graph.Nodes.Count == 0)
            {
                return;
            }

            var min = graph.Nodes[0].Position;
            var max = graph.Nodes[0].Position;

            foreach (var node in graph.Nodes)
            {
                min = Vector3.Min(min, node.Position);
                max = Vector3.Max(max, node.Position);
            }

            var center = (min + max) * 0.5f;
            center.y = min.y;

            foreach (var node in graph.Nodes)
            {
                node.Position -= center;
            }
        }
    }
}
