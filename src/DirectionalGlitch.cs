/*
 * Runs an HDRP custom post-process pass after HDRP's own post-processing, drawing the camera image
 * through a glitch shader. Intensity, direction and speed come from the volume. Setup creates the
 * material once. Render copies the current parameter values into it on each call and draws a
 * full-screen pass from source to destination. Cleanup destroys the material. If the shader is not
 * found, the material stays null, so IsActive is false and Render does nothing.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

[Serializable, VolumeComponentMenu("Post-processing/Velocity/Directional Glitch")]
public sealed class DirectionalGlitch : CustomPostProcessVolumeComponent, IPostProcessComponent
{
    [Tooltip("Glitch strength. 0 turns the effect off; negative values push the other way.")]
    public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, -10f, 10f);

    [Tooltip("Screen-space direction the glitch slices are pushed along.")]
    public Vector2Parameter direction = new Vector2Parameter(Vector2.right);

    [Tooltip("How fast the glitch pattern scrolls.")]
    public FloatParameter speed = new FloatParameter(0.5f);

    private Material m_Material;

    private const string ShaderName = "Hidden/Shader/DirectionalGlitch";

    /// <summary>
    /// Property names are hashed to IDs once, rather than on every Render.
    /// </summary>
    private static readonly int InputTextureId = Shader.PropertyToID("_InputTexture");
    private static readonly int IntensityId = Shader.PropertyToID("_Intensity");
    private static readonly int DirectionId = Shader.PropertyToID("_Direction");
    private static readonly int SpeedId = Shader.PropertyToID("_Speed");

    public override CustomPostProcessInjectionPoint injectionPoint =>
        CustomPostProcessInjectionPoint.AfterPostProcess;

    /// <summary>
    /// The pass runs only with a material and a nonzero intensity.
    /// </summary>
    public bool IsActive() => m_Material != null && intensity.value != 0f;

    public override void Setup()
    {
        Shader shader = Shader.Find(ShaderName);

        if (shader == null)
        {
            Debug.LogError($"Unable to find shader '{ShaderName}'. Directional Glitch is unavailable.");
            return;
        }

        m_Material = new Material(shader);
    }

    public override void Render(CommandBuffer cmd, HDCamera camera, RTHandle source, RTHandle destination)
    {
        if (m_Material == null)
            return;

        m_Material.SetTexture(InputTextureId, source);
        m_Material.SetFloat(IntensityId, intensity.value);
        // The Vector2 direction is sent as a vector with its last two components zero.
        m_Material.SetVector(DirectionId, direction.value);
        m_Material.SetFloat(SpeedId, speed.value);

        HDUtils.DrawFullScreen(cmd, m_Material, destination, shaderPassId: 0);
    }

    public override void Cleanup()
    {
        if (m_Material != null)
        {
            DestroyImmediate(m_Material);
            // Clearing the field makes IsActive false, so Render skips its work and a second
            // Cleanup does nothing.
            m_Material = null;
        }
    }
}
