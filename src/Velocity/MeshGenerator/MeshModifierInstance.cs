namespace Velocity.MeshGenerator
{
    /// <summary>
    /// One entry of a modifier stack: the modifier, its settings and whether it runs.
    /// </summary>
    public sealed class MeshModifierInstance
    {
        public MeshModifierInstance(IGeometricMeshModifier modifier)
        {
            Modifier = modifier;
        }

        public IGeometricMeshModifier Modifier { get; }
        public bool Enabled { get; set; } = true;
        public object Settings { get; set; }
    }
}
