/*
 * Sends the effect a counter named Tick that starts at 0 and grows by one each Update.
 */
using UnityEngine;
using UnityEngine.VFX;

namespace Velocity.Effects.DepthMap
{
    public class VfxTickUpdater : MonoBehaviour
    {
        private VisualEffect _vfx;
        private int _tick;

        void Awake()
        {
            _vfx = GetComponent<VisualEffect>();
        }

        void Update()
        {
            _vfx.SetInt("Tick", _tick++);
        }
    }
}
