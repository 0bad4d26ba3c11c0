/*
 * Serializable asset holding pre-built connection records and summary numbers about the structure
 * they came from. SetData replaces all of it at once. The buffer provider builds its buffer from
 * Connections and reads ConnectionCount and SourceMaxGenerationStep.
 */
using Assets.Code.ProceduralStructures;
using UnityEngine;

namespace Assets.Code.VFX
{
    [CreateAssetMenu(menuName = "Velocity/Procedural Structures/Branch VFX Data Asset")]
    public class ProceduralBranchVFXDataAsset : ScriptableObject
    {
        [SerializeField] private ProceduralBranchVFXConnectionRecord[] _connections = new ProceduralBranchVFXConnectionRecord[0];
        [SerializeField] private ProceduralStructureAsset _sourceAsset;
        [SerializeField] private int _sourceNodeCount;
        [SerializeField] private int _sourceMaxGenerationStep;

        public ProceduralBranchVFXConnectionRecord[] Connections => _connections;
        public ProceduralStructureAsset SourceAsset => _sourceAsset;
        /// <summary>
        /// Derived from the array length rather than stored, so it cannot drift from the data.
        /// </summary>
        public int ConnectionCount => _connections != null ? _connections.Length : 0;
        public int SourceNodeCount => _sourceNodeCount;
        public int SourceMaxGenerationStep => _sourceMaxGenerationStep;

        public void SetData(
            ProceduralBranchVFXConnectionRecord[] connections,
            ProceduralStructureAsset sourceAsset,
            int sourceNodeCount,
            int sourceMaxGenerationStep)
        {
            // Null becomes an empty array, so Connections is non-null after SetData; a non-null
            // array is stored by reference, not copied.
            _connections = connections ?? new ProceduralBranchVFXConnectionRecord[0];
            _sourceAsset = sourceAsset;
            // Negative counts are clamped to 0; e.g. -3 is stored as 0.
            _sourceNodeCount = Mathf.Max(0, sourceNodeCount);
            _sourceMaxGenerationStep = Mathf.Max(0, sourceMaxGenerationStep);
        }
    }
}
