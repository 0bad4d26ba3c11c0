/*
 * Pushes each vertex along its normal, or outward from the mesh origin, by a fractal noise value
 * sampled at its position and scaled by Amount.
 */
using System;
using UnityEngine;

namespace Velocity.MeshGenerator
{
    [Serializable]
    public sealed class NoiseDisplaceSettings
    {
        public MeshNoiseType NoiseType;
        public float Amount = 0.15f;
        public float Frequency = 3f;
        public int Octaves = 3;
        public Vector3 Offset = Vector3.zero;
        public bool AlongNormals = true;
    }

    public sealed class NoiseDisplaceModifier : MeshModifier<NoiseDisplaceSettings>
    {
        public override string DisplayName => "Noise Displace";

        protected override void Validate(NoiseDisplaceSettings settings)
        {
            if (settings.Frequency <= 0) throw new InvalidOperationException("Frequency must be greater than zero.");
            // Octaves goes through the shared segment-count check with 1 as its bound.
            MeshBuildUtility.ValidateSegments(settings.Octaves, 1, "Octaves");
        }

        protected override void Apply(MeshData data, NoiseDisplaceSettings settings)
        {
            for (int i = 0; i < data.Vertices.Count; i++)
            {
                // Offset moves only where the noise is sampled, not the vertex itself.
                float value = MeshGeneratorMath.FractalNoise(data.Vertices[i] + settings.Offset, settings.Frequency, settings.Octaves, settings.NoiseType);
                // Without normals, the direction is the vertex's own direction from the mesh
                // origin, and a vertex at the origin uses up; only positions change here, normals
                // are only read.
                Vector3 direction = settings.AlongNormals && i < data.Normals.Count
                    ? data.Normals[i].normalized
                    : data.Vertices[i].sqrMagnitude > 0.000001f ? data.Vertices[i].normalized : Vector3.up;
                data.Vertices[i] += direction * value * settings.Amount;
            }
        }
    }
}
