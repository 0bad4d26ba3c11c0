// Stand-in for Unity's RectTransform (UnityEngine): a UI transform with a size (anchors together at the pivot, so the rect is sizeDelta around it).
namespace UnityEngine
{
    public sealed partial class RectTransform : Transform
    {
        [SerializeField] private Vector2 m_SizeDelta = new Vector2(100f, 100f);

        public Vector2 sizeDelta
        {
            get => m_SizeDelta;
            set => m_SizeDelta = value;
        }

        /// <summary>The rect around the centre pivot: (-size/2, size).</summary>
        public Rect rect => new Rect(-m_SizeDelta.x * 0.5f, -m_SizeDelta.y * 0.5f, m_SizeDelta.x, m_SizeDelta.y);

        /// <summary>With the anchors together, the size along the axis is the sizeDelta along it.</summary>
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            if (axis == Axis.Horizontal)
                m_SizeDelta.x = size;
            else
                m_SizeDelta.y = size;
        }

        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        public override string ToString() => $"RectTransform sizeDelta={m_SizeDelta}";
    }
}
