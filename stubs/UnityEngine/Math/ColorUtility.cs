// Stand-in for UnityEngine.ColorUtility (Unity engine): real conversions between colours and
// HTML hex strings ("#RGB", "#RGBA", "#RRGGBB", "#RRGGBBAA").
using System.Globalization;

namespace UnityEngine
{
    public static class ColorUtility
    {
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = default;
            // Names without a leading '#' fail here, whereas Unity also parses colour names such
            // as red or blue.
            if (htmlString == null || !htmlString.StartsWith("#"))
            {
                return false;
            }

            var hex = htmlString.Substring(1);
            if (hex.Length == 3 || hex.Length == 4)
            {
                // Each short digit stands for the digit twice: "#E0B" is "#EE00BB".
                var doubled = new char[hex.Length * 2];
                for (var i = 0; i < hex.Length; i++)
                {
                    doubled[2 * i] = doubled[2 * i + 1] = hex[i];
                }
                hex = new string(doubled);
            }

            if ((hex.Length != 6 && hex.Length != 8)
                || !uint.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var value))
            {
                return false;
            }

            if (hex.Length == 6)
            {
                value = (value << 8) | 0xFF;
            }
            color = new Color32((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
            return true;
        }

        public static string ToHtmlStringRGB(Color color)
        {
            Color32 c = color;
            return $"{c.r:X2}{c.g:X2}{c.b:X2}";
        }
    }
}
