// Stand-in for Unity's volume parameters (UnityEngine.Rendering): VolumeParameter<T> and the typed parameters the volume components declare.
using System;
using System.Globalization;

namespace UnityEngine.Rendering
{
    /// <summary>A value with an override flag; Override sets both.</summary>
    [Serializable]
    public partial class VolumeParameter<T>
    {
        [SerializeField] protected T m_Value;
        [SerializeField] private bool m_OverrideState;

        public VolumeParameter(T value, bool overrideState = false)
        {
            m_Value = value;
            m_OverrideState = overrideState;
        }

        public virtual T value
        {
            get => m_Value;
            set => m_Value = value;
        }

        public bool overrideState
        {
            get => m_OverrideState;
            set => m_OverrideState = value;
        }

        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }

        public override string ToString()
        {
            string text = m_Value switch
            {
                float f => f.ToString("G6", CultureInfo.InvariantCulture),
                IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
                null => "null",
                _ => m_Value.ToString(),
            };
            return m_OverrideState ? text + " (override)" : text;
        }
    }

    [Serializable]
    public partial class BoolParameter : VolumeParameter<bool>
    {
        public BoolParameter(bool value, bool overrideState = false) : base(value, overrideState) { }
    }

    [Serializable]
    public partial class FloatParameter : VolumeParameter<float>
    {
        public FloatParameter(float value, bool overrideState = false) : base(value, overrideState) { }
    }

    /// <summary>A float kept within [min, max] whenever it is set.</summary>
    [Serializable]
    public partial class ClampedFloatParameter : FloatParameter
    {
        /// <summary>
        /// min and max are private fields here, while Unity's ClampedFloatParameter holds them as
        /// public fields.
        /// </summary>
        private float min;
        private float max;

        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false)
            : base(value, overrideState)
        {
            this.min = min;
            this.max = max;
        }

        public override float value
        {
            get => m_Value;
            set => m_Value = Mathf.Clamp(value, min, max);
        }
    }

    /// <summary>An int kept within [min, max] whenever it is set.</summary>
    [Serializable]
    public partial class ClampedIntParameter : VolumeParameter<int>
    {
        /// <summary>
        /// min and max are private fields here, while Unity's ClampedIntParameter holds them as
        /// public fields.
        /// </summary>
        private int min;
        private int max;

        public ClampedIntParameter(int value, int min, int max, bool overrideState = false)
            : base(value, overrideState)
        {
            this.min = min;
            this.max = max;
        }

        public override int value
        {
            get => m_Value;
            set => m_Value = Mathf.Clamp(value, min, max);
        }
    }

    [Serializable]
    public partial class ColorParameter : VolumeParameter<Color>
    {
        /// <summary>
        /// hdr, showAlpha and showEyeDropper are dropped in this stub; Unity's ColorParameter keeps
        /// them as public fields for its color picker.
        /// </summary>
        public ColorParameter(Color value, bool hdr, bool showAlpha, bool showEyeDropper, bool overrideState = false)
            : base(value, overrideState) { }
    }

    [Serializable]
    public partial class TextureParameter : VolumeParameter<Texture>
    {
        public TextureParameter(Texture value, bool overrideState = false) : base(value, overrideState) { }
    }

    [Serializable]
    public partial class Vector2Parameter : VolumeParameter<Vector2>
    {
        public Vector2Parameter(Vector2 value, bool overrideState = false) : base(value, overrideState) { }
    }

    [Serializable]
    public partial class Vector3Parameter : VolumeParameter<Vector3>
    {
        public Vector3Parameter(Vector3 value, bool overrideState = false) : base(value, overrideState) { }
    }
}
