/*
 * Unity component that builds its MeshFilter's mesh from space colonization nodes, taken either
 * from a saved graph asset or from a live colonizer. GenerateMesh runs from an inspector button.
 * Simulate starts growth in Update: _maxDepth rises over time, and the mesh is rebuilt whenever
 * its whole-number value changes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.TheDemo.Scripts.SpaceColonization
{
    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshRenderer))]
    public class SCMeshGeneratorComponent : MonoBehaviour
    {
        /// <summary>
        /// Update overwrites this value while simulating.
        /// </summary>
        [Header("General")]
        [Tooltip("Defines to which branch depth we generate the mesh to, this allows us to grow the system and show different phases of it")]
        [SerializeField]
        private int _maxDepth = 100;

        [SerializeField]
        private float _minThickness = 0.1f;

        [SerializeField]
        private float _maxThickness = 1f;

        [SerializeField]
        private float _thicknessDivider = 200f;

        [SerializeField]
        private int _numVerticesPerNode = 12;

        [Header("Load graph")]
        [SerializeField]
        private bool _loadGraphFromAsset;
        
        [SerializeField]
        private SCNodeGraphAsset _graphAsset;

        [Header("Do not load")]
        [SerializeField]
        private SpaceColonizationBehaviour _colonizer;

        [Header("Mesh generation")]
        private SCMeshGenerator _meshGenerator;
        private bool _isMeshGenerated;

        [EasyButtons.Button]
        private void GenerateMesh()
        {
            // Returns early without a colonizer, unless the nodes come from the asset.
            if (!_loadGraphFromAsset && _colonizer == null)
            {
                return;
            }

            var meshFilter = GetComponent<MeshFilter>();

            if (meshFilter.mesh == null)
            {
                meshFilter.mesh = new Mesh();
            }

            // Created on first use and kept for later rebuilds.
            if (_meshGenerator == null)
            {
                _meshGenerator = new SCMeshGenerator();
            }

            var nodes = GetNodes();
            _meshGenerator.Generate(meshFilter.mesh, nodes, _minThickness, _maxThickness, _thicknessDivider, _maxDepth, _numVerticesPerNode);
            _isMeshGenerated = true;
        }

        private List<SCNode> GetNodes()
        {
            // The asset is read only when _loadGraphFromAsset is set; otherwise the colonizer's
            // current nodes are used.
            if(!_loadGraphFromAsset)
            {
                return _colonizer.Nodes;
            }
            
            return _graphAsset.Nodes;
        }

        [Header("Simulation")]
        [SerializeField]
        private float _simulationDepthPerSecond = 100f;

        [SerializeField]
        private int _maxSimulationDepth = 300;

        [SerializeField]
        private bool _endSimulationWhenFullyRun = true;

        /// <summary>
        /// Grows each frame while simulating and restarts at 0 once it passes _maxSimulationDepth.
        /// </summary>
        private float _currentSimulationDepth;

        [EasyButtons.Button]
        private void Simulate()
        {
            _simulationEnabled = true;
        }

        private void Update()
        {
            if (_isMeshGenerated && _drawLeaves)
            {
                DrawLeaves();
            }

            if (!_simulationEnabled)
            {
                return;
            }

            // Example at 100 per second and 60 frames per second: the depth rises about 1.67 per
            // frame, so the mesh is rebuilt nearly every frame.
            _currentSimulationDepth += Time.deltaTime * _simulationDepthPerSecond;
            if (_currentSimulationDepth > _maxSimulationDepth)
            {
                // With _endSimulationWhenFullyRun the simulation stops here and the mesh keeps its
                // last depth. Otherwise _maxDepth drops to 0 below and the growth loops.
                _currentSimulationDepth = 0f;
                if (_endSimulationWhenFullyRun)
                {
                    _simulationEnabled = false;
                    return;
                }
            }

            var previousMaxDepth = _maxDepth;
            _maxDepth = (int)_currentSimulationDepth;

            // The mesh is rebuilt only when the truncated depth changes, so frames that would look
            // the same skip the rebuild.
            if (previousMaxDepth != _maxDepth)
            {
                GenerateMesh();
            }
        }


        [SerializeField]
        private bool _simulationEnabled;

        [SerializeField]
        private bool _drawLeaves;

        private void DrawLeaves()
        {
        }
    }
}
