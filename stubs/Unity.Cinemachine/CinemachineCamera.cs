// Stand-in for Cinemachine's CinemachineCamera (Unity.Cinemachine): a virtual camera; the live one is the one of highest Priority.
using UnityEngine;

namespace Unity.Cinemachine
{
    public partial class CinemachineCamera : MonoBehaviour
    {
        public int Priority;

        public override string ToString() => $"CinemachineCamera Priority={Priority}";
    }
}
