// Stand-in for UnityEngine.Localization.Locale and LocaleIdentifier (Unity Localization): a
// language the game can be shown in, named by its code ("en").
using System.Globalization;

namespace UnityEngine.Localization
{
    public class Locale
    {
        internal Locale(string code)
        {
            Identifier = new LocaleIdentifier(code);
        }

        public LocaleIdentifier Identifier { get; }

        public override string ToString() => Identifier.CultureInfo.EnglishName;
    }

    public readonly struct LocaleIdentifier
    {
        public LocaleIdentifier(string code)
        {
            Code = code ?? "";
        }

        public string Code { get; }

        // The culture of the code; the invariant culture when the machine does not know it.
        public CultureInfo CultureInfo
        {
            get
            {
                try
                {
                    return CultureInfo.GetCultureInfo(Code);
                }
                catch (CultureNotFoundException)
                {
                    return CultureInfo.InvariantCulture;
                }
            }
        }

        public override string ToString() => Code;
    }
}
