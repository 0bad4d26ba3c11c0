/*
 * Builds a demo preview under this object: a space-colonization branch mesh at x=-4.5, an L-system
 * branch mesh at x=4.5, and a Lorenz attractor drawn as a line. Every object, mesh and material it
 * creates goes into _spawnedObjects, and BuildExampleNow clears them before building again. Start
 * builds once. Inspector edits call OnValidate, which queues one rebuild for Update to carry out.
 * Both branch examples follow the same order: CreateBranchObject sets up the mesh, material and
 * generator, the provider is configured and rebuilt, FinalizeBranchObject links it and generates
 * the mesh, and an optional VFX object reads the same provider.
 */
using System.Collections.Generic;
using Assets.TheDemo.Scripts.LSystems;
using Assets.TheDemo.Scripts.StrangeAttractors;
using UnityEngine;
using UnityEngine.VFX;

namespace Assets.Code.ProceduralStructures
{
    public class ProceduralStructureExampleBootstrap : MonoBehaviour
    {
        [SerializeField] private int _spaceColonizationSimulationSteps = 120;
        [SerializeField] private int _spaceColonizationAttractorCount = 250;
        [SerializeField] private int _lSystemIterations = 4;
        [SerializeField] private int _attractorPointCount = 4000;
        [SerializeField] private bool _drawDebugSpheres = true;
        [SerializeField] private Material _overrideMaterial;
        [SerializeField] private VisualEffectAsset _branchVfxAsset;
        [SerializeField] private bool _animateGrowthPreview;
        [SerializeField] private bool _useNormalizedGrowthPreview = true;
        [SerializeField, Range(0f, 1f)] private float _previewNormalizedGrowth = 1f;
        [SerializeField, Range(0f, 1f)] private float _previewNormalizedGrowthWindow = 1f;
        [SerializeField] private float _previewGrowthStep = float.MaxValue;
        [SerializeField] private float _previewGrowthStepsPerSecond = 20f;
        [SerializeField] private int _previewRadialSegments = 10;
        [SerializeField] private float _previewSproutThickness = 0.002f;
        [SerializeField, Range(0f, 1f)] private float _previewLocalThicknessWeight = 0.2f;
        [SerializeField] private float _previewDownstreamThicknessExponent = 2.5f;
        [SerializeField] private float _previewGlobalThicknessExponent = 1.75f;
        [SerializeField] private float _previewTipDemand = 1f;
        [SerializeField] private float _previewRadiusExponent = 2f;
        [SerializeField] private bool _spawnVfxPreview = true;

        /// <summary>
        /// Every spawned object, mesh and material is tracked here so a rebuild can destroy the
        /// previous preview before creating a new one.
        /// </summary>
        private readonly List<Object> _spawnedObjects = new();
        /// <summary>
        /// Set by QueueRebuild; Update clears it and rebuilds once, so repeated requests within a
        /// frame add nothing.
        /// </summary>
        private bool _rebuildQueued;

        [ContextMenu("Build Example Now")]
        public void BuildExampleNow()
        {
            // Clearing first makes each build replace the previous preview instead of stacking a
            // second copy on top of it.
            ClearSpawned();
            BuildSpaceColonizationExample();
            BuildLSystemExample();
            BuildAttractorExample();
        }

        private void Start()
        {
            BuildExampleNow();
        }

        private void Update()
        {
            // Update only acts when OnValidate has queued a rebuild.
            if (!_rebuildQueued)
            {
                return;
            }

            // The flag is cleared before building, so one queued request produces exactly one
            // rebuild.
            _rebuildQueued = false;
            BuildExampleNow();
        }

