// Stand-in for Unity's Texture2D (UnityEngine): pixels set from the CPU (a generated gradient ramp), wrap mode, Apply.
using System.Globalization;

namespace UnityEngine
{
    public partial class Texture2D
    {
        private Color[] _pixels;
        private bool _applied;

        public TextureWrapMode wrapMode { get; set; }

        public void SetPixels(Color[] colors)
        {
            _pixels = (Color[])colors.Clone();
            _applied = false;
        }

        /// <summary>Uploads the pixels to the GPU (recorded).</summary>
        public void Apply() => _applied = true;

        public override string ToString() =>
            base.ToString() + (_pixels == null || _pixels.Length == 0 ? ""
                : string.Format(CultureInfo.InvariantCulture, " {0} pixels first={1} last={2}{3}",
                    _pixels.Length, _pixels[0], _pixels[_pixels.Length - 1], _applied ? " applied" : " not applied"));
    }
}
