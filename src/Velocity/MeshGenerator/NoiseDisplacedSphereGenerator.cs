/*
 * Builds a sphere whose radius at each point is scaled by fractal noise sampled at the unit
 * direction, and reshapes Ridged noise into sharp crests. BuildData validates the settings and
 * passes a (u, v) to position function to MeshBuildUtility.BuildSphereSurface.
 */
using System;
using UnityEngine;

namespace Velocity.MeshGenerator
{
    [Serializable]
    public sealed class NoiseDisplacedSphereSettings
    {
        public float Radius = 1f;
        public float Displacement = .25f;
        public float Frequency = 4f;
        public int Octaves = 4;
        public float RidgeSharpness = 1.5f;
        public MeshNoiseType NoiseType = MeshNoiseType.Ridged;
        public int LongitudeSegments = 160;
        public int LatitudeSegments = 80;
    }

    public sealed class NoiseDisplacedSphereGenerator : GeometricMeshGenerator<NoiseDisplacedSphereSettings>
    {
        public override string DisplayName => "Noise Displaced Sphere";
        public override string DefaultFileName => "NoiseDisplacedSphere.fbx";

        protected override void Validate(NoiseDisplacedSphereSettings sphere)
        {
            if (sphere.Radius <= 0f)
                throw new InvalidOperationException("Radius must be greater than zero.");

            MeshBuildUtility.ValidateSegments(sphere.LongitudeSegments, 8, "Longitude Segments");
            MeshBuildUtility.ValidateSegments(sphere.LatitudeSegments, 4, "Latitude Segments");
        }

        protected override MeshData BuildData(NoiseDisplacedSphereSettings sphere, MeshGeneratorOptions options)
        {
            Validate(sphere);

            return MeshBuildUtility.BuildSphereSurface(sphere.LongitudeSegments, sphere.LatitudeSegments,
                (u, v) =>
                {
                    float longitude = u * Mathf.PI * 2f;
                    // v = 0 gives latitude 0 and direction (0, 1, 0), so v runs from the top pole
                    // down to the bottom one.
                    float latitude = v * Mathf.PI;
                    Vector3 direction = new Vector3(
                        Mathf.Sin(latitude) * Mathf.Cos(longitude),
                        Mathf.Cos(latitude),
                        Mathf.Sin(latitude) * Mathf.Sin(longitude));

                    float rawNoise = MeshGeneratorMath.FractalNoise(direction, sphere.Frequency, sphere.Octaves, sphere.NoiseType);
                    // For Ridged noise, 1 - |n|^RidgeSharpness peaks at 1 where the noise crosses
                    // zero. For example, n = 0.5 with sharpness 1.5 gives about 0.65. Other noise
                    // types pass through unchanged and ignore RidgeSharpness.
                    float noise = sphere.NoiseType == MeshNoiseType.Ridged
                        ? 1f - Mathf.Pow(Mathf.Abs(rawNoise), sphere.RidgeSharpness)
                        : rawNoise;
                    // With Displacement .25, a noise value of 1 makes the radius 1.25 times
                    // Radius, and 0 leaves it at Radius.
                    float radius = sphere.Radius * (1f + noise * sphere.Displacement);
                    return MeshGeneratorMath.ScalePoint(direction * radius, options.Scale);
                });
        }
    }
}
