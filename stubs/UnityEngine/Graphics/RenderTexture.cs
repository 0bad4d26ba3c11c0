// Stand-in for Unity's RenderTexture (UnityEngine): keeps its size, format, dimension and flags; Create/Release record the GPU side.
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public partial class RenderTexture : Texture
    {
        private RenderTextureDescriptor _descriptor;
        private bool _created;

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            _descriptor = new RenderTextureDescriptor
            {
                width = width,
                height = height,
                depthBufferBits = depth,
                colorFormat = format,
                dimension = TextureDimension.Tex2D,
                volumeDepth = 1,
                msaaSamples = 1,
                autoGenerateMips = true
            };
        }

        /// <summary>A render texture asset as the editor makes one (256x256, 2D, no MSAA).</summary>
        private RenderTexture() : this(256, 256, 0, RenderTextureFormat.ARGB32)
        {
        }

        public RenderTexture(RenderTextureDescriptor desc)
        {
            _descriptor = desc;
        }

        /// <summary>
        /// HDR is fixed to ARGBHalf and any other value to ARGB32, while Unity picks the platform's
        /// default format for the value given.
        /// </summary>
        public RenderTexture(int width, int height, int depth, DefaultFormat format)
            : this(width, height, depth, format == DefaultFormat.HDR ? RenderTextureFormat.ARGBHalf : RenderTextureFormat.ARGB32)
        {
        }

        /// <summary>
        /// Width and height change here even after Create, with _created left set, while Unity logs
        /// an error and keeps the size of a created render texture.
        /// </summary>
        public override int width
        {
            get => _descriptor.width;
            set => _descriptor.width = value;
        }

        public override int height
        {
            get => _descriptor.height;
            set => _descriptor.height = value;
        }

        public RenderTextureFormat format => _descriptor.colorFormat;

        public bool enableRandomWrite
        {
            get => _descriptor.enableRandomWrite;
            set => _descriptor.enableRandomWrite = value;
        }

        public TextureDimension dimension
        {
            get => _descriptor.dimension;
            set => _descriptor.dimension = value;
        }

        public int volumeDepth
        {
            get => _descriptor.volumeDepth;
            set => _descriptor.volumeDepth = value;
        }

        public int antiAliasing
        {
            get => _descriptor.msaaSamples;
            set => _descriptor.msaaSamples = value;
        }

        public RenderTextureDescriptor descriptor => _descriptor;

        public bool Create()
        {
            // The GPU can't multisample a 3D or random-write texture, so creation fails.
            if (antiAliasing > 1 && (enableRandomWrite || dimension == TextureDimension.Tex3D))
            {
                Debug.LogError("RenderTexture.Create failed: a 3D or random-write texture can't be multisampled.");
                return false;
            }

            _created = true;
            return true;
        }

        public void Release() => _created = false;

        public override string ToString()
        {
            string size = dimension == TextureDimension.Tex3D ? $"{width}x{height}x{volumeDepth}" : $"{width}x{height}";
            string flags = (enableRandomWrite ? " randomWrite" : "") + (antiAliasing > 1 ? $" msaa={antiAliasing}" : "");
            return $"RenderTexture '{name}' {dimension} {size} {format}{flags} {(_created ? "created" : "not created")}{CopiedFromText}";
        }
    }

    public partial struct RenderTextureDescriptor
    {
        public int width { get; set; }
        public int height { get; set; }
        public int depthBufferBits { get; set; }
        public int msaaSamples { get; set; }
        public int volumeDepth { get; set; }
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; }
        public bool enableRandomWrite { get; set; }
        public bool bindMS { get; set; }
        public RenderTextureFormat colorFormat { get; set; }
        public TextureDimension dimension { get; set; }

        public override string ToString() =>
            $"RenderTextureDescriptor {width}x{height} {colorFormat} {dimension} depth={depthBufferBits} msaa={msaaSamples}";
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        ARGBHalf = 2,
        ARGBFloat = 11
    }
}

namespace UnityEngine.Rendering
{
    public enum TextureDimension
    {
        Tex2D = 2,
        Tex3D = 3
    }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum DefaultFormat
    {
        HDR = 1
    }
}
