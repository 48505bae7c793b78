// Stand-in for UnityEngine.InputSystem.Controls.AxisControl (Input System package): a control with one
// float value, such as a stick's x or y.
using System;

namespace UnityEngine.InputSystem.Controls
{
    public class AxisControl : InputControl<float>
    {
        internal AxisControl(string name, InputControl parent) : base(name, parent)
        {
        }

        internal override float EvaluateMagnitude() => Math.Abs(value);
    }
}
