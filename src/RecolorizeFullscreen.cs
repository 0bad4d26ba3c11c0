/*
 * Recolors the frame through a gradient as an HDRP custom post process that runs before the
 * built-in post processing. The gradient is baked into a texture, which is rebuilt only when its
 * hash or resolution changes. Render binds that texture, the intensity and the source image to the
 * material, then draws fullscreen into the destination. Setup must create the material first,
 * since both IsActive and Render bail out without it. Cleanup destroys the material and the baked
 * texture.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

public sealed class RecolorizeFullscreen : CustomPostProcessVolumeComponent, IPostProcessComponent
{
    [Tooltip("Enable the effect")]
    public BoolParameter Enabled = new BoolParameter(false);

    [Tooltip("Color gradient to sample from based on depth")]
    public GradientParameter Gradient = new GradientParameter(CreateDefaultGradient());

    [Tooltip("Intensity of the effect")]
    public ClampedFloatParameter Intensity = new ClampedFloatParameter(1f, 0f, 1f);

    [Tooltip("Gradient texture resolution")]
    public ClampedIntParameter gradientResolution = new ClampedIntParameter(256, 64, 1024);

    private Material _material;
    private Texture2D _gradientTexture;
    
    // Cache to avoid regenerating texture every frame
    private int _lastGradientHash;
    private int _lastResolution;
    private const string KShaderName = "Hidden/Shader/RecolorizeFullscreen";

    /// <summary>
    /// A disabled toggle, zero intensity, or a failed shader lookup in Setup each skip the effect.
    /// </summary>
    public bool IsActive() =>
        _material != null
        && Enabled.value
        && Intensity.value > 0;

    // Do not forget to add this post process in the Custom Post Process Orders list (Project Settings > Graphics > HDRP Settings).
    public override CustomPostProcessInjectionPoint injectionPoint =>
        CustomPostProcessInjectionPoint.BeforePostProcess;

    public override void Render(CommandBuffer cmd, HDCamera camera, RTHandle source, RTHandle destination)
    {
        if (_material == null)
        {
            Debug.LogError("RecolorizeFullscreen: Material is null");
            return;
        }

        // Update gradient texture if needed
        UpdateGradientTexture();
        
        if (_gradientTexture == null)
        {
            Debug.LogError("DepthColorGradient: Gradient texture is null");
            return;
        }

        _material.SetTexture("_GradientTexture", _gradientTexture);
        _material.SetFloat("_Intensity", Intensity.value);


        _material.SetTexture("_InputTexture", source);
        HDUtils.DrawFullScreen(cmd, _material, destination);
    }

    public override void Setup()
    {
        if (Shader.Find(KShaderName) != null)
        {
            _material = new Material(Shader.Find(KShaderName));
            Debug.Log("DepthColorGradient: Material created successfully");
        }
        else
            Debug.LogError(
                $"Unable to find shader '{KShaderName}'. Post Process Volume DepthColorGradient is unable to load.");
        
        // Initialize cache
        _lastGradientHash = -1;
        // These -1 sentinels force a rebuild on the first update. Even if a real hash happened to
        // be -1, the null-texture check still triggers the first bake.
        _lastResolution = -1;
    }

    /// <summary>
    /// Runs from black, fully transparent at 0 to white, fully opaque at 1. Color.clear supplies
    /// black for the color key, while the separate alpha keys carry the 0 to 1 ramp.
    /// </summary>
    private static Gradient CreateDefaultGradient()
    {
        var gradient = new Gradient();
        var colorKeys = new GradientColorKey[2];
        colorKeys[0].color = Color.clear;
        colorKeys[0].time = 0.0f;
        colorKeys[1].color = new Color(1, 1, 1, 1);
        colorKeys[1].time = 1.0f;

        var alphaKeys = new GradientAlphaKey[2];
        alphaKeys[0].alpha = 0.0f;
        alphaKeys[0].time = 0.0f;
        alphaKeys[1].alpha = 1.0f;
        alphaKeys[1].time = 1.0f;

        gradient.SetKeys(colorKeys, alphaKeys);

        return gradient;
    }

    private void UpdateGradientTexture()
    {
        if (Gradient.value == null)
        {
            Debug.LogError("DepthColorGradient: Gradient is null");
            return;
        }
        
        // Only regenerate if gradient or resolution changed
        int currentGradientHash = Gradient.value.GetGradientHash();
        int currentResolution = gradientResolution.value;
        
        // Comparing against the cached hash and resolution means that a gradient edit in the
        // volume, or a resolution change within 64 to 1024, rebuilds the texture on the next
        // render.
        if (_gradientTexture == null || 
            currentGradientHash != _lastGradientHash || 
            currentResolution != _lastResolution)
        {
            // Destroy old texture
            if (_gradientTexture != null)
            {
                // The old texture is freed before it is replaced, so repeated edits do not pile up
                // textures.
                DestroyImmediate(_gradientTexture);
            }
            _gradientTexture = GradientTextureGenerator.CreateGradientTexture(gradientResolution.value, Gradient.value);
            
            _lastGradientHash = currentGradientHash;
            _lastResolution = currentResolution;
            Debug.Log($"DepthColorGradient: Updated gradient texture {currentResolution}x1 (hash: {currentGradientHash})");
        }
    }

    public override void Cleanup()
    {
        if (_material != null)
        {
            DestroyImmediate(_material);
            _material = null;
        }
        
        if (_gradientTexture != null)
        {
            DestroyImmediate(_gradientTexture);
            _gradientTexture = null;
        }
    }
}
