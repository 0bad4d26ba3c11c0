using System.Runtime.InteropServices;
using Unity.Mathematics;

namespace ProceduralStructures.Core
{
    /// <summary>
    /// Prebuilt runtime node used by core.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ProceduralSpaceColonizationSeedNodeData
    {
        public Float3 Position;
        /// <summary>
        /// Links to its parent by index rather than by reference.
        /// </summary>
        public int ParentIndex;
        public int Depth;
    }
}
