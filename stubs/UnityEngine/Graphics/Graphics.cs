// Stand-in for Unity's Graphics (UnityEngine): CopyTexture checks the sizes and records the copy on the destination.
namespace UnityEngine
{
    public static partial class Graphics
    {
        public static void CopyTexture(Texture src, Texture dst)
        {
            if (src.width != dst.width || src.height != dst.height)
            {
                Debug.LogError($"Graphics.CopyTexture called with mismatching texture sizes (src {src.width}x{src.height} dst {dst.width}x{dst.height})");
                return;
            }

            dst.CopiedFrom = string.IsNullOrEmpty(src.name) ? src.GetType().Name : src.name;
        }
    }
}
