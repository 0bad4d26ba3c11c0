/*
 * Declares the three axis choices X, Y and Z, with the values 0, 1 and 2.
 */
namespace Velocity.MeshGenerator
{
    public enum MeshAxis
    {
        X,
        Y,
        Z,
    }
}
