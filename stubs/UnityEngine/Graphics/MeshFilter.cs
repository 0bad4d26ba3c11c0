// Stand-in for Unity's MeshFilter (UnityEngine): holds the mesh a renderer would draw.
namespace UnityEngine
{
    public sealed partial class MeshFilter : Component
    {
        [SerializeField] private Mesh m_Mesh;

        public Mesh sharedMesh
        {
            get => m_Mesh;
            set => m_Mesh = value;
        }

        /// <summary>Unity's getter makes an instance copy of a shared asset mesh; the project only sets it.</summary>
        public Mesh mesh
        {
            get => m_Mesh;
            set => m_Mesh = value;
        }

        public override string ToString() => $"MeshFilter {(m_Mesh == null ? "mesh=null" : m_Mesh.ToString())}";
    }
}
