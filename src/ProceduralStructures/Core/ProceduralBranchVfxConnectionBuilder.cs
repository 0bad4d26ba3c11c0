/*
 * Turns the graph edges that are visible within a normalized growth window into connection records
 * for VFX. The edge sampler chooses and measures those edges. This builder then copies each
 * sample's endpoints, maximum and current thicknesses, leaf flags and color field by field into a
 * new list, keeping the sampler's order.
 */
using System.Collections.Generic;

namespace ProceduralStructures.Core
{
    public static class ProceduralBranchVfxConnectionBuilder
    {
        public static List<ProceduralBranchVfxConnectionData> BuildConnectionData(
            ProceduralBranchVfxGraphData graph,
            float normalizedGrowthMin,
            float normalizedGrowthMax,
            ProceduralBranchVfxSamplingSettings settings)
        {
            List<ProceduralBranchVfxEdgeSample> visibleEdges =
                ProceduralBranchVfxEdgeSampler.SampleVisibleEdges(
                    graph,
                    normalizedGrowthMin,
                    normalizedGrowthMax,
                    settings);
            // Capacity equals the sample count, since exactly one connection is added per sampled
            // edge.
            var connections = new List<ProceduralBranchVfxConnectionData>(visibleEdges.Count);

            foreach (ProceduralBranchVfxEdgeSample edge in visibleEdges)
            {
                connections.Add(new ProceduralBranchVfxConnectionData
                {
                    Start = edge.Start,
                    End = edge.End,
                    StartMaxThickness = edge.StartMaxThickness,
                    EndMaxThickness = edge.EndMaxThickness,
                    StartCurrentThickness = edge.StartCurrentThickness,
                    EndCurrentThickness = edge.EndCurrentThickness,
                    IsLeafNow = edge.IsLeafNow,
                    IsLeafFinal = edge.IsLeafFinal,
                    Color = edge.Color
                });
            }

            return connections;
        }
    }
}
