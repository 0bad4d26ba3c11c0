/*
 * Declares six noise type choices; Perlin comes first, so it is the default value 0.
 */
using UnityEngine;

namespace Velocity.MeshGenerator
{
    public enum MeshNoiseType
    {
        Perlin,
        Billow,
        Ridged,
        Sine,
        Value,
        Cellular,
    }
}
