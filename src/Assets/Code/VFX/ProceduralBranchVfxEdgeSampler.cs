/*
 * Samples visible branch edges for VFX by delegating to the core sampler. It bakes the Unity graph
 * in place, converts it with ProceduralBranchVfxCoreAdapter, and passes the normalized growth
 * window and settings through unchanged. Each core sample is then converted back to the Unity
 * sample type, in the order the core sampler returns them. A null graph gives an empty list.
 */
using System.Collections.Generic;
using Assets.Code.ProceduralStructures;

namespace Assets.Code.VFX
{
    public static class ProceduralBranchVfxEdgeSampler
    {
        public static List<ProceduralBranchVfxEdgeSample> SampleVisibleEdges(
            ProceduralBranchGraph graph,
            float normalizedGrowthMin,
            float normalizedGrowthMax,
            global::ProceduralStructures.Core.ProceduralBranchVfxSamplingSettings settings)
        {
            List<ProceduralBranchVfxEdgeSample> results =
                new List<ProceduralBranchVfxEdgeSample>();

            if (graph == null)
            {
                return results;
            }

            ProceduralStructureBaker.BakeBranchGraph(graph);

            foreach (global::ProceduralStructures.Core.ProceduralBranchVfxEdgeSample coreSample in
                global::ProceduralStructures.Core.ProceduralBranchVfxEdgeSampler.SampleVisibleEdges(
                    ProceduralBranchVfxCoreAdapter.ToCoreGraph(graph),
                    normalizedGrowthMin,
                    normalizedGrowthMax,
                    settings))
            {
                results.Add(ProceduralBranchVfxCoreAdapter.ToUnityEdgeSample(coreSample));
            }

            return results;
        }
    }
}
