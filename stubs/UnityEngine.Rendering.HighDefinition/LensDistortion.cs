// Stand-in for HDRP's LensDistortion override (UnityEngine.Rendering.HighDefinition): its intensity parameter (-1..1).
using System;

namespace UnityEngine.Rendering.HighDefinition
{
    [Serializable]
    public sealed partial class LensDistortion : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, -1f, 1f);
    }
}
