/*
 * Restarts the sibling VisualEffect from a fresh state on every enable by stopping it,
 * reinitialising it and playing it again.
 */
using UnityEngine;
using UnityEngine.VFX;

namespace Velocity.Code.Util
{
    [RequireComponent(typeof(VisualEffect))]
    public class RestartVFXOnEnable : MonoBehaviour
    {
        void OnEnable()
        {
            var vfx = GetComponent<VisualEffect>();
            vfx.Stop();
            vfx.Reinit();
            vfx.Play();
        }
    }
}
