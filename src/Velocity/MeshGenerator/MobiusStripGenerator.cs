/*
 * Builds a Möbius-style strip as a grid of LengthSegments+1 columns by WidthSegments+1 rows placed
 * by MobiusPoint, joins neighbouring grid points into quads, and then calls
 * MeshBuildUtility.ComputeNormals once vertices and quads are in place. HalfTwists sets how many
 * half turns the cross-section makes around the loop. The last column is placed so that it lands
 * exactly on the first and closes the strip.
 */
using System;
using UnityEngine;

namespace Velocity.MeshGenerator
{
    [Serializable]
    public sealed class MobiusStripSettings
    {
        public float Radius = 1f;
        public float Width = .35f;
        public int LengthSegments = 192;
        public int WidthSegments = 12;
        public int HalfTwists = 1;
    }

    public sealed class MobiusStripGenerator : GeometricMeshGenerator<MobiusStripSettings>
    {
        public override string DisplayName => "Mobius Strip";
        public override string DefaultFileName => "MobiusStrip.fbx";

        protected override void Validate(MobiusStripSettings strip)
        {
            if (strip.Radius <= 0f)
                throw new InvalidOperationException("Radius must be greater than zero.");

            if (strip.Width <= 0f)
                throw new InvalidOperationException("Width must be greater than zero.");

            MeshBuildUtility.ValidateSegments(strip.LengthSegments, 8, "Length Segments");
            MeshBuildUtility.ValidateSegments(strip.WidthSegments, 1, "Width Segments");
        }

        protected override MeshData BuildData(MobiusStripSettings strip, MeshGeneratorOptions options)
        {
            Validate(strip);

            MeshData data = new MeshData();
            int columns = strip.LengthSegments + 1;
            int rows = strip.WidthSegments + 1;
            // An odd twist count brings the strip back flipped, so the closing column must meet
            // the opposite edge of the first column. Abs makes negative odd counts such as -1
            // (where -1 % 2 is -1) count as odd too.
            bool bridgeSeamBackside = Mathf.Abs(strip.HalfTwists % 2) == 1;

            for (int row = 0; row < rows; row++)
            {
                float v = (float)row / strip.WidthSegments;

                for (int column = 0; column < columns; column++)
                {
                    // The closing column reuses u = 0 instead of 1, so its positions come out
                    // exactly equal to column 0 rather than nearly equal. With odd twists v is
                    // also mirrored: with 12 width segments, row 3 lands on column 0's row 9. Its
                    // UV keeps u = 1 so texture coordinates still run across the seam.
                    bool trimColumn = column == strip.LengthSegments;
                    float u = trimColumn ? 0f : (float)column / strip.LengthSegments;
                    float pointV = trimColumn && bridgeSeamBackside ? 1f - v : v;

                    data.Vertices.Add(MobiusPoint(strip, u, pointV, options.Scale));
                    data.Uvs.Add(new Vector2((float)column / strip.LengthSegments, v));
                }
            }

            for (int row = 0; row < strip.WidthSegments; row++)
            {
                for (int column = 0; column < strip.LengthSegments; column++)
                {
                    int a = row * columns + column;
                    int b = row * columns + column + 1;
                    int c = (row + 1) * columns + column + 1;
                    int d = (row + 1) * columns + column;
                    data.AddQuad(a, b, c, d);
                }
            }

            MeshBuildUtility.ComputeNormals(data);
            return data;
        }

        private static Vector3 MobiusPoint(MobiusStripSettings strip, float u, float v, Vector3 scale)
        {
            float longitude = u * Mathf.PI * 2f;
            // v = 0.5 is the centre line and the edges sit Width/2 to either side. halfTwist
            // rotates that offset between the radial direction and Y as longitude goes around.
            float signedOffset = (v - .5f) * strip.Width;
            float halfTwist = longitude * strip.HalfTwists * .5f;
            float normalOffset = signedOffset * Mathf.Cos(halfTwist);
            Vector3 profile = new Vector3(
                (strip.Radius + normalOffset) * Mathf.Cos(longitude),
                signedOffset * Mathf.Sin(halfTwist),
                (strip.Radius + normalOffset) * Mathf.Sin(longitude));
            return MeshGeneratorMath.ScalePoint(profile, scale);
        }
    }
}
