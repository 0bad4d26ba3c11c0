using EasyButtons;
using UnityEngine;

namespace Assets.Code.ProceduralStructures
{
    public class ProceduralStructureAssetExporterComponent : MonoBehaviour
    {
        [SerializeField] private MonoBehaviour _graphSource;
        [SerializeField] private ProceduralStructureAsset _targetAsset;
        [SerializeField] private string _newAssetPath = "Assets/Generated/ProceduralStructures/ProceduralStructure.asset";

        public ProceduralStructureAsset TargetAsset => _targetAsset;

        public void Configure(MonoBehaviour graphSource, ProceduralStructureAsset targetAsset, string newAssetPath = null)
        {
            _graphSource = graphSource;
            _targetAsset = targetAsset;
            // A blank path keeps the current default instead of replacing it with an empty string.
            if (!string.IsNullOrWhiteSpace(newAssetPath))
            {
                _newAssetPath = newAssetPath;
            }
        }

        [Button]
        public void SaveToAssignedOrCreateAsset()
        {
        }

        [Button]
        public void SaveToNewAsset()
        {
        }

        /// <summary>
        /// The explicitly assigned source wins; otherwise the first provider component on this
        /// GameObject is used, in GetComponents order.
        /// </summary>
        private bool TryResolveProvider(out IProceduralBranchGraphProvider provider)
        {
            if (_graphSource is IProceduralBranchGraphProvider directProvider)
            {
                provider = directProvider;
                return true;
            }

            var components = GetComponents<MonoBehaviour>();
            for (var i = 0; i < components.Length; i++)
            {
                if (components[i] is IProceduralBranchGraphProvider provider2)
                {
                    provider = provider2;
                    return true;
                }
            }

            provider = null;
            return false;
        }
    }
}
