using System;

namespace Velocity.MeshGenerator
{
    /// <summary>
    /// Settings of TorusMeshGenerator; TubeRadiusY, ArcDegrees with CapOpenEnds, and TwistTurns
    /// are read only by their own Variant.
    /// </summary>
    [Serializable]
    public sealed class TorusSettings
    {
        public TorusVariant Variant = TorusVariant.Standard;
        public float MajorRadius = 1f;
        public float MinorRadius = .35f;
        public float TubeRadiusY = .2f;
        public float ArcDegrees = 270f;
        public bool CapOpenEnds = true;
        public float TwistTurns = .5f;
        public int MajorSegments = 32;
        public int MinorSegments = 32;
    }
}
