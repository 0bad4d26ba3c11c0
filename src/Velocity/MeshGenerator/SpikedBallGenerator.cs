/*
 * Builds a sphere with spikes pushed out along directions spread by a Fibonacci spiral.
 * BuildSpikedSphere lays out a top pole vertex, LatitudeSegments-1 rings of LongitudeSegments+1
 * vertices and a bottom pole, then joins them with a triangle fan at each pole and two triangles
 * per cell between rings. AddSpikedVertex pushes each point out by its strongest spike plus noise.
 * GetUv picks either spherical UVs or a planar projection around the nearest spike.
 */
using System;
using UnityEngine;

namespace Velocity.MeshGenerator
{
    [Serializable]
    public enum SpikedBallUvMode
    {
        Spherical,
        SpikeTangent
    }

    [Serializable]
    public sealed class SpikedBallSettings
    {
        public float Radius = 1f;
        public int SpikeCount = 48;
        public float SpikeLength = .65f;
        public float SpikeWidth = .18f;
        public float Bluntness = .25f;
        public float NoiseAmount = .08f;
        public MeshNoiseType NoiseType = MeshNoiseType.Perlin;
        public SpikedBallUvMode UvMode = SpikedBallUvMode.Spherical;
        public float SpikeUvScale = 2.5f;
        public int LongitudeSegments = 192;
        public int LatitudeSegments = 96;
    }

    public sealed class SpikedBallGenerator : GeometricMeshGenerator<SpikedBallSettings>
    {
        public override string DisplayName => "Spiked Ball";
        public override string DefaultFileName => "SpikedBall.fbx";

        protected override void Validate(SpikedBallSettings ball)
        {
            if (ball.Radius <= 0f)
                throw new InvalidOperationException("Radius must be greater than zero.");

            MeshBuildUtility.ValidateSegments(ball.LongitudeSegments, 16, "Longitude Segments");
            MeshBuildUtility.ValidateSegments(ball.LatitudeSegments, 8, "Latitude Segments");
        }

        protected override MeshData BuildData(SpikedBallSettings ball, MeshGeneratorOptions options)
        {
            Validate(ball);
            Vector3[] spikeDirections = BuildFibonacciDirections(ball.SpikeCount);
            return BuildSpikedSphere(ball, options, spikeDirections);
        }

        private static MeshData BuildSpikedSphere(SpikedBallSettings ball, MeshGeneratorOptions options, Vector3[] spikeDirections)
        {
            MeshData data = new MeshData();
            // The vertex count is 1 + ringCount*ringStride + 1, so the minimum 16 by 8 grid gives
            // 1 + 7*17 + 1 = 121. Each ring repeats its first column at u = 1, so UVs reach 1 at
            // the seam.
            int ringCount = ball.LatitudeSegments - 1;
            int ringStride = ball.LongitudeSegments + 1;

            AddSpikedVertex(data, ball, options, spikeDirections, 0f, 0f);

            for (int lat = 1; lat < ball.LatitudeSegments; lat++)
            {
                float v = (float)lat / ball.LatitudeSegments;
                for (int lon = 0; lon <= ball.LongitudeSegments; lon++)
                {
                    float u = (float)lon / ball.LongitudeSegments;
                    AddSpikedVertex(data, ball, options, spikeDirections, u, v);
                }
            }

            int bottomStart = data.Vertices.Count;
            AddSpikedVertex(data, ball, options, spikeDirections, 0f, 1f);

            for (int lon = 0; lon < ball.LongitudeSegments; lon++)
                data.AddTriangle(0, 1 + lon + 1, 1 + lon);

            for (int ring = 0; ring < ringCount - 1; ring++)
            {
                int rowStart = 1 + ring * ringStride;
                int nextRowStart = rowStart + ringStride;
                for (int lon = 0; lon < ball.LongitudeSegments; lon++)
                {
                    int a = rowStart + lon;
                    int b = rowStart + lon + 1;
                    int c = nextRowStart + lon + 1;
                    int d = nextRowStart + lon;
                    data.AddTriangle(a, b, c);
                    data.AddTriangle(a, c, d);
                }
            }

            // The last ring starts after ringCount - 1 full rings. The bottom fan lists its
            // vertices in the opposite order from the top fan.
            int firstBottomRing = 1 + (ringCount - 1) * ringStride;
            for (int lon = 0; lon < ball.LongitudeSegments; lon++)
                data.AddTriangle(bottomStart, firstBottomRing + lon, firstBottomRing + lon + 1);

            MeshBuildUtility.ComputeNormals(data);
            return data;
        }

