/*
 * Builds a closed superquadric surface whose radius is pushed in and out by fractal noise.
 * BuildData validates the settings, then passes a (u, v) to position function to
 * MeshBuildUtility.BuildParametricSurface. Each position is made from trig terms bent by the two
 * exponents through SignedPower, then scaled by Radius, by the noise factor, and finally by the
 * export scale.
 */
using System;
using UnityEngine;

namespace Velocity.MeshGenerator
{
    [Serializable]
    public sealed class DisplacedSuperquadricSettings
    {
        public float Radius = 1f;
        public float ExponentLongitude = .45f;
        public float ExponentLatitude = .65f;
        public float NoiseAmount = .18f;
        public float NoiseFrequency = 3.5f;
        public int NoiseOctaves = 3;
        public MeshNoiseType NoiseType = MeshNoiseType.Perlin;
        public int LongitudeSegments = 128;
        public int LatitudeSegments = 64;
    }

    public sealed class DisplacedSuperquadricGenerator : GeometricMeshGenerator<DisplacedSuperquadricSettings>
    {
        public override string DisplayName => "Displaced Superquadric";
        public override string DefaultFileName => "DisplacedSuperquadric.fbx";

        protected override void Validate(DisplacedSuperquadricSettings shape)
        {
            if (shape.Radius <= 0f)
                throw new InvalidOperationException("Radius must be greater than zero.");

            MeshBuildUtility.ValidateSegments(shape.LongitudeSegments, 8, "Longitude Segments");
            MeshBuildUtility.ValidateSegments(shape.LatitudeSegments, 4, "Latitude Segments");
        }

        protected override MeshData BuildData(DisplacedSuperquadricSettings shape, MeshGeneratorOptions options)
        {
            // Validation runs here too, so a non-positive Radius or a too-small segment count
            // throws before any vertex is built.
            Validate(shape);

            return MeshBuildUtility.BuildParametricSurface(shape.LongitudeSegments, shape.LatitudeSegments,
                (u, v) =>
                {
                    // u in 0..1 maps to longitude -π..π and v to latitude -π/2..π/2, so v = 0.5 is
                    // the equator and v = 0 and 1 are the poles.
                    float longitude = u * Mathf.PI * 2f - Mathf.PI;
                    float latitude = v * Mathf.PI - Mathf.PI * .5f;
                    Vector3 baseDir = new Vector3(
                        MeshGeneratorMath.SignedPower(Mathf.Cos(latitude), shape.ExponentLatitude) * MeshGeneratorMath.SignedPower(Mathf.Cos(longitude), shape.ExponentLongitude),
                        MeshGeneratorMath.SignedPower(Mathf.Sin(latitude), shape.ExponentLatitude),
                        MeshGeneratorMath.SignedPower(Mathf.Cos(latitude), shape.ExponentLatitude) * MeshGeneratorMath.SignedPower(Mathf.Sin(longitude), shape.ExponentLongitude));
                    // Noise is sampled at the direction before Radius is applied, so changing
                    // Radius scales the shape without moving the noise pattern. With NoiseAmount
                    // .18, a noise value of 1 gives a factor of 1.18 and -1 gives .82.
                    float displacement = 1f + MeshGeneratorMath.FractalNoise(baseDir, shape.NoiseFrequency, shape.NoiseOctaves, shape.NoiseType) * shape.NoiseAmount;
                    return MeshGeneratorMath.ScalePoint(baseDir * shape.Radius * displacement, options.Scale);
                });
        }
    }
}
