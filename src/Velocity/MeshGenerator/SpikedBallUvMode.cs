using UnityEngine;

namespace Velocity.MeshGenerator
{
    /// <summary>
    /// How texture coordinates are laid out on a spiked sphere.
    /// </summary>
    public enum SpikedBallUvMode
    {
        Spherical,
        SpikeLocal,
    }
}
