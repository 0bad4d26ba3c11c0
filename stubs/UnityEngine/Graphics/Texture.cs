// Stand-in for Unity's Texture (UnityEngine): the base of the texture holders (size and name); nothing is sampled.
namespace UnityEngine
{
    public partial class Texture : Object
    {
        protected int _width;
        protected int _height;

        protected Texture()
        {
        }

        public virtual int width => _width;

        public virtual int height => _height;

        /// <summary>Set by Graphics.CopyTexture: the texture whose contents this one holds.</summary>
        internal string CopiedFrom { get; set; }

        public override string ToString() =>
            $"{GetType().Name} '{name}' {width}x{height}{(CopiedFrom != null ? $" copiedFrom='{CopiedFrom}'" : "")}";
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1
    }
}
