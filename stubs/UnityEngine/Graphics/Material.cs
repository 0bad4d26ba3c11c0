// Stand-in for Unity's Material (UnityEngine): named after its shader; keeps the values set on it by name.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Material : Object
    {
        private readonly SortedDictionary<string, object> _values = new SortedDictionary<string, object>(System.StringComparer.Ordinal);

        public Material(Shader shader)
        {
            name = shader != null ? shader.name : "";
        }

        public Color color
        {
            get => GetValue("_Color", Color.white);
            set => _values["_Color"] = value;
        }

        /// <summary>The placeholder shaders declare nothing, so a property exists once a value was set for it.</summary>
        public bool HasProperty(string name) => _values.ContainsKey(name);

        public void SetFloat(string name, float value) => _values[name] = value;
        public void SetFloat(int nameID, float value) => _values[Shader.IdToName(nameID)] = value;
        public void SetInt(string name, int value) => _values[name] = value;
        public void SetColor(string name, Color value) => _values[name] = value;
        public void SetVector(string name, Vector4 value) => _values[name] = value;
        public void SetVector(int nameID, Vector4 value) => _values[Shader.IdToName(nameID)] = value;
        public void SetTexture(string name, Texture value) => _values[name] = value;
        public void SetTexture(int nameID, Texture value) => _values[Shader.IdToName(nameID)] = value;

        private T GetValue<T>(string name, T fallback) => _values.TryGetValue(name, out var value) && value is T typed ? typed : fallback;

        /// <summary>
        /// Unlike Unity's Object.ToString, which gives the name and type, this stub lists every
        /// value set on the material by name.
        /// </summary>
        public override string ToString() =>
            $"Material '{name}' {{{FormatValues(_values)}}}";

        /// <summary>Values set by name, as "name=value, ..." (shared by the stand-ins that keep values by name).</summary>
        internal static string FormatValues(IEnumerable<KeyValuePair<string, object>> values) =>
            string.Join(", ", values.Select(p => $"{p.Key}={FormatValue(p.Value)}"));

        private static string FormatValue(object value) => value switch
        {
            null => "null",
            float f => f.ToString("G6", System.Globalization.CultureInfo.InvariantCulture),
            Matrix4x4 m => "[" + string.Join(" | ", Enumerable.Range(0, 4).Select(r => string.Join(" ", Enumerable.Range(0, 4)
                .Select(c => m[r, c].ToString("0.###", System.Globalization.CultureInfo.InvariantCulture))))) + "]",
            Object o => o == null ? "null" : string.IsNullOrEmpty(o.name) ? o.ToString() : $"'{o.name}'",
            _ => value.ToString()
        };
    }
}
