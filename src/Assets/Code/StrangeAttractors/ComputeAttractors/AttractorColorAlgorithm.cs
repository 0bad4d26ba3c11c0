/*
 * Colour schemes for attractors, split by the comments into five gradient modes and four texture
 * modes; values are implicit, so Gradient_Velocity is 0 and Texture_VelocityXY is 5.
 */
namespace Assets.Code.StrangeAttractors.ComputeAttractors
{
    public enum AttractorColorAlgorithm
    {
        //Gradient mode
        Gradient_Velocity,
        Gradient_DistanceFromOrigin,
        Gradient_IterationIndex,
        Gradient_Curvature,
        Gradient_OrbitalEnergy,
        //Texture mode
        Texture_VelocityXY,
        Texture_VelocityXZ,
        Texture_PhaseSpaceMapping,
        Texture_CylindericalCoordinates
    };
}
