// Part of the TextMeshPro stand-in: turns a rich text into a TMP_TextInfo (the characters shown,
// the <link> spans, estimated character boxes). Not a type of the package.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace TMPro
{
    internal static class TMP_TextParser
    {
        private static readonly Regex Tag = new Regex("\\G<(/?)([A-Za-z#][A-Za-z0-9\\-]*)\\s*(?:=\\s*(\"[^\"]*\"|'[^']*'|[^\\s>]*))?[^<>]*>");

        internal static TMP_TextInfo Parse(string text, float fontSize, Color color)
        {
            var characters = new List<TMP_CharacterInfo>();
            var links = new List<TMP_LinkInfo>();
            var openLink = -1;
            var visibleCount = 0;
            var line = 0;
            var column = 0f;
            var advance = fontSize * 0.5f;
            var noParse = false;

            void Add(char character, int index, bool visible, float width)
            {
                characters.Add(new TMP_CharacterInfo
                {
                    character = character,
                    index = index,
                    isVisible = visible,
                    vertexIndex = visibleCount * 4,
                    materialReferenceIndex = 0,
                    lineNumber = line,
                    bottomLeft = new Vector2(column, -(line + 1) * fontSize),
                    topRight = new Vector2(column + width, -line * fontSize)
                });
                if (visible)
                {
                    visibleCount++;
                }
                column += width;
                if (character == '\n')
                {
                    line++;
                    column = 0f;
                }
            }

            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (c == '<')
                {
                    var match = Tag.Match(text, i);
                    if (match.Success)
                    {
                        var closing = match.Groups[1].Value == "/";
                        var name = match.Groups[2].Value.ToLowerInvariant();
                        if (noParse && !(closing && name == "noparse"))
                        {
                            Add(c, i, true, advance);
                            continue;
                        }
                        var value = match.Groups[3].Value.Trim('"', '\'');
                        // Tags not named here are still removed with nothing added, where
                        // TextMeshPro shows a tag it does not recognise as plain text.
                        switch (name)
                        {
                            case "noparse":
                                noParse = !closing;
                                break;
                            case "br":
                                Add('\n', i, false, 0f);
                                break;
                            case "sprite" when !closing:
                                Add('\u25A1', i, true, fontSize);
                                break;
                            case "link" when !closing:
                                CloseLink();
                                openLink = links.Count;
                                links.Add(new TMP_LinkInfo
                                {
                                    linkId = value,
                                    linkTextfirstCharacterIndex = characters.Count
                                });
                                break;
                            case "link":
                                CloseLink();
                                break;
                        }
                        i += match.Length - 1;
                        continue;
                    }
                }
                var visible = !char.IsWhiteSpace(c) && !char.IsControl(c);
                Add(c, i, visible, c == '\n' ? 0f : advance);
            }
            CloseLink();

            void CloseLink()
            {
                if (openLink < 0)
                {
                    return;
                }
                var link = links[openLink];
                link.linkTextLength = characters.Count - link.linkTextfirstCharacterIndex;
                links[openLink] = link;
                openLink = -1;
            }

            // Every vertex gets the one colour passed in, so colour tags such as <color> change
            // nothing here, while the package colours those characters.
            var colors = new Color32[visibleCount * 4];
            Color32 vertexColor = color;
            for (var v = 0; v < colors.Length; v++)
            {
                colors[v] = vertexColor;
            }
            return new TMP_TextInfo
            {
                characterCount = characters.Count,
                characterInfo = characters.ToArray(),
                linkCount = links.Count,
                linkInfo = links.ToArray(),
                meshInfo = new[] { new TMP_MeshInfo { colors32 = colors } }
            };
        }
    }
}
