/*
 * On enable, installs a dynamic-resolution scaler that reads Percentage through a lambda, so later
 * edits to the field still apply.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Code.General
{
    public class ForceDynamicResolution : MonoBehaviour
    {
        public float Percentage = 70;

        private void OnEnable()
        {
            DynamicResolutionHandler.SetDynamicResScaler(() => Percentage, DynamicResScalePolicyType.ReturnsPercentage);
        }
    }
}
