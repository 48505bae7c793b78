// Stand-in for NaughtyAttributes.ButtonAttribute (NaughtyAttributes, asset store): marks a method
// shown as an inspector button. Attribute only; it keeps its label and enable mode.
using System;

namespace NaughtyAttributes
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ButtonAttribute : Attribute
    {
        public ButtonAttribute(string text = null, EButtonEnableMode enabledMode = EButtonEnableMode.Always)
        {
            Text = text;
            SelectedEnableMode = enabledMode;
        }

        public ButtonAttribute(EButtonEnableMode mode)
            : this(null, mode)
        {
        }

        public string Text { get; }

        public EButtonEnableMode SelectedEnableMode { get; }
    }
}
