/*
 * Declares the base character action contract, identified by a name.
 */
namespace MibeNo.CharacterActionsSystem
{
    public interface ICharacterAction
    {
        string Name { get; }
    }
}
