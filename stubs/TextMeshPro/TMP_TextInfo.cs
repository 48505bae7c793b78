// Stand-in for TMPro.TMP_TextInfo, TMP_CharacterInfo, TMP_LinkInfo and TMP_MeshInfo (TextMeshPro):
// what parsing a text gives: its characters, its links and the vertex colours of its characters.
using UnityEngine;

namespace TMPro
{
    public class TMP_TextInfo
    {
        internal int characterCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public int linkCount;
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
        public TMP_MeshInfo[] meshInfo = new TMP_MeshInfo[0];
    }

    public struct TMP_CharacterInfo
    {
        public bool isVisible;
        public int vertexIndex;
        public int materialReferenceIndex;
        internal char character;
        internal int index;
        internal int lineNumber;

        // The character's box in the text's local space (the estimate described on TMP_Text).
        internal Vector2 bottomLeft;
        internal Vector2 topRight;
    }

    public struct TMP_LinkInfo
    {
        public int linkTextfirstCharacterIndex;
        public int linkTextLength;
        internal string linkId;

        public string GetLinkID() => linkId ?? string.Empty;
    }

    public struct TMP_MeshInfo
    {
        public Color32[] colors32;
    }
}
