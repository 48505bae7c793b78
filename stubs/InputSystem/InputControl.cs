// Stand-in for UnityEngine.InputSystem.InputControl (Input System package): one control of a device
// (a key, a button, a stick and its directions), in a tree below the device. Controls are made the
// first time a path names them, by a binding or by fed input, and hold the last value fed to them.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        private readonly List<InputControl> children = new List<InputControl>();

        internal InputControl(string name, InputControl parent)
        {
            this.name = name;
            this.parent = parent;
            device = parent?.device ?? this as InputDevice;
            relativePath = parent == null || parent is InputDevice ? name : parent.relativePath + "/" + name;
        }

        public string name { get; internal set; }

        public InputDevice device { get; }

        // How far the control is actuated: 0 at rest, 1 fully (a stick can go past 1 on a diagonal).
        public float magnitude => EvaluateMagnitude();

        internal InputControl parent { get; }

        // The path below the device, as a binding names it after "<Layout>/", e.g. "leftStick/up".
        internal string relativePath { get; }

        internal IReadOnlyList<InputControl> Children => children;

        internal abstract object BoxedValue { get; }

        internal abstract float EvaluateMagnitude();

        // Makes the child control called name; null when this control has no such children.
        internal virtual InputControl CreateChild(string name) => null;

        internal InputControl FindChild(string childName)
        {
            foreach (var child in children)
            {
                if (string.Equals(child.name, childName, StringComparison.OrdinalIgnoreCase))
                {
                    return child;
                }
            }
            return null;
        }

        internal InputControl GetOrCreateChild(string childName)
        {
            var child = FindChild(childName);
            if (child == null)
            {
                child = CreateChild(childName);
                if (child != null)
                {
                    children.Add(child);
                }
            }
            return child;
        }

        public override string ToString() => device == this ? name : device.name + "/" + relativePath;
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        private TValue current;

        internal InputControl(string name, InputControl parent) : base(name, parent)
        {
        }

        public TValue value => current;

        internal override object BoxedValue => current;

        // Stores the value; false when it was already held.
        internal bool Set(TValue newValue)
        {
            if (EqualityComparer<TValue>.Default.Equals(current, newValue))
            {
                return false;
            }
            var old = current;
            current = newValue;
            OnValueChanged(old);
            return true;
        }

        internal virtual void OnValueChanged(TValue oldValue)
        {
        }
    }
}
