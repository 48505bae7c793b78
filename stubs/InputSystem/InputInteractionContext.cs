// Stand-in for UnityEngine.InputSystem.InputInteractionContext (Input System package): what an
// interaction sees of its action (phase, value) and the calls by which it moves the action on,
// raising the action's callbacks. A timeout runs out at the start of the first frame after it.
namespace UnityEngine.InputSystem
{
    public struct InputInteractionContext
    {
        private readonly InputAction action;

        internal InputInteractionContext(InputAction action)
        {
            this.action = action;
        }

        public InputActionPhase phase => action.interactionPhase;

        public TValue ReadValue<TValue>() where TValue : struct => action.ReadValue<TValue>();

        // Raises started.
        public void Started() => action.InteractionStarted();

        // Raises performed and stays started, so the interaction keeps being asked.
        public void PerformedAndStayStarted() => action.InteractionPerformedAndStayStarted();

        // Raises canceled and goes back to waiting.
        public void Canceled() => action.InteractionCanceled();

        // Goes back to waiting without a callback.
        public void Waiting() => action.InteractionWaiting();

        // Asks to be processed again after the given seconds of real time.
        public void SetTimeout(float seconds) => action.InteractionSetTimeout(seconds);
    }
}
