/*
 * Lets a source replace the requested end of a new segment with an adjusted end.
 */
using UnityEngine;

namespace Assets.Code.ProceduralStructures
{
    public interface IProceduralSpaceColonizationSegmentAdjustmentSource
    {
        bool TryAdjustSegmentEnd(Vector3 start, Vector3 requestedEnd, out Vector3 adjustedEnd);
    }
}
