// Stand-in for UnityEngine.InputSystem.Controls.Vector2Control (Input System package): a control with
// a 2D value (a stick, the d-pad, the pointer position). Its children up/down/left/right (buttons)
// and x/y (axes) follow the vector, and feeding a child moves the vector along that child's axis.
using System;

namespace UnityEngine.InputSystem.Controls
{
    public class Vector2Control : InputControl<Vector2>
    {
        internal Vector2Control(string name, InputControl parent) : base(name, parent)
        {
        }

        // The frame whose input last changed the value (a per-frame delta returns to zero after it).
        internal int changedFrame = -1;

        internal override float EvaluateMagnitude() => value.magnitude;

        internal override void OnValueChanged(Vector2 oldValue)
        {
            changedFrame = InputSystem.EventFrame;
        }

        internal bool IsPerFrameDelta => name.Equals("delta", StringComparison.OrdinalIgnoreCase)
            || name.Equals("scroll", StringComparison.OrdinalIgnoreCase);

        internal override InputControl CreateChild(string childName)
        {
            switch (childName.ToLowerInvariant())
            {
                case "up":
                case "down":
                case "left":
                case "right":
                    return new ButtonControl(childName.ToLowerInvariant(), this);
                case "x":
                case "y":
                    return new AxisControl(childName.ToLowerInvariant(), this);
                default:
                    return null;
            }
        }

        // The value a child shows for the vector v.
        internal static float ChildValue(string childName, Vector2 v)
        {
            switch (childName)
            {
                case "up": return Math.Max(0f, v.y);
                case "down": return Math.Max(0f, -v.y);
                case "left": return Math.Max(0f, -v.x);
                case "right": return Math.Max(0f, v.x);
                case "x": return v.x;
                case "y": return v.y;
                default: return 0f;
            }
        }

        // The vector after the child called childName was set to childValue, the other axis and the
        // opposite direction staying as they were.
        internal Vector2 WithChild(string childName, float childValue)
        {
            var v = value;
            switch (childName)
            {
                case "up": return new Vector2(v.x, childValue - Math.Max(0f, -v.y));
                case "down": return new Vector2(v.x, Math.Max(0f, v.y) - childValue);
                case "left": return new Vector2(Math.Max(0f, v.x) - childValue, v.y);
                case "right": return new Vector2(childValue - Math.Max(0f, -v.x), v.y);
                case "x": return new Vector2(childValue, v.y);
                case "y": return new Vector2(v.x, childValue);
                default: return v;
            }
        }
    }
}
