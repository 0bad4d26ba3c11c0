/*
 * Exposes an HDRP fullscreen effect, driven by a volume, that passes its settings to a hidden
 * shader which raymarches moving dust and gas noise over the camera image. Setup looks up the
 * shader and creates the one material this class owns. Render copies every volume parameter into
 * that material each frame and draws a fullscreen pass from source into destination. Cleanup
 * destroys the material. The material field is the only state shared between these calls, and
 * IsActive reports false until Setup has created it, so a missing shader disables the effect
 * instead of failing at draw time.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

[System.Serializable, VolumeComponentMenu("Post-processing/Velocity/Nebula Flow")]
public sealed class NebulaFlow : CustomPostProcessVolumeComponent, IPostProcessComponent
{
    private const string ShaderName = "Hidden/Shader/NebulaFlow";
    /// <summary>
    /// Created in Setup and destroyed in Cleanup. It stays null when the shader cannot be found,
    /// and both IsActive and Render check for that.
    /// </summary>
    private Material _material;

    [Tooltip("Enable the nebula effect.")]
    public BoolParameter enabled = new BoolParameter(false);

    [Tooltip("Overall strength of the nebula contribution.")]
    public ClampedFloatParameter intensity = new ClampedFloatParameter(1f, 0f, 2f);

    [Tooltip("Tint for the darkest dust cores.")]
    public ColorParameter dustCoreColor = new ColorParameter(Color.black, true, false, true);

    [Tooltip("Base HDR color for diffuse gas emission.")]
    public ColorParameter gasColorLow = new ColorParameter(new Color(0.08f, 0.18f, 0.45f), true, false, true);

    [Tooltip("HDR color for denser glowing gas.")]
    public ColorParameter gasColorHigh = new ColorParameter(new Color(1.2f, 0.35f, 1.8f), true, false, true);

    [Tooltip("Raymarch start distance from the camera in world units.")]
    public FloatParameter nearDistance = new FloatParameter(0f);

    [Tooltip("Maximum raymarch distance from the camera in world units.")]
    public FloatParameter farDistance = new FloatParameter(80f);

    [Tooltip("Number of raymarch steps.")]
    public ClampedIntParameter stepCount = new ClampedIntParameter(48, 8, 256);

    [Tooltip("How much dust extinction accumulates per step.")]
    public ClampedFloatParameter dustDensity = new ClampedFloatParameter(1.6f, 0f, 8f);

    [Tooltip("Converts dust density into transmittance loss.")]
    public ClampedFloatParameter dustAbsorption = new ClampedFloatParameter(2.2f, 0f, 8f);

    [Tooltip("Controls how dark the densest dust cores become.")]
    public ClampedFloatParameter coreDarkness = new ClampedFloatParameter(1f, 0f, 2f);

    [Tooltip("Large-scale dust noise frequency.")]
    public ClampedFloatParameter dustScale = new ClampedFloatParameter(0.035f, 0.001f, 2f);

    [Tooltip("Amount of dust detail noise.")]
    public ClampedFloatParameter dustDetailScale = new ClampedFloatParameter(0.09f, 0.001f, 4f);

    [Tooltip("How much of space is occupied by thick dust.")]
    public ClampedFloatParameter dustCoverage = new ClampedFloatParameter(0.62f, 0f, 0.98f);

    [Tooltip("Diffuse gas noise frequency.")]
    public ClampedFloatParameter gasScale = new ClampedFloatParameter(0.055f, 0.001f, 2f);

    [Tooltip("Higher-frequency gas detail.")]
    public ClampedFloatParameter gasDetailScale = new ClampedFloatParameter(0.16f, 0.001f, 4f);

    [Tooltip("How much space is occupied by glowing gas.")]
    public ClampedFloatParameter gasCoverage = new ClampedFloatParameter(0.4f, 0f, 0.98f);

    [Tooltip("Overall emission multiplier for the gas.")]
    public ClampedFloatParameter emissionIntensity = new ClampedFloatParameter(1.25f, 0f, 10f);

    [Tooltip("How strongly dense dust suppresses gas emission.")]
    public ClampedFloatParameter dustEmissionSuppression = new ClampedFloatParameter(1.2f, 0f, 4f);

    [Tooltip("World-space flow direction for the moving noise field.")]
    public Vector3Parameter flowDirection = new Vector3Parameter(new Vector3(0.15f, 0.03f, 0.08f));

    [Tooltip("Speed multiplier for the noise flow.")]
    public FloatParameter flowSpeed = new FloatParameter(1f);

    [Tooltip("World-space offset for placing the nebula field.")]
    public Vector3Parameter worldOffset = new Vector3Parameter(Vector3.zero);

    [Tooltip("Offsets the first sample along the ray to reduce visible marching bands.")]
    public ClampedFloatParameter jitterStrength = new ClampedFloatParameter(1f, 0f, 1f);

    [Tooltip("Debug mode: 0=Off, 1=Nebula only, 2=Opacity, 3=Density estimate.")]
    public ClampedIntParameter debugMode = new ClampedIntParameter(0, 0, 3);

    /// <summary>
    /// Lets the volume system skip the pass. The near/far test uses the raw values, so near 10 with
    /// far 10 disables the effect, while near -5 with far 0 passes and is then adjusted in Render.
    /// </summary>
    public bool IsActive()
    {
        return _material != null &&
               enabled.value &&
               intensity.value > 0f &&
               stepCount.value > 0 &&
               farDistance.value > nearDistance.value;
    }

    /// <summary>
    /// Injects the pass before temporal anti-aliasing, so the nebula output still goes through the
    /// TAA resolve.
    /// </summary>
    public override CustomPostProcessInjectionPoint injectionPoint =>
        CustomPostProcessInjectionPoint.BeforeTAA;

    public override void Setup()
    {
        Shader shader = Shader.Find(ShaderName);
        // Without the shader no material is made, so IsActive stays false and Render returns at
        // once; this log message is the only sign of the problem.
        if (shader == null)
        {
            Debug.LogError($"Unable to find shader '{ShaderName}'. Nebula Flow cannot render.");
            return;
        }

        _material = new Material(shader);
    }

    /// <summary>
    /// Uploads all parameters on every call with no caching, so volume blending and edits to the
    /// component show up on the next rendered frame.
    /// </summary>
    public override void Render(CommandBuffer cmd, HDCamera camera, RTHandle source, RTHandle destination)
    {
        if (_material == null)
        {
            return;
        }

        // Keeps the march range non-empty and in front of the camera. For example, near -5 and far
        // 0 become near 0 and far 0.001, and any far below near is lifted to near plus 0.001.
        float near = Mathf.Max(0f, nearDistance.value);
        float far = Mathf.Max(near + 0.001f, farDistance.value);

        // The camera colour reaches the shader only through this input; the fullscreen draw below
        // writes the combined result to destination.
        _material.SetTexture("_InputTexture", source);
        _material.SetFloat("_Intensity", intensity.value);
        _material.SetColor("_DustCoreColor", dustCoreColor.value);
        _material.SetColor("_GasColorLow", gasColorLow.value);
        _material.SetColor("_GasColorHigh", gasColorHigh.value);
        _material.SetFloat("_NearDistance", near);
        _material.SetFloat("_FarDistance", far);
        _material.SetInt("_StepCount", stepCount.value);
        _material.SetFloat("_DustDensity", dustDensity.value);
        _material.SetFloat("_DustAbsorption", dustAbsorption.value);
        _material.SetFloat("_CoreDarkness", coreDarkness.value);
        _material.SetFloat("_DustScale", dustScale.value);
        _material.SetFloat("_DustDetailScale", dustDetailScale.value);
        _material.SetFloat("_DustCoverage", dustCoverage.value);
        _material.SetFloat("_GasScale", gasScale.value);
        _material.SetFloat("_GasDetailScale", gasDetailScale.value);
        _material.SetFloat("_GasCoverage", gasCoverage.value);
        _material.SetFloat("_EmissionIntensity", emissionIntensity.value);
        _material.SetFloat("_DustEmissionSuppression", dustEmissionSuppression.value);
        _material.SetVector("_FlowDirection", flowDirection.value);
        _material.SetFloat("_FlowSpeed", flowSpeed.value);
        _material.SetVector("_WorldOffset", worldOffset.value);
        _material.SetFloat("_JitterStrength", jitterStrength.value);
        // Changes on every rendered frame, giving the shader a per-frame value to use alongside
        // the jitter strength.
        _material.SetFloat("_FrameIndex", Time.frameCount);
        _material.SetInt("_DebugMode", debugMode.value);

        // Draws shader pass 0 with no extra property block, so all settings travel through the
        // material itself.
        HDUtils.DrawFullScreen(cmd, _material, destination, null, 0);
    }

    public override void Cleanup()
    {
        if (_material != null)
        {
            // Clearing the field afterwards turns a repeated Cleanup into a no-op and keeps
            // IsActive false until Setup runs again.
            UnityEngine.Object.DestroyImmediate(_material);
            _material = null;
        }
    }
}
