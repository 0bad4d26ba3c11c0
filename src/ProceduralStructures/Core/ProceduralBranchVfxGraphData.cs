/*
 * Holds a branch graph as node and edge lists, plus the tuning values used when sampling it, with
 * Default supplying a starting set.
 */
using System.Collections.Generic;

namespace ProceduralStructures.Core
{
    public sealed class ProceduralBranchVfxGraphData
    {
        /// <summary>
        /// Both lists are get-only but mutable, so callers fill them in place instead of replacing
        /// them.
        /// </summary>
        public List<ProceduralBranchVfxNodeData> Nodes { get; } = new List<ProceduralBranchVfxNodeData>();

        public List<ProceduralBranchVfxEdgeData> Edges { get; } = new List<ProceduralBranchVfxEdgeData>();
    }

    public struct ProceduralBranchVfxSamplingSettings
    {
        /// <summary>
        /// Each read builds a new struct, so changing a returned copy never alters later defaults.
        /// </summary>
        public static ProceduralBranchVfxSamplingSettings Default
        {
            get
            {
                return new ProceduralBranchVfxSamplingSettings
                {
                    SproutThickness = 0.001f,
                    LocalThicknessWeight = 0.2f,
                    DownstreamThicknessExponent = 2.5f,
                    GlobalThicknessExponent = 1.75f
                };
            }
        }

        public float SproutThickness;

        public float LocalThicknessWeight;

        public float DownstreamThicknessExponent;

        public float GlobalThicknessExponent;
    }
}
