// Stand-in for Unity's Mesh (UnityEngine): keeps vertices, normals, uvs and triangles per submesh; bounds, normals and tangents are computed for real.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed partial class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0];
        private Vector3[] _normals = new Vector3[0];
        private Vector2[] _uv = new Vector2[0];
        private Vector4[] _tangents = new Vector4[0];
        private readonly List<int[]> _subMeshes = new List<int[]> { new int[0] };
        private Bounds _bounds;

        public Mesh()
        {
        }

        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;

        public int vertexCount => _vertices.Length;

        public Vector3[] vertices => (Vector3[])_vertices.Clone();

        public Vector3[] normals => (Vector3[])_normals.Clone();

        public Vector2[] uv => (Vector2[])_uv.Clone();

        /// <summary>All submeshes' indices, one after the other.</summary>
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (var subMesh in _subMeshes)
                    all.AddRange(subMesh);
                return all.ToArray();
            }
        }

        public Bounds bounds => _bounds;

        public void Clear()
        {
            _vertices = new Vector3[0];
            _normals = new Vector3[0];
            _uv = new Vector2[0];
            _tangents = new Vector4[0];
            _subMeshes.Clear();
            _subMeshes.Add(new int[0]);
            _bounds = default;
        }

        public void SetVertices(List<Vector3> inVertices) => SetVertexArray(inVertices.ToArray());

        public void SetVertices(Vector3[] inVertices, int start, int length)
        {
            var part = new Vector3[length];
            Array.Copy(inVertices, start, part, 0, length);
            SetVertexArray(part);
        }

        /// <summary>
        /// The length is not checked against vertexCount, whereas Unity logs an error for a normals
        /// array of another size.
        /// </summary>
        public void SetNormals(List<Vector3> inNormals) => _normals = inNormals.ToArray();

        public void SetUVs(int channel, List<Vector2> uvs)
        {
            // Only channel 0 (uv) is read back by the project.
            if (channel == 0)
                _uv = uvs.ToArray();
        }

        public void SetTriangles(List<int> triangles, int submesh) =>
            SetTriangles(triangles.ToArray(), 0, triangles.Count, submesh, true);

        public void SetTriangles(int[] triangles, int trianglesStart, int trianglesLength, int submesh, bool calculateBounds)
        {
            if (trianglesLength % 3 != 0)
            {
                Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
                return;
            }

            var part = new int[trianglesLength];
            Array.Copy(triangles, trianglesStart, part, 0, trianglesLength);
            foreach (var index in part)
            {
                if (index < 0 || index >= _vertices.Length)
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                    return;
                }
            }

            // Missing submeshes are added here as needed, while Unity logs an error for a submesh
            // index at or past its subMeshCount.
            while (_subMeshes.Count <= submesh)
                _subMeshes.Add(new int[0]);
            _subMeshes[submesh] = part;
            if (calculateBounds)
                RecalculateBounds();
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0)
            {
                _bounds = default;
                return;
            }

            Vector3 min = _vertices[0];
            Vector3 max = _vertices[0];
            foreach (var vertex in _vertices)
            {
                min = Vector3.Min(min, vertex);
                max = Vector3.Max(max, vertex);
            }

            _bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>Area-weighted face normals summed per vertex index (vertices are not welded).</summary>
        public void RecalculateNormals()
        {
            var sums = new Vector3[_vertices.Length];
            foreach (var subMesh in _subMeshes)
            {
                for (int i = 0; i + 2 < subMesh.Length; i += 3)
                {
                    int a = subMesh[i], b = subMesh[i + 1], c = subMesh[i + 2];
                    Vector3 faceNormal = Vector3.Cross(_vertices[b] - _vertices[a], _vertices[c] - _vertices[a]);
                    sums[a] += faceNormal;
                    sums[b] += faceNormal;
                    sums[c] += faceNormal;
                }
            }

            for (int i = 0; i < sums.Length; i++)
                sums[i] = sums[i].normalized;
            _normals = sums;
        }

        /// <summary>Per-vertex tangents from the uv directions, orthogonalised against the normals.</summary>
        public void RecalculateTangents()
        {
            var tangents = new Vector3[_vertices.Length];
            var bitangents = new Vector3[_vertices.Length];
            if (_uv.Length == _vertices.Length)
            {
                foreach (var subMesh in _subMeshes)
                {
                    for (int i = 0; i + 2 < subMesh.Length; i += 3)
                    {
                        int a = subMesh[i], b = subMesh[i + 1], c = subMesh[i + 2];
                        Vector3 e1 = _vertices[b] - _vertices[a], e2 = _vertices[c] - _vertices[a];
                        Vector2 d1 = _uv[b] - _uv[a], d2 = _uv[c] - _uv[a];
                        float det = d1.x * d2.y - d2.x * d1.y;
                        if (Mathf.Abs(det) < 1e-12f)
                            continue;
                        float r = 1f / det;
                        Vector3 sdir = (e1 * d2.y - e2 * d1.y) * r;
                        Vector3 tdir = (e2 * d1.x - e1 * d2.x) * r;
                        tangents[a] += sdir; tangents[b] += sdir; tangents[c] += sdir;
                        bitangents[a] += tdir; bitangents[b] += tdir; bitangents[c] += tdir;
                    }
                }
            }

            _tangents = new Vector4[_vertices.Length];
            for (int i = 0; i < _vertices.Length; i++)
            {
                Vector3 n = i < _normals.Length ? _normals[i] : Vector3.zero;
                Vector3 t = (tangents[i] - n * Vector3.Dot(n, tangents[i])).normalized;
                float w = Vector3.Dot(Vector3.Cross(n, t), bitangents[i]) < 0f ? -1f : 1f;
                _tangents[i] = new Vector4(t.x, t.y, t.z, w);
            }
        }

        private void SetVertexArray(Vector3[] newVertices)
        {
            if (indexFormat == IndexFormat.UInt16 && newVertices.Length > 65535)
            {
                Debug.LogError($"Mesh.vertices is too large. A mesh may not have more than 65535 vertices with the 16 bit index format ({newVertices.Length} given).");
                return;
            }

            // Triangles set earlier are not checked against the new count, whereas Unity logs an
            // error when there are fewer vertices than the triangles reference.
            _vertices = newVertices;
        }

        public override string ToString()
        {
            int indexCount = 0;
            foreach (var subMesh in _subMeshes)
                indexCount += subMesh.Length;
            string subMeshes = _subMeshes.Count > 1 ? $" submeshes={_subMeshes.Count}" : "";
            string format = indexFormat == IndexFormat.UInt32 ? " indexFormat=UInt32" : "";
            return $"Mesh '{name}' vertices={_vertices.Length} triangles={indexCount / 3}{subMeshes}{format} normals={_normals.Length} uvs={_uv.Length} tangents={_tangents.Length} bounds={_bounds}";
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat
    {
        UInt16 = 0,
        UInt32 = 1
    }
}
