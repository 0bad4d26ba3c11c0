/*
 * Five branch node kinds, each pinned to an explicit integer from 0 to 4.
 */
namespace Assets.Code.ProceduralStructures
{
    public enum ProceduralBranchNodeTopologyKind
    {
        Isolated = 0,
        Root = 1,
        Chain = 2,
        Fork = 3,
        Leaf = 4
    }
}
