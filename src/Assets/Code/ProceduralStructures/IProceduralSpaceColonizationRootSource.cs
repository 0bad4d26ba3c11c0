using System.Collections.Generic;

namespace Assets.Code.ProceduralStructures
{
    /// <summary>
    /// Root source that supplies origins for colonization.
    /// </summary>
    public interface IProceduralSpaceColonizationRootSource
    {
        /// <summary>
        /// Adds roots into the caller's list, so one list can serve several sources.
        /// </summary>
        void CollectRoots(List<ProceduralSpaceColonizationRoot> roots);
    }
}
