// Stand-in for Unity's Renderer (UnityEngine): the renderer is not drawn; it holds its material and settings.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public partial class Renderer : Component
    {
        public bool enabled { get; set; } = true;

        public Material sharedMaterial { get; set; }

        /// <summary>Unity's getter makes a per-renderer copy of the shared material; here the one material is kept.</summary>
        public Material material
        {
            get => sharedMaterial;
            set => sharedMaterial = value;
        }

        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        public bool receiveShadows { get; set; } = true;

        public override string ToString() =>
            $"{GetType().Name} enabled={enabled} material={(sharedMaterial == null ? "null" : sharedMaterial.ToString())}";
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1
    }
}
