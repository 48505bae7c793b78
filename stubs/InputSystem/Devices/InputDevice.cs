// Stand-in for UnityEngine.InputSystem.InputDevice (Input System package): a device and the root of its
// control tree. A device's layout is its class name (Gamepad, Keyboard, ...); a binding path
// "<Layout>/control" names the control on every device of that layout or of one derived from it.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class InputDevice : InputControl
    {
        internal InputDevice() : base(null, null)
        {
        }

        internal override object BoxedValue => null;

        internal override float EvaluateMagnitude() => 0f;

        internal override InputControl CreateChild(string childName)
        {
            switch (childName.ToLowerInvariant())
            {
                case "leftstick":
                case "rightstick":
                case "dpad":
                case "position":
                case "delta":
                case "scroll":
                    return new Vector2Control(childName, this);
                default:
                    return new ButtonControl(childName, this);
            }
        }

        // The control at relativePath ("leftStick/up"), made if it is not there yet; null when the
        // path cannot exist on this device.
        internal InputControl GetControl(string relativePath)
        {
            InputControl control = this;
            foreach (var part in relativePath.Split('/'))
            {
                if (part.Length == 0)
                {
                    return null;
                }
                control = control.GetOrCreateChild(part);
                if (control == null)
                {
                    return null;
                }
            }
            return control == this ? null : control;
        }

        internal bool MatchesLayout(string layout)
        {
            for (var type = GetType(); type != typeof(InputControl); type = type.BaseType)
            {
                if (string.Equals(type.Name, layout, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        // Called when the device receives input: it becomes the current device of its kind.
        internal virtual void MakeCurrent()
        {
        }

        // Called after fed input changed the given controls, for controls that follow others.
        internal virtual void UpdateDerivedControls(List<InputControl> changed)
        {
        }
    }
}
