/*
 * Two HDRP custom post-process volume components that raymarch a nebula in one full-screen shader
 * pass, injected before TAA. Each one builds a material from a hidden shader in Setup. IsActive
 * checks that material, the enable toggle, intensity, step count, the distance range and a
 * required opacity texture. Render copies every volume parameter into the material and draws from
 * source into destination, and Cleanup destroys the material. The first component projects a 2D
 * opacity texture through world space with detail, anti-tiling, warp and gas noise; the second
 * samples a world-placed 3D texture modulated by additive and multiplicative noise layers.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

/// <summary>
/// Nebula built from a 2D opacity texture that the shader projects in world space. Each parameter
/// below reaches the shader through a same-named underscore property in Render.
/// </summary>
[Serializable]
[VolumeComponentMenu("Post-processing/Velocity/Nebula Single Field Improved")]
public sealed class NebulaSingleFieldImproved : CustomPostProcessVolumeComponent, IPostProcessComponent
{
    [Tooltip("Enable the effect.")]
    public BoolParameter enabled = new BoolParameter(false);

    [Tooltip("Overall strength of the final nebula contribution.")]
    public ClampedFloatParameter intensity = new ClampedFloatParameter(1.0f, 0.0f, 5.0f);

    [Tooltip("Tint for dense nebula regions.")]
    public ColorParameter coreColor = new ColorParameter(new Color(0.0f, 0.0f, 0.0f), true, false, true);

    [Tooltip("HDR color for the emissive parts of the nebula.")]
    public ColorParameter emissionColor = new ColorParameter(new Color(0.6f, 0.3f, 1.2f), true, false, true);

    [Tooltip("Optional 1D/2D gradient texture used to color emission by emission strength.")]
    public TextureParameter emissionGradient = new TextureParameter(null);

    /// <summary>
    /// Not clamped here, unlike the volume component's 0..1 version. It is sent as-is as
    /// _EmissionGradientV.
    /// </summary>
    public FloatParameter emissionGradientV = new FloatParameter(0.5f);
    /// <summary>
    /// Sent as _EmissionGradientU_Multiplier. Only this component sets that property.
    /// </summary>
    public FloatParameter emissionGradientU_Multiplier = new FloatParameter(1.0f);

    [Tooltip("Raymarch start distance from the camera in world units.")]
    public FloatParameter nearDistance = new FloatParameter(0.0f);

    [Tooltip("Maximum raymarch distance from the camera in world units.")]
    public FloatParameter farDistance = new FloatParameter(80.0f);

    /// <summary>
    /// The 8..1024 clamp keeps the value at 8 or more, so the stepCount &gt; 0 test in IsActive
    /// passes for any value set through the parameter.
    /// </summary>
    [Tooltip("Number of raymarch steps.")]
    public ClampedIntParameter stepCount = new ClampedIntParameter(64, 8, 1024);

    [Tooltip("World-space scale of the base opacity field. The improved shader anti-tiles this texture, so larger values are safer than in the original.")]
    public ClampedFloatParameter noiseScale = new ClampedFloatParameter(0.03f, 0.0001f, 2.0f);

    [Tooltip("Opacity texture used as the source field for tri-planar projection.")]
    public TextureParameter opacityTexture = new TextureParameter(null);

    /// <summary>
    /// When left null, Render binds the opacity texture to _DetailTexture, so the shader always
    /// receives a detail texture.
    /// </summary>
    [Tooltip("Optional texture used to break up flat opacity regions. If unset, the opacity texture is reused.")]
    public TextureParameter detailTexture = new TextureParameter(null);

    [Tooltip("World-space scale of the detail breakup field.")]
    public ClampedFloatParameter detailScale = new ClampedFloatParameter(0.11f, 0.0001f, 8.0f);

    [Tooltip("How strongly the detail field modifies the base opacity field.")]
    public ClampedFloatParameter detailStrength = new ClampedFloatParameter(0.35f, 0.0f, 1.0f);

    [Tooltip("Balances detail behavior: 0 only subtracts from flat areas, 1 multiplies, 2 also adds wispy detail.")]
    public ClampedFloatParameter detailBlend = new ClampedFloatParameter(0.65f, 0.0f, 2.0f);

    [Tooltip("How much the shader randomizes repeated opacity texture tiles.")]
    public ClampedFloatParameter antiTileStrength = new ClampedFloatParameter(0.85f, 0.0f, 1.0f);

    [Tooltip("How strongly the three world-space projections are decorrelated from each other.")]
    public ClampedFloatParameter projectionSkew = new ClampedFloatParameter(0.75f, 0.0f, 1.0f);

    [Tooltip("Raises or lowers how much of the space is occupied by the nebula.")]
    public ClampedFloatParameter coverage = new ClampedFloatParameter(0.35f, 0.0f, 0.98f);

    [Tooltip("Controls how strongly the noise is pushed toward empty/full regions.")]
    public ClampedFloatParameter contrast = new ClampedFloatParameter(2.0f, 0.1f, 8.0f);

    [Tooltip("World-space scale of the subtle 3D gas modulation noise.")]
    public ClampedFloatParameter gasNoiseScale = new ClampedFloatParameter(0.01f, 0.0001f, 2.0f);

    [Tooltip("How much the 3D gas modulation noise affects the projected opacity field.")]
    public ClampedFloatParameter gasNoiseStrength = new ClampedFloatParameter(0.0f, 0.0f, 1.0f);

    [Tooltip("World-space scale of the warp field.")]
    public ClampedFloatParameter warpScale = new ClampedFloatParameter(0.015f, 0.0005f, 2.0f);

    [Tooltip("Strength of the coordinate warp.")]
    public ClampedFloatParameter warpStrength = new ClampedFloatParameter(0.0f, 0.0f, 20.0f);

    [Tooltip("Adjusts halo spread around the core bodies. 0 keeps the current look.")]
    public ClampedFloatParameter haloRange = new ClampedFloatParameter(0.0f, -2.0f, 1.0f);

    [Tooltip("Controls how quickly density becomes opaque.")]
    public ClampedFloatParameter densityMultiplier = new ClampedFloatParameter(2.0f, 0.0f, 24.0f);

    [Tooltip("Converts optical depth into transmittance loss.")]
    public ClampedFloatParameter absorption = new ClampedFloatParameter(2.0f, 0.0f, 12.0f);

    [Tooltip("Makes dense regions darker.")]
    public ClampedFloatParameter coreDarkness = new ClampedFloatParameter(1.0f, 0.0f, 8.0f);

    [Tooltip("Debug mode: 0=Off, 1=Raw noise, 2=Core field, 3=Opacity, 4=Emission.")]
    public ClampedIntParameter debugMode = new ClampedIntParameter(0, 0, 4);

    /// <summary>
    /// Looked up by name with Shader.Find, which only finds shaders included in the build.
    /// </summary>
    const string ShaderName = "Hidden/Shader/NebulaSingleFieldImproved";
    /// <summary>
    /// Created in Setup and destroyed in Cleanup. It stays null when the shader is missing, and
    /// both IsActive and Render test it before doing anything.
    /// </summary>
    Material _material;

    /// <summary>
    /// Uses the raw near and far values, while Render clamps them. With near -5 and far 3 the
    /// effect is active here, and Render then marches from 0 to 3.
    /// </summary>
    public bool IsActive()
    {
        return _material != null
            && enabled.value
            && intensity.value > 0.0f
            && stepCount.value > 0
            && farDistance.value > nearDistance.value
            && opacityTexture.value != null;
    }

    /// <summary>
    /// Running before TAA means the temporal anti-aliasing pass afterwards processes the raymarched
    /// result together with the scene.
    /// </summary>
    public override CustomPostProcessInjectionPoint injectionPoint => CustomPostProcessInjectionPoint.BeforeTAA;

    /// <summary>
    /// On a missing shader this logs once and leaves _material null. From then on IsActive returns
    /// false and Render returns before issuing any command.
    /// </summary>
    public override void Setup()
    {
        var shader = Shader.Find(ShaderName);
        if (shader == null)
        {
            Debug.LogError("Unable to find shader '" + ShaderName + "'. Nebula Single Field Improved cannot render.");
            return;
        }

        _material = new Material(shader);
    }

    /// <summary>
    /// Sets every shader property on the one shared material, then issues a single full-screen draw
    /// of pass 0 into destination.
    /// </summary>
    public override void Render(CommandBuffer cmd, HDCamera camera, RTHandle source, RTHandle destination)
    {
        if (_material == null)
            return;

        // Without an opacity field there is nothing to march. Copying source keeps the scene in
        // destination instead of leaving it unwritten.
        if (opacityTexture.value == null)
        {
            HDUtils.BlitCameraTexture(cmd, source, destination);
            return;
        }

        // Near is floored at 0 and far is kept at least 0.001 beyond near, so the marched span is
        // never empty or reversed. Example: near -2, far 0 gives nearD 0 and farD 0.001.
        float nearD = Mathf.Max(0.0f, nearDistance.value);
        float farD = Mathf.Max(nearD + 0.001f, farDistance.value);

        _material.SetTexture("_InputTexture", source);
        _material.SetFloat("_Intensity", intensity.value);
        _material.SetColor("_CoreColor", coreColor.value);
        _material.SetColor("_EmissionColor", emissionColor.value);
        _material.SetTexture("_EmissionGradient", emissionGradient.value);
        // The gradient may be null. This 1/0 flag tells the shader whether to use the gradient or
        // only the emission color.
        _material.SetFloat("_UseEmissionGradient", emissionGradient.value != null ? 1.0f : 0.0f);
        _material.SetFloat("_EmissionGradientV", emissionGradientV.value);
        _material.SetFloat("_EmissionGradientU_Multiplier", emissionGradientU_Multiplier.value);
        _material.SetFloat("_NearDistance", nearD);
        _material.SetFloat("_FarDistance", farD);
        _material.SetInt("_StepCount", stepCount.value);
        _material.SetFloat("_NoiseScale", noiseScale.value);
        _material.SetTexture("_OpacityTexture", opacityTexture.value);
        // Falls back to the opacity texture, as the detailTexture tooltip states.
        _material.SetTexture("_DetailTexture", detailTexture.value != null ? detailTexture.value : opacityTexture.value);
        _material.SetFloat("_DetailScale", detailScale.value);
        _material.SetFloat("_DetailStrength", detailStrength.value);
        _material.SetFloat("_DetailBlend", detailBlend.value);
        _material.SetFloat("_AntiTileStrength", antiTileStrength.value);
        _material.SetFloat("_ProjectionSkew", projectionSkew.value);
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
        // Draws into destination with _InputTexture as the scene source, so source and destination
        // are read and written through different bindings.
        HDUtils.DrawFullScreen(cmd, _material, destination, shaderPassId: 0);
    }

    /// <summary>
    /// DestroyImmediate frees the runtime-created material. Setting the field to null makes
    /// IsActive return false and Render return early until Setup runs again.
    /// </summary>
    public override void Cleanup()
    {
        if (_material != null)
        {
            UnityEngine.Object.DestroyImmediate(_material);
            _material = null;
        }
    }
}

/// <summary>
/// Nebula built from a 3D opacity texture placed in world space, plus optional additive and
/// multiplicative noise layers. Setup, IsActive and Cleanup follow the same pattern as the
/// component above.
/// </summary>
[Serializable]
[VolumeComponentMenu("Post-processing/Velocity/Nebula Volume Field")]
public sealed class NebulaVolumeField : CustomPostProcessVolumeComponent, IPostProcessComponent
{
    [Tooltip("Enable the effect.")]
    public BoolParameter enabled = new BoolParameter(false);

    [Tooltip("Overall strength of the final nebula contribution.")]
    public ClampedFloatParameter intensity = new ClampedFloatParameter(1.0f, 0.0f, 5.0f);

    [Tooltip("Tint for dense nebula regions.")]
    public ColorParameter coreColor = new ColorParameter(new Color(0.0f, 0.0f, 0.0f), true, false, true);

    [Tooltip("HDR color for the emissive parts of the nebula.")]
    public ColorParameter emissionColor = new ColorParameter(new Color(0.6f, 0.3f, 1.2f), true, false, true);

    [Tooltip("Optional 1D/2D gradient texture used to color emission by emission strength.")]
    public TextureParameter emissionGradient = new TextureParameter(null);

    /// <summary>
    /// The 0..1 clamp keeps this inside the texture's V range before it is sent as
    /// _EmissionGradientV.
    /// </summary>
    [Tooltip("V coordinate used when sampling a 2D emission gradient texture. Default matches the current shader behavior.")]
    public ClampedFloatParameter emissionGradientV = new ClampedFloatParameter(0.5f, 0.0f, 1.0f);

    [Tooltip("Raymarch start distance from the camera in world units.")]
    public FloatParameter nearDistance = new FloatParameter(0.0f);

    [Tooltip("Maximum raymarch distance from the camera in world units.")]
    public FloatParameter farDistance = new FloatParameter(80.0f);

    [Tooltip("Number of raymarch steps.")]
    public ClampedIntParameter stepCount = new ClampedIntParameter(64, 8, 1024);

    /// <summary>
    /// Held as a generic TextureParameter. Render only uses it when it is a Texture3D and otherwise
    /// passes the scene through unchanged.
    /// </summary>
    [Tooltip("Single-channel 3D opacity texture sampled in world space starting at 0,0,0.")]
    public TextureParameter opacityTexture3D = new TextureParameter(null);

    /// <summary>
    /// Render raises each axis to at least 0.0001 before sending it, so a zero or negative size
    /// never reaches the shader.
    /// </summary>
    [Tooltip("World-space size of a single voxel for the 3D opacity texture.")]
    public Vector3Parameter voxelSize = new Vector3Parameter(Vector3.one);

    [Tooltip("Raises or lowers how much of the space is occupied by the nebula.")]
    public ClampedFloatParameter coverage = new ClampedFloatParameter(0.35f, 0.0f, 0.98f);

    [Tooltip("Controls how strongly the field is pushed toward empty/full regions.")]
    public ClampedFloatParameter contrast = new ClampedFloatParameter(2.0f, 0.1f, 8.0f);

    [Tooltip("World-space frequency of the additive noise layer.")]
    public ClampedFloatParameter additiveNoiseFrequency = new ClampedFloatParameter(0.0f, 0.0f, 4.0f);

    [Tooltip("How much additive noise is added to the base volume opacity.")]
    public ClampedFloatParameter additiveNoiseStrength = new ClampedFloatParameter(0.0f, 0.0f, 1.0f);

    [Tooltip("Animation speed of the additive noise layer.")]
    public ClampedFloatParameter additiveNoiseSpeed = new ClampedFloatParameter(0.0f, 0.0f, 4.0f);

    [Tooltip("World-space frequency of the multiplicative noise layer.")]
    public ClampedFloatParameter multiplierNoiseFrequency = new ClampedFloatParameter(0.0f, 0.0f, 4.0f);

    [Tooltip("How strongly the multiplicative noise layer affects the volume opacity.")]
    public ClampedFloatParameter multiplierNoiseStrength = new ClampedFloatParameter(0.0f, 0.0f, 1.0f);

    /// <summary>
    /// If this is set above multiplierNoiseMax, Render swaps the two so the shader still receives
    /// min less than or equal to max.
    /// </summary>
    [Tooltip("Minimum multiplier applied by the multiplicative noise layer.")]
    public ClampedFloatParameter multiplierNoiseMin = new ClampedFloatParameter(0.75f, 0.0f, 2.0f);

    [Tooltip("Maximum multiplier applied by the multiplicative noise layer.")]
    public ClampedFloatParameter multiplierNoiseMax = new ClampedFloatParameter(1.25f, 0.0f, 3.0f);

    [Tooltip("Animation speed of the multiplicative noise layer.")]
    public ClampedFloatParameter multiplierNoiseSpeed = new ClampedFloatParameter(0.0f, 0.0f, 4.0f);

    [Tooltip("Adjusts halo spread around the core bodies. 0 keeps the current look.")]
    public ClampedFloatParameter haloRange = new ClampedFloatParameter(0.0f, -2.0f, 1.0f);

    [Tooltip("Controls how quickly density becomes opaque.")]
    public ClampedFloatParameter densityMultiplier = new ClampedFloatParameter(2.0f, 0.0f, 24.0f);

    [Tooltip("Converts optical depth into transmittance loss.")]
    public ClampedFloatParameter absorption = new ClampedFloatParameter(2.0f, 0.0f, 12.0f);

    [Tooltip("Makes dense regions darker.")]
    public ClampedFloatParameter coreDarkness = new ClampedFloatParameter(1.0f, 0.0f, 8.0f);

    [Tooltip("Debug mode: 0=Off, 1=Raw noise, 2=Core field, 3=Opacity, 4=Emission.")]
    public ClampedIntParameter debugMode = new ClampedIntParameter(0, 0, 4);

    /// <summary>
    /// Same lookup rule as the other component: Shader.Find only finds this name if the shader is
    /// in the build.
    /// </summary>
    const string ShaderName = "Hidden/Shader/NebulaVolumeField";
    Material _material;

    /// <summary>
    /// Only checks that the texture is non-null, not that it is a Texture3D. A 2D texture therefore
    /// counts as active here, and Render then falls back to a plain copy.
    /// </summary>
    public bool IsActive()
    {
        return _material != null
            && enabled.value
            && intensity.value > 0.0f
            && stepCount.value > 0
            && farDistance.value > nearDistance.value
            && opacityTexture3D.value != null;
    }

    /// <summary>
    /// As above, TAA runs after this pass and processes the raymarched result with the scene.
    /// </summary>
    public override CustomPostProcessInjectionPoint injectionPoint => CustomPostProcessInjectionPoint.BeforeTAA;

    /// <summary>
    /// A missing shader leaves _material null, which turns both IsActive and Render into no-ops.
    /// </summary>
    public override void Setup()
    {
        var shader = Shader.Find(ShaderName);
        if (shader == null)
        {
            Debug.LogError("Unable to find shader '" + ShaderName + "'. Nebula Volume Field cannot render.");
            return;
        }

        _material = new Material(shader);
    }

    /// <summary>
    /// Validates the 3D texture and sanitises the distances, voxel size and noise range, then sets
    /// every property and draws pass 0 once.
    /// </summary>
    public override void Render(CommandBuffer cmd, HDCamera camera, RTHandle source, RTHandle destination)
    {
        if (_material == null)
            return;

        // An "as" cast returns null for any other texture type, so a wrong type takes the same
        // pass-through path as no texture.
        Texture3D volumeTexture = opacityTexture3D.value as Texture3D;
        if (volumeTexture == null)
        {
            HDUtils.BlitCameraTexture(cmd, source, destination);
            return;
        }

        // Same clamping as the other component: near at least 0, far at least 0.001 beyond near.
        float nearD = Mathf.Max(0.0f, nearDistance.value);
        float farD = Mathf.Max(nearD + 0.001f, farDistance.value);
        // Each axis is floored separately. Example: (1, 0, -3) becomes (1, 0.0001, 0.0001).
        Vector3 voxel = new Vector3(
            Mathf.Max(0.0001f, voxelSize.value.x),
            Mathf.Max(0.0001f, voxelSize.value.y),
            Mathf.Max(0.0001f, voxelSize.value.z));

        _material.SetTexture("_InputTexture", source);
        _material.SetFloat("_Intensity", intensity.value);
        _material.SetColor("_CoreColor", coreColor.value);
        _material.SetColor("_EmissionColor", emissionColor.value);
        _material.SetTexture("_EmissionGradient", emissionGradient.value);
        _material.SetFloat("_EmissionGradientV", emissionGradientV.value);
        // The 1/0 flag lets the shader choose between the gradient and the plain emission color
        // when the gradient is null.
        _material.SetFloat("_UseEmissionGradient", emissionGradient.value != null ? 1.0f : 0.0f);
        _material.SetFloat("_NearDistance", nearD);
        _material.SetFloat("_FarDistance", farD);
        _material.SetInt("_StepCount", stepCount.value);
        _material.SetTexture("_OpacityTexture3D", volumeTexture);
        // The voxel counts of the texture, with w unused. Combined with _VoxelSize they give the
        // world extent. Example: 128×128×64 voxels at 0.5 units each span 64×64×32 world units
        // from the origin.
        _material.SetVector("_VolumeTextureSize", new Vector4(volumeTexture.width, volumeTexture.height, volumeTexture.depth, 0.0f));
        _material.SetVector("_VoxelSize", voxel);
        _material.SetFloat("_Coverage", coverage.value);
        _material.SetFloat("_Contrast", contrast.value);
        _material.SetFloat("_AdditiveNoiseFrequency", additiveNoiseFrequency.value);
        _material.SetFloat("_AdditiveNoiseStrength", additiveNoiseStrength.value);
        _material.SetFloat("_AdditiveNoiseSpeed", additiveNoiseSpeed.value);
        _material.SetFloat("_MultiplierNoiseFrequency", multiplierNoiseFrequency.value);
        _material.SetFloat("_MultiplierNoiseStrength", multiplierNoiseStrength.value);
        // Min and Max are taken across both parameters, so reversed inputs are swapped. Example:
        // min 2, max 1 sends 1 and 2.
        _material.SetFloat("_MultiplierNoiseMin", Mathf.Min(multiplierNoiseMin.value, multiplierNoiseMax.value));
        _material.SetFloat("_MultiplierNoiseMax", Mathf.Max(multiplierNoiseMin.value, multiplierNoiseMax.value));
        _material.SetFloat("_MultiplierNoiseSpeed", multiplierNoiseSpeed.value);
        _material.SetFloat("_HaloRange", haloRange.value);
        _material.SetFloat("_DensityMultiplier", densityMultiplier.value);
        _material.SetFloat("_Absorption", absorption.value);
        _material.SetFloat("_CoreDarkness", coreDarkness.value);
        _material.SetInt("_DebugMode", debugMode.value);
        // The single full-screen draw of pass 0 reads the scene from _InputTexture and writes into
        // destination.
        HDUtils.DrawFullScreen(cmd, _material, destination, shaderPassId: 0);
    }

    /// <summary>
    /// Frees the runtime-created material and nulls the field, so IsActive returns false until
    /// Setup runs again.
    /// </summary>
    public override void Cleanup()
    {
        if (_material != null)
        {
            UnityEngine.Object.DestroyImmediate(_material);
            _material = null;
        }
    }
}
