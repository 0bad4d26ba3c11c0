/*
 * Owns the GraphicsBuffer built from a branch VFX data asset, creating it lazily and reusing it
 * while the same asset stays assigned. _loadedAsset records which asset the current buffer came
 * from. Swapping assets, disabling or destroying the component releases the buffer, and the next
 * EnsureBuffer call rebuilds it.
 */
using EasyButtons;
using UnityEngine;
using UnityEngine.VFX;

namespace Assets.Code.VFX
{
    public class ProceduralBranchVFXBufferProvider : MonoBehaviour
    { 
        [SerializeField] private ProceduralBranchVFXDataAsset _dataAsset;
        private GraphicsBuffer _buffer;
        private ProceduralBranchVFXDataAsset _loadedAsset;

        /// <summary>
        /// Reading this property may allocate a buffer.
        /// </summary>
        public GraphicsBuffer Buffer => EnsureBuffer();
        public int ConnectionCount => _dataAsset != null ? _dataAsset.ConnectionCount : 0;
        public int SourceMaxGenerationStep => _dataAsset != null ? _dataAsset.SourceMaxGenerationStep : 0;

        public void Configure(ProceduralBranchVFXDataAsset dataAsset)
        {
            // Assigning the same asset keeps the existing buffer; a different one drops it so the
            // next request rebuilds.
            if (_dataAsset == dataAsset)
            {
                return;
            }

            _dataAsset = dataAsset;
            Release();
        }
        
        [Button]
        public void RebuildBuffer()
        {
            // Forces a rebuild from the current asset; this is needed after the asset's contents
            // change, because the cache compares only asset references.
            Release();
            EnsureBuffer();
        }

        public GraphicsBuffer EnsureBuffer()
        {
            if (_dataAsset == null)
            {
                Release();
                return null;
            }

            if (_buffer != null && _loadedAsset == _dataAsset)
            {
                return _buffer;
            }

            Release();

            ProceduralBranchVFXConnectionRecord[] connections = _dataAsset.Connections;
            // Zero or missing connections still get a one-element buffer, since a GraphicsBuffer
            // needs a non-zero count; consumers read ConnectionCount for the real size.
            int count = Mathf.Max(1, connections != null ? connections.Length : 0);
            _buffer = new GraphicsBuffer(
                GraphicsBuffer.Target.Structured,
                count,
                ProceduralBranchVFXConnectionRecord.GetSize());

            if (connections != null && connections.Length > 0)
            {
                _buffer.SetData(connections);
            }

            _loadedAsset = _dataAsset;
            return _buffer;
        }

        private void OnEnable()
        {
            EnsureBuffer();
        }

        private void OnDisable()
        {
            Release();
        }

        private void OnDestroy()
        {
            Release();
        }

        private void Release()
        {
            _buffer?.Release();
            _buffer = null;
            // Clearing _loadedAsset makes the next EnsureBuffer create a fresh buffer.
            _loadedAsset = null;
        }
    }
}
