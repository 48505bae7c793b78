// Stand-in for UnityEngine.InputSystem.InputBinding (Input System package): one binding of an action:
// a control path such as "<Gamepad>/buttonSouth" (or a composite such as "2DVector" followed by its
// parts), the control-scheme groups it belongs to ("Gamepad;Keyboard&Mouse"), and an override path
// that replaces the path while it is set. A binding used as a mask matches bindings by group.
using System;
using System.Linq;
using System.Text;

namespace UnityEngine.InputSystem
{
    public struct InputBinding
    {
        public InputBinding(string path, string groups = null, string name = null)
        {
            this.path = path;
            this.groups = groups;
            this.name = name;
            overridePath = null;
            interactions = null;
            overrideInteractions = null;
            action = null;
            id = null;
            isComposite = false;
            isPartOfComposite = false;
        }

        // The binding's own name; for the parts of a composite, the part ("up", "negative", ...).
        public string name { get; internal set; }

        // The control-scheme groups, separated by ';'.
        public string groups { get; internal set; }

        public string effectivePath => overridePath ?? path;

        internal string path;
        internal string overridePath;
        internal string interactions;
        internal string overrideInteractions;
        internal string action;
        internal string id;
        internal bool isComposite;
        internal bool isPartOfComposite;

        internal string effectiveInteractions => overrideInteractions ?? interactions;

        public static InputBinding MaskByGroup(string group)
        {
            return new InputBinding { groups = group };
        }

        // As a mask: true when the binding is in one of this mask's groups. A mask without groups
        // matches every binding; a binding without groups (a composite) matches no group mask.
        public bool Matches(InputBinding binding)
        {
            var maskGroups = SplitGroups(groups);
            if (maskGroups.Length == 0)
            {
                return true;
            }
            var bindingGroups = SplitGroups(binding.groups);
            return maskGroups.Any(g => bindingGroups.Contains(g, StringComparer.OrdinalIgnoreCase));
        }

        // The control's name for people, e.g. "Space", "Left Button", "Left Stick Up"; empty for a
        // composite or an empty path.
        public string ToDisplayString()
        {
            return ToDisplayString(out _, out _);
        }

        // Also gives the layout ("Keyboard") and the control path below it ("leftStick/up"), or nulls
        // when the binding does not name a device control.
        public string ToDisplayString(out string deviceLayoutName, out string controlPath)
        {
            if (!TryParsePath(effectivePath, out deviceLayoutName, out controlPath))
            {
                deviceLayoutName = null;
                controlPath = null;
                return string.Empty;
            }
            return string.Join(" ", controlPath.Split('/').Select(Humanize));
        }

        public override string ToString()
        {
            return $"{action}:{effectivePath}{(string.IsNullOrEmpty(groups) ? "" : "[" + groups + "]")}";
        }

        internal static string[] SplitGroups(string groupList)
        {
            return string.IsNullOrEmpty(groupList)
                ? Array.Empty<string>()
                : groupList.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        }

        // Splits "<Layout>/control/child" into its layout and control path.
        internal static bool TryParsePath(string controlPath, out string layout, out string relativePath)
        {
            layout = null;
            relativePath = null;
            if (string.IsNullOrEmpty(controlPath) || controlPath[0] != '<')
            {
                return false;
            }
            var close = controlPath.IndexOf('>');
            if (close < 2 || close + 2 >= controlPath.Length || controlPath[close + 1] != '/')
            {
                return false;
            }
            layout = controlPath.Substring(1, close - 1);
            relativePath = controlPath.Substring(close + 2);
            return true;
        }

        // "leftButton" -> "Left Button", "w" -> "W".
        private static string Humanize(string controlName)
        {
            var text = new StringBuilder();
            foreach (var c in controlName)
            {
                if (text.Length == 0)
                {
                    text.Append(char.ToUpperInvariant(c));
                }
                else
                {
                    if (char.IsUpper(c) || (char.IsDigit(c) && text.Length > 1 && char.IsLetter(text[text.Length - 1])))
                    {
                        text.Append(' ');
                    }
                    text.Append(c);
                }
            }
            return text.ToString();
        }
    }
}
