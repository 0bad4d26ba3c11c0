/*
 * Writes _seed to the referenced RaymarchingRenderer's Seed on enable and again every frame, so a
 * change to _seed applies at the next Update.
 */
using UnityEngine;

namespace Velocity.Code.Raymarching
{
    public class OnUpdateSetRaymarchRendererSeed : MonoBehaviour
    {
        [SerializeField] private RaymarchingRenderer _renderer;
        [SerializeField] public Vector4 _seed;

        private void OnEnable()
        {
            _renderer.Seed = _seed;
        }
        
        private void Update()
        {
            _renderer.Seed = _seed;
        }
    }
}
