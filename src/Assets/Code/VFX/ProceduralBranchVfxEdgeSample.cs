/*
 * Has the same fields in the same order as the connection struct in this namespace: end points,
 * thickness pairs, uint leaf flags and a colour.
 */
using Assets.Code.ProceduralStructures;

using UnityEngine;

namespace Assets.Code.VFX
{
    public struct ProceduralBranchVfxEdgeSample
    {
        public Vector3 Start;
        public Vector3 End;
        public float StartMaxThickness;
        public float EndMaxThickness;
        public float StartCurrentThickness;
        public float EndCurrentThickness;
        public uint IsLeafNow;
        public uint IsLeafFinal;
        public Color Color;
    }
}
