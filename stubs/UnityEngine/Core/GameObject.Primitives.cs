// Stand-in for Unity's GameObject.CreatePrimitive (UnityEngine): a real unit cube / sphere mesh with a renderer and the matching collider.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed partial class GameObject
    {
        private static readonly Dictionary<PrimitiveType, Mesh> s_PrimitiveMeshes = new Dictionary<PrimitiveType, Mesh>();
        private static Material s_DefaultMaterial;

        static GameObject()
        {
            EngineLoop.SceneReset += () =>
            {
                s_PrimitiveMeshes.Clear();
                s_DefaultMaterial = null;
            };
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            if (!s_PrimitiveMeshes.TryGetValue(type, out var mesh) || mesh == null)
                s_PrimitiveMeshes[type] = mesh = type == PrimitiveType.Cube ? BuildCube() : BuildSphere(24, 16);
            if (s_DefaultMaterial == null)
                s_DefaultMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material" };

            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterial = s_DefaultMaterial;
            if (type == PrimitiveType.Cube)
                go.AddComponent<BoxCollider>();
            else
                go.AddComponent<SphereCollider>();
            return go;
        }

        /// <summary>24 vertices (4 per face, so each face has its own normal), 12 triangles, clockwise seen from outside.</summary>
        private static Mesh BuildCube()
        {
            var vertices = new List<Vector3>();
            var normals = new List<Vector3>();
            var uvs = new List<Vector2>();
            var triangles = new List<int>();
            Vector3[] faceNormals = { Vector3.forward, Vector3.back, Vector3.up, -Vector3.up, Vector3.right, -Vector3.right };
            foreach (var n in faceNormals)
            {
                Vector3 up = Mathf.Abs(n.y) > 0.5f ? Vector3.forward : Vector3.up;
                Vector3 right = Vector3.Cross(up, -n);
                int start = vertices.Count;
                vertices.Add((n - right - up) * 0.5f);
                vertices.Add((n - right + up) * 0.5f);
                vertices.Add((n + right + up) * 0.5f);
                vertices.Add((n + right - up) * 0.5f);
                uvs.Add(new Vector2(0f, 0f));
                uvs.Add(new Vector2(0f, 1f));
                uvs.Add(new Vector2(1f, 1f));
                uvs.Add(new Vector2(1f, 0f));
                for (int i = 0; i < 4; i++)
                    normals.Add(n);
                triangles.AddRange(new[] { start, start + 1, start + 2, start, start + 2, start + 3 });
            }

            return FillMesh("Cube", vertices, normals, uvs, triangles);
        }

        /// <summary>A UV sphere of radius 0.5: rings from the top pole down, a seam column repeated for the uvs.</summary>
        private static Mesh BuildSphere(int segments, int rings)
        {
            var vertices = new List<Vector3>();
            var normals = new List<Vector3>();
            var uvs = new List<Vector2>();
            var triangles = new List<int>();
            for (int i = 0; i <= rings; i++)
            {
                float theta = Mathf.PI * i / rings;
                for (int j = 0; j <= segments; j++)
                {
                    float phi = 2f * Mathf.PI * j / segments;
                    var n = new Vector3(Mathf.Sin(theta) * Mathf.Cos(phi), Mathf.Cos(theta), Mathf.Sin(theta) * Mathf.Sin(phi));
                    vertices.Add(n * 0.5f);
                    normals.Add(n);
                    uvs.Add(new Vector2((float)j / segments, 1f - (float)i / rings));
                }
            }

            for (int i = 0; i < rings; i++)
            {
                for (int j = 0; j < segments; j++)
                {
                    int a = i * (segments + 1) + j, b = a + 1, c = a + segments + 1, d = c + 1;
                    triangles.AddRange(new[] { a, b, d, a, d, c });
                }
            }

            return FillMesh("Sphere", vertices, normals, uvs, triangles);
        }

        private static Mesh FillMesh(string meshName, List<Vector3> vertices, List<Vector3> normals, List<Vector2> uvs, List<int> triangles)
        {
            var mesh = new Mesh { name = meshName };
            mesh.SetVertices(vertices);
            mesh.SetNormals(normals);
            mesh.SetUVs(0, uvs);
            mesh.SetTriangles(triangles, 0);
            return mesh;
        }
    }

    /// <summary>
    /// Unity's PrimitiveType also has Capsule = 1, Cylinder = 2, Plane = 4 and Quad = 5. This stub
    /// only has Sphere and Cube, so CreatePrimitive here can build only those two shapes.
    /// </summary>
    public enum PrimitiveType
    {
        Sphere = 0,
        Cube = 3
    }
}
