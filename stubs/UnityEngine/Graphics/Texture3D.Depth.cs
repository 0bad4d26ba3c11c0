// Stand-in for Unity's Texture3D (UnityEngine): its depth (a placeholder volume texture has size 0).
namespace UnityEngine
{
    public partial class Texture3D
    {
        public int depth { get; private set; }
    }
}
