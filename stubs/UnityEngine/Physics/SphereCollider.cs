// Stand-in for Unity's SphereCollider (UnityEngine): a sphere (center, radius) scaled by the largest axis of the transform's scale; bounds and closest point computed for real.
namespace UnityEngine
{
    public partial class SphereCollider : Collider
    {
        [SerializeField] private Vector3 m_Center = Vector3.zero;
        [SerializeField] private float m_Radius = 0.5f;

        private Vector3 WorldCenter => transform.TransformPoint(m_Center);

        private float WorldRadius
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                return m_Radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Max(Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
            }
        }

        public override Bounds bounds => new Bounds(WorldCenter, Vector3.one * (2f * WorldRadius));

        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 offset = position - WorldCenter;
            float r = WorldRadius;
            return offset.sqrMagnitude <= r * r ? position : WorldCenter + offset.normalized * r;
        }

        public override string ToString() => $"SphereCollider center={m_Center} radius={m_Radius} isTrigger={isTrigger}";
    }
}
