// Stand-in for UnityEngine.InputSystem.Keyboard (Input System package): a keyboard, present once input
// has been fed to one. Keys are named as in binding paths ("space", "w", "leftShift"); anyKey is
// pressed while any key is, and shiftKey (path "shift") while either shift key is.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class Keyboard : InputDevice
    {
        internal Keyboard()
        {
        }

        // The keyboard that last received input; null while there is none.
        public static Keyboard current { get; internal set; }

        public ButtonControl anyKey => (ButtonControl)GetControl("anyKey");

        public ButtonControl shiftKey => (ButtonControl)GetControl("shift");

        internal override void MakeCurrent() => current = this;

        internal override void UpdateDerivedControls(List<InputControl> changed)
        {
            var any = anyKey;
            var shift = shiftKey;
            var keys = Children.OfType<ButtonControl>().Where(k => k != any && k != shift).ToArray();

            var anyValue = keys.Any(k => k.isPressed) ? 1f : 0f;
            if (any.Set(anyValue))
            {
                changed.Add(any);
            }

            var shiftValue = keys.Where(k => k.name.Equals("leftShift", StringComparison.OrdinalIgnoreCase)
                    || k.name.Equals("rightShift", StringComparison.OrdinalIgnoreCase))
                .Select(k => k.value)
                .DefaultIfEmpty(0f)
                .Max();
            if (shift.Set(shiftValue))
            {
                changed.Add(shift);
            }
        }
    }
}
