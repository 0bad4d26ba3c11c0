/*
 * Runs an HDRP custom post-process pass that blends the camera image with a domain-warped version
 * through a shader, after HDRP's own post-processing. Setup creates the material once. Render
 * passes the source and blend factor to it and draws a full-screen pass to destination. Cleanup
 * destroys the material. If the shader is not found, the material stays null and the pass never
 * runs.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

[Serializable, VolumeComponentMenu("Post-processing/Velocity/Domain Warp Distort")]
public sealed class DomainWarpDistort : CustomPostProcessVolumeComponent, IPostProcessComponent
{
    [Tooltip("Blend between the warped image (0) and the untouched source (1). 1 is at rest.")]
    public ClampedFloatParameter blendFactor = new ClampedFloatParameter(1f, 0f, 1f);

    private Material m_Material;

    private const string ShaderName = "Hidden/Shader/DomainWarpDistort";

    private static readonly int InputTextureId = Shader.PropertyToID("_InputTexture");
    private static readonly int BlendFactorId = Shader.PropertyToID("_BlendFactor");

    public override CustomPostProcessInjectionPoint injectionPoint =>
        CustomPostProcessInjectionPoint.AfterPostProcess;

    // At 1 the output equals the source, so the pass is skipped.
    public bool IsActive() => m_Material != null && blendFactor.value < 1f;

    public override void Setup()
    {
        Shader shader = Shader.Find(ShaderName);

        if (shader == null)
        {
            Debug.LogError($"Unable to find shader '{ShaderName}'. Domain Warp Distort is unavailable.");
            return;
        }

        m_Material = new Material(shader);
    }

    public override void Render(CommandBuffer cmd, HDCamera camera, RTHandle source, RTHandle destination)
    {
        if (m_Material == null)
            return;

        m_Material.SetTexture(InputTextureId, source);
        // The value is clamped to 0..1 by its parameter, so the shader never sees a value outside
        // that range.
        m_Material.SetFloat(BlendFactorId, blendFactor.value);

        HDUtils.DrawFullScreen(cmd, m_Material, destination, shaderPassId: 0);
    }

    public override void Cleanup()
    {
        if (m_Material != null)
        {
            // Setting the field to null afterwards makes IsActive false and turns a second Cleanup
            // into a no-op.
            DestroyImmediate(m_Material);
            m_Material = null;
        }
    }
}
