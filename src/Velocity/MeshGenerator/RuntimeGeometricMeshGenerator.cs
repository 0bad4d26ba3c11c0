/*
 * Builds a procedural mesh from the selected generator's settings plus a list of modifier slots
 * and shows it through the MeshFilter, in both edit and play mode. Update rebuilds only when the
 * component is marked dirty or a text fingerprint of its inputs differs from the last build, and
 * no more often than MaxUpdatesPerSecond in real time. GenerateNow is the only place a build
 * happens; it hands generator, settings, modifier instances and options to the pipeline. An owner
 * instance ID is stored with the mesh so that only the component that built a mesh ever destroys
 * it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace Velocity.MeshGenerator
{
    [ExecuteAlways]
    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshRenderer))]
    public sealed class RuntimeGeometricMeshGenerator : MonoBehaviour
    {
        /// <summary>
        /// Index into the generator registry; every read clamps it, so an out-of-range value picks
        /// the first or last generator.
        /// </summary>
        public int GeneratorIndex;
        public bool SmoothNormals = true;
        public Vector3 Scale = Vector3.one;

        public bool GenerateInEditMode = true;
        public bool GenerateInPlayMode = true;
        /// <summary>
        /// Zero or less removes the throttle; 20 allows one build per 0.05 s.
        /// </summary>
        public float MaxUpdatesPerSecond = 20f;

        /// <summary>
        /// One settings object per generator type; only the one matching the current generator is
        /// built from and fingerprinted, and the others keep their values for when the generator is
        /// switched back.
        /// </summary>
        public TorusSettings TorusSettings = new TorusSettings();
        public TorusKnotTubeSettings TorusKnotTubeSettings = new TorusKnotTubeSettings();
        public SuperformulaSurfaceSettings SuperformulaSurfaceSettings = new SuperformulaSurfaceSettings();
        public DisplacedSuperquadricSettings DisplacedSuperquadricSettings = new DisplacedSuperquadricSettings();
        public MobiusStripSettings MobiusStripSettings = new MobiusStripSettings();
        public KleinBottleSettings KleinBottleSettings = new KleinBottleSettings();
        public SeashellSettings SeashellSettings = new SeashellSettings();
        public HelicoidSettings HelicoidSettings = new HelicoidSettings();
        public RomanSurfaceSettings RomanSurfaceSettings = new RomanSurfaceSettings();
        public LatheMeshSettings LatheMeshSettings = new LatheMeshSettings();
        public NoiseDisplacedSphereSettings NoiseDisplacedSphereSettings = new NoiseDisplacedSphereSettings();
        public SpikedBallSettings SpikedBallSettings = new SpikedBallSettings();

        /// <summary>
        /// Turned into a fresh list of modifier instances, in list order, for each build.
        /// </summary>
        public List<RuntimeMeshModifierSlot> Modifiers = new List<RuntimeMeshModifierSlot>();

        /// <summary>
        /// Starts true so the first Update after loading builds even if the fingerprint matches.
        /// </summary>
        [NonSerialized]
        private bool _dirty = true;
        /// <summary>
        /// Far in the past so the first build is never held back by the throttle.
        /// </summary>
        [NonSerialized]
        private float _lastGenerateTime = -1000f;
        /// <summary>
        /// The mesh last built and assigned; replacing or destroying it depends on
        /// _generatedMeshOwnerId matching this instance.
        /// </summary>
        [SerializeField, HideInInspector]
        private Mesh _generatedMesh;
        /// <summary>
        /// The instance that built _generatedMesh. A duplicate copies both, and must not destroy
        /// the mesh its original still shows.
        /// </summary>
        [SerializeField, HideInInspector]
        private int _generatedMeshOwnerId;
        /// <summary>
        /// Fingerprint of the inputs of the last build; Update compares each frame's fingerprint
        /// against it.
        /// </summary>
        [SerializeField, HideInInspector]
        private string _lastFingerprint;

        /// <summary>
        /// E.g. with 5 registered generators, index 7 reads as 4 and -2 as 0.
        /// </summary>
        public IGeometricMeshGenerator CurrentGenerator =>
            MeshGeneratorRegistry.Generators[Mathf.Clamp(GeneratorIndex, 0, MeshGeneratorRegistry.Generators.Length - 1)];

        /// <summary>
        /// Throws through GetSettingsFor when the current generator's settings type has no field
        /// here.
        /// </summary>
        public object CurrentSettings => GetSettingsFor(CurrentGenerator.SettingsType);

        /// <summary>
        /// Adds missing mesh components and forces a rebuild on the next Update.
        /// </summary>
        private void OnEnable()
        {
            EnsureComponents();
            MarkDirty();
        }

        /// <summary>
        /// Runs on inspector edits: keeps the index and rate in range, fills null modifier slots,
        /// and forces a rebuild.
        /// </summary>
        private void OnValidate()
        {
            GeneratorIndex = Mathf.Clamp(GeneratorIndex, 0, MeshGeneratorRegistry.Generators.Length - 1);
            MaxUpdatesPerSecond = Mathf.Max(0f, MaxUpdatesPerSecond);
            EnsureModifierSettings();
            MarkDirty();
        }

        /// <summary>
        /// The mode check comes first, then the change check, then the throttle; a change held back
        /// by the throttle still differs next frame, so it builds once the interval passes, e.g.
        /// last build at 10.00 s at 20 per second waits until 10.05 s.
        /// </summary>
        private void Update()
        {
            if (!ShouldGenerateInCurrentMode())
                return;

            string fingerprint = BuildFingerprint();
            if (!_dirty && fingerprint == _lastFingerprint)
                return;

            float minimumInterval = MaxUpdatesPerSecond <= 0f ? 0f : 1f / MaxUpdatesPerSecond;
            if (Time.realtimeSinceStartup - _lastGenerateTime < minimumInterval)
                return;

            GenerateNow();
        }

        /// <summary>
        /// Only a mesh this instance built is destroyed, so a duplicate leaves its source's mesh
        /// alone.
        /// </summary>
        private void OnDestroy()
        {
            if (_generatedMesh == null || _generatedMeshOwnerId != GetInstanceID())
                return;

            // Destroy is for play mode; edit mode needs DestroyImmediate.
            if (Application.isPlaying)
                Destroy(_generatedMesh);
            else
                DestroyImmediate(_generatedMesh);
        }

        public void MarkDirty() => _dirty = true;

        /// <summary>
        /// Builds unconditionally, ignoring the mode flags and throttle, and records the state that
        /// Update compares against.
        /// </summary>
        public void GenerateNow()
        {
            EnsureComponents();
            EnsureModifierSettings();

            // If the build throws, nothing below runs, so the old mesh, fingerprint and dirty flag
            // remain and Update tries again.
            var mesh = MeshGeneratorPipeline.BuildMesh(
                CurrentGenerator,
                CurrentSettings,
                CreateModifierInstances(),
                new MeshGeneratorOptions(SmoothNormals, Scale)
            );

            mesh.name = CurrentGenerator.DisplayName + "_Runtime";
            // DontSave keeps the generated mesh out of saved scenes.
            mesh.hideFlags = HideFlags.DontSave;

            var meshFilter = GetComponent<MeshFilter>();
            var previousMesh = _generatedMesh;
            // Ownership is read before the ID is overwritten, so a mesh referenced from a
            // duplicate is swapped out but not destroyed.
            bool ownsPreviousMesh = _generatedMeshOwnerId == GetInstanceID();
            _generatedMesh = mesh;
            _generatedMeshOwnerId = GetInstanceID();
            meshFilter.sharedMesh = _generatedMesh;

            if (previousMesh != null && previousMesh != _generatedMesh && ownsPreviousMesh)
            {
                if (Application.isPlaying)
                    Destroy(previousMesh);
                else
                    DestroyImmediate(previousMesh);
            }

            // Rebuilt here rather than passed in because GenerateNow can be called without Update.
            _lastFingerprint = BuildFingerprint();
            _lastGenerateTime = Time.realtimeSinceStartup;
            _dirty = false;
        }

        public void SetGenerator(int index)
        {
            GeneratorIndex = Mathf.Clamp(index, 0, MeshGeneratorRegistry.Generators.Length - 1);
            MarkDirty();
        }

        /// <summary>
        /// Appends a new slot at the end of the list and returns it so the caller can set it up;
        /// the next Update rebuilds.
        /// </summary>
        public RuntimeMeshModifierSlot AddModifier(int modifierIndex)
        {
            var slot = new RuntimeMeshModifierSlot(modifierIndex);
            Modifiers.Add(slot);
            MarkDirty();
            return slot;
        }

        public void ClearModifiers()
        {
            Modifiers.Clear();
            MarkDirty();
        }

        /// <summary>
        /// Matches the exact type, not base types; any other type throws NotSupportedException.
        /// </summary>
        public object GetSettingsFor(Type settingsType)
        {
            if (settingsType == typeof(TorusSettings)) return TorusSettings;
            if (settingsType == typeof(TorusKnotTubeSettings)) return TorusKnotTubeSettings;
            if (settingsType == typeof(SuperformulaSurfaceSettings)) return SuperformulaSurfaceSettings;
            if (settingsType == typeof(DisplacedSuperquadricSettings)) return DisplacedSuperquadricSettings;
            if (settingsType == typeof(MobiusStripSettings)) return MobiusStripSettings;
            if (settingsType == typeof(KleinBottleSettings)) return KleinBottleSettings;
            if (settingsType == typeof(SeashellSettings)) return SeashellSettings;
            if (settingsType == typeof(HelicoidSettings)) return HelicoidSettings;
            if (settingsType == typeof(RomanSurfaceSettings)) return RomanSurfaceSettings;
            if (settingsType == typeof(LatheMeshSettings)) return LatheMeshSettings;
            if (settingsType == typeof(NoiseDisplacedSphereSettings)) return NoiseDisplacedSphereSettings;
            if (settingsType == typeof(SpikedBallSettings)) return SpikedBallSettings;
            throw new NotSupportedException("No settings object has been registered for " + settingsType.Name + ".");
        }

        private bool ShouldGenerateInCurrentMode()
        {
            return Application.isPlaying ? GenerateInPlayMode : GenerateInEditMode;
        }

        private void EnsureComponents()
        {
            if (GetComponent<MeshFilter>() == null)
                gameObject.AddComponent<MeshFilter>();

            if (GetComponent<MeshRenderer>() == null)
                gameObject.AddComponent<MeshRenderer>();
        }

        /// <summary>
        /// Replaces null entries with fresh slots and lets each slot create its settings;
        /// CreateModifierInstances relies on this having run first.
        /// </summary>
        private void EnsureModifierSettings()
        {
            for (int i = 0; i < Modifiers.Count; i++)
            {
                if (Modifiers[i] == null)
                    Modifiers[i] = new RuntimeMeshModifierSlot();
                Modifiers[i].EnsureSettings();
            }
        }

        /// <summary>
        /// Copies each slot's enabled flag and settings into a new instance, for every slot whether
        /// enabled or not.
        /// </summary>
        private List<MeshModifierInstance> CreateModifierInstances()
        {
            var instances = new List<MeshModifierInstance>(Modifiers.Count);
            for (int i = 0; i < Modifiers.Count; i++)
            {
                var slot = Modifiers[i];
                slot.EnsureSettings();
                instances.Add(new MeshModifierInstance(slot.GetModifier())
                {
                    Enabled = slot.Enabled,
                    Settings = slot.Settings
                });
            }
            return instances;
        }

        /// <summary>
        /// Writes each value followed by '|', e.g. index 2, smooth normals on and scale (1,1,1)
        /// begin "2|True|1;1;1|"; only public instance fields of settings objects count, so other
        /// changes need MarkDirty.
        /// </summary>
        private string BuildFingerprint()
        {
            var builder = new StringBuilder(1024);
            AppendValue(builder, GeneratorIndex);
            AppendValue(builder, SmoothNormals);
            AppendValue(builder, Scale);
            AppendObject(builder, CurrentSettings);
            AppendValue(builder, Modifiers.Count);

            for (int i = 0; i < Modifiers.Count; i++)
            {
                var slot = Modifiers[i];
                // A null slot writes a marker so later slots keep their positions in the text.
                if (slot == null)
                {
                    AppendValue(builder, "null");
                    continue;
                }

                slot.EnsureSettings();
                AppendValue(builder, slot.Enabled);
                AppendValue(builder, slot.ModifierIndex);
                AppendObject(builder, slot.Settings);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Writes each public field's name then its value; a field holding an object adds only its
        /// ToString text, not its contents.
        /// </summary>
        private static void AppendObject(StringBuilder builder, object value)
        {
            if (value == null)
            {
                AppendValue(builder, "null");
                return;
            }

            var fields = value.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public);
            for (int i = 0; i < fields.Length; i++)
            {
                AppendValue(builder, fields[i].Name);
                AppendValue(builder, fields[i].GetValue(value));
            }
        }

        private static void AppendValue(StringBuilder builder, object value)
        {
            // A Vector3's own text rounds to two decimals, so its parts are written in full.
            if (value is Vector3 vector)
                value = vector.x + ";" + vector.y + ";" + vector.z;
            // A null value and the string "null" write the same text.
            builder.Append(value != null ? value.ToString() : "null");
            builder.Append('|');
        }
    }
}
