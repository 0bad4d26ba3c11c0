/*
 * Two sequential-layout VFX records. The edge record refers to its two end nodes by index and
 * carries a generation step and a colour. The edge sample carries resolved end points, the maximum
 * and current thickness at both ends, uint leaf flags and a colour.
 */
using System.Runtime.InteropServices;
using UnityEngine;

namespace ProceduralStructures.Core
{
    [StructLayout(LayoutKind.Sequential)]
    public struct ProceduralBranchVfxEdgeData
    {
        public int StartNodeIndex;
        public int EndNodeIndex;
        public int GenerationStep;
        public Color4 Color;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct ProceduralBranchVfxEdgeSample
    {
        public Float3 Start;
        public Float3 End;
        public float StartMaxThickness;
        public float EndMaxThickness;
        public float StartCurrentThickness;
        public float EndCurrentThickness;
        public uint IsLeafNow;
        public uint IsLeafFinal;
        public Color4 Color;
    }
}
