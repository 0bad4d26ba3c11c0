/*
 * Maps a MeshAxis to its unit vector: X gives right, Z forward, and any other value up.
 */
using UnityEngine;

namespace Velocity.MeshGenerator
{
    internal static class ModifierMath
    {
        public static Vector3 Axis(MeshAxis axis)
        {
            return axis switch
            {
                MeshAxis.X => Vector3.right,
                MeshAxis.Z => Vector3.forward,
                _ => Vector3.up
            };
        }
    }
}
