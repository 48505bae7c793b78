/*
 * Holds the ordered lines of one runtime dialogue; Lines is assigned only in the constructor.
 */
using System.Collections.Generic;

namespace MibeNo.Dialogues
{
    public class Dialogue
    {
        public IReadOnlyList<DialogueLine> Lines { get; }

        public Dialogue(IReadOnlyList<DialogueLine> lines)
        {
            Lines = lines;
        }
    }
}
