/*
 * Declares four lathe profile choices, from Vase to ColumnWave, numbered 0 to 3 in declaration
 * order.
 */
using UnityEngine;

namespace Velocity.MeshGenerator
{
    public enum LatheProfile
    {
        Vase,
        Hourglass,
        Pod,
        ColumnWave,
    }
}
