/*
 * Runs a 3D cellular automaton on the GPU and exposes it as a 3D render texture. OnEnable
 * allocates two uint cell buffers and the texture, then Reset seeds the target buffer with noise
 * and selects the simulation kernel. Each tick, Update copies target into source, renders source
 * into the texture, and steps the automaton from source into target. The texture therefore shows
 * the generation that the step has just read. OnDisable releases all three resources.
 */
using System.Collections.Generic;
using EasyButtons;

using UnityEngine;

using Vector3Int = UnityEngine.Vector3Int;

namespace Assets.TheDemo.Scripts.CellularAutomata
{
    public class CellularAutomataSimulation : RenderVolumeProvider
    {
        /// <summary>
        /// Grid size in cells, one uint per cell per buffer: 256³ is 16,777,216 cells, or 64 MiB
        /// per buffer. Every dispatch divides each size by 8 with integer division, so 256 gives 32
        /// groups.
        /// </summary>
        [SerializeField] private int _width = 256;
        [SerializeField] private int _height = 256;
        [SerializeField] private int _depth = 256;
        /// <summary>
        /// An interval in seconds, not a rate: 0.25 allows at most four steps per second.
        /// </summary>
        [SerializeField] private float _updateFrequency = 0.25f;

        /// <summary>
        /// Source holds the generation each step reads, refreshed by copying from target; target
        /// receives the noise and every new generation.
        /// </summary>
        private ComputeBuffer _sourceBuffer;
        private ComputeBuffer _targetBuffer;

        [SerializeField] private ComputeShader _computeShader;

        /// <summary>
        /// Starts at 0; Reset sets it to the test kernel and then to the simulation kernel that
        /// UpdateCA dispatches.
        /// </summary>
        private int _caKernel = 0;
        private int _renderKernel = 0;
        private RenderTexture _resultTexture;
        /// <summary>
        /// Starts at 0, so the first step waits until Time.time reaches the update interval.
        /// </summary>
        private float _lastUpdate;

        [SerializeField] private Vector2Int _survivalRange;
        [SerializeField] private Vector2Int _birthRange;
        /// <summary>
        /// Seeded cells take a random state from 0 up to this value, inclusive.
        /// </summary>
        [SerializeField] private int _numStates;
        [SerializeField] private bool _fullNoise;
        [Range(1, 3), SerializeField] private int RenderStyle = 1;

        /// <summary>
        /// Fills the target buffer with CPU noise, then switches _caKernel to the simulation
        /// kernel. It needs the buffers that OnEnable creates before it calls this.
        /// </summary>
        [Button("Reset")]
        private void Reset()
        {
            _caKernel = _computeShader.FindKernel(kernelName: "BufferTest");
            _computeShader.SetFloat(name: "Time", value: Time.time);
            _computeShader.SetInt(name: "Dimensions", value: _width);
            _computeShader.SetBuffer(kernelIndex: _caKernel, name: "TargetBuffer",
                buffer: _targetBuffer);
            _computeShader.Dispatch(kernelIndex: _caKernel, threadGroupsX: _width / 8,
                threadGroupsY: _height / 8,
                threadGroupsZ: _depth / 8);


            FillBufferWithNoise(buffer: _targetBuffer);
            _caKernel = _computeShader.FindKernel(kernelName: "SimulateMoore");
        }

        /// <summary>
        /// Each rule bound falls in 0 to 26, with the max never below the min, and the state count
        /// falls in 1 to 9. It then reseeds through Reset.
        /// </summary>
        [Button("Randomize")]
        private void Randomize()
        {
            int survivalMin = Random.Range(minInclusive: 0, maxExclusive: 27);
            int survivalMax = Random.Range(minInclusive: survivalMin, maxExclusive: 27);
            int birthMin = Random.Range(minInclusive: 0, maxExclusive: 27);
            int birthMax = Random.Range(minInclusive: birthMin, maxExclusive: 27);
            _numStates = Random.Range(minInclusive: 1, maxExclusive: 10);

            _survivalRange = new Vector2Int(x: survivalMin, y: survivalMax);
            _birthRange = new Vector2Int(x: birthMin, y: birthMax);

            Reset();
        }
        

        /// <summary>
        /// Builds one value per cell in index order, so list item i matches buffer element i as
        /// IndexToXYZ decodes it, and uploads them in one SetData call.
        /// </summary>
        private void FillBufferWithNoise(ComputeBuffer buffer)
        {
            List<uint> data = new List<uint>();
            Vector3Int half = new Vector3Int(x: _width / 2, y: _height / 2, z: _depth / 2);
            for (int i = 0; i < _width * _height * _depth; i++)
            {
                Vector3Int position = IndexToXYZ(index: (uint)i);
                float distance = (position - half).magnitude;
                // Takes the largest per-axis offset from the centre, so the seeded region is a
                // cube. For width 256 the limit is 25.6, so cells 103 to 153 on each axis (51 per
                // side) get noise.
                distance = Mathf.Max(Mathf.Abs(position.x - half.x), Mathf.Abs(value: position.y - half.y),
                    Mathf.Abs(value: position.z - half.z));

                if (_fullNoise || distance < _width * 0.1f)
                {
                    // The int overload of Random.Range excludes its max, so _numStates itself is
                    // reachable: a value of 5 gives states 0 to 5.
                    data.Add(item: (uint)Random.Range(minInclusive: 0, maxExclusive: _numStates + 1));
                }
                else
                {
                    data.Add(item: 0);
                }
            }

            buffer.SetData(data: data);
        }

