/*
 * Drives a compute shader that raymarches into two RenderTextures assigned in the Inspector, once
 * per frame. Start picks a camera and looks up the kernel once. Update then uploads the camera
 * matrices, raymarch limits, jitter settings and a blue-noise texture, and dispatches one 8x8
 * thread group per tile of the depth-normal texture. Other scripts, such as the custom pass, read
 * the results through the getters. Start must run before Update dispatches, because the kernel
 * handle is only set there.
 */
using UnityEngine;

[AddComponentMenu("Raymarching/Renderer")]
public class RaymarchingRenderer : MonoBehaviour
{
    [Header("Compute Shader")]
    public ComputeShader raymarchShader;
    
    [Header("Output Textures - Assign these in Inspector")]
    public RenderTexture depthNormalTexture;
    public RenderTexture colorDataTexture;
    
    [Header("Raymarching Settings")]
    [Range(0.00001f, 0.1f)]
    public float surfaceThresholdMin = 0.0001f;
    [Range(0.00001f, 1f)]
    public float surfaceThresholdMax = 0.1f;

    [Range(10, 1024)]
    public int maxSteps = 64;

    [Range(10f, 1000f)]
    public float maxDistance = 100f;

    [Range(0.01f, 100f)]
    public float Scale = 1f;

    public Vector4 Seed = new Vector4(1f, 1f, 1f, 1f);
    public Vector3 PosOffset = new Vector3(0f, 0f, 0f);

    [Header("Ray Start Jitter")]
    [Range(0f, 1f)]
    public float rayStartJitterStrength = 0f;
    [Min(0f)]
    public float rayStartJitterDistance = 0.05f;
    [Min(1f)]
    public float rayStartJitterTile = 1f;
    [Tooltip("Optional override. If left empty, the renderer tries HDRP's global scrambling texture and then a bundled blue-noise texture.")]
    public Texture2D blueNoiseTexture;

    /// <summary>
    /// Chosen once in Start: the main camera, or else any camera found in the scene. Update stops
    /// dispatching if that camera is later gone.
    /// </summary>
    private Camera targetCamera;
    private int kernelHandle;
    private Texture2D fallbackBlueNoiseTexture;
    /// <summary>
    /// The property ID is computed once, so the global texture lookup does not hash the name string
    /// on every call.
    /// </summary>
    private static readonly int ScramblingTextureId = Shader.PropertyToID("_ScramblingTexture");
    
    void Start()
    {
        targetCamera = Camera.main;
        if (targetCamera == null)
        {
                targetCamera = Object.FindObjectOfType<Camera>();
        }
        
        kernelHandle = raymarchShader.FindKernel("RayMarch");
        
        ValidateTextures();
    }
    
    /// <summary>
    /// Only logs problems. Update does its own null checks every frame, so this never stops the
    /// dispatch.
    /// </summary>
    void ValidateTextures()
    {
        if (depthNormalTexture == null || colorDataTexture == null)
        {
            Debug.LogError("Please assign RenderTextures in the inspector!");
            return;
        }
        
        // Check if textures are set up for random write
        if (!depthNormalTexture.enableRandomWrite)
        {
            Debug.LogWarning("DepthNormalTexture should have 'Enable Random Write' checked");
        }
        
        if (!colorDataTexture.enableRandomWrite)
        {
            Debug.LogWarning("ColorDataTexture should have 'Enable Random Write' checked");
        }
    }
    
