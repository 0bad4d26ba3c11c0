/*
 * Serves a branch graph stored in a ProceduralStructureAsset as an IProceduralBranchGraphProvider.
 * TryGetBranchGraph returns a clone and applies the optional width override and centering to that
 * clone only, so the asset stays unchanged. The CenterGraph button instead recenters the graph
 * stored in the asset itself.
 */
using EasyButtons;
using UnityEngine;

namespace Assets.Code.ProceduralStructures
{
    public class ProceduralStructureAssetGraphProviderComponent : MonoBehaviour, IProceduralBranchGraphProvider
    {
        [SerializeField] private ProceduralStructureAsset _asset;
        [SerializeField] private bool _centerGraph;
        [SerializeField] private bool _overrideWidthSettings;
        [SerializeField] private ProceduralBranchWidthSettings _widthSettings = new();

        public void Configure(ProceduralStructureAsset asset, bool centerGraph = false, bool overrideWidthSettings = false, ProceduralBranchWidthSettings widthSettings = null)
        {
            _asset = asset;
            _centerGraph = centerGraph;
            _overrideWidthSettings = overrideWidthSettings;
            // Null width settings keep the current ones. Given settings are cloned, so later
            // changes the caller makes to them do not reach this component.
            if (widthSettings != null)
            {
                _widthSettings = widthSettings.Clone();
            }
        }

        [Button]
        public void CenterGraph()
        {
            if (_asset?.BranchGraph == null || _asset.BranchGraph.Nodes.Count == 0)
            {
                return;
            }

            ProceduralStructureGraphUtility.CenterBranchGraph(_asset.BranchGraph);
        }

        public bool TryGetBranchGraph(out ProceduralBranchGraph graph)
        {
            // A missing asset, missing graph or graph with no nodes returns false with graph set
            // to null.
            if (_asset != null && _asset.BranchGraph != null && _asset.BranchGraph.Nodes.Count > 0)
            {
                graph = ProceduralStructureCloneUtility.CloneBranchGraph(_asset.BranchGraph);
                if (_overrideWidthSettings)
                {
                    // Cloned again so the returned graph does not share a settings object with
                    // this component.
                    graph.WidthSettings = _widthSettings.Clone();
                }
                if (_centerGraph)
                {
                    ProceduralStructureGraphUtility.CenterBranchGraph(graph);
                }
                return true;
            }

            graph = null;
            return false;
        }
    }
}
