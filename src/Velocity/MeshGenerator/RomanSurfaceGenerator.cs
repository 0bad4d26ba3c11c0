using System;
using UnityEngine;

namespace Velocity.MeshGenerator
{
    [Serializable]
    public sealed class RomanSurfaceSettings
    {
        public float Radius = 1f;
        public int LongitudeSegments = 128;
        public int LatitudeSegments = 64;
    }

    /// <summary>
    /// Steiner's Roman surface: each point d of the upper unit hemisphere maps to
    /// (d.y d.z, d.z d.x, d.x d.y). Opposite points of the equator land on the same spot, so the
    /// hemisphere closes into a one-sided surface with three self-intersecting lines.
    /// </summary>
    public sealed class RomanSurfaceGenerator : GeometricMeshGenerator<RomanSurfaceSettings>
    {
        public override string DisplayName => "Roman Surface";
        public override string DefaultFileName => "RomanSurface.fbx";

        protected override void Validate(RomanSurfaceSettings roman)
        {
            if (roman.Radius <= 0f)
                throw new InvalidOperationException("Radius must be greater than zero.");

            MeshBuildUtility.ValidateSegments(roman.LongitudeSegments, 8, "Longitude Segments");
            MeshBuildUtility.ValidateSegments(roman.LatitudeSegments, 4, "Latitude Segments");
        }

        protected override MeshData BuildData(RomanSurfaceSettings roman, MeshGeneratorOptions options)
        {
            Validate(roman);

            return MeshBuildUtility.BuildParametricSurface(roman.LongitudeSegments, roman.LatitudeSegments,
                (u, v) =>
                {
                    float longitude = u * Mathf.PI * 2f;
                    // Latitude runs from the equator (v = 0) to the top pole (v = 1).
                    float latitude = v * Mathf.PI * .5f;
                    Vector3 d = new Vector3(
                        Mathf.Cos(latitude) * Mathf.Cos(longitude),
                        Mathf.Sin(latitude),
                        Mathf.Cos(latitude) * Mathf.Sin(longitude));
                    // The products reach at most 0.5, so doubling fits the shape to Radius.
                    Vector3 p = new Vector3(d.y * d.z, d.z * d.x, d.x * d.y) * (2f * roman.Radius);
                    return MeshGeneratorMath.ScalePoint(p, options.Scale);
                });
        }
    }
}