    void Update()
    {
        if (raymarchShader == null || targetCamera == null || 
            depthNormalTexture == null || colorDataTexture == null)
            return;
        
        // 1. Compute matrices
        Matrix4x4 viewMatrix = targetCamera.worldToCameraMatrix;
        Matrix4x4 projMatrix = targetCamera.projectionMatrix;
        // Projection times view, so a world point is first taken into camera space and then
        // projected.
        Matrix4x4 viewProj = projMatrix * viewMatrix;
        
        // 2. Set matrices
        raymarchShader.SetMatrix("_CameraToWorld", targetCamera.cameraToWorldMatrix);
        raymarchShader.SetMatrix("_CameraInverseProjection", projMatrix.inverse);
        raymarchShader.SetMatrix("UNITY_MATRIX_VP", viewProj);
        raymarchShader.SetVector("_CameraPosition", targetCamera.transform.position);
        
        // 3. Set parameters
        raymarchShader.SetFloat("_MaxDistance", maxDistance);
        raymarchShader.SetInt("_MaxSteps", maxSteps);
        raymarchShader.SetFloat("_SurfaceThresholdMin", surfaceThresholdMin);
        raymarchShader.SetFloat("_SurfaceThresholdMax", surfaceThresholdMax);
        
        // 4. Set textures
        raymarchShader.SetTexture(kernelHandle, "_DepthNormalTexture", depthNormalTexture);
        raymarchShader.SetTexture(kernelHandle, "_ColorDataTexture", colorDataTexture);
        
        // 5. Set screen size
        raymarchShader.SetInts("_ScreenSize", new int[] { depthNormalTexture.width, depthNormalTexture.height });
        
        // 6. Set time
        raymarchShader.SetFloat("_Time", Time.time);

        // 7. Set scale
        raymarchShader.SetFloat("_Scale", Scale);

        // 8. Set seed
        raymarchShader.SetVector("_Seed", Seed);

        // 9. Set positional offset
        raymarchShader.SetVector("_PosOffset", PosOffset);

        raymarchShader.SetFloat("_RayStartJitterStrength", rayStartJitterStrength);
        raymarchShader.SetFloat("_RayStartJitterDistance", rayStartJitterDistance);
        raymarchShader.SetFloat("_RayStartJitterTile", rayStartJitterTile);

        Texture2D resolvedBlueNoiseTexture = GetResolvedBlueNoiseTexture();
        if (resolvedBlueNoiseTexture != null)
        {
            raymarchShader.SetTexture(kernelHandle, "_BlueNoiseTexture", resolvedBlueNoiseTexture);
            raymarchShader.SetInts("_BlueNoiseTextureSize", new int[] { resolvedBlueNoiseTexture.width, resolvedBlueNoiseTexture.height });
        }
        else
        {
            // When no noise texture is found, the kernel receives a size of 0 by 0 instead of a
            // texture size.
            raymarchShader.SetInts("_BlueNoiseTextureSize", new int[2]);
        }
        
        // 10. Dispatch compute shader
        int threadsX = Mathf.CeilToInt(depthNormalTexture.width / 8.0f);
        int threadsY = Mathf.CeilToInt(depthNormalTexture.height / 8.0f);
        raymarchShader.Dispatch(kernelHandle, threadsX, threadsY, 1);
    }
    
    // Public methods to access textures from other scripts
    public RenderTexture GetDepthNormalTexture() { return depthNormalTexture; }
    public RenderTexture GetColorDataTexture() { return colorDataTexture; }
    /// <summary>
    /// Resolution order is the Inspector override, then the global _ScramblingTexture, then a
    /// texture loaded from Resources. The `as` cast yields null if the global is not a Texture2D,
    /// so the lookup falls through to the next option. The loaded fallback is cached in a field. If
    /// the load returns null, it is tried again on the next call.
    /// </summary>
    public Texture2D GetResolvedBlueNoiseTexture()
    {
        if (blueNoiseTexture != null)
            return blueNoiseTexture;

        Texture2D globalScramblingTexture = Shader.GetGlobalTexture(ScramblingTextureId) as Texture2D;
        if (globalScramblingTexture != null)
            return globalScramblingTexture;

        if (fallbackBlueNoiseTexture == null)
            fallbackBlueNoiseTexture = Resources.Load<Texture2D>("Raymarching/BlueNoise64");

        return fallbackBlueNoiseTexture;
    }
}
