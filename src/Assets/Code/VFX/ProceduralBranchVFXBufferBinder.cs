/*
 * Pushes a provider's connection buffer into a VisualEffect, along with its connection count and
 * maximum generation step, then optionally restarts the effect. Bind runs on enable and can be
 * called again after Configure. Missing references are filled from a provider on this object or a
 * parent and a VisualEffect on the same object.
 */
using UnityEngine;
using UnityEngine.VFX;

namespace Assets.Code.VFX
{
    public class ProceduralBranchVFXBufferBinder : MonoBehaviour
    {
        [SerializeField] private ProceduralBranchVFXBufferProvider _provider;
        [SerializeField] private VisualEffect _vfx;
        [SerializeField] private string _bufferName = "NodeConnections";
        [SerializeField] private string _connectionCountPropertyName = "ConnectionCount";
        [SerializeField] private string _maxGenerationStepPropertyName = "MaxGenerationStep";
        [SerializeField] private bool _reinitAfterBind = true;

        public void Configure(
            ProceduralBranchVFXBufferProvider provider,
            VisualEffect vfx,
            string bufferName = null)
        {
            _provider = provider;
            _vfx = vfx;

            // Null or blank names keep the current buffer name; Configure does not bind, so call
            // Bind afterwards.
            if (!string.IsNullOrWhiteSpace(bufferName))
            {
                _bufferName = bufferName;
            }
        }

        private void OnEnable()
        {
            Bind();
        }

        public void Bind()
        {
            // GetComponentInParent checks this GameObject itself before its parents.
            if (_provider == null)
            {
                _provider = GetComponentInParent<ProceduralBranchVFXBufferProvider>();
            }

            if (_vfx == null)
            {
                _vfx = GetComponent<VisualEffect>();
            }

            // EnsureBuffer builds or reuses the provider's buffer; with no provider or no data
            // asset there is nothing to bind, and the method leaves the effect untouched.
            GraphicsBuffer buffer = _provider != null ? _provider.EnsureBuffer() : null;
            if (_vfx == null || buffer == null)
            {
                return;
            }

            _vfx.SetGraphicsBuffer(_bufferName, buffer);

            // Integer properties are written only when the name is non-blank and the graph exposes
            // an int of that name, so graphs without them still bind.
            if (!string.IsNullOrWhiteSpace(_connectionCountPropertyName) &&
                _vfx.HasInt(_connectionCountPropertyName))
            {
                _vfx.SetInt(_connectionCountPropertyName, _provider.ConnectionCount);
            }

            if (!string.IsNullOrWhiteSpace(_maxGenerationStepPropertyName) &&
                _vfx.HasInt(_maxGenerationStepPropertyName))
            {
                _vfx.SetInt(_maxGenerationStepPropertyName, _provider.SourceMaxGenerationStep);
            }

            if (_reinitAfterBind)
            {
                // Reinit restarts the effect so its particles are rebuilt from the newly bound
                // data.
                _vfx.Reinit();
            }
        }
    }
}
