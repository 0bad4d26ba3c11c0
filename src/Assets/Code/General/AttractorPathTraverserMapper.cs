/*
 * Feeds the positions from a StrangeAttractorProvider into the ParticlePathTraverser on the same
 * GameObject. Awake caches the traverser and disables this component if there is none. Start
 * checks the provider, subscribes to OnParticleDataCalculated when auto-update is on, and then
 * either starts a traversal with Run or only loads the points with UpdatePointData. Later data
 * events go through OnAttractorDataCalculated to RefreshData, which passes the new positions to
 * UpdatePointData. Each path needs at least two positions; with fewer, the traverser is not
 * called.
 */
using Assets.Code.StrangeAttractors.ComputeAttractors;
using UnityEngine;
using EasyButtons;

namespace Assets.Code.General
{
    [RequireComponent(typeof(Velocity.Code.Util.ParticlePathTraverser))]
    public class AttractorPathTraverserMapper : MonoBehaviour
    {
        [Header("References")]
        [SerializeField]
        private StrangeAttractorProvider _attractorProvider;

        [Header("Settings")]
        [SerializeField]
        private bool _runOnStart = true;

        [SerializeField]
        private bool _autoUpdateOnDataChange = true;

        [Header("Debug")]
        [SerializeField]
        private bool _logDataUpdates = false;

        /// <summary>
        /// Set in Awake, and also by OnValidate in the editor, so the inspector-side reference
        /// exists before play starts.
        /// </summary>
        private Velocity.Code.Util.ParticlePathTraverser _pathTraverser;
        /// <summary>
        /// Becomes true only after Initialize or InitializeAndRun has passed at least two points to
        /// the traverser; RefreshData never sets it. Read through HasInitialized.
        /// </summary>
        private bool _hasInitialized = false;

        private void Awake()
        {
            // Get the ParticlePathTraverser component from this GameObject
            _pathTraverser = GetComponent<Velocity.Code.Util.ParticlePathTraverser>();
            if (_pathTraverser == null)
            {
                Debug.LogError("AttractorPathMapper requires ParticlePathTraverser component on the same GameObject!");
                // A component disabled during Awake does not receive Start, so no subscription is
                // made and no traversal begins.
                enabled = false;
                return;
            }
        }

        private void Start()
        {
            if (_attractorProvider == null)
            {
                Debug.LogError("StrangeAttractorProvider is not assigned to AttractorPathMapper!");
                // Returning here leaves no listener and no data loaded; Initialize and
                // InitializeAndRun also return quietly while the provider is unassigned.
                return;
            }

            // Subscribe to attractor data updates
            if (_autoUpdateOnDataChange)
            {
                // OnDestroy removes this listener under the same flag.
                _attractorProvider.OnParticleDataCalculated.AddListener(OnAttractorDataCalculated);
            }

            // Initialize and optionally start traversal
            if (_runOnStart)
            {
                InitializeAndRun();
            }
            else
            {
                Initialize();
            }
        }

        private void Initialize()
        {
            if (_attractorProvider == null)
                return;

            var particlePositions = _attractorProvider.GetParticlePositions();
            // With fewer than two positions, the traverser keeps whatever data it had and
            // _hasInitialized is left unchanged.
            if (particlePositions.Count < 2)
            {
                if (_logDataUpdates)
                    Debug.LogWarning("AttractorPathMapper: Not enough particle positions to initialize path.");
                return;
            }

            // Loads the points without calling Run; InitializeAndRun differs only in calling Run
            // instead.
            _pathTraverser.UpdatePointData(particlePositions);
            _hasInitialized = true;

            if (_logDataUpdates)
                Debug.Log($"AttractorPathMapper: Initialized with {particlePositions.Count} points.");
        }

        /// <summary>
        /// EasyButtons shows this method as a button in the inspector.
        /// </summary>
        [Button]
        private void InitializeAndRun()
        {
            if (_attractorProvider == null)
                return;

            var particlePositions = _attractorProvider.GetParticlePositions();
            if (particlePositions.Count < 2)
            {
                if (_logDataUpdates)
                    Debug.LogWarning("AttractorPathMapper: Not enough particle positions to start traversal.");
                return;
            }

            _pathTraverser.Run(particlePositions);
            _hasInitialized = true;

            if (_logDataUpdates)
                Debug.Log($"AttractorPathMapper: Started traversal with {particlePositions.Count} points.");
        }

        public void RefreshData()
        {
            // Unlike Initialize, this leaves _hasInitialized untouched and only ever calls
            // UpdatePointData, never Run.
            var particlePositions = _attractorProvider.GetParticlePositions();
            if (particlePositions.Count < 2)
            {
                if (_logDataUpdates)
                    Debug.LogWarning("AttractorPathMapper: Not enough particle positions after data calculation.");
                return;
            }

            _pathTraverser.UpdatePointData(particlePositions);

            if (_logDataUpdates)
                Debug.Log($"AttractorPathMapper: Updated path with {particlePositions.Count} points.");
        }

        public void ManualInitialize()
        {
            Initialize();
        }

        public void ManualInitializeAndRun()
        {
            InitializeAndRun();
        }

        private void OnAttractorDataCalculated()
        {
            // With auto-update off only the data-change event is ignored; RefreshData still pulls the
            // new data.
            if (!_autoUpdateOnDataChange)
                return;

            RefreshData();
        }

        public void ForceRecalculateAttractor()
        {
            if (_attractorProvider != null)
            {
                // Unity's SendMessage calls any method named Calculate on the components of the
                // provider's GameObject; DontRequireReceiver suppresses the error when none
                // exists.
                _attractorProvider.SendMessage("Calculate", SendMessageOptions.DontRequireReceiver);
            }
        }

        public bool HasInitialized => _hasInitialized;
        public StrangeAttractorProvider AttractorProvider
        {
            get => _attractorProvider;
            // Assigning a new provider does not move the data-change subscription made in Start,
            // which stays on the old provider.
            set => _attractorProvider = value;
        }
        public Velocity.Code.Util.ParticlePathTraverser PathTraverser => _pathTraverser;

        private void OnDestroy()
        {
            // Clean up event subscriptions
            if (_attractorProvider != null && _autoUpdateOnDataChange)
            {
                _attractorProvider.OnParticleDataCalculated.RemoveListener(OnAttractorDataCalculated);
            }
        }

        private void OnValidate()
        {
            if (_pathTraverser == null)
            {
                // OnValidate runs in the editor when values change, so the cached reference is
                // filled even before Awake.
                _pathTraverser = GetComponent<Velocity.Code.Util.ParticlePathTraverser>();
            }
        }


    }
}
