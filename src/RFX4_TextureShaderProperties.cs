/// <summary>
/// Eight members spelled like texture property names, with implicit values starting at _MainTex as
/// 0.
/// </summary>
public enum RFX4_TextureShaderProperties
{
    _MainTex,
    _DistortTex,
    _Mask,
    _Cutout,
    _CutoutTex,
    _Bump,
    _BumpTex,
    _EmissionTex
}
