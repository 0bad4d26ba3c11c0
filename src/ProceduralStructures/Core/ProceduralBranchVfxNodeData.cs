/*
 * Sequential-layout per-node VFX record: a position plus radius, distance and depth from the root,
 * generation step and subtree mass.
 */
using System.Runtime.InteropServices;
using UnityEngine;

namespace ProceduralStructures.Core
{
    [StructLayout(LayoutKind.Sequential)]
    public struct ProceduralBranchVfxNodeData
    {
        public Float3 Position;
        public float StructuralRadius;
        public float DistanceFromRoot;
        public int GenerationStep;
        public int DepthFromRoot;
        public float SubtreeMass;
    }
}
