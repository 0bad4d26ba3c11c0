/*
 * Draws the raymarching results onto the HDRP camera target as a fullscreen custom pass. Setup
 * creates a property block and, when no material is assigned, builds one from a hidden shader.
 * Execute reads the two textures that RaymarchingRenderer fills, packs them into the block with
 * the light direction and settings, and draws into the camera color and depth buffers. Cleanup
 * destroys only a material that this pass created itself.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

[System.Serializable]
public class RaymarchingCustomPass : CustomPass
{
    [Header("Raymarching Renderer")]
    public RaymarchingRenderer raymarchingRenderer;
    
    [Header("Rendering Settings")]
    public Material customPassMaterial;
    public Texture2D mainTexture;
    public Light DirectionalLight;

    [Range(0.1f, 5f)]
    public float intensityMultiplier = 1f;
    
    private MaterialPropertyBlock materialPropertyBlock;
    /// <summary>
    /// Set only when Setup built the material itself, so Cleanup never destroys a material assigned
    /// in the Inspector.
    /// </summary>
    private Material createdMaterial;
    
    protected override void Setup(ScriptableRenderContext renderContext, CommandBuffer cmd)
    {
        materialPropertyBlock = new MaterialPropertyBlock();
        
        if (customPassMaterial == null)
        {
            Shader shader = Shader.Find("Hidden/Raymarching/CustomPass");
            if (shader != null)
            {
                customPassMaterial = createdMaterial = new Material(shader);
            }
        }
    }
    
    protected override void Execute(CustomPassContext ctx)
    {
        // Without a material or a renderer to read from, the pass draws nothing for this frame
        // rather than failing.
        if (customPassMaterial == null || raymarchingRenderer == null)
        {
            return;
        }
        
        RenderTexture depthNormalTexture = raymarchingRenderer.GetDepthNormalTexture();
        RenderTexture colorDataTexture = raymarchingRenderer.GetColorDataTexture();
        
        if (depthNormalTexture == null || colorDataTexture == null)
        {
            return;
        }
        
        
        // Pass textures to material
        materialPropertyBlock.SetTexture("_DepthNormalTexture", depthNormalTexture);
        materialPropertyBlock.SetTexture("_ColorDataTexture", colorDataTexture);
        materialPropertyBlock.SetTexture("_MainTexture", mainTexture);
        materialPropertyBlock.SetFloat("_IntensityMultiplier", intensityMultiplier);
        materialPropertyBlock.SetFloat("_MaxDistance", raymarchingRenderer.maxDistance);
        // The block is reused across frames, so with no light assigned the shader keeps whatever
        // direction was last set, or its own default.
        if (DirectionalLight != null)
        {
            materialPropertyBlock.SetVector("_DirectionalLightDirection", DirectionalLight.transform.forward);
        }

        CoreUtils.SetRenderTarget(ctx.cmd, ctx.cameraColorBuffer, ctx.cameraDepthBuffer);
        CoreUtils.DrawFullScreen(ctx.cmd, customPassMaterial, materialPropertyBlock, shaderPassId: 0);
    }
    
    protected override void Cleanup()
    {
        if (createdMaterial != null)
        {
            // Cleanup also runs in edit mode, where only DestroyImmediate frees the material.
            Object.DestroyImmediate(createdMaterial);
        }
    }
}
