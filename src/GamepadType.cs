/// <summary>
/// Four gamepad kinds: None, PlayStation, Xbox and Unknown, in that order.
/// </summary>
public enum GamepadType
{
    None,
    PlayStation,
    Xbox,
    Unknown
}
