// Stand-in for Unity's Texture (UnityEngine): the base of the texture holders (size and name); nothing is sampled.
namespace UnityEngine
{
    public partial class Texture : Object
    {
        [SerializeField] protected int m_Width;
        [SerializeField] protected int m_Height;

        protected Texture()
        {
        }

        /// <summary>As in Unity, only a render texture can be resized.</summary>
        public virtual int width
        {
            get => m_Width;
            set => throw new System.NotImplementedException();
        }

        public virtual int height
        {
            get => m_Height;
            set => throw new System.NotImplementedException();
        }

        /// <summary>Set by Graphics.CopyTexture: the texture whose contents this one holds.</summary>
        internal string CopiedFrom { get; set; }

        /// <summary>" copiedFrom='name'" once a copy was made into this texture, else empty.</summary>
        private protected string CopiedFromText => CopiedFrom != null ? $" copiedFrom='{CopiedFrom}'" : "";

        public override string ToString() =>
            $"{GetType().Name} '{name}' {width}x{height}{CopiedFromText}";
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1
    }
}
