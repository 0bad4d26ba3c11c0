using System;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Volume parameter holding a Gradient, e.g. the colour ramp RecolorizeFullscreen samples.
/// </summary>
[Serializable]
public sealed class GradientParameter : VolumeParameter<Gradient>
{
    public GradientParameter(Gradient value, bool overrideState = false)
        : base(value, overrideState)
    {
    }
}
