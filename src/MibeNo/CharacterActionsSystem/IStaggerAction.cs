namespace MibeNo.CharacterActionsSystem
{
    /// <summary>
    /// Marks a character action that staggers the character.
    /// </summary>
    public interface IStaggerAction : ICharacterAction
    {
    }
}
