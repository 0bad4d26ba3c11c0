using System.Runtime.InteropServices;

namespace ProceduralStructures.Core
{
    /// <summary>
    /// Engine-independent RGBA colour. Sequential and blittable (16 bytes), in the same order as
    /// a shader float4.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Color4
    {
        public float R;
        public float G;
        public float B;
        public float A;

        public Color4(float r, float g, float b, float a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }
    }
}
