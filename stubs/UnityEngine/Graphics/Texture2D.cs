// Stand-in for Unity's Texture2D (UnityEngine): a 2D texture of a given size (placeholder art has no pixels).
namespace UnityEngine
{
    public partial class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            m_Width = width;
            m_Height = height;
        }
    }
}