        private static void AddSpikedVertex(MeshData data, SpikedBallSettings ball, MeshGeneratorOptions options, Vector3[] spikeDirections, float u, float v)
        {
            float longitude = u * Mathf.PI * 2f;
            float latitude = v * Mathf.PI;
            Vector3 direction = new Vector3(
                Mathf.Sin(latitude) * Mathf.Cos(longitude),
                Mathf.Cos(latitude),
                Mathf.Sin(latitude) * Mathf.Sin(longitude));

            // best starts at -1, so the chosen spike is the one with the largest dot product.
            // nearestSpike starts at 0 so it is still a valid index if no dot beats -1.
            int nearestSpike = 0;
            float spikeField = 0f;
            float best = -1f;
            for (int i = 0; i < spikeDirections.Length; i++)
            {
                float dot = Vector3.Dot(direction, spikeDirections[i]);
                if (dot > best)
                {
                    best = dot;
                    nearestSpike = i;
                }

                // Each spike adds max(0, dot)^e * SpikeLength and only the strongest counts. e
                // falls from 42 to 5 as SpikeWidth goes from 0 to 1 (Lerp clamps), so larger
                // widths spread each spike. The defaults give e ≈ 35.3, so 10 degrees off the axis
                // (dot ≈ .985) the height is about .59 of SpikeLength.
                spikeField = Mathf.Max(spikeField, Mathf.Pow(Mathf.Max(0f, dot), Mathf.Lerp(42f, 5f, ball.SpikeWidth)) * ball.SpikeLength);
            }

            // The spike height as a 0..1 fraction is raised to Bluntness and multiplied back in.
            // Bluntness below 1 lifts the flanks, since 0.5^.25 ≈ 0.84. The .0001 floor avoids
            // dividing by zero when SpikeLength is 0.
            float blunt = Mathf.Pow(Mathf.Clamp01(spikeField / Mathf.Max(ball.SpikeLength, .0001f)), ball.Bluntness);
            // Noise frequency 6 and 3 octaves are fixed here; only the amount and the type come
            // from the settings.
            float noise = MeshGeneratorMath.FractalNoise(direction, 6f, 3, ball.NoiseType) * ball.NoiseAmount;
            Vector3 displaced = direction * ball.Radius * (1f + spikeField * blunt + noise);

            data.Vertices.Add(MeshGeneratorMath.ScalePoint(displaced, options.Scale));
            data.Uvs.Add(GetUv(ball, spikeDirections[nearestSpike], direction, u, v));
        }

        private static Vector2 GetUv(SpikedBallSettings ball, Vector3 spikeDirection, Vector3 direction, float u, float v)
        {
            if (ball.UvMode == SpikedBallUvMode.Spherical)
                return new Vector2(u, v);

            // The tangent frame is built around the nearest spike and falls back to the X axis
            // when the spike points nearly straight up or down.
            Vector3 tangent = Vector3.Cross(Vector3.up, spikeDirection);
            if (tangent.sqrMagnitude < .0001f)
                tangent = Vector3.Cross(Vector3.right, spikeDirection);
            tangent.Normalize();
            Vector3 bitangent = Vector3.Cross(spikeDirection, tangent).normalized;
            // The direction is projected onto that frame, scaled by SpikeUvScale and shifted by
            // .5, so a direction along the spike maps to (.5, .5).
            return new Vector2(
                Vector3.Dot(direction, tangent) * ball.SpikeUvScale + .5f,
                Vector3.Dot(direction, bitangent) * ball.SpikeUvScale + .5f);
        }

        private static Vector3[] BuildFibonacciDirections(int count)
        {
            // A count of zero or less still yields one direction. y steps evenly from 1 down to
            // -1, and each point turns by the golden angle π(3 - √5). With a single direction the
            // divisor is clamped to 1 and that spike points up.
            Vector3[] directions = new Vector3[Mathf.Max(1, count)];
            float golden = Mathf.PI * (3f - Mathf.Sqrt(5f));
            for (int i = 0; i < directions.Length; i++)
            {
                float y = 1f - (i / (float)Mathf.Max(1, directions.Length - 1)) * 2f;
                float radius = Mathf.Sqrt(Mathf.Max(0f, 1f - y * y));
                float phi = golden * i;
                directions[i] = new Vector3(Mathf.Cos(phi) * radius, y, Mathf.Sin(phi) * radius).normalized;
            }

            return directions;
        }
    }
}
