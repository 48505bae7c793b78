namespace MibeNo.CharacterActionsSystem
{
    /// <summary>
    /// Marks a character action that is an attack, so a container can hold any attack action.
    /// </summary>
    public interface IAttackAction : ICharacterAction
    {
    }
}
