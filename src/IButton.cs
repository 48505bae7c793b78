/*
 * Contract for buttons driven by pointer and navigation input; the takeover notification defaults
 * to doing nothing.
 */
using MibeNo;

public interface IButton
{
    enum State
    {
        Regular,
        Hovered,
        NotHovered,
        Pressed,
        Selected,
        NotSelected
    }

    bool Interactable { get; }
    PointerEvents PointerEvents { get; }
    void NotifyClicked();
    void ShowState(State state);
    void NotifyExternalNaviagtionTakeOver() {}
}   
