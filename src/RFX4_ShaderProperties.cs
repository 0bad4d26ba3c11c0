/// <summary>
/// Twelve members spelled like shader property names, each with a leading underscore and implicit
/// values from 0.
/// </summary>
public enum RFX4_ShaderProperties
{
    _TintColor,
    _Cutoff,
    _Color,
    _EmissionColor,
    _MaskPow,
    _Cutout,
    _Speed,
    _BumpAmt,
    _MainColor,
    _Distortion,
    _FresnelColor,
    _AlphaCutoff
}
