/*
 * Reports how a space-colonization run ended: the stop reason, steps run, node and
 * remaining-attractor counts, stalled steps, and whether new nodes per step were clamped. None is
 * the first member, so a default result reads as None.
 */
namespace Assets.TheDemo.Scripts.SpaceColonization
{
    public enum SCSimulationStopReason
    {
        None,
        CompletedRequestedSteps,
        NotInitialized,
        NoNodesAvailable,
        NoAttractorsRemaining,
        MaxNodeCountReached,
        MaxStalledStepsReached
    }

    public struct SCSimulationResult
    {
        public SCSimulationStopReason StopReason;
        public int ExecutedSteps;
        public int NodeCount;
        public int RemainingAttractors;
        public int StalledSteps;
        public bool ClampedNewNodesPerStep;
    }
}
