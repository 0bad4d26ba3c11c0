// Stand-in for Unity's BoxCollider (UnityEngine): a box (center, size) in the transform's space; world bounds and closest point computed for real.
namespace UnityEngine
{
    public partial class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Center = Vector3.zero;
        [SerializeField] private Vector3 m_Size = Vector3.one;

        public Vector3 size
        {
            get => m_Size;
            set => m_Size = value;
        }

        public override Bounds bounds
        {
            get
            {
                Matrix4x4 toWorld = transform.localToWorldMatrix;
                Vector3 half = m_Size * 0.5f;
                Vector3 min = Vector3.one * float.MaxValue, max = Vector3.one * float.MinValue;
                for (int i = 0; i < 8; i++)
                {
                    var corner = new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z);
                    Vector3 world = toWorld.MultiplyPoint3x4(m_Center + corner);
                    min = Vector3.Min(min, world);
                    max = Vector3.Max(max, world);
                }

                return new Bounds((min + max) * 0.5f, max - min);
            }
        }

        /// <summary>Clamps the point to the box along the box's own axes (in the transform's space).</summary>
        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 local = transform.worldToLocalMatrix.MultiplyPoint3x4(position) - m_Center;
            Vector3 half = m_Size * 0.5f;
            var clamped = new Vector3(Mathf.Clamp(local.x, -half.x, half.x), Mathf.Clamp(local.y, -half.y, half.y), Mathf.Clamp(local.z, -half.z, half.z));
            return transform.localToWorldMatrix.MultiplyPoint3x4(clamped + m_Center);
        }

        public override string ToString() => $"BoxCollider center={m_Center} size={m_Size} isTrigger={isTrigger}";
    }
}
