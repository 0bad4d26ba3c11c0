using UnityEngine;

/// <summary>
/// Bakes a Gradient into a resolution x 1 texture that shaders sample by U.
/// </summary>
public static class GradientTextureGenerator
{
    /// <summary>
    /// Pixel i holds gradient.Evaluate(i / (resolution - 1)), so the first and last pixels are the
    /// gradient's ends, e.g. resolution 256 samples 0, 1/255, ..., 1. Clamped so U 0 and 1 never
    /// wrap into the other end.
    /// </summary>
    public static Texture2D CreateGradientTexture(int resolution, Gradient gradient)
    {
        var texture = new Texture2D(resolution, 1)
        {
            name = "GradientTexture",
            wrapMode = TextureWrapMode.Clamp
        };

        var pixels = new Color[resolution];
        for (int i = 0; i < resolution; i++)
        {
            float time = resolution > 1 ? i / (float)(resolution - 1) : 0f;
            pixels[i] = gradient.Evaluate(time);
        }

        texture.SetPixels(pixels);
        texture.Apply();
        return texture;
    }
}

public static class GradientExtensions
{
    /// <summary>
    /// A hash of the mode and every colour and alpha key, so editing any key or the mode changes
    /// it; RecolorizeFullscreen compares it to decide when to rebuild its texture.
    /// </summary>
    public static int GetGradientHash(this Gradient gradient)
    {
        unchecked
        {
            int hash = 17 * 31 + (int)gradient.mode;

            foreach (GradientColorKey key in gradient.colorKeys)
            {
                hash = hash * 31 + key.time.GetHashCode();
                hash = hash * 31 + key.color.r.GetHashCode();
                hash = hash * 31 + key.color.g.GetHashCode();
                hash = hash * 31 + key.color.b.GetHashCode();
                hash = hash * 31 + key.color.a.GetHashCode();
            }

            foreach (GradientAlphaKey key in gradient.alphaKeys)
            {
                hash = hash * 31 + key.time.GetHashCode();
                hash = hash * 31 + key.alpha.GetHashCode();
            }

            return hash;
        }
    }
}
