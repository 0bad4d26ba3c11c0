/*
 * Four growth-constraint modes with explicit values 0 to 3, reported by a constraint source.
 */
namespace Assets.Code.ProceduralStructures
{
    public enum ProceduralSpaceColonizationGrowthConstraintMode
    {
        None = 0,
        StayInside = 1,
        PreferInside = 2,
        EnterAndExitAllowed = 3
    }
}
