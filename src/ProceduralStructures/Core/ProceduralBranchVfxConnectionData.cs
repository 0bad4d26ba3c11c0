/*
 * Sequential-layout connection record for VFX that uses Float3 and Color4 for its points and
 * colour. The fields sit in memory in the order declared, so reordering them changes the layout.
 */
using System.Runtime.InteropServices;

using Unity.Mathematics;

using UnityEngine;

namespace ProceduralStructures.Core
{
    [StructLayout(LayoutKind.Sequential)]
    public struct ProceduralBranchVfxConnectionData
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
