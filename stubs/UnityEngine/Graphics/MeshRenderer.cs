// Stand-in for Unity's MeshRenderer (UnityEngine): draws the MeshFilter's mesh (nothing is drawn here).
namespace UnityEngine
{
    public partial class MeshRenderer : Renderer
    {
    }
}
