/// <summary>
/// Three position choices with implicit values, starting from Middle at 0.
/// </summary>
public enum Position
{
    Middle,
    Bottom,
    Bottom02
}
