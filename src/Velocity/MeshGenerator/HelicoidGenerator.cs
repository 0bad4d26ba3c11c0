using System;
using UnityEngine;

namespace Velocity.MeshGenerator
{
    [Serializable]
    public sealed class HelicoidSettings
    {
        public float Radius = 1f;
        public float Height = 2f;
        public float Turns = 2f;
        public int LengthSegments = 160;
        public int WidthSegments = 16;
    }

    /// <summary>
    /// A spiral ramp: a line of length 2 Radius through the axis turns Turns times while it rises
    /// Height, centred on the origin.
    /// </summary>
    public sealed class HelicoidGenerator : GeometricMeshGenerator<HelicoidSettings>
    {
        public override string DisplayName => "Helicoid";
        public override string DefaultFileName => "Helicoid.fbx";

        protected override void Validate(HelicoidSettings helicoid)
        {
            if (helicoid.Radius <= 0f)
                throw new InvalidOperationException("Radius must be greater than zero.");

            // At least 8 segments along the spiral and 1 across the ramp.
            MeshBuildUtility.ValidateSegments(helicoid.LengthSegments, 8, "Length Segments");
            MeshBuildUtility.ValidateSegments(helicoid.WidthSegments, 1, "Width Segments");
        }

        protected override MeshData BuildData(HelicoidSettings helicoid, MeshGeneratorOptions options)
        {
            // Checked here as well, so bad settings throw before any point is built.
            Validate(helicoid);

            return MeshBuildUtility.BuildParametricSurface(helicoid.LengthSegments, helicoid.WidthSegments,
                (u, v) =>
                {
                    // For u and v running 0 to 1: Turns 2 sweeps 0 to 4π, across runs from -Radius
                    // to +Radius, and y runs from -Height/2 to +Height/2. Height and Turns are not
                    // checked.
                    float angle = u * helicoid.Turns * Mathf.PI * 2f;
                    float across = (v * 2f - 1f) * helicoid.Radius;
                    Vector3 p = new Vector3(across * Mathf.Cos(angle), (u - .5f) * helicoid.Height, across * Mathf.Sin(angle));
                    return MeshGeneratorMath.ScalePoint(p, options.Scale);
                });
        }
    }
}
