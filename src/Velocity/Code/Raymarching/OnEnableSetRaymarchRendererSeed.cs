/*
 * Copies the serialized Vector4 seed into the referenced RaymarchingRenderer's Seed every time
 * this component is enabled.
 */
using UnityEngine;

namespace Velocity.Code.Raymarching
{
    public class OnEnableSetRaymarchRendererSeed : MonoBehaviour
    {
        [SerializeField] private RaymarchingRenderer _renderer;
        [SerializeField] private Vector4 _seed;

        private void OnEnable()
        {
            _renderer.Seed = _seed;
        }
    }
}
