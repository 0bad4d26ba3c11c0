using UnityEngine;
using UnityEngine.VFX;

/// <summary>
/// Generates and visualizes strange attractors using GPU compute shader
/// Attach to an empty GameObject with VisualEffect component
/// </summary>
public class AttractorGenerator : MonoBehaviour
{
    [Header("References")]
    public ComputeShader attractorCompute;
    public VisualEffect visualEffect;
    
    [Header("Attractor Parameters")]
    public float sigma = 10.0f;
    public float rho = 28.0f;
    public float beta = 8.0f / 3.0f;
    /// <summary>
    /// Integration step of the simulation; OnValidate keeps it at or above 0.001.
    /// </summary>
    public float deltaTime = 0.01f;
    public Vector3 seedPosition = new Vector3(1, 1, 1);
    
    [Header("Generation Settings")]
    public int steps = 10000;
    /// <summary>
    /// The Range attribute keeps the inspector above zero, so the zero-interval branch in Update
    /// only runs if set from code.
    /// </summary>
    [Range(0.1f, 5f)]
    public float updateInterval = 1.0f; // Seconds between updates in play mode
    
    /// <summary>
    /// Sized to steps in Start; GenerateAttractor recreates it when steps has changed since, so it
    /// holds the count the shader and the effect are told.
    /// </summary>
    private GraphicsBuffer attractorBuffer;
    private bool isDataReady = false;
    private float lastUpdateTime;
    
    void Start()
    {
        if (attractorCompute == null || visualEffect == null)
        {
            Debug.LogError("Missing references! Please assign ComputeShader and VisualEffect.");
            // Disabling the component stops Update, so no buffer is ever created and
            // GenerateAttractor returns early on its null check.
            enabled = false;
            return;
        }
        
        // Create GraphicsBuffer for attractor points
        // Each point is a float3 (3 floats * 4 bytes = 12 bytes)
        attractorBuffer = new GraphicsBuffer(
            GraphicsBuffer.Target.Structured, 
            steps, 
            sizeof(float) * 3
        );
        
        // Stop visual effect until data is ready
        visualEffect.Stop();
        
        // Initial generation
        GenerateAttractor();
    }
    
    void Update()
    {
        // Auto-update in play mode if interval > 0
        if (updateInterval > 0 && Time.time - lastUpdateTime >= updateInterval)
        {
            // Returning here stops the zero-interval branch below from running a second generation
            // in the same frame.
            GenerateAttractor();
            return;
        }

        // Regenerate every frame if interval is zero
        if (updateInterval == 0f)
        {
            GenerateAttractor();
        }
    }
    
    /// <summary>
    /// Generates the attractor sequence using compute shader
    /// </summary>
    [ContextMenu("Generate Attractor")]
    public void GenerateAttractor()
    {
        if (attractorCompute == null || attractorBuffer == null) return;
        
        // Set compute shader parameters
        attractorCompute.SetFloat("_Sigma", sigma);
        attractorCompute.SetFloat("_Rho", rho);
        attractorCompute.SetFloat("_Beta", beta);
        attractorCompute.SetFloat("_DeltaTime", deltaTime);
        attractorCompute.SetVector("_SeedPosition", seedPosition);
        attractorCompute.SetInt("_Steps", steps);
        
        // Set buffer
        if (attractorBuffer.count != steps)
        {
            attractorBuffer.Release();
            attractorBuffer = new GraphicsBuffer(GraphicsBuffer.Target.Structured, steps, sizeof(float) * 3);
        }
        attractorCompute.SetBuffer(0, "_AttractorBuffer", attractorBuffer);
        
        // Execute compute shader
        attractorCompute.Dispatch(0, 1, 1, 1);
        
        // Update visual effect
        UpdateVisualEffect();
        
        // Drives the interval check in Update, so a manual or OnValidate regeneration also
        // postpones the next timed one.
        lastUpdateTime = Time.time;
    }
    
    /// <summary>
    /// Updates the Visual Effect Graph with attractor data
    /// </summary>
    private void UpdateVisualEffect()
    {
        // Set the graphics buffer in the Visual Effect Graph
        visualEffect.SetGraphicsBuffer("AttractorBuffer", attractorBuffer);
        visualEffect.SetInt("AttractorSteps", steps);

        // The first call marks data as ready, which is what lets OnValidate start regenerating.
        if (!isDataReady)
        {
            visualEffect.Play();
            isDataReady = true;
        }
        
        
        // Restarting the effect respawns particles from the new buffer contents on every
        // generation, including the first.
        visualEffect.Stop();
        visualEffect.Play();
    }
    
    private void OnDestroy()
    {
        // Clean up graphics buffer
        attractorBuffer?.Dispose();
    }
    
    // Validate parameters in editor
    private void OnValidate()
    {
        // Ensure steps is reasonable
        steps = Mathf.Max(100, steps);
        // Example: setting steps to 10 in the inspector becomes 100.
        deltaTime = Mathf.Max(0.001f, deltaTime);
        
        // Regenerate if parameters changed in play mode
        if (Application.isPlaying && isDataReady)
        {
            GenerateAttractor();
        }
    }
}
