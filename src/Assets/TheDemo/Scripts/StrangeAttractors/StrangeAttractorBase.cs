using System.Collections.Generic;
using UnityEngine;

namespace Assets.TheDemo.Scripts.StrangeAttractors
{
    /// <summary>
    /// A strange attractor integrated step by step; each recorded step is one point of its path.
    /// </summary>
    public abstract class StrangeAttractorBase
    {
        /// <summary>
        /// Adds count consecutive points of the path to points (xyz, w = 0). With skipInitial set,
        /// the first skipInitialIterations steps are integrated but not recorded, so the path starts
        /// on the attractor rather than at the seed.
        /// </summary>
        public abstract void StrangeAttractors(int count, List<Vector4> points, bool skipInitial, int skipInitialIterations);
    }
}
