using System.Runtime.InteropServices;

namespace ProceduralStructures.Core
{
    /// <summary>
    /// Engine-independent three-float vector. Sequential and blittable, so structs that hold it
    /// keep the layout the VFX buffers count on (12 bytes).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Float3
    {
        public float X;
        public float Y;
        public float Z;

        public Float3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
}
