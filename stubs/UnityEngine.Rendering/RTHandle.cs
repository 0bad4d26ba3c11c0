// Stand-in for Unity's RTHandle and RTHandles (UnityEngine.Rendering): a named handle around a RenderTexture; Alloc makes one from a descriptor.
namespace UnityEngine.Rendering
{
    public partial class RTHandle
    {
        private readonly string _name;
        private readonly int _width;
        private readonly int _height;

        internal RTHandle(RenderTexture rt, string name)
        {
            this.rt = rt;
            _name = name;
            _width = rt.width;
            _height = rt.height;
        }

        public RenderTexture rt { get; private set; }

        public static implicit operator Texture(RTHandle handle) => handle?.rt;

        /// <summary>Destroys the render texture; rt is null afterwards.</summary>
        public void Release()
        {
            if (rt != null)
                Object.DestroyImmediate(rt);
            rt = null;
        }

        internal string Describe() => _name + " " + _width + "x" + _height + (rt == null ? " (released)" : "");

        public override string ToString() => "RTHandle '" + Describe() + "'";
    }

    public static partial class RTHandles
    {
        public static RTHandle Alloc(
            ref RenderTextureDescriptor descriptor,
            FilterMode filterMode,
            TextureWrapMode wrapMode,
            bool isShadowMap,
            int anisoLevel,
            float mipMapBias,
            string name)
        {
            // filterMode, wrapMode, isShadowMap, anisoLevel and mipMapBias are ignored in this
            // stub, while Unity's RTHandles.Alloc applies them to the new render texture.
            var rt = new RenderTexture(descriptor) { name = name };
            return new RTHandle(rt, name);
        }
    }
}
