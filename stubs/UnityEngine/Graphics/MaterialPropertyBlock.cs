// Stand-in for Unity's MaterialPropertyBlock (UnityEngine): keeps the per-draw values set on it by name.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed partial class MaterialPropertyBlock
    {
        private readonly SortedDictionary<string, object> _values = new SortedDictionary<string, object>(System.StringComparer.Ordinal);

        public void SetFloat(string name, float value) => _values[name] = value;
        public void SetVector(string name, Vector4 value) => _values[name] = value;
        public void SetTexture(string name, Texture value) => _values[name] = value;

        public override string ToString() =>
            $"MaterialPropertyBlock {{{Material.FormatValues(_values)}}}";
    }
}
