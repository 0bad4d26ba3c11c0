namespace Assets.Code.ProceduralStructures
{
    /// <summary>
    /// Optional pull-based access to a procedural branch graph.
    /// </summary>
    public interface IProceduralBranchGraphProvider
    {
        /// <summary>
        /// Returns false when no graph is available, and graph should then be ignored.
        /// </summary>
        bool TryGetBranchGraph(out ProceduralBranchGraph graph);
    }
}
