/*
 * Hosts a SpaceColonizationSystem chosen by reference in the inspector and drives it. Inspector
 * buttons initialize it or run 1000 steps, and Update advances it one step per frame when
 * auto-simulation is on. TryGetBranchGraph converts its nodes into a ProceduralBranchGraph for
 * other code.
 */
using System.Collections.Generic;
using EasyButtons;
using Assets.Code.ProceduralStructures;
using UnityEngine;

namespace Assets.TheDemo.Scripts.SpaceColonization
{
    public class SpaceColonizationBehaviour : MonoBehaviour, IProceduralBranchGraphProvider
    {
        [SerializeReference] private SpaceColonizationSystem _system;

        [SerializeField] private bool _autoSimulate;

        public List<SCNode> Nodes => _system.Nodes;

        [Button]
        private void Initialize()
        {
            _system?.Initialize();
        }

        /// <summary>
        /// Reports no graph unless the system exists, is initialized and has at least one node. The
        /// adapter runs again on each successful call.
        /// </summary>
        public bool TryGetBranchGraph(out ProceduralBranchGraph graph)
        {
            if (_system == null || !_system.IsInitialized || _system.Nodes == null || _system.Nodes.Count == 0)
            {
                graph = null;
                return false;
            }

            graph = ProceduralStructureAdapters.FromSpaceColonizationNodes(_system.Nodes);
            return true;
        }

        [Button]
        private void Simulate1000()
        {
            if (_system != null)
            {
                for (int i = 0; i < 1000; i++)
                {
                    _system.SimulateStep();
                }
            }
        }

        private void Update()
        {
            // Both guards skip the frame rather than step a system that has no data.
            if (_system == null || !_system.IsInitialized)
                return;

            if (_system.Nodes == null || _system.Attractors == null)
                return;

            if (_autoSimulate)
                _system.SimulateStep();
        }

        private float _lineWidthPerIteration = 0.1f;
        
        [Header("Render")]
        [SerializeField] private bool _drawAttractors = true;
        [SerializeField] private bool _drawNodes = true;
        [SerializeField] private bool _drawBranchLines = true;
        [SerializeField] private bool _drawLeafs = true;
        [SerializeField] private Gradient _drawGradient = new Gradient();
        [SerializeField] private float _maxThickness = 8;
        [SerializeField, Range(1, 50)] private float _thicknessDivider = 10;

        [Header("Saving")]
        [Tooltip("Define path for saving the asset")]
        [SerializeField] private string _pathToSaveFile = "Assets/SCGraph.asset";
    }
}
