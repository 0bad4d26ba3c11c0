/*
 * Serializable attractor for colonization that holds only a Vector3 position.
 */
using System;

using UnityEngine;

namespace Assets.Code.ProceduralStructures
{
    [Serializable]
    public struct ProceduralSpaceColonizationAttractorPoint
    {
        public Vector3 Position;
    }
}
