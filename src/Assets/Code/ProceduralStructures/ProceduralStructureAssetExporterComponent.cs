/*
 * Copies a branch graph from a provider component into a ProceduralStructureAsset inside the
 * editor and can also refresh a VFX data asset from it. The buttons either write to the assigned
 * asset or create a new one at _newAssetPath. Both paths go through Save, which finds the
 * provider, copies the graph and marks changed assets dirty so the editor saves them. It calls
 * UnityEditor APIs directly.
 */
using Assets.Code.VFX;
using EasyButtons;
using UnityEngine;

namespace Assets.Code.ProceduralStructures
{
    public class ProceduralStructureAssetExporterComponent : MonoBehaviour
    {
        /// <summary>
        /// Used only if it implements IProceduralBranchGraphProvider; otherwise the lookup falls
        /// back to this GameObject's components.
        /// </summary>
        [SerializeField] private MonoBehaviour _graphSource;
        [SerializeField] private ProceduralStructureAsset _targetAsset;
        [SerializeField] private string _newAssetPath = "Assets/Generated/ProceduralStructures/ProceduralStructure.asset";
        [SerializeField] private ProceduralBranchVFXDataAsset _vfxDataAsset;

        public ProceduralStructureAsset TargetAsset => _targetAsset;

        /// <summary>
        /// A null or blank path keeps the current _newAssetPath.
        /// </summary>
        public void Configure(MonoBehaviour graphSource, ProceduralStructureAsset targetAsset, string newAssetPath = null)
        {
            _graphSource = graphSource;
            _targetAsset = targetAsset;
            if (!string.IsNullOrWhiteSpace(newAssetPath))
            {
                _newAssetPath = newAssetPath;
            }
        }

        [Button]
        public void SaveToAssignedOrCreateAsset()
        {
            // With no target asset assigned, a new asset is created and becomes the target.
            if (_targetAsset == null)
            {
                SaveToNewAsset();
                return;
            }

            Save(_targetAsset);
        }

        /// <summary>
        /// Creates the asset at _newAssetPath (replacing any asset there) and makes it the target.
        /// </summary>
        [Button]
        public void SaveToNewAsset()
        {
            var asset = ScriptableObject.CreateInstance<ProceduralStructureAsset>();
            // The graph is filled in before anything is written to disk, so a missing provider or
            // graph leaves no file and keeps the old target.
            if (!Save(asset))
            {
                return;
            }

            // Creates any missing parent folders; folders that already exist are left as they are.
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(_newAssetPath));
            UnityEditor.AssetDatabase.CreateAsset(asset, _newAssetPath);
            _targetAsset = asset;
        }

        /// <summary>
        /// Copies the provider's graph into the asset and, when a VFX data asset is assigned,
        /// rebuilds its connections from that asset.
        /// </summary>
        private bool Save(ProceduralStructureAsset asset)
        {
            if (!TryResolveProvider(out var provider) || !provider.TryGetBranchGraph(out var graph))
            {
                Debug.LogWarning("ProceduralStructureAssetExporterComponent: no branch graph to save");
                return false;
            }

            // The graph is copied in first because the VFX builder calls below read from the
            // asset, not from the provider.
            ProceduralStructureCloneUtility.CopyBranchGraph(graph, asset);
            UnityEditor.EditorUtility.SetDirty(asset);

            if (_vfxDataAsset != null)
            {
                _vfxDataAsset.SetData(
                    ProceduralBranchVFXDataAssetBuilder.BuildConnections(asset),
                    asset,
                    ProceduralBranchVFXDataAssetBuilder.GetSourceNodeCount(asset),
                    ProceduralBranchVFXDataAssetBuilder.GetSourceMaxGenerationStep(asset));
                UnityEditor.EditorUtility.SetDirty(_vfxDataAsset);
            }

            return true;
        }

        private bool TryResolveProvider(out IProceduralBranchGraphProvider provider)
        {
            // Lookup order: the explicit source first, then the first component on this
            // GameObject, in GetComponents order, that implements the interface.
            if (_graphSource is IProceduralBranchGraphProvider directProvider)
            {
                provider = directProvider;
                return true;
            }

            var components = GetComponents<MonoBehaviour>();
            for (var i = 0; i < components.Length; i++)
            {
                if (components[i] is IProceduralBranchGraphProvider componentProvider)
                {
                    provider = componentProvider;
                    return true;
                }
            }

            provider = null;
            return false;
        }
    }
}