        /// <summary>
        /// Decodes a flat index with x slowest and z fastest. With height and depth 256, index
        /// 65,793 gives x = 1 and a remainder of 257, so y = 1 and z = 1.
        /// </summary>
        private Vector3Int IndexToXYZ(uint index)
        {
            int x = (int)(index / (_height * _depth));
            int yz = (int)(index % (_height * _depth));

            int y = yz / _depth;
            int z = yz % _depth;

            return new Vector3Int(x: x, y: y, z: z);
        }

        private void ClearBuffer(ComputeBuffer buffer)
        {
            int clearKernel = _computeShader.FindKernel(kernelName: "ClearBuffer");
            _computeShader.SetBuffer(kernelIndex: clearKernel, name: "TargetBuffer", buffer: buffer);
            _computeShader.Dispatch(kernelIndex: clearKernel, threadGroupsX: _width / 8, threadGroupsY: _height / 8,
                threadGroupsZ: _depth / 8);
        }

        /// <summary>
        /// The render kernels write into the 3D texture, so it needs random write. Only the target
        /// buffer is seeded here; the first copy in Update fills source.
        /// </summary>
        private void OnEnable()
        {
            {
                _resultTexture = new RenderTexture(width: _width, height: _height, depth: 0,
                    format: UnityEngine.Experimental.Rendering.DefaultFormat.HDR
                )
                {
                    enableRandomWrite = true,
                    dimension = UnityEngine.Rendering.TextureDimension.Tex3D,
                    volumeDepth = _depth,
                    // 3D and random-write textures can't be multisampled.
                    antiAliasing = 1
                };
                _resultTexture.Create();
            }

            _sourceBuffer = new ComputeBuffer(count: _width * _height * _depth, stride: sizeof(uint));
            _targetBuffer = new ComputeBuffer(count: _width * _height * _depth, stride: sizeof(uint));

            Reset();
        }

        /// <summary>
        /// Rules are pushed on every step, so changes from the Inspector or from Randomize apply on
        /// the next tick.
        /// </summary>
        private void UpdateCA()
        {
            _computeShader.SetInt(name: "Dimensions", value: _width);
            _computeShader.SetInt(name: "NumberOfStates", value: _numStates);
            _computeShader.SetInts(name: "SurvivalRange", _survivalRange.x, _survivalRange.y);
            _computeShader.SetInts(name: "BirthRange", _birthRange.x, _birthRange.y);

            _computeShader.SetBuffer(kernelIndex: _caKernel, name: "TargetBuffer",
                buffer: _targetBuffer);
            _computeShader.SetBuffer(kernelIndex: _caKernel,
                name: "SourceBuffer",
                buffer: _sourceBuffer);
            _computeShader.Dispatch(kernelIndex: _caKernel, threadGroupsX: _width / 8,
                threadGroupsY: _height / 8,
                threadGroupsZ: _depth / 8);
        }

        private void CopyTargetToSource()
        {
            int copyKernel = _computeShader.FindKernel(kernelName: "CopyBuffer");
            _computeShader.SetBuffer(kernelIndex: copyKernel, name: "TargetBuffer", buffer: _targetBuffer);
            _computeShader.SetBuffer(kernelIndex: copyKernel, name: "SourceBuffer", buffer: _sourceBuffer);
            _computeShader.Dispatch(kernelIndex: copyKernel, threadGroupsX: _width / 8, threadGroupsY: _height / 8,
                threadGroupsZ: _depth / 8);
        }

        private void Update()
        {
            if (Time.time - _lastUpdate < _updateFrequency)
            {
                return;
            }

            _lastUpdate = Time.time;

            // Copying comes first because both the render and the step below read the source
            // buffer.
            CopyTargetToSource();

            // The kernel is looked up on each tick, so a runtime change to RenderStyle takes
            // effect at the next step.
            _renderKernel = _computeShader.FindKernel(kernelName: $"Render{RenderStyle}");
            // The render kernel's slot named TargetBuffer is bound to the source buffer, which
            // holds the generation just copied.
            _computeShader.SetBuffer(kernelIndex: _renderKernel, name: "TargetBuffer",
                buffer: _sourceBuffer);

            _computeShader.SetTexture(kernelIndex: _renderKernel, name: "Result", texture: _resultTexture);
            _computeShader.Dispatch(kernelIndex: _renderKernel, threadGroupsX: _width / 8,
                threadGroupsY: _height / 8,
                threadGroupsZ: _depth / 8);

            UpdateCA();
        }

        /// <summary>
        /// OnEnable allocates fresh resources whenever the component is enabled again.
        /// </summary>
        private void OnDisable()
        {
            _resultTexture.Release();
            _sourceBuffer.Release();
            _sourceBuffer = null;
            _targetBuffer.Release();
            _targetBuffer = null;
        }

        /// <summary>
        /// After OnDisable, the texture handed out here has been released.
        /// </summary>
        public override RenderVolumeInfo GetVolumeInfo()
        {
            return new RenderVolumeInfo(
                volume: _resultTexture,
                width: _width,
                height: _height,
                depth: _depth);
        }
    }
}
