/*
 * Voxelizes a raymarched signed-distance field on the GPU into a sparse list of occupied cells,
 * then turns that list into debug cubes or box colliders. ExtractSparseVoxels binds the bounds and
 * grid to the VoxelizeSparse kernel, dispatches it over the grid and reads the append buffer back
 * into LastExtractedVoxels, which the cube and collider builds then read. Collider building takes
 * one of three paths: one box per voxel, one box per chunk around that chunk's voxels, or greedy
 * merging of filled cells inside each chunk under a shared collider budget. The GPU buffers
 * persist across extractions and are released in OnDisable. Spawned objects are tracked in lists
 * so the clear methods can destroy them in play mode or in the editor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class RaymarchSparseVoxelExtractor : MonoBehaviour
{
    public enum ExtractionPreset
    {
        Small,
        Medium,
        Large
    }

    /// <summary>
    /// More detail lets each chunk keep more merged boxes before the limit handling takes over.
    /// </summary>
    public enum ColliderDetailMode
    {
        Preserve,
        Balanced,
        Aggressive
    }

    /// <summary>
    /// Chooses what the greedy build does when a chunk needs more boxes than it is allowed.
    /// </summary>
    public enum ColliderLimitFallbackMode
    {
        StopWithWarning,
        FallbackToChunkBounds
    }

    /// <summary>
    /// Settings a preset writes over the component's fields; bounds center, build toggles, fallback
    /// mode and merge order are not part of it.
    /// </summary>
    public struct ExtractionPresetConfig
    {
        public Vector3 BoundsSize;
        public Vector3Int GridSize;
        public Vector3Int ChunkGridSize;
        public float SurfaceEpsilon;
        public int MaxVoxelCount;
        public int MaxDebugCubeCount;
        public int MaxTotalColliders;
        public ColliderDetailMode ColliderDetailMode;
    }

    /// <summary>
    /// Must match a kernel in the compute shader; TryResolveShaderAndKernel refuses to run without
    /// it.
    /// </summary>
    private const string VoxelKernelName = "VoxelizeSparse";
    /// <summary>
    /// The dispatch math assumes the kernel's thread groups are this many threads wide on every
    /// axis.
    /// </summary>
    private const int VoxelThreadGroupSize = 4;
    /// <summary>
    /// Length of the stats buffer: slot 0 is read back as the attempted count and slot 1 as the
    /// overflow count.
    /// </summary>
    private const int VoxelStatsCount = 2;

    [Header("Voxel Region")]
    [Tooltip("World-space center of extraction bounds.")]
    [SerializeField] private Vector3 _boundsCenter = Vector3.zero;
    [Tooltip("World-space size of extraction bounds.")]
    [SerializeField] private Vector3 _boundsSize = new Vector3(24f, 24f, 24f);
    [Tooltip("Voxel resolution inside extraction bounds.")]
    [SerializeField] private Vector3Int _gridSize = new Vector3Int(32, 32, 32);
    [Tooltip("SDF threshold used to classify a voxel as occupied (distance <= epsilon).")]
    [SerializeField] private float _surfaceEpsilon = 0.01f;
    /// <summary>
    /// Also the capacity of the append buffer, so changing it reallocates that buffer on the next
    /// extraction.
    /// </summary>
    [Tooltip("Maximum sparse voxels to keep from GPU extraction.")]
    [SerializeField] private int _maxVoxelCount = 250000;
    [Header("Debug Build")]
    [Tooltip("Automatically spawn debug cubes after extraction.")]
    [SerializeField] private bool _buildDebugCubesAfterExtract = true;
    [Tooltip("Remove existing debug cubes before spawning new ones.")]
    [SerializeField] private bool _clearPreviousDebugCubes = true;
    [Tooltip("Cap debug cube spawn count to avoid editor slowdowns.")]
    [SerializeField] private int _maxDebugCubeCount = 2000;
    [Tooltip("Keep collider component on debug cubes (usually off for visualization-only).")]
    [SerializeField] private bool _debugCubesAddColliders = false;
    [Tooltip("Optional parent for generated debug cubes.")]
    [SerializeField] private Transform _debugParent;

    [Header("Collider Build")]
    [Tooltip("Automatically build colliders after extraction.")]
    [SerializeField] private bool _buildCollidersAfterExtract = false;
    [Tooltip("Collider build strategy. ChunkedGreedyBoxes preserves holes better than ChunkedBoxes.")]
    [SerializeField] private ColliderBuildMode _colliderBuildMode = ColliderBuildMode.ChunkedBoxes;
    [Tooltip("Create colliders as triggers.")]
    [SerializeField] private bool _collidersAreTrigger = false;
    [Tooltip("Remove previously generated colliders before building new ones.")]
    [SerializeField] private bool _clearPreviousGeneratedColliders = true;
    /// <summary>
    /// OnValidate keeps each axis between 1 and the grid size on that axis; the greedy merge sizes
    /// its per-chunk occupancy array from this value.
    /// </summary>
    [Tooltip("Voxel cells per chunk. Smaller values preserve locality; larger values allow broader merges.")]
    [InspectorName("Voxel Cells Per Chunk")]
    [SerializeField] private Vector3Int _chunkGridSize = new Vector3Int(8, 8, 8);
    /// <summary>
    /// Only the BoxesOnly path reads this cap; the chunked and greedy paths use the total budget
    /// below.
    /// </summary>
    [Tooltip("Cap for per-voxel collider mode (BoxesOnly).")]
    [SerializeField] private int _maxBoxesOnlyColliderCount = 4000;
    /// <summary>
    /// ChunkedBoxes reads this as a cap on chunk boxes, and ChunkedGreedyBoxes as a budget shared
    /// across all chunks; OnValidate keeps it at least 1 and may raise it from the old settings.
    /// </summary>
    [Tooltip("Global collider budget for generated colliders.")]
    [SerializeField] private int _maxTotalColliders = 4000;
    [Tooltip("Detail-vs-budget strategy for greedy collider generation.")]
    [SerializeField] private ColliderDetailMode _colliderDetailMode = ColliderDetailMode.Balanced;
    /// <summary>
    /// Only the greedy build reads this: a chunk whose merged boxes exceed its share either becomes
    /// one bounding box or ends the build.
    /// </summary>
    [Tooltip("Behavior when collider budget is exceeded.")]
    [SerializeField] private ColliderLimitFallbackMode _colliderLimitFallbackMode = ColliderLimitFallbackMode.FallbackToChunkBounds;
    /// <summary>
    /// Sets both the scan order of start cells and the order in which a box tries to grow along
    /// each axis.
    /// </summary>
    [Tooltip("Axis priority used by greedy box expansion.")]
    [SerializeField] private MergeAxisOrder _mergeAxisOrder = MergeAxisOrder.XThenYThenZ;
    [Tooltip("Optional parent for generated collider objects.")]
    [SerializeField] private Transform _colliderParent;
    // Only settings saved under the old names hold values here; a new component has none, so the
    // migration in OnValidate leaves its budget as it is.
    [HideInInspector]
    [FormerlySerializedAs("_maxColliderChunkCount")]
    [SerializeField] private int _legacyMaxColliderChunkCount = 0;
    [HideInInspector]
    [FormerlySerializedAs("_maxCollidersPerChunk")]
    [SerializeField] private int _legacyMaxCollidersPerChunk = 0;
    /// <summary>
    /// Set once OnValidate has folded the old per-chunk limits into the total budget, so that
    /// migration runs once per component.
    /// </summary>
    [SerializeField, HideInInspector] private bool _legacyColliderLimitMigrated = false;

    [Header("Last Extract Stats")]
    [SerializeField] private int _lastVoxelCount;
    /// <summary>
    /// Slots 0 and 1 of the stats buffer after the last dispatch.
    /// </summary>
    [SerializeField] private int _lastAttemptedCount;
    [SerializeField] private int _lastOverflowCount;
    [SerializeField] private int _lastGeneratedColliderCount;
    /// <summary>
    /// BoxesOnly sets this to zero, ChunkedBoxes to its box count, and the greedy build counts
    /// chunks that produced boxes or a fallback box.
    /// </summary>
    [SerializeField] private int _lastGeneratedColliderChunkCount;
    /// <summary>
    /// Chunks the greedy build replaced with a single bounding box; only that build resets or
    /// increments it.
    /// </summary>
    [SerializeField] private int _lastLimitFallbackChunkCount;

    [Header("References")]
    [Tooltip("Optional source renderer. If assigned, voxel extraction uses its runtime raymarch parameters.")]
    [SerializeField] private RaymarchingRenderer _raymarchRenderer;
    [Tooltip("Optional direct compute shader reference. If set, overrides shader from RaymarchingRenderer.")]
    [SerializeField] private ComputeShader _raymarchComputeShader;

    /// <summary>
    /// Result of the last readback in GPU append order; cleared at the start of each readback and
    /// read by the debug cube and collider builds.
    /// </summary>
    private readonly List<SparseVoxel> _lastExtractedVoxels = new List<SparseVoxel>();
    /// <summary>
    /// Objects this component spawned, kept so the clear methods can destroy them; entries read as
    /// null once destroyed elsewhere.
    /// </summary>
    private readonly List<GameObject> _debugCubes = new List<GameObject>();
    /// <summary>
    /// Every collider object from every build mode goes here, chunk fallback boxes included.
    /// </summary>
    private readonly List<GameObject> _generatedColliderObjects = new List<GameObject>();

    /// <summary>
    /// Append buffer the kernel writes occupied cells into; its hidden counter is the number of
    /// cells written.
    /// </summary>
    private ComputeBuffer _sparseVoxelBuffer;
    /// <summary>
    /// One-uint buffer that only receives CopyCount, so the append counter can be read on the CPU.
    /// </summary>
    private ComputeBuffer _voxelCountBuffer;
    /// <summary>
    /// Two uints the kernel updates, zeroed before each dispatch.
    /// </summary>
    private ComputeBuffer _voxelStatsBuffer;

    /// <summary>
    /// A view of the live list, so its contents change with the next extraction.
    /// </summary>
    public IReadOnlyList<SparseVoxel> LastExtractedVoxels => _lastExtractedVoxels;

    [ContextMenu("Extract Sparse Voxels")]
    public void ExtractSparseVoxels()
    {
        // Returns after an error log when no shader or kernel is found; nothing is cleared, so
        // earlier voxels and objects stay.
        if (!TryResolveShaderAndKernel(out var shader, out var kernel))
        {
            return;
        }

        // The build steps clamp the grid the same way for cell size, so dispatch and collider
        // sizes agree.
        var safeGridSize = ClampGridSize(_gridSize);
        var safeMaxVoxelCount = Mathf.Max(1, _maxVoxelCount);
        // Buffers must exist before they are reset and bound; they are reallocated only when the
        // capacity changes.
        EnsureBuffers(safeMaxVoxelCount);

        // Zeroes the append counter and stats so the readback reflects only this dispatch.
        ResetGpuBuffers();

        // Bounds are centered on _boundsCenter; a size of 24 around the origin gives min -12 and
        // max 12 on each axis.
        var boundsMin = _boundsCenter - (_boundsSize * 0.5f);
        var boundsMax = _boundsCenter + (_boundsSize * 0.5f);

        // Renderer parameters go first; with no renderer assigned this sets nothing.
        ConfigureCommonRaymarchParams(shader, kernel);
        shader.SetVector("_VoxelBoundsMin", boundsMin);
        shader.SetVector("_VoxelBoundsMax", boundsMax);
        shader.SetInts("_VoxelGridSize", safeGridSize.x, safeGridSize.y, safeGridSize.z);
        shader.SetFloat("_VoxelSurfaceEpsilon", Mathf.Max(0f, _surfaceEpsilon));
        // The kernel gets the same cap as the buffer capacity.
        shader.SetInt("_VoxelMaxCount", safeMaxVoxelCount);

        shader.SetBuffer(kernel, "_SparseVoxelBuffer", _sparseVoxelBuffer);
        shader.SetBuffer(kernel, "_VoxelStats", _voxelStatsBuffer);

        // Rounds up so a partial group covers leftover cells: a 32-cell axis with 4-wide groups
        // gives 8 groups, and a 30-cell axis also gives 8.
        var groupsX = CeilDiv(safeGridSize.x, VoxelThreadGroupSize);
        var groupsY = CeilDiv(safeGridSize.y, VoxelThreadGroupSize);
        var groupsZ = CeilDiv(safeGridSize.z, VoxelThreadGroupSize);
        shader.Dispatch(kernel, groupsX, groupsY, groupsZ);

        // GetData in the readback waits for the GPU, so this call blocks until the kernel has
        // finished.
        ReadbackSparseVoxels(safeMaxVoxelCount);
        // Cubes are built before colliders; both read the list just filled.
        if (_buildDebugCubesAfterExtract)
        {
            BuildDebugCubes();
        }

        if (_buildCollidersAfterExtract)
        {
            BuildCollidersFromLastExtraction();
        }
    }

    [ContextMenu("Clear Debug Cubes")]
    public void ClearDebugCubes()
    {
        for (var i = 0; i < _debugCubes.Count; i++)
        {
            // Objects destroyed by other means compare equal to null and are skipped.
            if (_debugCubes[i] == null)
            {
                continue;
            }

            // Destroy is deferred and meant for play mode; outside play mode DestroyImmediate
            // removes the object at once.
            if (Application.isPlaying)
            {
                Destroy(_debugCubes[i]);
            }
            else
            {
                DestroyImmediate(_debugCubes[i]);
            }
        }

        // The list is emptied even when objects were only queued for destruction.
        _debugCubes.Clear();
    }

    [ContextMenu("Build Colliders From Last Extraction")]
    public void BuildCollidersFromLastExtraction()
    {
        // Clearing runs before the early return, so mode None or an empty extraction still removes
        // earlier colliders when clearing is on.
        if (_clearPreviousGeneratedColliders)
        {
            ClearGeneratedColliders();
        }

        // These two counters are zeroed even when nothing is built, so they never describe an
        // older build.
        _lastGeneratedColliderCount = 0;
        _lastGeneratedColliderChunkCount = 0;

        if (_colliderBuildMode == ColliderBuildMode.None || _lastExtractedVoxels.Count == 0)
        {
            return;
        }

        // Cell size comes from the current bounds and grid, so editing either after extraction
        // changes box sizes without moving the voxel positions.
        var safeGridSize = ClampGridSize(_gridSize);
        var cellSize = ComputeCellSize(_boundsSize, safeGridSize);

        if (_colliderBuildMode == ColliderBuildMode.BoxesOnly)
        {
            BuildBoxesOnlyColliders(cellSize);
            return;
        }

        if (_colliderBuildMode == ColliderBuildMode.ChunkedGreedyBoxes)
        {
            BuildChunkedGreedyBoxColliders(cellSize);
            return;
        }

        // ChunkedBoxes is the remaining mode and also receives any other value.
        BuildChunkedColliders(cellSize);
    }

    [ContextMenu("Extract + Build Colliders")]
    public void ExtractAndBuildColliders()
    {
        // Forces the collider build for this one extraction, then restores the inspector setting.
        var previous = _buildCollidersAfterExtract;
        _buildCollidersAfterExtract = true;
        ExtractSparseVoxels();
        _buildCollidersAfterExtract = previous;
    }

    [ContextMenu("Clear Generated Colliders")]
    public void ClearGeneratedColliders()
    {
        for (var i = 0; i < _generatedColliderObjects.Count; i++)
        {
            if (_generatedColliderObjects[i] == null)
            {
                continue;
            }

            if (Application.isPlaying)
            {
                Destroy(_generatedColliderObjects[i]);
            }
            else
            {
                DestroyImmediate(_generatedColliderObjects[i]);
            }
        }

        _generatedColliderObjects.Clear();
    }

    [ContextMenu("Apply Preset/Small")]
    public void ApplySmallPreset()
    {
        ApplyPreset(ExtractionPreset.Small);
    }

    [ContextMenu("Apply Preset/Medium")]
    public void ApplyMediumPreset()
    {
        ApplyPreset(ExtractionPreset.Medium);
    }

    [ContextMenu("Apply Preset/Large")]
    public void ApplyLargePreset()
    {
        ApplyPreset(ExtractionPreset.Large);
    }

    private void OnDisable()
    {
        ReleaseBuffers();
    }

    private void OnValidate()
    {
        // Runs when inspector values change or the component loads in the editor, keeping every
        // size and count at a usable minimum.
        _gridSize = ClampGridSize(_gridSize);
        _chunkGridSize = ClampGridSize(_chunkGridSize);
        _maxVoxelCount = Mathf.Max(1, _maxVoxelCount);
        _maxDebugCubeCount = Mathf.Max(0, _maxDebugCubeCount);
        _maxBoxesOnlyColliderCount = Mathf.Max(1, _maxBoxesOnlyColliderCount);
        _maxTotalColliders = Mathf.Max(1, _maxTotalColliders);
        _surfaceEpsilon = Mathf.Max(0f, _surfaceEpsilon);
        // The grid is clamped first, so the chunk is bounded by a valid grid; grid 32 with chunk
        // 40 makes the chunk 32.
        _chunkGridSize = new Vector3Int(
            Mathf.Min(_chunkGridSize.x, _gridSize.x),
            Mathf.Min(_chunkGridSize.y, _gridSize.y),
            Mathf.Min(_chunkGridSize.z, _gridSize.z));

        // Example: old values of 100 chunks and 8 per chunk give 800, which leaves a budget of
        // 4000 unchanged; 500 and 64 give 32000, capped at 20000, which raises the budget.
        if (!_legacyColliderLimitMigrated)
        {
            var migrated = Mathf.Max(1, _legacyMaxColliderChunkCount) * Mathf.Max(1, _legacyMaxCollidersPerChunk);
            _maxTotalColliders = Mathf.Max(_maxTotalColliders, Mathf.Min(migrated, 20000));
            _legacyColliderLimitMigrated = true;
        }
    }

    private bool TryResolveShaderAndKernel(out ComputeShader shader, out int kernel)
    {
        // A directly assigned shader takes precedence over the renderer's shader.
        shader = _raymarchComputeShader != null
            ? _raymarchComputeShader
            : (_raymarchRenderer != null ? _raymarchRenderer.raymarchShader : null);

        kernel = -1;
        if (shader == null)
        {
            Debug.LogError("RaymarchSparseVoxelExtractor requires a compute shader reference.");
            return false;
        }

        // Checked first so a missing kernel is reported with a readable message before FindKernel
        // is reached.
        if (!shader.HasKernel(VoxelKernelName))
        {
            Debug.LogError($"Compute shader '{shader.name}' does not contain kernel '{VoxelKernelName}'.");
            return false;
        }

        kernel = shader.FindKernel(VoxelKernelName);
        return true;
    }

    private void ConfigureCommonRaymarchParams(ComputeShader shader, int kernel)
    {
        // Without a renderer none of these uniforms are set here, and the kernel uses whatever
        // values the shader already holds.
        if (_raymarchRenderer == null)
        {
            return;
        }

        // The renderer's settings are read at the moment of extraction, so later changes there
        // need a new extraction.
        shader.SetFloat("_MaxDistance", _raymarchRenderer.maxDistance);
        shader.SetInt("_MaxSteps", _raymarchRenderer.maxSteps);
        shader.SetFloat("_SurfaceThresholdMin", _raymarchRenderer.surfaceThresholdMin);
        shader.SetFloat("_SurfaceThresholdMax", _raymarchRenderer.surfaceThresholdMax);
        shader.SetFloat("_Scale", _raymarchRenderer.Scale);
        shader.SetVector("_Seed", _raymarchRenderer.Seed);
        shader.SetVector("_PosOffset", _raymarchRenderer.PosOffset);
        shader.SetFloat("_RayStartJitterStrength", _raymarchRenderer.rayStartJitterStrength);
        shader.SetFloat("_RayStartJitterDistance", _raymarchRenderer.rayStartJitterDistance);
        shader.SetFloat("_RayStartJitterTile", _raymarchRenderer.rayStartJitterTile);
        shader.SetFloat("_Time", Time.time);

        var blueNoiseTexture = _raymarchRenderer.GetResolvedBlueNoiseTexture();
        // With no texture only a zero-by-zero size is sent, and no texture is bound here.
        if (blueNoiseTexture != null)
        {
            shader.SetTexture(kernel, "_BlueNoiseTexture", blueNoiseTexture);
            shader.SetInts("_BlueNoiseTextureSize", blueNoiseTexture.width, blueNoiseTexture.height);
        }
        else
        {
            shader.SetInts("_BlueNoiseTextureSize", 0, 0);
        }
    }

    private void EnsureBuffers(int safeMaxVoxelCount)
    {
        // The stride is the marshalled size of GpuSparseVoxel, eight 4-byte fields or 32 bytes,
        // and must match the element the kernel appends.
        if (_sparseVoxelBuffer == null || _sparseVoxelBuffer.count != safeMaxVoxelCount)
        {
            _sparseVoxelBuffer?.Release();
            _sparseVoxelBuffer = new ComputeBuffer(safeMaxVoxelCount, System.Runtime.InteropServices.Marshal.SizeOf<GpuSparseVoxel>(), ComputeBufferType.Append);
        }

        // These two never change size, so they are created once and kept until ReleaseBuffers.
        if (_voxelCountBuffer == null)
        {
            _voxelCountBuffer = new ComputeBuffer(1, sizeof(uint), ComputeBufferType.Raw);
        }

        if (_voxelStatsBuffer == null)
        {
            _voxelStatsBuffer = new ComputeBuffer(VoxelStatsCount, sizeof(uint), ComputeBufferType.Structured);
        }
    }

    private void ResetGpuBuffers()
    {
        // An append buffer keeps its counter between dispatches, so it is set back to zero; old
        // element contents remain, but only the counted prefix is read.
        _sparseVoxelBuffer.SetCounterValue(0);

        // A new array is all zeros, which zeroes both stats slots.
        var statsReset = new uint[VoxelStatsCount];
        _voxelStatsBuffer.SetData(statsReset);
    }

    private void ReadbackSparseVoxels(int safeMaxVoxelCount)
    {
        // The append counter is not among the buffer's elements, so it is copied into the count
        // buffer to be read back.
        ComputeBuffer.CopyCount(_sparseVoxelBuffer, _voxelCountBuffer, 0);
        var countCopy = new uint[1];
        _voxelCountBuffer.GetData(countCopy);
        // Clamped to capacity so the GetData below never reads past the buffer; a counter of
        // 260000 with capacity 250000 gives 250000, and a uint above int.MaxValue turns negative
        // in the cast and gives 0.
        _lastVoxelCount = Mathf.Clamp((int)countCopy[0], 0, safeMaxVoxelCount);

        var statsCopy = new uint[VoxelStatsCount];
        _voxelStatsBuffer.GetData(statsCopy);
        _lastAttemptedCount = (int)statsCopy[0];
        _lastOverflowCount = (int)statsCopy[1];

        // Cleared before the early return, so an empty extraction leaves no stale voxels.
        _lastExtractedVoxels.Clear();
        if (_lastVoxelCount <= 0)
        {
            return;
        }

        var gpuVoxels = new GpuSparseVoxel[_lastVoxelCount];
        // Only the counted prefix is copied from the GPU.
        _sparseVoxelBuffer.GetData(gpuVoxels, 0, 0, _lastVoxelCount);

        for (var i = 0; i < gpuVoxels.Length; i++)
        {
            // Grid coordinates arrive as uints and are cast to int; world positions are kept as
            // the kernel computed them, not recomputed from the grid.
            _lastExtractedVoxels.Add(new SparseVoxel
            {
                GridCoord = new Vector3Int((int)gpuVoxels[i].GridX, (int)gpuVoxels[i].GridY, (int)gpuVoxels[i].GridZ),
                WorldPosition = new Vector3(gpuVoxels[i].WorldX, gpuVoxels[i].WorldY, gpuVoxels[i].WorldZ),
                SignedDistance = gpuVoxels[i].SignedDistance,
                CustomData = gpuVoxels[i].CustomData
            });
        }
    }

    private void BuildDebugCubes()
    {
        if (_clearPreviousDebugCubes)
        {
            ClearDebugCubes();
        }

        var safeGridSize = ClampGridSize(_gridSize);
        var cellSize = ComputeCellSize(_boundsSize, safeGridSize);
        // Cubes come from the start of the list up to the cap, so which voxels appear follows the
        // GPU append order; a cap of 0 spawns none.
        var maxCubeCount = Mathf.Min(_lastExtractedVoxels.Count, Mathf.Max(0, _maxDebugCubeCount));

        for (var i = 0; i < maxCubeCount; i++)
        {
            var voxel = _lastExtractedVoxels[i];

            var cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
            cube.transform.position = voxel.WorldPosition;
            // Scale is set before parenting, and parenting with worldPositionStays true keeps the
            // cube's world position under the debug root.
            cube.transform.localScale = cellSize;
            cube.name = $"Voxel_{voxel.GridCoord.x}_{voxel.GridCoord.y}_{voxel.GridCoord.z}";
            // The root is created on first use and cached, so every cube shares it.
            cube.transform.SetParent(GetOrCreateDebugParent(), true);

            // CreatePrimitive gives the cube a collider, which is removed unless colliders on
            // debug cubes are wanted.
            if (!_debugCubesAddColliders)
            {
                var collider = cube.GetComponent<Collider>();
                if (collider != null)
                {
                    if (Application.isPlaying)
                    {
                        Destroy(collider);
                    }
                    else
                    {
                        DestroyImmediate(collider);
                    }
                }
            }

            _debugCubes.Add(cube);
        }
    }

    private Transform GetOrCreateDebugParent()
    {
        if (_debugParent != null)
        {
            return _debugParent;
        }

        // The root is parented with local identity, so it sits at this object's origin; it is
        // stored in the serialized field so later calls reuse it.
        var debugRoot = new GameObject("RaymarchVoxelDebug");
        debugRoot.transform.SetParent(transform, false);
        _debugParent = debugRoot.transform;
        return _debugParent;
    }

    private Transform GetOrCreateColliderParent()
    {
        if (_colliderParent != null)
        {
            return _colliderParent;
        }

        // Cached the same way as the debug root, under its own object.
        var colliderRoot = new GameObject("RaymarchVoxelColliders");
        colliderRoot.transform.SetParent(transform, false);
        _colliderParent = colliderRoot.transform;
        return _colliderParent;
    }

    private void BuildBoxesOnlyColliders(Vector3 cellSize)
    {
        // One collider per voxel from the start of the list; 5000 voxels with a cap of 4000 builds
        // 4000 and warns.
        var boundedCount = Mathf.Max(0, _maxBoxesOnlyColliderCount);
        var count = Mathf.Min(_lastExtractedVoxels.Count, boundedCount);
        if (count < _lastExtractedVoxels.Count)
        {
            Debug.LogWarning($"Boxes-only collider build truncated at {count} / {_lastExtractedVoxels.Count} voxels.");
        }

        var parent = GetOrCreateColliderParent();
        for (var i = 0; i < count; i++)
        {
            var voxel = _lastExtractedVoxels[i];
            var colliderObject = new GameObject($"VoxelCollider_{voxel.GridCoord.x}_{voxel.GridCoord.y}_{voxel.GridCoord.z}");
            colliderObject.transform.SetParent(parent, true);
            // The parent is set with worldPositionStays true, so the parent's transform neither
            // turns nor scales the box; the position is then set in world space.
            colliderObject.transform.position = voxel.WorldPosition;

            var boxCollider = colliderObject.AddComponent<BoxCollider>();
            // Each box is one cell in size, centered on the voxel's world position.
            boxCollider.size = cellSize;
            boxCollider.isTrigger = _collidersAreTrigger;

            _generatedColliderObjects.Add(colliderObject);
        }

        _lastGeneratedColliderCount = count;
        // Chunk count is zero because this mode has no chunks.
        _lastGeneratedColliderChunkCount = 0;
    }

    private void BuildChunkedColliders(Vector3 cellSize)
    {
        var safeChunkGridSize = ClampGridSize(_chunkGridSize);
        // Each chunk yields one box around the occupied cells it holds, not around the whole
        // chunk.
        var chunkBounds = BuildChunkBounds(_lastExtractedVoxels, safeChunkGridSize, cellSize);
        if (chunkBounds.Count == 0)
        {
            return;
        }

        // Dictionary order is not defined, so keys are sorted by x, then y, then z; truncation
        // then keeps the lowest keys and the result is repeatable.
        chunkBounds.Sort((a, b) =>
        {
            var cmp = a.Key.x.CompareTo(b.Key.x);
            if (cmp != 0)
            {
                return cmp;
            }

            cmp = a.Key.y.CompareTo(b.Key.y);
            if (cmp != 0)
            {
                return cmp;
            }

            return a.Key.z.CompareTo(b.Key.z);
        });

        // Here the total budget caps the number of chunk boxes, one collider per chunk.
        var safeChunkCount = Mathf.Min(chunkBounds.Count, Mathf.Max(1, _maxTotalColliders));
        if (safeChunkCount < chunkBounds.Count)
        {
            Debug.LogWarning($"Chunked collider build truncated at {safeChunkCount} / {chunkBounds.Count} chunks.");
        }

        var parent = GetOrCreateColliderParent();
        for (var i = 0; i < safeChunkCount; i++)
        {
            var bounds = chunkBounds[i];
            // The bounds already carry the half-cell padding, so this is the full extent: cell
            // centers 1.5 apart with 0.75 cells give 2.25.
            var size = bounds.MaxWorld - bounds.MinWorld;
            var center = (bounds.MaxWorld + bounds.MinWorld) * 0.5f;

            var colliderObject = new GameObject($"ChunkCollider_{bounds.Key.x}_{bounds.Key.y}_{bounds.Key.z}");
            colliderObject.transform.SetParent(parent, true);
            colliderObject.transform.position = center;

            var boxCollider = colliderObject.AddComponent<BoxCollider>();
            boxCollider.size = size;
            boxCollider.isTrigger = _collidersAreTrigger;

            _generatedColliderObjects.Add(colliderObject);
        }

        _lastGeneratedColliderCount = safeChunkCount;
        _lastGeneratedColliderChunkCount = safeChunkCount;
    }

    private void BuildChunkedGreedyBoxColliders(Vector3 cellSize)
    {
        var safeChunkGridSize = ClampGridSize(_chunkGridSize);
        var safeGridSize = ClampGridSize(_gridSize);

        // OnValidate clamps the chunk to the grid, so any chunk size set at or above the grid ends
        // up equal to it and triggers this warning.
        if (safeChunkGridSize == safeGridSize)
        {
            Debug.LogWarning("ChunkedGreedyBoxes is using one giant chunk (Voxel Cells Per Chunk == Grid Size). Reduce Voxel Cells Per Chunk to preserve holes and avoid early budget limits.");
        }

        var chunkMap = BuildChunkVoxelMap(_lastExtractedVoxels, safeChunkGridSize);
        if (chunkMap.Count == 0)
        {
            return;
        }

        // Sorted the same way as the chunked build, so chunks spend the budget in a repeatable
        // order.
        var chunkKeys = new List<Vector3Int>(chunkMap.Keys);
        chunkKeys.Sort((a, b) =>
        {
            var cmp = a.x.CompareTo(b.x);
            if (cmp != 0)
            {
                return cmp;
            }

            cmp = a.y.CompareTo(b.y);
            if (cmp != 0)
            {
                return cmp;
            }

            return a.z.CompareTo(b.z);
        });

        // The caller zeroed _lastGeneratedColliderCount, which serves as the running total of
        // colliders made across chunks.
        _lastLimitFallbackChunkCount = 0;
        var safeColliderBudget = Mathf.Max(1, _maxTotalColliders);
        // Counts only chunks that hold voxels; it sets each chunk's even share of the budget.
        var chunkCount = Mathf.Max(1, chunkKeys.Count);
        var halfCell = cellSize * 0.5f;
        var parent = GetOrCreateColliderParent();

        for (var k = 0; k < chunkKeys.Count; k++)
        {
            var chunkKey = chunkKeys[k];
            var chunkVoxels = chunkMap[chunkKey];
            // The merge runs before the limit check, so a chunk that later falls back still pays
            // for merging.
            var mergedBoxes = BuildGreedyMergedBoxes(chunkVoxels, safeChunkGridSize, _mergeAxisOrder);

            var collidersRemaining = safeColliderBudget - _lastGeneratedColliderCount;
            // Recomputed per chunk from what remains, so early chunks may exceed an even share and
            // later chunks see less. Budget 1200 over 27 chunks in Balanced gives 45 times 2, or
            // 90, cut to the remaining count near the end.
            var perChunkLimit = GetPerChunkColliderLimit(safeColliderBudget, chunkCount, _colliderDetailMode, collidersRemaining);
            // A limit of zero means the budget is spent; chunks not yet processed get no collider.
            if (perChunkLimit <= 0)
            {
                Debug.LogWarning("Greedy collider build stopped because max total collider count was reached.");
                return;
            }

            // Too many boxes for this chunk: replace them with one box, or end the build keeping
            // the colliders already made.
            if (mergedBoxes.Count > perChunkLimit)
            {
                if (_colliderLimitFallbackMode == ColliderLimitFallbackMode.FallbackToChunkBounds)
                {
                    // A positive limit means at least one collider remains, so this single box
                    // stays within budget; the count rises through the ref argument.
                    CreateChunkBoundsCollider(parent, chunkKey, chunkVoxels, halfCell, ref _lastGeneratedColliderCount);
                    _lastGeneratedColliderChunkCount++;
                    _lastLimitFallbackChunkCount++;
                }
                else
                {
                    Debug.LogWarning($"Greedy collider build stopped in chunk {chunkKey} due to collider limits " +
                                     $"(mergedBoxes={mergedBoxes.Count}, chunkLimit={perChunkLimit}, totalRemaining={collidersRemaining}).");
                    return;
                }
            }
            else
            {
                for (var i = 0; i < mergedBoxes.Count; i++)
                {
                    if (_lastGeneratedColliderCount >= safeColliderBudget)
                    {
                        Debug.LogWarning("Greedy collider build stopped because max total collider count was reached.");
                        return;
                    }

                    var merged = mergedBoxes[i];
                    // Merged corners are cell centers, so half a cell is added on each side: three
                    // 0.75 cells along x have centers 1.5 apart and get size 2.25.
                    var adjustedMin = merged.MinWorld - halfCell;
                    var adjustedMax = merged.MaxWorld + halfCell;
                    var size = adjustedMax - adjustedMin;
                    var center = (adjustedMax + adjustedMin) * 0.5f;

                    // The index within the chunk keeps names unique per chunk.
                    var colliderObject = new GameObject($"GreedyCollider_{chunkKey.x}_{chunkKey.y}_{chunkKey.z}_{i}");
                    colliderObject.transform.SetParent(parent, true);
                    colliderObject.transform.position = center;

                    var boxCollider = colliderObject.AddComponent<BoxCollider>();
                    boxCollider.size = size;
                    boxCollider.isTrigger = _collidersAreTrigger;

                    _generatedColliderObjects.Add(colliderObject);
                    _lastGeneratedColliderCount++;
                }

                // Counted only after all of the chunk's boxes exist.
                _lastGeneratedColliderChunkCount++;
            }
        }
    }

    private void CreateChunkBoundsCollider(
        Transform parent,
        Vector3Int chunkKey,
        List<SparseVoxel> chunkVoxels,
        Vector3 halfCell,
        ref int totalColliderCount)
    {
        // Starts from an inverted box so the first voxel sets both corners; lists from the chunk
        // map always hold at least one voxel.
        var chunkMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        var chunkMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);

        for (var i = 0; i < chunkVoxels.Count; i++)
        {
            chunkMin = Vector3.Min(chunkMin, chunkVoxels[i].WorldPosition - halfCell);
            chunkMax = Vector3.Max(chunkMax, chunkVoxels[i].WorldPosition + halfCell);
        }

        var size = chunkMax - chunkMin;
        var center = (chunkMax + chunkMin) * 0.5f;

        var colliderObject = new GameObject($"ChunkFallback_{chunkKey.x}_{chunkKey.y}_{chunkKey.z}");
        colliderObject.transform.SetParent(parent, true);
        colliderObject.transform.position = center;

        var boxCollider = colliderObject.AddComponent<BoxCollider>();
        boxCollider.size = size;
        boxCollider.isTrigger = _collidersAreTrigger;

        _generatedColliderObjects.Add(colliderObject);
        // Raises the caller's counter directly, so the greedy running total includes this box.
        totalColliderCount++;
    }

    private void ReleaseBuffers()
    {
        _sparseVoxelBuffer?.Release();
        _voxelCountBuffer?.Release();
        _voxelStatsBuffer?.Release();

        // Nulled so EnsureBuffers allocates fresh buffers on the next extraction after a disable.
        _sparseVoxelBuffer = null;
        _voxelCountBuffer = null;
        _voxelStatsBuffer = null;
    }

    public static Vector3Int ClampGridSize(Vector3Int rawGridSize)
    {
        // Raises each axis to at least 1 and leaves larger values alone: (0, -3, 16) becomes (1,
        // 1, 16).
        return new Vector3Int(
            Mathf.Max(rawGridSize.x, 1),
            Mathf.Max(rawGridSize.y, 1),
            Mathf.Max(rawGridSize.z, 1));
    }

    public static int CeilDiv(int value, int divisor)
    {
        // Integer ceiling for positive inputs: 33 over 4 gives (33 + 3) / 4 = 9.
        return (value + divisor - 1) / divisor;
    }

    public static Vector3 ComputeCellSize(Vector3 boundsSize, Vector3Int gridSize)
    {
        var safeGridSize = ClampGridSize(gridSize);
        // Absolute bounds size over cells per axis: 24 over 32 cells gives 0.75; a negative size
        // gives the same positive cell size.
        return new Vector3(
            Mathf.Abs(boundsSize.x) / safeGridSize.x,
            Mathf.Abs(boundsSize.y) / safeGridSize.y,
            Mathf.Abs(boundsSize.z) / safeGridSize.z);
    }

    public void ApplyPreset(ExtractionPreset preset)
    {
        var config = GetPresetConfig(preset);
        // Fields are written directly without OnValidate's clamping; the preset values already
        // satisfy it.
        _boundsSize = config.BoundsSize;
        _gridSize = config.GridSize;
        _chunkGridSize = config.ChunkGridSize;
        _surfaceEpsilon = config.SurfaceEpsilon;
        _maxVoxelCount = config.MaxVoxelCount;
        _maxDebugCubeCount = config.MaxDebugCubeCount;
        _maxTotalColliders = config.MaxTotalColliders;
        _colliderDetailMode = config.ColliderDetailMode;
    }

    public static ExtractionPresetConfig GetPresetConfig(ExtractionPreset preset)
    {
        switch (preset)
        {
            // Grid 24 with chunk 8 gives 3 chunks per axis, at most 27 chunks, and cells of 32/24,
            // about 1.33 units; Medium gives 4 per axis with the same cell size, Large 4 per axis
            // with 1.5-unit cells.
            case ExtractionPreset.Small:
                return new ExtractionPresetConfig
                {
                    BoundsSize = new Vector3(32f, 32f, 32f),
                    GridSize = new Vector3Int(24, 24, 24),
                    ChunkGridSize = new Vector3Int(8, 8, 8),
                    SurfaceEpsilon = 0.01f,
                    MaxVoxelCount = 80000,
                    MaxDebugCubeCount = 1500,
                    MaxTotalColliders = 1200,
                    ColliderDetailMode = ColliderDetailMode.Preserve
                };
            case ExtractionPreset.Medium:
                return new ExtractionPresetConfig
                {
                    BoundsSize = new Vector3(64f, 64f, 64f),
                    GridSize = new Vector3Int(48, 48, 48),
                    ChunkGridSize = new Vector3Int(12, 12, 12),
                    SurfaceEpsilon = 0.0125f,
                    MaxVoxelCount = 220000,
                    MaxDebugCubeCount = 2500,
                    MaxTotalColliders = 2400,
                    ColliderDetailMode = ColliderDetailMode.Balanced
                };
            // Large is the default branch, so any value other than Small or Medium gets these
            // settings.
            default:
                return new ExtractionPresetConfig
                {
                    BoundsSize = new Vector3(96f, 96f, 96f),
                    GridSize = new Vector3Int(64, 64, 64),
                    ChunkGridSize = new Vector3Int(16, 16, 16),
                    SurfaceEpsilon = 0.015f,
                    MaxVoxelCount = 450000,
                    MaxDebugCubeCount = 3500,
                    MaxTotalColliders = 3600,
                    ColliderDetailMode = ColliderDetailMode.Aggressive
                };
        }
    }

    public static int GetPerChunkColliderLimit(
        int totalColliderBudget,
        int chunkCount,
        ColliderDetailMode detailMode,
        int collidersRemaining)
    {
        // The baseline is the budget split evenly over chunks, rounded up and never below 8;
        // Preserve triples it, Balanced doubles it and Aggressive keeps it.
        var safeChunks = Mathf.Max(1, chunkCount);
        var safeBudget = Mathf.Max(1, totalColliderBudget);
        var baseline = Mathf.Max(8, CeilDiv(safeBudget, safeChunks));
        var detailMultiplier = detailMode == ColliderDetailMode.Preserve
            ? 3
            : detailMode == ColliderDetailMode.Balanced
                ? 2
                : 1;

        // Then cut to what remains: budget 1200 over 27 chunks gives 45, Preserve makes 135, with
        // 100 left the limit is 100, and with none left it is 0. Budget 10 over 50 chunks still
        // gives a baseline of 8.
        var rawLimit = Mathf.Max(8, baseline * detailMultiplier);
        return Mathf.Clamp(rawLimit, 0, Mathf.Max(0, collidersRemaining));
    }

    public static List<ChunkBounds> BuildChunkBounds(
        IReadOnlyList<SparseVoxel> voxels,
        Vector3Int chunkGridSize,
        Vector3 cellSize)
    {
        var results = new List<ChunkBounds>();
        if (voxels == null || voxels.Count == 0)
        {
            return results;
        }

        // Each voxel is widened by half a cell so the box covers whole cells, not just their
        // centers.
        var halfCell = cellSize * 0.5f;
        var safeChunkGridSize = ClampGridSize(chunkGridSize);
        var map = new Dictionary<Vector3Int, ChunkBounds>();

        for (var i = 0; i < voxels.Count; i++)
        {
            var chunkKey = ComputeChunkKey(voxels[i].GridCoord, safeChunkGridSize);
            var voxelMin = voxels[i].WorldPosition - halfCell;
            var voxelMax = voxels[i].WorldPosition + halfCell;

            // ChunkBounds is a struct, so the updated copy has to be written back to the map for
            // the change to stick.
            if (map.TryGetValue(chunkKey, out var bounds))
            {
                bounds.MinWorld = Vector3.Min(bounds.MinWorld, voxelMin);
                bounds.MaxWorld = Vector3.Max(bounds.MaxWorld, voxelMax);
                bounds.VoxelCount++;
                map[chunkKey] = bounds;
            }
            else
            {
                map[chunkKey] = new ChunkBounds
                {
                    Key = chunkKey,
                    MinWorld = voxelMin,
                    MaxWorld = voxelMax,
                    VoxelCount = 1
                };
            }
        }

        // Results come out in dictionary order; the caller sorts them.
        results.AddRange(map.Values);
        return results;
    }

    public static Vector3Int ComputeChunkKey(Vector3Int gridCoord, Vector3Int chunkGridSize)
    {
        var safeChunkGridSize = ClampGridSize(chunkGridSize);
        // Floor division per axis: cell 13 with chunk 8 lands in chunk 1, and cell -1 lands in
        // chunk -1 rather than 0.
        return new Vector3Int(
            Mathf.FloorToInt(gridCoord.x / (float)safeChunkGridSize.x),
            Mathf.FloorToInt(gridCoord.y / (float)safeChunkGridSize.y),
            Mathf.FloorToInt(gridCoord.z / (float)safeChunkGridSize.z));
    }

    public static Dictionary<Vector3Int, List<SparseVoxel>> BuildChunkVoxelMap(
        IReadOnlyList<SparseVoxel> voxels,
        Vector3Int chunkGridSize)
    {
        var result = new Dictionary<Vector3Int, List<SparseVoxel>>();
        if (voxels == null || voxels.Count == 0)
        {
            return result;
        }

        var safeChunkGridSize = ClampGridSize(chunkGridSize);
        // Groups voxels by chunk key, keeping input order; every list made here holds at least one
        // voxel.
        for (var i = 0; i < voxels.Count; i++)
        {
            var chunkKey = ComputeChunkKey(voxels[i].GridCoord, safeChunkGridSize);
            if (!result.TryGetValue(chunkKey, out var voxelList))
            {
                voxelList = new List<SparseVoxel>();
                result[chunkKey] = voxelList;
            }

            voxelList.Add(voxels[i]);
        }

        return result;
    }

    public static List<MergedVoxelBox> BuildGreedyMergedBoxes(
        IReadOnlyList<SparseVoxel> chunkVoxels,
        Vector3Int chunkGridSize,
        MergeAxisOrder axisOrder)
    {
        var results = new List<MergedVoxelBox>();
        if (chunkVoxels == null || chunkVoxels.Count == 0)
        {
            return results;
        }

        var safeChunkGridSize = ClampGridSize(chunkGridSize);

        // One chunk's cells in local coordinates; cells are cleared as boxes take them, so each
        // cell ends up in exactly one box.
        var occupancy = new bool[safeChunkGridSize.x, safeChunkGridSize.y, safeChunkGridSize.z];
        // Local cell to world center, used to give each box's corner cells a world position.
        var localToWorld = new Dictionary<Vector3Int, Vector3>(chunkVoxels.Count);
        // The caller passes one chunk's voxels, so the first supplies the key for every box.
        var chunkKey = ComputeChunkKey(chunkVoxels[0].GridCoord, safeChunkGridSize);

        for (var i = 0; i < chunkVoxels.Count; i++)
        {
            var localCoord = ToChunkLocalCoord(chunkVoxels[i].GridCoord, safeChunkGridSize);
            occupancy[localCoord.x, localCoord.y, localCoord.z] = true;
            // A duplicate grid coordinate overwrites the same cell and map entry.
            localToWorld[localCoord] = chunkVoxels[i].WorldPosition;
        }

        var dims = GetAxisDimensionOrder(axisOrder, safeChunkGridSize);

        // Start cells are scanned with the first axis outermost; every cell still marked occupied
        // becomes the corner of a new box.
        for (var i0 = 0; i0 < dims[0].Length; i0++)
        {
            for (var i1 = 0; i1 < dims[1].Length; i1++)
            {
                for (var i2 = 0; i2 < dims[2].Length; i2++)
                {
                    var start = ComposeLocalFromAxisOrder(dims, i0, i1, i2);
                    if (!occupancy[start.x, start.y, start.z])
                    {
                        continue;
                    }

                    // A box grows only toward higher coordinates and only over cells still marked
                    // occupied, so it never overlaps an earlier box.
                    var extent = ExpandGreedyBox(occupancy, start, dims);
                    var localMin = start;
                    // Extent counts cells, so the inclusive max is start plus extent minus one:
                    // extent (3, 1, 2) from (0, 4, 0) gives (2, 4, 1).
                    var localMax = new Vector3Int(start.x + extent.x - 1, start.y + extent.y - 1, start.z + extent.z - 1);

                    MarkConsumed(occupancy, localMin, localMax);

                    // Both corner cells lie in a filled box, so both came from voxels and are in
                    // the map; their positions are cell centers, not box faces.
                    var minWorld = GetLocalWorld(localToWorld, localMin);
                    var maxWorld = GetLocalWorld(localToWorld, localMax);
                    // Every cell in the box is filled, so this product equals the number of voxels
                    // merged.
                    var voxelCount = extent.x * extent.y * extent.z;

                    results.Add(new MergedVoxelBox
                    {
                        ChunkKey = chunkKey,
                        MinLocal = localMin,
                        MaxLocal = localMax,
                        MinWorld = minWorld,
                        MaxWorld = maxWorld,
                        VoxelCount = voxelCount
                    });
                }
            }
        }

        return results;
    }

    public static Vector3Int ToChunkLocalCoord(Vector3Int gridCoord, Vector3Int chunkGridSize)
    {
        var safeChunkGridSize = ClampGridSize(chunkGridSize);
        var chunkKey = ComputeChunkKey(gridCoord, safeChunkGridSize);
        // Subtracts the chunk origin, giving 0 to chunk size minus 1: cell 13 with chunk 8 is
        // local 5, and cell -1 is local 7.
        return new Vector3Int(
            gridCoord.x - (chunkKey.x * safeChunkGridSize.x),
            gridCoord.y - (chunkKey.y * safeChunkGridSize.y),
            gridCoord.z - (chunkKey.z * safeChunkGridSize.z));
    }

    private static Vector3 GetLocalWorld(Dictionary<Vector3Int, Vector3> localToWorld, Vector3Int local)
    {
        return localToWorld.TryGetValue(local, out var worldPos) ? worldPos : Vector3.zero;
    }

    private static int[] GetAxisIndices(MergeAxisOrder order)
    {
        // Indices use 0 for x, 1 for y and 2 for z, from highest to lowest priority; the default
        // branch covers XThenYThenZ and any other value.
        switch (order)
        {
            case MergeAxisOrder.XThenZThenY:
                return new[] { 0, 2, 1 };
            case MergeAxisOrder.YThenXThenZ:
                return new[] { 1, 0, 2 };
            case MergeAxisOrder.YThenZThenX:
                return new[] { 1, 2, 0 };
            case MergeAxisOrder.ZThenXThenY:
                return new[] { 2, 0, 1 };
            case MergeAxisOrder.ZThenYThenX:
                return new[] { 2, 1, 0 };
            default:
                return new[] { 0, 1, 2 };
        }
    }

    /// <summary>
    /// Pairs an axis index with the chunk's cell count along it, so loops can run in any axis
    /// order.
    /// </summary>
    private struct AxisDimension
    {
        public int Axis;
        public int Length;
    }

    private static AxisDimension[] GetAxisDimensionOrder(MergeAxisOrder order, Vector3Int chunkGridSize)
    {
        var indices = GetAxisIndices(order);
        return new[]
        {
            new AxisDimension { Axis = indices[0], Length = GetAxisLength(chunkGridSize, indices[0]) },
            new AxisDimension { Axis = indices[1], Length = GetAxisLength(chunkGridSize, indices[1]) },
            new AxisDimension { Axis = indices[2], Length = GetAxisLength(chunkGridSize, indices[2]) }
        };
    }

    private static int GetAxisLength(Vector3Int size, int axis)
    {
        if (axis == 0)
        {
            return size.x;
        }
        if (axis == 1)
        {
            return size.y;
        }
        return size.z;
    }

    /// <summary>
    /// Undoes the axis permutation by putting counters in priority order back into x, y, z slots:
    /// for YThenZThenX the axes are 1, 2, 0, so (a, b, c) becomes (c, a, b).
    /// </summary>
    private static Vector3Int ComposeLocalFromAxisOrder(AxisDimension[] dims, int a, int b, int c)
    {
        var values = new int[3];
        values[dims[0].Axis] = a;
        values[dims[1].Axis] = b;
        values[dims[2].Axis] = c;
        return new Vector3Int(values[0], values[1], values[2]);
    }

    private static Vector3Int ExpandGreedyBox(bool[,,] occupancy, Vector3Int start, AxisDimension[] dims)
    {
        // Grows in rounds, each trying one step along every axis in priority order, and stops
        // after a round with no growth; a filled 4 by 4 square grows 2 by 2, 3 by 3, then 4 by 4
        // rather than one full row first.
        var extent = Vector3Int.one;
        var expanded = true;

        while (expanded)
        {
            expanded = false;

            if (TryExpandAxis(occupancy, start, ref extent, dims[0].Axis))
            {
                expanded = true;
            }

            if (TryExpandAxis(occupancy, start, ref extent, dims[1].Axis))
            {
                expanded = true;
            }

            if (TryExpandAxis(occupancy, start, ref extent, dims[2].Axis))
            {
                expanded = true;
            }
        }

        return extent;
    }

    private static bool TryExpandAxis(
        bool[,,] occupancy,
        Vector3Int start,
        ref Vector3Int extent,
        int axis)
    {
        // The box's current inclusive max, moved one cell along the chosen axis.
        var candidateMax = new Vector3Int(
            start.x + extent.x - 1,
            start.y + extent.y - 1,
            start.z + extent.z - 1);

        if (axis == 0) candidateMax.x += 1;
        else if (axis == 1) candidateMax.y += 1;
        else candidateMax.z += 1;

        var maxX = occupancy.GetLength(0) - 1;
        var maxY = occupancy.GetLength(1) - 1;
        var maxZ = occupancy.GetLength(2) - 1;

        // Growth stops at the chunk edge, so a box never crosses into another chunk.
        if (candidateMax.x > maxX || candidateMax.y > maxY || candidateMax.z > maxZ)
        {
            return false;
        }

        // The whole grown box is checked, old cells included; one empty or taken cell in the new
        // layer blocks the step.
        if (!IsAreaFilled(occupancy, start, candidateMax))
        {
            return false;
        }

        if (axis == 0) extent.x += 1;
        else if (axis == 1) extent.y += 1;
        else extent.z += 1;

        return true;
    }

    private static bool IsAreaFilled(bool[,,] occupancy, Vector3Int min, Vector3Int max)
    {
        // Inclusive on both ends.
        for (var x = min.x; x <= max.x; x++)
        {
            for (var y = min.y; y <= max.y; y++)
            {
                for (var z = min.z; z <= max.z; z++)
                {
                    if (!occupancy[x, y, z])
                    {
                        return false;
                    }
                }
            }
        }

        return true;
    }

    private static void MarkConsumed(bool[,,] occupancy, Vector3Int min, Vector3Int max)
    {
        for (var x = min.x; x <= max.x; x++)
        {
            for (var y = min.y; y <= max.y; y++)
            {
                for (var z = min.z; z <= max.z; z++)
                {
                    // Taken cells read as empty, so later starts skip them and later boxes cannot
                    // include them.
                    occupancy[x, y, z] = false;
                }
            }
        }
    }

    /// <summary>
    /// CPU copy of one extracted cell, holding int grid coordinates and the values the kernel
    /// wrote.
    /// </summary>
    [Serializable]
    public struct SparseVoxel
    {
        public Vector3Int GridCoord;
        public Vector3 WorldPosition;
        public float SignedDistance;
        public float CustomData;
    }

    /// <summary>
    /// Field order and types set the byte layout and stride the append buffer is created with.
    /// </summary>
    private struct GpuSparseVoxel
    {
        public uint GridX;
        public uint GridY;
        public uint GridZ;
        public float WorldX;
        public float WorldY;
        public float WorldZ;
        public float SignedDistance;
        public float CustomData;
    }

    /// <summary>
    /// None builds nothing but still clears earlier colliders when clearing is enabled.
    /// </summary>
    public enum ColliderBuildMode
    {
        None,
        BoxesOnly,
        ChunkedBoxes,
        ChunkedGreedyBoxes
    }

    public enum MergeAxisOrder
    {
        XThenYThenZ,
        XThenZThenY,
        YThenXThenZ,
        YThenZThenX,
        ZThenXThenY,
        ZThenYThenX
    }

    /// <summary>
    /// One chunk's box around its voxels, already padded by half a cell, with the number of voxels
    /// inside.
    /// </summary>
    public struct ChunkBounds
    {
        public Vector3Int Key;
        public Vector3 MinWorld;
        public Vector3 MaxWorld;
        public int VoxelCount;
    }

    /// <summary>
    /// Local min and max are inclusive cell coordinates in the chunk; world min and max are the
    /// centers of those two corner cells, without padding.
    /// </summary>
    public struct MergedVoxelBox
    {
        public Vector3Int ChunkKey;
        public Vector3Int MinLocal;
        public Vector3Int MaxLocal;
        public Vector3 MinWorld;
        public Vector3 MaxWorld;
        public int VoxelCount;
    }
}
