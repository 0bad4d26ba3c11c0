/*
 * Drives an HDRP fullscreen effect that passes its volume settings to a hidden raymarching shader.
 * The shader builds a nebula from an assigned opacity texture, optional gas noise and coordinate
 * warp, and an optional emission gradient. The lifecycle matches the flow effect. Setup finds the
 * shader and creates the owned material, Render refreshes every material property from the volume
 * parameters and draws one fullscreen pass from source to destination, and Cleanup destroys the
 * material. Everything shared between calls lives in that single material field.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

[System.Serializable, VolumeComponentMenu("Post-processing/Velocity/Nebula Single Field")]
public sealed class NebulaSingleField : CustomPostProcessVolumeComponent, IPostProcessComponent
{
    private const string ShaderName = "Hidden/Shader/NebulaSingleField";
    /// <summary>
    /// Null until Setup succeeds and again after Cleanup; IsActive and Render both treat null as
    /// nothing to draw.
    /// </summary>
    private Material _material;

    [Tooltip("Enable the effect.")]
    public BoolParameter enabled = new BoolParameter(false);

    [Tooltip("Overall strength of the final nebula contribution.")]
    public ClampedFloatParameter intensity = new ClampedFloatParameter(1f, 0f, 5f);

    [Tooltip("Tint for dense nebula regions.")]
    public ColorParameter coreColor = new ColorParameter(Color.black, true, false, true);

    [Tooltip("HDR color for the emissive parts of the nebula.")]
    public ColorParameter emissionColor = new ColorParameter(new Color(0.6f, 0.3f, 1.2f), true, false, true);

    [Tooltip("Optional 1D/2D gradient texture used to color emission by emission strength.")]
    public TextureParameter emissionGradient = new TextureParameter(null);
    /// <summary>
    /// These two values have no tooltip and are handed to the shader unchanged in Render.
    /// </summary>
    public FloatParameter emissionGradientV = new FloatParameter(0.5f);
    public FloatParameter emissionGradientU_Multiplier = new FloatParameter(1f);

    [Tooltip("Raymarch start distance from the camera in world units.")]
    public FloatParameter nearDistance = new FloatParameter(0f);

    [Tooltip("Maximum raymarch distance from the camera in world units.")]
    public FloatParameter farDistance = new FloatParameter(80f);

    [Tooltip("Number of raymarch steps.")]
    public ClampedIntParameter stepCount = new ClampedIntParameter(64, 8, 1024);

    [Tooltip("World-space scale of the noise field.")]
    public ClampedFloatParameter noiseScale = new ClampedFloatParameter(0.03f, 0.001f, 2f);

    /// <summary>
    /// May be left null; Render assigns it as is, with no presence flag, unlike the emission
    /// gradient.
    /// </summary>
    [Tooltip("Opacity texture used as the source field for tri-planar projection.")]
    public TextureParameter opacityTexture = new TextureParameter(null);

    [Tooltip("Raises or lowers how much of the space is occupied by the nebula.")]
    public ClampedFloatParameter coverage = new ClampedFloatParameter(0.35f, 0f, 0.98f);

    [Tooltip("Controls how strongly the noise is pushed toward empty/full regions.")]
    public ClampedFloatParameter contrast = new ClampedFloatParameter(2f, 0.1f, 8f);

    [Tooltip("World-space scale of the subtle 3D gas modulation noise.")]
    public ClampedFloatParameter gasNoiseScale = new ClampedFloatParameter(0.01f, 0.0001f, 2f);

    [Tooltip("How much the 3D gas modulation noise affects the projected opacity field.")]
    public ClampedFloatParameter gasNoiseStrength = new ClampedFloatParameter(0f, 0f, 1f);

    [Tooltip("World-space scale of the warp field.")]
    public ClampedFloatParameter warpScale = new ClampedFloatParameter(0.015f, 0.0005f, 2f);

    [Tooltip("Strength of the coordinate warp.")]
    public ClampedFloatParameter warpStrength = new ClampedFloatParameter(0f, 0f, 20f);

    /// <summary>
    /// The only float setting whose range reaches below zero, from -2 to 1, with 0 as the default.
    /// </summary>
    [Tooltip("Adjusts halo spread around the core bodies. 0 keeps the current look.")]
    public ClampedFloatParameter haloRange = new ClampedFloatParameter(0f, -2f, 1f);

    [Tooltip("Controls how quickly density becomes opaque.")]
    public ClampedFloatParameter densityMultiplier = new ClampedFloatParameter(2f, 0f, 24f);

    [Tooltip("Converts optical depth into transmittance loss.")]
    public ClampedFloatParameter absorption = new ClampedFloatParameter(2f, 0f, 12f);

    [Tooltip("Makes dense regions darker.")]
    public ClampedFloatParameter coreDarkness = new ClampedFloatParameter(1f, 0f, 8f);

    [Tooltip("Debug mode: 0=Off, 1=Raw noise, 2=Core field, 3=Opacity, 4=Emission.")]
    public ClampedIntParameter debugMode = new ClampedIntParameter(0, 0, 4);

    /// <summary>
    /// Same gating as the flow effect. An equal near and far, such as 20 and 20, turns the pass
    /// off, even though Render would otherwise widen that range to 20.001.
    /// </summary>
    public bool IsActive()
    {
        return _material != null &&
               enabled.value &&
               intensity.value > 0f &&
               stepCount.value > 0 &&
               farDistance.value > nearDistance.value;
    }

    public override CustomPostProcessInjectionPoint injectionPoint =>
        CustomPostProcessInjectionPoint.BeforeTAA;

    public override void Setup()
    {
        Shader shader = Shader.Find(ShaderName);
        if (shader == null)
        {
            // Leaving the material null here keeps the effect inactive unless Setup is called
            // again.
            Debug.LogError($"Unable to find shader '{ShaderName}'. Nebula Single Field cannot render.");
            return;
        }

        _material = new Material(shader);
    }

    public override void Render(CommandBuffer cmd, HDCamera camera, RTHandle source, RTHandle destination)
    {
        if (_material == null)
        {
            return;
        }

        // Far is forced to lie at least 0.001 beyond a non-negative near. For example, near -2
        // with far 0 marches from 0 to 0.001 rather than over an empty or reversed range.
        float near = Mathf.Max(0f, nearDistance.value);
        float far = Mathf.Max(near + 0.001f, farDistance.value);

        _material.SetTexture("_InputTexture", source);
        _material.SetFloat("_Intensity", intensity.value);
        _material.SetColor("_CoreColor", coreColor.value);
        _material.SetColor("_EmissionColor", emissionColor.value);
        // The shader receives the texture together with a flag that is 1 when a gradient is
        // assigned and 0 when it is null, so it has an explicit on/off value next to the texture.
        _material.SetTexture("_EmissionGradient", emissionGradient.value);
        _material.SetFloat("_UseEmissionGradient", emissionGradient.value != null ? 1.0f : 0.0f);
        _material.SetFloat("_EmissionGradientV", emissionGradientV.value);
        _material.SetFloat("_EmissionGradientU_Multiplier", emissionGradientU_Multiplier.value);
        _material.SetFloat("_NearDistance", near);
        _material.SetFloat("_FarDistance", far);
        _material.SetInt("_StepCount", stepCount.value);
        _material.SetFloat("_NoiseScale", noiseScale.value);
        _material.SetTexture("_OpacityTexture", opacityTexture.value);
        _material.SetFloat("_Coverage", coverage.value);
        _material.SetFloat("_Contrast", contrast.value);
        _material.SetFloat("_GasNoiseScale", gasNoiseScale.value);
        _material.SetFloat("_GasNoiseStrength", gasNoiseStrength.value);
        _material.SetFloat("_WarpScale", warpScale.value);
        _material.SetFloat("_WarpStrength", warpStrength.value);
        _material.SetFloat("_HaloRange", haloRange.value);
        _material.SetFloat("_DensityMultiplier", densityMultiplier.value);
        _material.SetFloat("_Absorption", absorption.value);
        _material.SetFloat("_CoreDarkness", coreDarkness.value);
        _material.SetInt("_DebugMode", debugMode.value);

        // A single draw with pass 0; the source image reaches the shader only through
        // _InputTexture, set at the top of this method.
        HDUtils.DrawFullScreen(cmd, _material, destination, null, 0);
    }

    public override void Cleanup()
    {
        if (_material != null)
        {
            // DestroyImmediate releases the material at once, and clearing the field keeps
            // IsActive false and makes a second Cleanup harmless.
            UnityEngine.Object.DestroyImmediate(_material);
            _material = null;
        }
    }
}
