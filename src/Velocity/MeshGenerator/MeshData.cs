using System.Collections.Generic;
using UnityEngine;

namespace Velocity.MeshGenerator
{
    /// <summary>
    /// Vertex and index lists a generator fills and modifiers edit before they become a Mesh.
    /// Normals and Uvs hold one entry per vertex.
    /// </summary>
    public sealed class MeshData
    {
        public readonly List<Vector3> Vertices = new List<Vector3>();
        public readonly List<Vector3> Normals = new List<Vector3>();
        public readonly List<Vector2> Uvs = new List<Vector2>();
        public readonly List<int> Triangles = new List<int>();

        /// <summary>
        /// Unity's winding: seen from the front the corners a, b, c run clockwise, so
        /// Cross(b - a, c - a) points out of the front face.
        /// </summary>
        public void AddTriangle(int a, int b, int c)
        {
            Triangles.Add(a);
            Triangles.Add(b);
            Triangles.Add(c);
        }

        /// <summary>
        /// Corners run a to b along the first grid direction (u) and a to d along the second (v);
        /// the front face is on the side of Cross(v, u), e.g. outside a torus whose u runs around
        /// the ring and v around the tube.
        /// </summary>
        public void AddQuad(int a, int b, int c, int d)
        {
            AddTriangle(a, d, c);
            AddTriangle(a, c, b);
        }
    }
}
