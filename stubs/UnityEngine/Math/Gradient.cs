// Stand-in for Unity's Gradient, GradientColorKey, GradientAlphaKey and GradientMode (UnityEngine): color and alpha keys, evaluated blended or fixed.
using System;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    public enum GradientMode
    {
        Blend = 0,
        Fixed = 1,
    }

    [Serializable]
    public partial struct GradientColorKey
    {
        public Color color;
        public float time;
    }

    [Serializable]
    public partial struct GradientAlphaKey
    {
        public float alpha;
        public float time;
    }

    [Serializable]
    public partial class Gradient
    {
        private GradientColorKey[] m_ColorKeys;
        private GradientAlphaKey[] m_AlphaKeys;

        /// <summary>A new gradient is white and opaque from 0 to 1.</summary>
        public Gradient()
        {
            m_ColorKeys = new[]
            {
                new GradientColorKey { color = Color.white, time = 0f },
                new GradientColorKey { color = Color.white, time = 1f },
            };
            m_AlphaKeys = new[]
            {
                new GradientAlphaKey { alpha = 1f, time = 0f },
                new GradientAlphaKey { alpha = 1f, time = 1f },
            };
        }

        public GradientMode mode { get; set; } = GradientMode.Blend;

        /// <summary>A copy of the color keys, by time.</summary>
        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])m_ColorKeys.Clone();
            set => m_ColorKeys = value.OrderBy(k => k.time).ToArray();
        }

        /// <summary>A copy of the alpha keys, by time.</summary>
        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])m_AlphaKeys.Clone();
            set => m_AlphaKeys = value.OrderBy(k => k.time).ToArray();
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        /// <summary>The color at time (0..1): RGB from the color keys, A from the alpha keys.</summary>
        public Color Evaluate(float time)
        {
            Color c = Sample(m_ColorKeys.Select(k => (k.time, (Vector4)k.color)).ToArray(), time);
            float a = Sample(m_AlphaKeys.Select(k => (k.time, new Vector4(k.alpha, 0f, 0f, 0f))).ToArray(), time).x;
            return new Color(c.r, c.g, c.b, a);
        }

        // Blend: linear between the keys around time. Fixed: the value of the first key at or after time.
        // Before the first key or after the last, the end key's value.
        private Vector4 Sample((float time, Vector4 value)[] keys, float time)
        {
            if (keys.Length == 0)
                return new Vector4(1f, 1f, 1f, 1f);
            if (time <= keys[0].time)
                return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                if (time > keys[i].time)
                    continue;
                if (mode == GradientMode.Fixed)
                    return keys[i].value;
                float span = keys[i].time - keys[i - 1].time;
                float t = span > 0f ? (time - keys[i - 1].time) / span : 1f;
                return keys[i - 1].value + (keys[i].value - keys[i - 1].value) * t;
            }
            return keys[keys.Length - 1].value;
        }

        public override string ToString()
        {
            string colors = string.Join(", ", m_ColorKeys.Select(k => string.Format(CultureInfo.InvariantCulture, "{0:0.###}:{1}", k.time, k.color)));
            string alphas = string.Join(", ", m_AlphaKeys.Select(k => string.Format(CultureInfo.InvariantCulture, "{0:0.###}:{1:0.###}", k.time, k.alpha)));
            return $"Gradient {mode} colors=[{colors}] alphas=[{alphas}]";
        }
    }
}
