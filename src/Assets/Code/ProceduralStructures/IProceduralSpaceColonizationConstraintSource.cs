/*
 * Declares a constraint source for space colonization: it reports a placement mode and a
 * growth-constraint mode, and answers yes or no for one point or for one segment.
 */
using UnityEngine;

namespace Assets.Code.ProceduralStructures
{
    /// <summary>
    /// Constraint source for space colonization.
    /// </summary>
    public interface IProceduralSpaceColonizationConstraintSource
    {
        ProceduralSpaceColonizationPlacementMode PlacementMode { get; }
        ProceduralSpaceColonizationGrowthConstraintMode GrowthConstraintMode { get; }
        bool TryValidateSegment(Vector3 start, Vector3 end);
        bool TryValidatePoint(Vector3 point);
    }
}
