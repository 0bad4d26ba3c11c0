using System.Runtime.InteropServices;

using Unity.Mathematics;

namespace ProceduralStructures.Core
{
    /// <summary>
    /// Runtime root starter used by core.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ProceduralSpaceColonizationRootData
    {
        public Float3 Position;
        /// <summary>
        /// Core counterpart of ProceduralSpaceColonizationRoot with the same three fields.
        /// </summary>
        public Float3 InitialDirection;
        public float InitialSegmentLength;
    }
}
