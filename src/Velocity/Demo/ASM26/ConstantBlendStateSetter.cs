/*
 * Each frame, writes the fixed Amount to one blend shape weight, so it overwrites any other writer
 * of that weight.
 */
using UnityEngine;

namespace Velocity.Demo.ASM26
{
    public class ConstantBlendStateSetter : MonoBehaviour
    {
        public int                 BlendShapeIndex;
        public SkinnedMeshRenderer Renderer;
        public float               Amount;

        private void Update()
        {
            Renderer.SetBlendShapeWeight(BlendShapeIndex, Amount);
        }
    }
}
