/*
 * Scriptable asset that holds a branch graph, a strand set and a point path, each created
 * non-null; it is listed in the Unity Create menu.
 */
using UnityEngine;

namespace Assets.Code.ProceduralStructures
{
    [CreateAssetMenu(menuName = "Velocity/Procedural Structures/Structure Asset")]
    public class ProceduralStructureAsset : ScriptableObject
    {
        public ProceduralBranchGraph BranchGraph = new ProceduralBranchGraph();
        public ProceduralBranchStrandSet BranchStrands = new ProceduralBranchStrandSet();
        public ProceduralPointPath PointPath = new ProceduralPointPath();
    }
}
