/*
 * Sets one blend shape weight on the assigned renderer to whatever amount each SetBlendState call
 * passes in.
 */
using UnityEngine;

namespace Velocity.Demo.ASM26
{
    public class BlendStateSetter : MonoBehaviour
    {
        public int                BlendShapeIndex;
        public SkinnedMeshRenderer Renderer;

        public void SetBlendState(float amount)
        {
            Renderer.SetBlendShapeWeight(BlendShapeIndex, amount);
        }
    }
}
