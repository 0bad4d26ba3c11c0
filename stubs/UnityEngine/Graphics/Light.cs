// Stand-in for Unity's Light (UnityEngine): nothing is lit; keeps its intensity and colour temperature.
namespace UnityEngine
{
    public partial class Light : Behaviour
    {
        [SerializeField] private float m_Intensity = 1f;
        [SerializeField] private float m_ColorTemperature = 6570f;

        public float intensity
        {
            get => m_Intensity;
            set => m_Intensity = value;
        }

        public float colorTemperature
        {
            get => m_ColorTemperature;
            set => m_ColorTemperature = value;
        }

        public override string ToString() => $"Light intensity={m_Intensity:0.###} colorTemperature={m_ColorTemperature:0.#}";
    }
}
