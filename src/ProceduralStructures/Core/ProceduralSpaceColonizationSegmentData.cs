using System.Runtime.InteropServices;

using Unity.Mathematics;

namespace ProceduralStructures.Core
{
    /// <summary>
    /// High-level containment pattern for one validated segment.
    /// </summary>
    public enum ProceduralSpaceColonizationSegmentContainmentPattern
    {
        /// <summary>
        /// Explicit values keep each pattern's number fixed if members move.
        /// </summary>
        NoneInside = 0,
        InsideOnly = 1,
        EnterThenInside = 2,
        EnterThenExit = 3,
        DiscontinuousInside = 4
    }

    /// <summary>
    /// Outside is 0, so a default sample reads as Outside.
    /// </summary>
    public enum ProceduralSpaceColonizationPointContainment
    {
        Outside = 0,
        Inside = 1
    }

    /// <summary>
    /// Runtime point sample for one position.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ProceduralSpaceColonizationSegmentSample
    {
        /// <summary>
        /// Each sample records only whether one point is inside.
        /// </summary>
        public ProceduralSpaceColonizationPointContainment Containment;
    }

    /// <summary>
    /// Runtime segment validation settings.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ProceduralSpaceColonizationSegmentValidationSettings
    {
        /// <summary>
        /// Number of points sampled along one segment during validation.
        /// </summary>
        public int SegmentSampleCount;
    }
}
