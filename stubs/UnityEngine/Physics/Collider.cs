// Stand-in for Unity's Collider (UnityEngine): the base of the box and sphere colliders (world bounds, closest point); contacts come from the host.
namespace UnityEngine
{
    public abstract partial class Collider : Component
    {
        [SerializeField] private bool m_IsTrigger;

        public bool isTrigger
        {
            get => m_IsTrigger;
            set => m_IsTrigger = value;
        }

        /// <summary>The world-space axis-aligned box around the collider.</summary>
        public abstract Bounds bounds { get; }

        /// <summary>The point on or in the collider nearest to position (position itself when inside).</summary>
        public abstract Vector3 ClosestPoint(Vector3 position);
    }
}
