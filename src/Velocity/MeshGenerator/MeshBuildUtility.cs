using System;
using System.Collections.Generic;
using UnityEngine;

namespace Velocity.MeshGenerator
{
    /// <summary>
    /// Shared grid builders and checks for the generators.
    /// </summary>
    public static class MeshBuildUtility
    {
        /// <summary>
        /// Throws with a message naming the setting, e.g. "Tube Segments must be at least 3.".
        /// </summary>
        public static void ValidateSegments(int value, int minimum, string label)
        {
            if (value < minimum)
                throw new InvalidOperationException(label + " must be at least " + minimum + ".");
        }

        /// <summary>
        /// A (uSegments + 1) x (vSegments + 1) vertex grid of point(u, v) with u and v from 0 to 1
        /// and UV (u, v). The front faces the side of Cross(dv, du): for a sphere whose u runs
        /// around the equator eastward (x toward z) and v from the bottom pole to the top, that is
        /// outside.
        /// </summary>
        public static MeshData BuildParametricSurface(int uSegments, int vSegments, Func<float, float, Vector3> point)
        {
            MeshData data = new MeshData();
            int rowLength = uSegments + 1;

            for (int row = 0; row <= vSegments; row++)
            {
                float v = (float)row / vSegments;
                for (int column = 0; column <= uSegments; column++)
                {
                    float u = (float)column / uSegments;
                    data.Vertices.Add(point(u, v));
                    data.Uvs.Add(new Vector2(u, v));
                }
            }

            for (int row = 0; row < vSegments; row++)
            {
                for (int column = 0; column < uSegments; column++)
                {
                    int a = row * rowLength + column;
                    data.AddQuad(a, a + 1, a + rowLength + 1, a + rowLength);
                }
            }

            ComputeNormals(data);
            return data;
        }

        /// <summary>
        /// A sphere-like surface of point(u, v), u around from 0 to 1 and v from 0 at the top pole
        /// to 1 at the bottom one, with a single vertex at each pole (point(0, 0) and point(0, 1))
        /// and LatitudeSegments - 1 rings of longitudeSegments + 1 vertices between them.
        /// </summary>
        public static MeshData BuildSphereSurface(int longitudeSegments, int latitudeSegments, Func<float, float, Vector3> point)
        {
            MeshData data = new MeshData();
            int ringStride = longitudeSegments + 1;

            data.Vertices.Add(point(0f, 0f));
            data.Uvs.Add(new Vector2(0f, 0f));

            for (int lat = 1; lat < latitudeSegments; lat++)
            {
                float v = (float)lat / latitudeSegments;
                for (int lon = 0; lon <= longitudeSegments; lon++)
                {
                    float u = (float)lon / longitudeSegments;
                    data.Vertices.Add(point(u, v));
                    data.Uvs.Add(new Vector2(u, v));
                }
            }

            int bottom = data.Vertices.Count;
            data.Vertices.Add(point(0f, 1f));
            data.Uvs.Add(new Vector2(0f, 1f));

            for (int lon = 0; lon < longitudeSegments; lon++)
                data.AddTriangle(0, 1 + lon + 1, 1 + lon);

            for (int ring = 0; ring < latitudeSegments - 2; ring++)
            {
                int rowStart = 1 + ring * ringStride;
                for (int lon = 0; lon < longitudeSegments; lon++)
                {
                    int a = rowStart + lon;
                    int c = rowStart + ringStride + lon + 1;
                    data.AddTriangle(a, a + 1, c);
                    data.AddTriangle(a, c, c - 1);
                }
            }

            int lastRing = 1 + (latitudeSegments - 2) * ringStride;
            for (int lon = 0; lon < longitudeSegments; lon++)
                data.AddTriangle(bottom, lastRing + lon, lastRing + lon + 1);

            ComputeNormals(data);
            return data;
        }

        /// <summary>
        /// Area-weighted face normals summed per vertex. Vertices at one position (a closed seam, a
        /// pole) share their sums, unless the shared sum is shorter than a vertex's own, as where the
        /// two sides of a one-sided surface's seam cancel.
        /// </summary>
        internal static void ComputeNormals(MeshData data)
        {
            var sums = new Vector3[data.Vertices.Count];
            for (int i = 0; i < data.Triangles.Count; i += 3)
            {
                int a = data.Triangles[i], b = data.Triangles[i + 1], c = data.Triangles[i + 2];
                Vector3 face = Vector3.Cross(data.Vertices[b] - data.Vertices[a], data.Vertices[c] - data.Vertices[a]);
                sums[a] += face;
                sums[b] += face;
                sums[c] += face;
            }

            var shared = new Dictionary<(int, int, int), Vector3>();
            for (int i = 0; i < sums.Length; i++)
            {
                var key = PositionKey(data.Vertices[i]);
                shared.TryGetValue(key, out Vector3 sum);
                shared[key] = sum + sums[i];
            }

            data.Normals.Clear();
            for (int i = 0; i < sums.Length; i++)
            {
                Vector3 sum = shared[PositionKey(data.Vertices[i])];
                data.Normals.Add((sum.sqrMagnitude < sums[i].sqrMagnitude ? sums[i] : sum).normalized);
            }
        }

        private static (int, int, int) PositionKey(Vector3 p)
        {
            return (Mathf.RoundToInt(p.x * 10000f), Mathf.RoundToInt(p.y * 10000f), Mathf.RoundToInt(p.z * 10000f));
        }
    }
}