        private void BuildSpaceColonizationExample()
        {
            // The two branch examples sit 9 units apart on either side of this object, and each
            // VFX object uses the same offset.
            var branchObject = CreateBranchObject("SpaceColonizationGraph", new Vector3(-4.5f, 0f, 0f));
            var provider = branchObject.AddComponent<ProceduralExampleSpaceColonizationGraphProviderComponent>();
            // The bounds span y from -0.5 to 4.5 around the root at the origin.
            provider.Configure(
                rootPosition: Vector3.zero,
                bounds: new Bounds(new Vector3(0f, 2f, 0f), new Vector3(8f, 5f, 8f)),
                simulationSteps: _spaceColonizationSimulationSteps,
                numAttractors: _spaceColonizationAttractorCount,
                widthSettings: CreatePreviewWidthSettings(4.5f, 0.08f));
            // The graph must exist before FinalizeBranchObject, which reads it and generates the
            // mesh from it.
            provider.RebuildGraph();

            FinalizeBranchObject(branchObject, provider);

            CreateBranchVfxObject(
                "SpaceColonizationGraph_VFX",
                new Vector3(-4.5f, 0f, 0f),
                provider);
        }

        private void BuildLSystemExample()
        {
            var branchObject = CreateBranchObject("LSystemGraph", new Vector3(4.5f, 0f, 0f));
            var provider = branchObject.AddComponent<ProceduralLSystemGraphProviderComponent>();
            // Starting from X, each iteration rewrites every X as F[+X][-X]FX and every F as FF.
            // After one iteration the string is F[+X][-X]FX; after two, each of its F becomes FF
            // and each X expands again. Branches turn by 25 degrees and each step has length 0.35.
            provider.Configure(
                new LSystemConfiguration
                {
                    Axiom = "X",
                    Iterations = _lSystemIterations,
                    Rules = new List<LSystemRule>
                    {
                        new() { Variable = 'X', Rule = "F[+X][-X]FX" },
                        new() { Variable = 'F', Rule = "FF" }
                    }
                },
                new LSystemVisualisationConfiguration
                {
                    Angle = 25f,
                    Length = 0.35f
                },
                widthSettings: CreatePreviewWidthSettings(4f, 0.06f));
            provider.RebuildGraph();

            FinalizeBranchObject(branchObject, provider);

            CreateBranchVfxObject(
                "LSystemGraph_VFX",
                new Vector3(4.5f, 0f, 0f),
                provider);
        }

        private void BuildAttractorExample()
        {
            var attractor = new LorenzAttractor();
            attractor.Initialize();

            var points = new List<Vector4>();
            attractor.StrangeAttractors(_attractorPointCount, points, true, 2000);

            var worldPoints = new List<Vector3>(points.Count);
            foreach (var point in points)
            {
                // Scales the attractor down and lifts it 4 units: a point (10, 20, 30) becomes
                // (1.2, 6.4, 3.6).
                worldPoints.Add(new Vector3(point.x, point.y, point.z) * 0.12f + new Vector3(0f, 4f, 0f));
            }

            var pointPath = ProceduralStructureAdapters.FromOrderedPoints(worldPoints, false, 0.03f);
            var go = new GameObject("StrangeAttractorPath");
            go.transform.SetParent(transform, false);
            // Tracked so ClearSpawned removes the line on rebuild.
            _spawnedObjects.Add(go);

            var lineRenderer = go.AddComponent<LineRenderer>();
            // positionCount is set first because SetPosition only accepts indices below it.
            lineRenderer.positionCount = pointPath.Points.Count;
            lineRenderer.widthMultiplier = 0.05f;
            lineRenderer.material = GetOrCreateMaterial(new Color(0.35f, 0.85f, 1f, 1f), false);
            // Local-space positions keep the line attached to this object, since the child sits at
            // its origin after SetParent with worldPositionStays false.
            lineRenderer.useWorldSpace = false;
            lineRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            lineRenderer.receiveShadows = false;
            lineRenderer.startColor = new Color(0.35f, 0.85f, 1f, 1f);
            // The line's color blends from the start color to the end color along its length.
            lineRenderer.endColor = new Color(1f, 0.55f, 0.15f, 1f);
            for (var i = 0; i < pointPath.Points.Count; i++)
            {
                lineRenderer.SetPosition(i, pointPath.Points[i].Position);
            }
        }

