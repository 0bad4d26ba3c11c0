// Stand-in for Unity's VisualEffect (UnityEngine.VFX): keeps the values set on it by name and type (Has* answers from them) and records Play / Stop / Reinit.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.VFX
{
    public partial class VisualEffect : Behaviour
    {
        [SerializeField] private VisualEffectAsset m_Asset;
        private readonly SortedDictionary<string, object> _values = new SortedDictionary<string, object>(System.StringComparer.Ordinal);
        private bool _playing = true;
        private int _plays;
        private int _stops;
        private int _reinits;

        public VisualEffectAsset visualEffectAsset
        {
            get => m_Asset;
            set => m_Asset = value;
        }

        public void SetFloat(string name, float f) => _values[Key<float>(name)] = f;
        public float GetFloat(string name) => Get<float>(name);
        public bool HasFloat(string name) => _values.ContainsKey(Key<float>(name));

        public void SetInt(string name, int i) => _values[Key<int>(name)] = i;
        public bool HasInt(string name) => _values.ContainsKey(Key<int>(name));

        public void SetVector2(string name, Vector2 v) => _values[Key<Vector2>(name)] = v;

        public void SetVector4(string name, Vector4 v) => _values[Key<Vector4>(name)] = v;
        public bool HasVector4(string name) => _values.ContainsKey(Key<Vector4>(name));

        public void SetGraphicsBuffer(string name, GraphicsBuffer g) => _values[Key<GraphicsBuffer>(name)] = g;

        /// <summary>Sends the graph's OnPlay event: spawning (re)starts.</summary>
        public void Play()
        {
            // Unlike Unity, where Play sends the OnPlay event to the graph, this stub only sets
            // the playing flag and counts the call.
            _playing = true;
            _plays++;
        }

        /// <summary>Sends the graph's OnStop event: spawning stops.</summary>
        public void Stop()
        {
            // Unlike Unity, where Stop sends the OnStop event to the graph, this stub only clears
            // the flag and counts the call.
            _playing = false;
            _stops++;
        }

        /// <summary>Restarts the effect from its initial state (the graph re-reads its values).</summary>
        public void Reinit() => _reinits++;

        private T Get<T>(string name) => _values.TryGetValue(Key<T>(name), out var value) ? (T)value : default;

        private static string Key<T>(string name) => $"{name}:{typeof(T).Name}";

        public override string ToString()
        {
            string values = string.Join(", ", _values.Select(p => $"{p.Key.Substring(0, p.Key.LastIndexOf(':'))}={FormatValue(p.Value)}"));
            string asset = m_Asset == null ? "null" : $"'{m_Asset.name}'";
            return $"VisualEffect asset={asset} {(_playing ? "playing" : "stopped")} plays={_plays} stops={_stops} reinits={_reinits} {{{values}}}";
        }

        private static string FormatValue(object value) =>
            value is float f ? f.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture) : value?.ToString() ?? "null";
    }
}
