using System.Collections.Generic;

namespace Assets.Code.ProceduralStructures
{
    /// <summary>
    /// Attractor source that supplies raw attractors for a colonization run.
    /// </summary>
    public interface IProceduralSpaceColonizationAttractorSource
    {
        /// <summary>
        /// Writes into a list owned by the caller instead of returning one.
        /// </summary>
        void CollectAttractors(List<ProceduralSpaceColonizationAttractorPoint> attractors);
    }
}
