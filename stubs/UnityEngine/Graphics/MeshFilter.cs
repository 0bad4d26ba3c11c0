// Stand-in for Unity's MeshFilter (UnityEngine): holds the mesh a renderer would draw.
namespace UnityEngine
{
    public sealed partial class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        /// <summary>Unity's getter makes an instance copy of a shared asset mesh; here the one mesh is kept.</summary>
        public Mesh mesh
        {
            get => sharedMesh;
            set => sharedMesh = value;
        }

        public override string ToString() => $"MeshFilter {(sharedMesh == null ? "mesh=null" : sharedMesh.ToString())}";
    }
}
