/*
 * Holds two flags fixed at construction: whether a button input came from an analog source, and
 * whether it came from a gamepad.
 */
namespace InputActionsSystem
{
    public class ButtonInputContext
    {
        public bool AnalogSource { get; }
        public bool IsGamepad { get; }

        public ButtonInputContext(bool analogSource, bool isGamepad)
        {
            AnalogSource = analogSource;
            IsGamepad = isGamepad;
        }
    }
}
