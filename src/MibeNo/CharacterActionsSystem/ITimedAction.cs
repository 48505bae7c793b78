/*
 * Extends a character action with a check of whether it is in progress.
 */
namespace MibeNo.CharacterActionsSystem
{
    public interface ITimedAction : ICharacterAction
    {
        public bool IsInProgress();
    }
}
