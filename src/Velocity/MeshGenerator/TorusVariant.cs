/*
 * Declares four torus variants; Standard comes first, so it is the default zero value.
 */
using Unity.Mathematics;
using UnityEngine;

namespace Velocity.MeshGenerator
{
    public enum TorusVariant
    {
        Standard,
        EllipticalTube,
        OpenArc,
        TwistedTube,
    }
}
