/*
 * Gamepad inputs listed as eight axes followed by four buttons, with implicit values starting at
 * LeftStickX as 0.
 */
namespace Velocity.Code.EditorTools
{
    public enum GamepadAxis
    {
        LeftStickX,
        LeftStickY,
        RightStickX,
        RightStickY,
        LeftTrigger,
        RightTrigger,
        DPadX,
        DPadY,
        ButtonA,
        ButtonB,
        ButtonC,
        ButtonD,
    }
}
