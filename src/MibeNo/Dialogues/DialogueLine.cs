/*
 * Runtime dialogue line pairing localized text with its ICharacter speaker, both fixed at
 * construction.
 */
namespace MibeNo.Dialogues
{
    public class DialogueLine
    {
        public UnityEngine.Localization.LocalizedString LocalizedText { get; }

        public ICharacter Character { get; }

        public DialogueLine(UnityEngine.Localization.LocalizedString localizedText, ICharacter character)
        {
            LocalizedText = localizedText;
            Character = character;
        }
    }
}
