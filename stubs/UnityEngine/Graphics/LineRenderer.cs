// Stand-in for Unity's LineRenderer (UnityEngine): keeps the line's points, width and colours.
namespace UnityEngine
{
    public partial class LineRenderer : Renderer
    {
        [SerializeField] private Vector3[] m_Positions = new Vector3[0];
        [SerializeField] private float m_WidthMultiplier = 1f;
        [SerializeField] private bool m_UseWorldSpace = true;
        [SerializeField] private Color m_StartColor = Color.white;
        [SerializeField] private Color m_EndColor = Color.white;

        public int positionCount
        {
            get => m_Positions.Length;
            set => System.Array.Resize(ref m_Positions, value);
        }

        public float widthMultiplier
        {
            get => m_WidthMultiplier;
            set => m_WidthMultiplier = value;
        }

        public bool useWorldSpace
        {
            get => m_UseWorldSpace;
            set => m_UseWorldSpace = value;
        }

        public Color startColor
        {
            get => m_StartColor;
            set => m_StartColor = value;
        }

        public Color endColor
        {
            get => m_EndColor;
            set => m_EndColor = value;
        }

        /// <summary>
        /// An index past positionCount throws IndexOutOfRangeException here, whereas Unity logs an
        /// error instead.
        /// </summary>
        public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;

        public override string ToString()
        {
            string ends = m_Positions.Length > 0 ? $" first={m_Positions[0]} last={m_Positions[m_Positions.Length - 1]}" : "";
            return $"{base.ToString()} positions={m_Positions.Length}{ends} width={m_WidthMultiplier} worldSpace={m_UseWorldSpace}";
        }
    }
}
