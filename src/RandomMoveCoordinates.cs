/// <summary>
/// Axis choice for random movement: none, one of three planes, or all three axes.
/// </summary>
public enum RandomMoveCoordinates
{
    None,
    XY,
    XZ,
    YZ,
    XYZ
}