        private GameObject CreateBranchObject(string name, Vector3 localPosition)
        {
            var branchObject = new GameObject(name);
            branchObject.transform.SetParent(transform, false);
            branchObject.transform.localPosition = localPosition;
            _spawnedObjects.Add(branchObject);

            var meshFilter = branchObject.AddComponent<MeshFilter>();
            var mesh = new Mesh
            {
                name = name + "_Mesh"
            };
            meshFilter.sharedMesh = mesh;
            // A Mesh is not a component and does not go away with its GameObject, so it is tracked
            // separately for ClearSpawned.
            _spawnedObjects.Add(mesh);

            var meshRenderer = branchObject.AddComponent<MeshRenderer>();
            meshRenderer.sharedMaterial = GetOrCreateMaterial(new Color(0.62f, 0.45f, 0.28f, 1f), true);

            // Only growth and thickness settings are given here; FinalizeBranchObject sets the
            // graph source later, once the provider exists.
            var generator = branchObject.AddComponent<ProceduralBranchMeshGeneratorComponent>();
            generator.Configure(
                _previewGrowthStep,
                _useNormalizedGrowthPreview,
                _previewNormalizedGrowth,
                _previewSproutThickness,
                _previewLocalThicknessWeight,
                _previewDownstreamThicknessExponent,
                _previewGlobalThicknessExponent,
                _previewRadialSegments,
                _animateGrowthPreview,
                _previewGrowthStepsPerSecond);

            return branchObject;
        }

        private void FinalizeBranchObject(GameObject branchObject, IProceduralBranchGraphProvider graphProvider)
        {
            var generator = branchObject.GetComponent<ProceduralBranchMeshGeneratorComponent>();

            // A provider that is not a MonoBehaviour is not assigned as the generator's source.
            if (graphProvider is MonoBehaviour sourceBehaviour)
            {
                generator.SetGraphSource(sourceBehaviour);
            }

            // The graph is read here only for the log line.
            if (graphProvider.TryGetBranchGraph(out var graph))
            {
                Debug.Log($"{branchObject.name} graph: nodes={graph.Nodes.Count}, edges={graph.Edges.Count}");
            }
            generator.GenerateMesh();

            var meshFilter = branchObject.GetComponent<MeshFilter>();
            Debug.Log($"create branchobject triangle count: {meshFilter.sharedMesh.triangles.Length}, vert count: {meshFilter.sharedMesh.vertexCount}");

            if (_drawDebugSpheres)
            {
                // Yellow marks the branch object's origin and green marks the first graph node.
                // Both are children of the branch object and are also tracked in _spawnedObjects.
                CreateDebugMarker(branchObject.transform, Vector3.zero, Color.yellow, 0.2f);
                if (graphProvider.TryGetBranchGraph(out graph) && graph.Nodes.Count > 0)
                {
                    CreateDebugMarker(branchObject.transform, graph.Nodes[0].Position, Color.green, 0.12f);
                }
            }

        }

        private void CreateBranchVfxObject(string name, Vector3 localPosition, MonoBehaviour graphProvider)
        {
            var vfxAsset = GetBranchVfxAsset();
            // The VFX preview is skipped when it is turned off, when no asset is set, or when
            // there is no provider.
            if (!_spawnVfxPreview || vfxAsset == null || graphProvider == null)
            {
                return;
            }

            var vfxObject = new GameObject(name);
            vfxObject.transform.SetParent(transform, false);
            vfxObject.transform.localPosition = localPosition;
            _spawnedObjects.Add(vfxObject);

            var visualEffect = vfxObject.AddComponent<VisualEffect>();
            visualEffect.visualEffectAsset = vfxAsset;

            var dataProvider = vfxObject.AddComponent<ProceduralBranchVFXDataProvider>();
            // The visible range runs from growth minus window, clamped to 0, up to growth. With 1
            // and 1 the range is 0 to 1; with 0.8 and 0.3 it is 0.5 to 0.8.
            dataProvider.Configure(
                graphProvider,
                visualEffect,
                Mathf.Clamp01(_previewNormalizedGrowth - _previewNormalizedGrowthWindow),
                _previewNormalizedGrowth);
            // Pushes the provider's data to the effect once, right after it is configured.
            dataProvider.Refresh();
        }

