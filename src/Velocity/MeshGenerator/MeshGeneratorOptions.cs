using UnityEngine;

namespace Velocity.MeshGenerator
{
    /// <summary>
    /// Build options shared by every generator: the per-axis scale baked into the vertices and
    /// whether the finished mesh keeps shared, smooth normals or gets one flat normal per face.
    /// </summary>
    public sealed class MeshGeneratorOptions
    {
        public MeshGeneratorOptions(bool smoothNormals, Vector3 scale)
        {
            SmoothNormals = smoothNormals;
            Scale = scale;
        }

        public bool SmoothNormals { get; }
        public Vector3 Scale { get; }
    }
}
