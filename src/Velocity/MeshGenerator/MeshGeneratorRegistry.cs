/*
 * Gives one shared instance of each mesh generator and modifier in two fixed arrays, which other
 * code selects from by position.
 */
namespace Velocity.MeshGenerator
{
    /// <summary>
    /// The generators, in the order of RuntimeGeometricMeshGenerator's settings fields
    /// (GeneratorIndex), and the modifiers (RuntimeMeshModifierSlot.ModifierIndex).
    /// </summary>
    public static class MeshGeneratorRegistry
    {
        /// <summary>
        /// Each entry's position is its GeneratorIndex, so inserting or reordering entries changes
        /// which generator an already stored index picks.
        /// </summary>
        public static IGeometricMeshGenerator[] Generators { get; } =
        {
            new TorusMeshGenerator(),
            new TorusKnotTubeGenerator(),
            new SuperformulaSurfaceGenerator(),
            new DisplacedSuperquadricGenerator(),
            new MobiusStripGenerator(),
            new KleinBottleGenerator(),
            new SeashellGenerator(),
            new HelicoidGenerator(),
            new RomanSurfaceGenerator(),
            new LatheMeshGenerator(),
            new NoiseDisplacedSphereGenerator(),
            new SpikedBallGenerator(),
        };

        /// <summary>
        /// ModifierIndex selects by position here too, so appending keeps earlier indices pointing
        /// at the same modifier.
        /// </summary>
        public static IGeometricMeshModifier[] Modifiers { get; } =
        {
            new BendModifier(),
            new TaperModifier(),
            new AxisTwistModifier(),
            new NoiseDisplaceModifier(),
            new RadialWaveModifier(),
            new SpherizeModifier(),
        };
    }
}
