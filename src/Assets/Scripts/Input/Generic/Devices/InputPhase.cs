/*
 * Five phases an input can be in; Void is the first and the default.
 */
namespace RenviRel.Input.Generic.Devices
{
    public enum InputPhase
    {
        Void,
        Began,
        Moved,
        Stationary,
        Ended
    }
}