        private ProceduralBranchWidthSettings CreatePreviewWidthSettings(
            float structuralRadiusScale,
            float minStructuralRadius)
        {
            // MaxStructuralRadius is fixed at 0.2. The scale and minimum come from each example:
            // 4.5 and 0.08 for space colonization, 4 and 0.06 for the L-system.
            return new ProceduralBranchWidthSettings
            {
                MinStructuralRadius = minStructuralRadius,
                MaxStructuralRadius = 0.2f,
                StructuralRadiusScale = structuralRadiusScale,
                TipDemand = _previewTipDemand,
                DemandRadiusExponent = _previewRadiusExponent
            };
        }

        private VisualEffectAsset GetBranchVfxAsset()
        {
            return _branchVfxAsset;
        }

        private void CreateDebugMarker(Transform parent, Vector3 localPosition, Color color, float scale)
        {
            var marker = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            marker.name = "DebugMarker";
            marker.transform.SetParent(parent, false);
            marker.transform.localPosition = localPosition;
            marker.transform.localScale = Vector3.one * scale;
            _spawnedObjects.Add(marker);

            var renderer = marker.GetComponent<MeshRenderer>();
            if (renderer != null)
            {
                renderer.sharedMaterial = GetOrCreateMaterial(color, true);
            }
        }

        /// <summary>
        /// Each call without an override makes a new Material instance, which ClearSpawned
        /// destroys with the preview.
        /// </summary>
        private Material GetOrCreateMaterial(Color color, bool preferLit)
        {
            if (_overrideMaterial != null)
            {
                // The override material is shared by everything and is never added to
                // _spawnedObjects, so ClearSpawned never destroys it.
                return _overrideMaterial;
            }

            // Takes the first shader found, in order HDRP, URP, then built-in. Lit shaders are
            // used for meshes and markers, unlit ones for the attractor line.
            var shader = preferLit
                ? Shader.Find("HDRP/Lit") ??
                  Shader.Find("Universal Render Pipeline/Lit") ??
                  Shader.Find("Standard")
                : Shader.Find("HDRP/Unlit") ??
                  Shader.Find("Universal Render Pipeline/Unlit") ??
                  Shader.Find("Unlit/Color") ??
                  Shader.Find("Standard");

            var material = new Material(shader);
            _spawnedObjects.Add(material);
            // HDRP and URP shaders expose _BaseColor, while the built-in ones use _Color.
            if (material.HasProperty("_BaseColor"))
            {
                material.SetColor("_BaseColor", color);
            }
            else if (material.HasProperty("_Color"))
            {
                material.color = color;
            }

            return material;
        }

        private void ClearSpawned()
        {
            // Entries that were already destroyed compare equal to null and are skipped.
            for (var i = _spawnedObjects.Count - 1; i >= 0; i--)
            {
                var spawnedObject = _spawnedObjects[i];
                if (spawnedObject == null)
                {
                    continue;
                }

                // Destroy is deferred and only allowed in play mode; in the editor,
                // DestroyImmediate removes the object at once.
                if (Application.isPlaying)
                {
                    Destroy(spawnedObject);
                }
                else
                {
                    DestroyImmediate(spawnedObject);
                }
            }

            _spawnedObjects.Clear();
        }

        private void OnValidate()
        {
            QueueRebuild();
        }

        private void QueueRebuild()
        {
            // Nothing is queued while the component is inactive, before the first build has
            // tracked anything, or while a rebuild is already pending.
            if (!isActiveAndEnabled || _spawnedObjects.Count == 0 || _rebuildQueued)
            {
                return;
            }

            _rebuildQueued = true;
        }
    }
}
