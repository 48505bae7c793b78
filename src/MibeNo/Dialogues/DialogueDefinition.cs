/*
 * Stores editable dialogue lines as a serialized asset and turns them into a runtime Dialogue.
 * CreateDialogue converts each nested serialized line into a MibeNo.Dialogues.DialogueLine,
 * passing its CharacterDefinition as the ICharacter speaker. CreateInstance builds such an asset
 * from a list in code.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MibeNo.Dialogues
{
    [CreateAssetMenu(menuName = "Content/Dialogues/Dialogue")]
    public class DialogueDefinition : ScriptableObject
    {
        [SerializeField]
        private DialogueLine[] dialogueLines;
        
        public Dialogue CreateDialogue()
        {
            // The qualified name picks the runtime line type over the nested one, and its
            // constructor takes text first and character second.
            return new Dialogue(dialogueLines.Select(x => new Dialogues.DialogueLine(x.localizedText, x.character)).ToArray());
        }

        public void SetLines(List<DialogueLine> lines)
        {
            // ToArray copies, so later edits to the passed list do not reach the asset.
            dialogueLines = lines.ToArray();
        }

        public static DialogueDefinition CreateInstance(List<DialogueLine> lines)
        {
            var instance = CreateInstance<DialogueDefinition>();
            instance.SetLines(lines);
            return instance;
        }
        
        [System.Serializable]
        public class DialogueLine
        {
            public CharacterDefinition character;
            public UnityEngine.Localization.LocalizedString localizedText;

            public DialogueLine(CharacterDefinition character, UnityEngine.Localization.LocalizedString localizedText)
            {
                this.character = character;
                this.localizedText = localizedText;
            }
        }
    }
}
