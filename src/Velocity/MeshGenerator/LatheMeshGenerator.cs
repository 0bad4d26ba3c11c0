using System;
using UnityEngine;

namespace Velocity.MeshGenerator
{
    [Serializable]
    public sealed class LatheMeshSettings
    {
        public LatheProfile Profile = LatheProfile.Vase;
        public float Radius = .6f;
        public float Height = 2f;
        public int RadialSegments = 96;
        public int HeightSegments = 64;
    }

    /// <summary>
    /// Turns a profile curve about the up axis, from y = 0 to Height; the ends stay open except
    /// where the profile closes them (Pod).
    /// </summary>
    public sealed class LatheMeshGenerator : GeometricMeshGenerator<LatheMeshSettings>
    {
        public override string DisplayName => "Lathe";
        public override string DefaultFileName => "Lathe.fbx";

        protected override void Validate(LatheMeshSettings lathe)
        {
            if (lathe.Radius <= 0f)
                throw new InvalidOperationException("Radius must be greater than zero.");

            if (lathe.Height <= 0f)
                throw new InvalidOperationException("Height must be greater than zero.");

            MeshBuildUtility.ValidateSegments(lathe.RadialSegments, 8, "Radial Segments");
            MeshBuildUtility.ValidateSegments(lathe.HeightSegments, 2, "Height Segments");
        }

        protected override MeshData BuildData(LatheMeshSettings lathe, MeshGeneratorOptions options)
        {
            Validate(lathe);

            return MeshBuildUtility.BuildParametricSurface(lathe.RadialSegments, lathe.HeightSegments,
                (u, v) =>
                {
                    float angle = u * Mathf.PI * 2f;
                    float radius = lathe.Radius * ProfileRadius(lathe.Profile, v);
                    Vector3 p = new Vector3(radius * Mathf.Cos(angle), v * lathe.Height, radius * Mathf.Sin(angle));
                    return MeshGeneratorMath.ScalePoint(p, options.Scale);
                });
        }

        /// <summary>
        /// The profile's radius, as a fraction of Radius, at height fraction t (0 at the base).
        /// </summary>
        private static float ProfileRadius(LatheProfile profile, float t)
        {
            switch (profile)
            {
                case LatheProfile.Hourglass:
                    // 1 at both ends, 0.25 at the waist.
                    return .25f + .75f * (2f * t - 1f) * (2f * t - 1f);
                case LatheProfile.Pod:
                    // Closed to a point at both ends; Abs keeps the float sine of π from going negative.
                    return Mathf.Pow(Mathf.Abs(Mathf.Sin(t * Mathf.PI)), .75f);
                case LatheProfile.ColumnWave:
                    // Four swells along the shaft.
                    return .75f + .15f * Mathf.Sin(t * Mathf.PI * 8f);
                default:
                    // A belly low down, a narrow neck and a flared lip.
                    return .55f + .4f * Mathf.Sin(t * Mathf.PI * 1.6f) + .35f * Mathf.Pow(t, 12f);
            }
        }
    }
}
