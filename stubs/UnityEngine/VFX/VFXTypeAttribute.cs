// Stand-in for Unity's VFXTypeAttribute (UnityEngine.VFX): marks a struct the VFX graph reads from a GraphicsBuffer.
using System;

namespace UnityEngine.VFX
{
    [AttributeUsage(AttributeTargets.Struct)]
    public sealed partial class VFXTypeAttribute : Attribute
    {
        public VFXTypeAttribute(Usage usages = Usage.Default)
        {
        }

        [Flags]
        public enum Usage
        {
            Default = 1,
            GraphicsBuffer = 2
        }
    }
}
