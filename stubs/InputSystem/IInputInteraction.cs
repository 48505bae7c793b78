// Stand-in for UnityEngine.InputSystem.IInputInteraction (Input System package): a custom interaction.
// An action gives the interaction named on its driving binding (or on the action) each change of its
// value and each run-out timeout; the interaction answers through the context.
namespace UnityEngine.InputSystem
{
    public interface IInputInteraction
    {
        void Process(ref InputInteractionContext context);

        void Reset();
    }
}
