namespace Assets.Code.ProceduralStructures
{
    /// <summary>
    /// Optional pull-based access to an ordered point path.
    /// </summary>
    public interface IProceduralPointPathProvider
    {
        /// <summary>
        /// Returns false when no path is available, and path should then be ignored.
        /// </summary>
        bool TryGetPointPath(out ProceduralPointPath path);
    }
}
