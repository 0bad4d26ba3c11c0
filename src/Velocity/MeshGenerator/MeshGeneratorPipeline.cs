using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Velocity.MeshGenerator
{
    /// <summary>
    /// Runs a generator and a modifier stack and turns the result into a Mesh.
    /// </summary>
    public static class MeshGeneratorPipeline
    {
        /// <summary>
        /// The generator validates its settings as it builds. Each enabled modifier is validated
        /// just before it runs, in list order, so an invalid one throws its message and no mesh is
        /// made. Smooth normals are the generator's own (as the modifiers left them); flat normals
        /// give each triangle its own three vertices.
        /// </summary>
        public static Mesh BuildMesh(
            IGeometricMeshGenerator generator,
            object settings,
            List<MeshModifierInstance> modifiers,
            MeshGeneratorOptions options)
        {
            MeshData data = generator.BuildData(settings, options);

            for (int i = 0; i < modifiers.Count; i++)
            {
                var modifier = modifiers[i];
                if (!modifier.Enabled)
                    continue;

                modifier.Modifier.Validate(modifier.Settings);
                modifier.Modifier.Apply(data, modifier.Settings);
            }

            if (!options.SmoothNormals)
                data = SplitTriangles(data);

            var mesh = new Mesh();
            // 16-bit indices address at most 65535 vertices; larger meshes need 32-bit.
            mesh.indexFormat = data.Vertices.Count > 65535 ? IndexFormat.UInt32 : IndexFormat.UInt16;
            mesh.SetVertices(data.Vertices);
            mesh.SetUVs(0, data.Uvs);
            mesh.SetTriangles(data.Triangles, 0);

            if (options.SmoothNormals && data.Normals.Count == data.Vertices.Count)
                mesh.SetNormals(data.Normals);
            else
                mesh.RecalculateNormals();

            mesh.RecalculateBounds();
            return mesh;
        }

        private static MeshData SplitTriangles(MeshData data)
        {
            MeshData split = new MeshData();
            for (int i = 0; i < data.Triangles.Count; i++)
            {
                int index = data.Triangles[i];
                split.Vertices.Add(data.Vertices[index]);
                split.Uvs.Add(index < data.Uvs.Count ? data.Uvs[index] : Vector2.zero);
                split.Triangles.Add(i);
            }

            return split;
        }
    }
}
