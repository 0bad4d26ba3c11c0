/*
 * Writes a list of positions into a float texture on the GPU with a compute shader, then copies
 * that texture into a render texture the caller supplies for a VFX graph to sample. The
 * constructor creates the intermediate texture and loads the shader once. Each UpdateTexture call
 * uploads the positions, dispatches kernel 0 and copies the result.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Melberex.Framework.Effects
{
    /// <summary>
    /// Bakes a list of positions into a render texture that can be sampled by a VFX graph.
    /// </summary>
    public class PositionTextureBaker
    {
        private ComputeShader _bakerShader;
        private RenderTexture _VFXpositionMap;
        private RenderTexture _inputPositionTexture;
        private ComputeBuffer _positionBuffer;
        private int _texSize = 512;

        public PositionTextureBaker(RenderTexture VFXPositionMap, int texSize = 512)
        {
            _texSize = texSize;
            // A size of 0 falls back to 512; any other value, negative ones included, passes
            // through unchanged.
            if (_texSize == 0)
            {
                _texSize = 512;
            }

            // Random write is enabled before Create so a compute kernel can write into the
            // texture; ARGBFloat stores each channel as a full float.
            _inputPositionTexture = new RenderTexture(_texSize, _texSize, 0, RenderTextureFormat.ARGBFloat);
            _inputPositionTexture.enableRandomWrite = true;
            _inputPositionTexture.Create();
            _bakerShader = (ComputeShader)Resources.Load("PositionTextureBaker");
            
            if (_bakerShader == null)
            {
                Debug.LogError("PositionTextureBaker shader not found in any Resources folder");
            }
            
            _VFXpositionMap = VFXPositionMap;
        }

        public void UpdateTexture(List<Vector3> positions)
        {
            int count = positions.Count;
            // The 12-byte stride matches three floats; a new buffer is created on each call and
            // disposed at the end.
            _positionBuffer = new ComputeBuffer(count, 3 * 4); //buffer of Vector3s, so 3*4 bytes

            _positionBuffer.SetData(positions, 0, 0, count);
            _bakerShader.SetInt("dim", _texSize);
            _bakerShader.SetTexture(0, "PositionTexture", _inputPositionTexture);
            _bakerShader.SetBuffer(0, "PositionBuffer", _positionBuffer);
            // Groups per axis are size/8 + 1; e.g. 512 gives 65 and 100 gives 13.
            _bakerShader.Dispatch(0, _texSize / 8 + 1, _texSize / 8 + 1, 1);
            // Graphics.CopyTexture needs source and destination of matching size and compatible
            // format, so the VFX position map must be texSize square.
            Graphics.CopyTexture(_inputPositionTexture, _VFXpositionMap);
            _positionBuffer.Dispose();
        }
    }
}
