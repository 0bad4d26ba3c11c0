// Stand-in for Unity's Rigidbody (UnityEngine): the physics engine is a stand-in; keeps isKinematic and whether it was put to sleep.
namespace UnityEngine
{
    public partial class Rigidbody : Component
    {
        [SerializeField] private bool m_IsKinematic;
        private bool _sleeping;

        public bool isKinematic
        {
            get => m_IsKinematic;
            set => m_IsKinematic = value;
        }

        public void Sleep() => _sleeping = true;

        public override string ToString() => $"Rigidbody isKinematic={m_IsKinematic} sleeping={_sleeping}";
    }
}
