// Stand-in for Unity's Texture3D (UnityEngine): a volume texture; the project only tests for the type.
namespace UnityEngine
{
    public partial class Texture3D : Texture
    {
    }
}
