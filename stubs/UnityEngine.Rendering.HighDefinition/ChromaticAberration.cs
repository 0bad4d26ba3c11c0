// Stand-in for HDRP's ChromaticAberration override (UnityEngine.Rendering.HighDefinition): its intensity parameter.
using System;

namespace UnityEngine.Rendering.HighDefinition
{
    [Serializable]
    public sealed partial class ChromaticAberration : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
    }
}
