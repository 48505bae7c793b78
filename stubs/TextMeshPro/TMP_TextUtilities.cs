// Stand-in for TMPro.TMP_TextUtilities (TextMeshPro): the name hash TextMeshPro keys its assets by,
// and finding the link under a screen point from the estimated character boxes (see TMP_Text).
using UnityEngine;

namespace TMPro
{
    public static class TMP_TextUtilities
    {
        // The package's simple string hash: for each character, hash = (hash * 33) ^ character.
        public static int GetSimpleHashCode(string s)
        {
            var hash = 0;
            foreach (var c in s)
            {
                hash = ((hash << 5) + hash) ^ c;
            }
            return hash;
        }

        // The index in textInfo.linkInfo of the link whose text is under the point, or -1.
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(text.rectTransform, position, camera, out var local))
            {
                return -1;
            }
            var rect = text.rectTransform.rect;
            var point = new Vector2(local.x - rect.xMin, local.y - rect.yMax);
            var info = text.textInfo;
            for (var i = 0; i < info.linkCount; i++)
            {
                var link = info.linkInfo[i];
                for (var c = link.linkTextfirstCharacterIndex; c < link.linkTextfirstCharacterIndex + link.linkTextLength; c++)
                {
                    var character = info.characterInfo[c];
                    if (point.x >= character.bottomLeft.x && point.x <= character.topRight.x
                        && point.y >= character.bottomLeft.y && point.y <= character.topRight.y)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }
    }
}
