/*
 * Two placement modes, Surface as 0 and Volume as 1, reported by a constraint source.
 */
namespace Assets.Code.ProceduralStructures
{
    public enum ProceduralSpaceColonizationPlacementMode
    {
        Surface = 0,
        Volume = 1
    }
}
