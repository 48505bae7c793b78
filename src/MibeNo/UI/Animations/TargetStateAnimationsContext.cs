namespace MibeNo.UI.Animations
{
    /// <summary>
    /// Keeps one target state at a time: going to a new state stops the animation of the state it
    /// leaves, so two states never fight over the same object.
    /// </summary>
    public class TargetStateAnimationsContext
    {
        private ITargetStateAnimation currentState;

        public void GoToState(ITargetStateAnimation state)
        {
            currentState?.Stop();
            currentState = state;
            currentState?.Play();
        }

        public void GoToStateInstant(ITargetStateAnimation state)
        {
            currentState?.Stop();
            currentState = state;
            currentState?.ShowEndState();
        }
    }
}
