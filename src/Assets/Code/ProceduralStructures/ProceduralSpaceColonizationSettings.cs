/*
 * Serializable set of space-colonization tuning values edited in the inspector. Clone copies all
 * ten fields into a new instance, so a caller can change the copy without affecting the original.
 */
using System;
using UnityEngine;

namespace Assets.Code.ProceduralStructures
{
    [Serializable]
    public class ProceduralSpaceColonizationSettings
    {
        public int SimulationSteps = 120;
        public bool IsOpenSystem = true;
        public float AttractorKillDistance = 0.4f;
        public float AttractorInfluenceDistance = 3.5f;
        public float NodeStep = 0.1f;
        /// <summary>
        /// Range limits only the inspector slider; code can still assign values outside 0 to 1.
        /// </summary>
        [Range(0f, 1f)]
        public float PreviousBranchAngleBlendWeight;
        public int MaxNodeCount = 20000;
        public int MaxNewNodesPerStep = 1024;
        public int MaxStalledSteps = 8;
        public bool StopWhenAttractorsUnchanged = true;

        public ProceduralSpaceColonizationSettings Clone()
        {
            return new ProceduralSpaceColonizationSettings
            {
                SimulationSteps = SimulationSteps,
                IsOpenSystem = IsOpenSystem,
                AttractorKillDistance = AttractorKillDistance,
                AttractorInfluenceDistance = AttractorInfluenceDistance,
                NodeStep = NodeStep,
                PreviousBranchAngleBlendWeight = PreviousBranchAngleBlendWeight,
                MaxNodeCount = MaxNodeCount,
                MaxNewNodesPerStep = MaxNewNodesPerStep,
                MaxStalledSteps = MaxStalledSteps,
                StopWhenAttractorsUnchanged = StopWhenAttractorsUnchanged
            };
        }
    }
}
