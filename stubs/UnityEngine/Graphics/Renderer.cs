// Stand-in for Unity's Renderer (UnityEngine): the renderer is not drawn; it holds its material and shadow settings.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public partial class Renderer : Component
    {
        [SerializeField] private Material m_Material;
        [SerializeField] private ShadowCastingMode m_CastShadows = ShadowCastingMode.On;
        [SerializeField] private bool m_ReceiveShadows = true;

        public Material sharedMaterial
        {
            get => m_Material;
            set => m_Material = value;
        }

        /// <summary>Unity's getter makes a per-renderer copy of the shared material; the project only sets it.</summary>
        public Material material
        {
            get => m_Material;
            set => m_Material = value;
        }

        public ShadowCastingMode shadowCastingMode
        {
            get => m_CastShadows;
            set => m_CastShadows = value;
        }

        public bool receiveShadows
        {
            get => m_ReceiveShadows;
            set => m_ReceiveShadows = value;
        }

        public override string ToString() =>
            $"{GetType().Name} material={(m_Material == null ? "null" : m_Material.ToString())}";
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
