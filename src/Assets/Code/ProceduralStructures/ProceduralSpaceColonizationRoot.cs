/*
 * Serializable colonization root: a start position, a starting direction and a starting segment
 * length.
 */
using System;

using UnityEngine;

namespace Assets.Code.ProceduralStructures
{
    [Serializable]
    public struct ProceduralSpaceColonizationRoot
    {
        public Vector3 Position;
        public Vector3 InitialDirection;
        public float InitialSegmentLength;
    }
}
