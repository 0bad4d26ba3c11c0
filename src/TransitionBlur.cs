/*
 * Blurs the final frame as an HDRP custom post process, with strength driving both the blur size
 * and the mix back to the sharp image. Render copies the source into one of two full-size
 * temporaries. It then ping-pongs directional blur passes between them for several rounds with a
 * growing radius. Finally it composites source and blur into the destination with shader pass 1.
 * EnsureTargets keeps the temporaries matched to the source size, while ReleaseTargets and Cleanup
 * free them and the material.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

[Serializable, VolumeComponentMenu("Post-processing/Velocity/Transition Blur")]
public sealed class TransitionBlur : CustomPostProcessVolumeComponent, IPostProcessComponent
{
    [Tooltip("Enable the transition blur effect.")]
    public BoolParameter enabled = new BoolParameter(false);

    [Tooltip("Master blur amount. Animate this from 0 to 1 to drive transitions.")]
    public ClampedFloatParameter strength = new ClampedFloatParameter(0f, 0f, 1f);

    [Tooltip("Maximum blur radius used when strength reaches 1. Higher values destroy more detail.")]
    public ClampedFloatParameter maxRadius = new ClampedFloatParameter(6f, 0.5f, 32f);

    [Tooltip("How many blur rounds to run. More iterations produce a heavier blur.")]
    public ClampedIntParameter iterations = new ClampedIntParameter(3, 1, 12);

    [Tooltip("Scales the blur step size. Higher values create a chunkier, stronger blur.")]
    public ClampedIntParameter downsample = new ClampedIntParameter(3, 1, 8);

    [Tooltip("How aggressively the blur radius expands on later passes.")]
    public ClampedFloatParameter radiusGrowth = new ClampedFloatParameter(1f, 0f, 3f);

    private Material m_Material;
    private RTHandle m_TempA;
    private RTHandle m_TempB;
    /// <summary>
    /// Size of the current temporaries. A value of -1 means none exist, so the next EnsureTargets
    /// call allocates them.
    /// </summary>
    private int m_TargetWidth = -1;
    private int m_TargetHeight = -1;

    private const string ShaderName = "Hidden/Shader/TransitionBlur";

    private static readonly int InputTextureId = Shader.PropertyToID("_InputTexture");
    private static readonly int BlurTextureId = Shader.PropertyToID("_BlurTexture");
    private static readonly int SourceTexelSizeId = Shader.PropertyToID("_SourceTexelSize");
    private static readonly int BlurTexelSizeId = Shader.PropertyToID("_BlurTexelSize");
    private static readonly int BlurDirectionId = Shader.PropertyToID("_BlurDirection");
    private static readonly int BlurRadiusId = Shader.PropertyToID("_BlurRadius");
    private static readonly int BlendId = Shader.PropertyToID("_Blend");

    public override CustomPostProcessInjectionPoint injectionPoint =>
        CustomPostProcessInjectionPoint.AfterPostProcess;

    public bool IsActive() => m_Material != null && enabled.value && strength.value > 0f;

    public override void Setup()
    {
        Shader shader = Shader.Find(ShaderName);

        if (shader == null)
        {
            Debug.LogError($"Unable to find shader '{ShaderName}'. Transition Blur is unavailable.");
            return;
        }

        m_Material = new Material(shader);
    }

    public override void Render(CommandBuffer cmd, HDCamera camera, RTHandle source, RTHandle destination)
    {
        if (m_Material == null)
            return;

        if (!EnsureTargets(source))
            return;

        // The radius is maxRadius scaled by strength, then by downsample. For example, maxRadius
        // 6, strength 0.5 and downsample 3 give 3 * 3 = 9. Downsample only scales the radius here;
        // the temporaries stay at source resolution.
        float radius = Mathf.Lerp(0f, maxRadius.value, strength.value) * Mathf.Max(1, downsample.value);
        int passCount = Mathf.Max(1, iterations.value);

        CopyToTemporary(cmd, source, m_TempA);

        for (int i = 0; i < passCount; i++)
        {
            // The radius grows linearly with the round. With radius 9 and growth 1, three rounds
            // use 9, 18 and 27; growth 0 keeps every round at 9.
            float currentRadius = radius * (1f + i * radiusGrowth.value);
            // Blurs horizontally, vertically and along both diagonals, whose 0.70710677 components
            // make unit-length vectors. Four passes per round end back in m_TempA, which the
            // composite reads.
            Blur(cmd, m_TempA, m_TempB, Vector2.right, currentRadius);
            Blur(cmd, m_TempB, m_TempA, Vector2.up, currentRadius);
            Blur(cmd, m_TempA, m_TempB, new Vector2(0.70710677f, 0.70710677f), currentRadius);
            Blur(cmd, m_TempB, m_TempA, new Vector2(-0.70710677f, 0.70710677f), currentRadius);
        }

        m_Material.SetTexture(InputTextureId, source);
        m_Material.SetTexture(BlurTextureId, m_TempA);
        m_Material.SetVector(SourceTexelSizeId, BuildTexelSize(source));
        m_Material.SetVector(BlurTexelSizeId, BuildTexelSize(m_TempA));
        // Strength is reused as the blend weight between the source and the blurred image in pass
        // 1.
        m_Material.SetFloat(BlendId, strength.value);

        HDUtils.DrawFullScreen(cmd, m_Material, destination, shaderPassId: 1);
    }

    /// <summary>
    /// Uses the same pass 0 as Blur, but with a zero direction and radius. It moves the source into
    /// a temporary so the blur rounds never write to the source.
    /// </summary>
    private void CopyToTemporary(CommandBuffer cmd, RTHandle source, RTHandle destination)
    {
        m_Material.SetTexture(InputTextureId, source);
        m_Material.SetVector(SourceTexelSizeId, BuildTexelSize(source));
        m_Material.SetVector(BlurDirectionId, Vector2.zero);
        m_Material.SetFloat(BlurRadiusId, 0f);
        HDUtils.DrawFullScreen(cmd, m_Material, destination, shaderPassId: 0);
    }

    private void Blur(CommandBuffer cmd, RTHandle source, RTHandle destination, Vector2 direction, float radius)
    {
        m_Material.SetTexture(InputTextureId, source);
        m_Material.SetVector(SourceTexelSizeId, BuildTexelSize(source));
        m_Material.SetVector(BlurDirectionId, direction);
        m_Material.SetFloat(BlurRadiusId, radius);
        HDUtils.DrawFullScreen(cmd, m_Material, destination, shaderPassId: 0);
    }

    /// <summary>
    /// Returns false when the source has no texture, which skips the frame. The temporaries are
    /// reused while the source size is unchanged. Otherwise both are released and reallocated from
    /// the source descriptor at the same width and height, with depth, MSAA, mips and random write
    /// turned off and bilinear clamp sampling.
    /// </summary>
    private bool EnsureTargets(RTHandle source)
    {
        if (source == null || source.rt == null)
            return false;

        int width = Mathf.Max(1, source.rt.width);
        int height = Mathf.Max(1, source.rt.height);

        if (m_TempA != null && m_TempB != null && width == m_TargetWidth && height == m_TargetHeight)
            return true;

        ReleaseTargets();

        var descriptor = source.rt.descriptor;
        descriptor.width = width;
        descriptor.height = height;
        descriptor.depthBufferBits = 0;
        descriptor.msaaSamples = 1;
        descriptor.useMipMap = false;
        descriptor.autoGenerateMips = false;
        descriptor.enableRandomWrite = false;
        descriptor.bindMS = false;

        m_TempA = RTHandles.Alloc(
            ref descriptor,
            filterMode: FilterMode.Bilinear,
            wrapMode: TextureWrapMode.Clamp,
            isShadowMap: false,
            anisoLevel: 1,
            mipMapBias: 0f,
            name: "TransitionBlur Temp A"
        );

        m_TempB = RTHandles.Alloc(
            ref descriptor,
            filterMode: FilterMode.Bilinear,
            wrapMode: TextureWrapMode.Clamp,
            isShadowMap: false,
            anisoLevel: 1,
            mipMapBias: 0f,
            name: "TransitionBlur Temp B"
        );

        m_TargetWidth = width;
        m_TargetHeight = height;
        return true;
    }

    /// <summary>
    /// Packs 1/width, 1/height, width and height. A 1920 by 1080 target gives roughly (0.00052,
    /// 0.00093, 1920, 1080). A missing handle yields all zeros.
    /// </summary>
    private static Vector4 BuildTexelSize(RTHandle handle)
    {
        if (handle == null || handle.rt == null)
            return Vector4.zero;

        float width = handle.rt.width;
        float height = handle.rt.height;
        return new Vector4(1f / width, 1f / height, width, height);
    }

    private void ReleaseTargets()
    {
        m_TempA?.Release();
        m_TempB?.Release();
        m_TempA = null;
        m_TempB = null;
        m_TargetWidth = -1;
        m_TargetHeight = -1;
    }

    /// <summary>
    /// Releases the temporaries before destroying the material. They are recreated only through
    /// Setup and the next EnsureTargets call.
    /// </summary>
    public override void Cleanup()
    {
        ReleaseTargets();

        if (m_Material != null)
        {
            DestroyImmediate(m_Material);
            m_Material = null;
        }
    }
}
