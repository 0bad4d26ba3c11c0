// Stand-in for Unity's LineRenderer (UnityEngine): keeps the line's points, width and colours.
namespace UnityEngine
{
    public partial class LineRenderer : Renderer
    {
        private Vector3[] _positions = new Vector3[0];

        public int positionCount
        {
            get => _positions.Length;
            set => System.Array.Resize(ref _positions, value);
        }

        public float widthMultiplier { get; set; } = 1f;

        public bool useWorldSpace { get; set; } = true;

        public Color startColor { get; set; } = Color.white;

        public Color endColor { get; set; } = Color.white;

        public void SetPosition(int index, Vector3 position) => _positions[index] = position;

        public override string ToString()
        {
            string ends = _positions.Length > 0 ? $" first={_positions[0]} last={_positions[_positions.Length - 1]}" : "";
            return $"{base.ToString()} positions={_positions.Length}{ends} width={widthMultiplier} worldSpace={useWorldSpace} colors={startColor}->{endColor}";
        }
    }
}
