/*
 * Every frame copies the public intensity, direction and speed into the DirectionalGlitch override
 * of the assigned Volume's profile, so inspector or script changes take effect at once; if the
 * profile has no such override, nothing changes.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Code.General
{
    public class SetDirectionalGlitchValues : MonoBehaviour
    {
        public Volume Volume;
        public float Intensity = 10;
        public Vector2 Direction = Vector2.right;
        public float Speed = 0.5f;

        void Update()
        {
            if (Volume.profile.TryGet(out DirectionalGlitch glitch))
            {
                glitch.intensity.value = Intensity;
                glitch.direction.value = Direction;
                glitch.speed.value = Speed;
            }
        }
    }
}
