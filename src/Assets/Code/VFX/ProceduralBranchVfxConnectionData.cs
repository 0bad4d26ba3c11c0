/*
 * Plain struct for one branch connection: two end points, maximum and current thickness at each
 * end, two leaf flags stored as uint, and a colour.
 */
using Assets.Code.ProceduralStructures;

using UnityEngine;

namespace Assets.Code.VFX
{
    public struct ProceduralBranchVfxConnectionData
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
