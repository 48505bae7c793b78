// Stand-in for UnityEngine.InputSystem.InputSystem (Input System package): the devices, the registered
// interactions and the one way input gets in. There is no hardware: no device exists until input is
// fed to it with FeedInput, which is for the host and the tests only. Fed input waits for the start
// of the next frame, where the engine's input update runs inside the player loop, before Update.
// There, feeding a control of a layout ("<Gamepad>/buttonSouth", "<Keyboard>/space",
// "<Mouse>/position") brings in a device of that layout the first time, sets the control's value,
// makes the device current, tells InputUser about unpaired-device use and onAnyButtonPress about a
// button going down, and then updates every enabled action bound to the changed controls, whose
// callbacks run then.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.DualShock;
using UnityEngine.InputSystem.Users;
using UnityEngine.InputSystem.Utilities;
using UnityEngine.InputSystem.XInput;

namespace UnityEngine.InputSystem
{
    public static class InputSystem
    {
        /// <summary>
        /// Only these five layouts can be brought in here, so feeding any other layout name throws.
        /// Unity's Input System knows many more device layouts.
        /// </summary>
        private static readonly Type[] DeviceLayouts =
        {
            typeof(Gamepad), typeof(Keyboard), typeof(Mouse), typeof(DualShockGamepad), typeof(XInputController),
        };

        private static readonly List<InputDevice> deviceList = new List<InputDevice>();
        private static readonly List<InputAction> enabledActions = new List<InputAction>();
        private static readonly List<InputAction> timedActions = new List<InputAction>();
        /// <summary>
        /// Nothing shown here fills this map except RegisterInteraction, so even common names such
        /// as Hold or Tap log an error until they are registered. Unity's Input System registers
        /// its built-in interactions by itself.
        /// </summary>
        private static readonly Dictionary<string, Type> interactionTypes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
        private static readonly ButtonPressObservable anyButtonPress = new ButtonPressObservable();
        private static readonly List<(string controlPath, object value)> fedInput = new List<(string, object)>();

        static InputSystem()
        {
            EngineLoop.FrameStarted += OnFrameStarted;
            EngineLoop.WorldReset += OnWorldReset;
        }

        public static ReadOnlyArray<InputDevice> devices => new ReadOnlyArray<InputDevice>(deviceList.ToArray());

        public static event Action<InputDevice, InputDeviceChange> onDeviceChange;

        // Tells each subscriber about every button that goes down, on any device.
        public static IObservable<InputControl> onAnyButtonPress => anyButtonPress;

        // Makes the interaction usable in bindings under its class name without "Interaction".
        public static void RegisterInteraction<T>() where T : IInputInteraction
        {
            // Unity's RegisterInteraction also takes an optional name, but this stub always
            // derives the name from the type. A type named exactly "Interaction" keeps that name.
            var name = typeof(T).Name;
            if (name.EndsWith("Interaction", StringComparison.Ordinal) && name.Length > "Interaction".Length)
            {
                name = name.Substring(0, name.Length - "Interaction".Length);
            }
            interactionTypes[name] = typeof(T);
        }

        // For the host and the tests: sets a button, key or axis ("<Keyboard>/space" = 1, 0 to
        // release) or, with the Vector2 overload, a stick, d-pad or pointer position, at the start
        // of the next frame.
        public static void FeedInput(string controlPath, float value) => fedInput.Add((controlPath, value));

        public static void FeedInput(string controlPath, Vector2 value) => fedInput.Add((controlPath, value));

        // The frame that input arriving now belongs to: the current one during a frame, else the next.
        internal static int EventFrame => EngineLoop.InFrame ? Time.frameCount : Time.frameCount + 1;

        // The controls a binding path names on the devices present.
        internal static IEnumerable<InputControl> ResolveControls(string path)
        {
            if (!InputBinding.TryParsePath(path, out var layout, out var relativePath))
            {
                yield break;
            }
            foreach (var device in deviceList.ToArray())
            {
                if (device.MatchesLayout(layout))
                {
                    var control = device.GetControl(relativePath);
                    if (control != null)
                    {
                        yield return control;
                    }
                }
            }
        }

        // Makes the first interaction of a list such as "RepeatOnHold(holdDuration=0.4,repeatPeriod=0.1)",
        // its parameters set on its public fields; null (and an error logged) when it is not registered.
        internal static IInputInteraction CreateInteraction(string spec)
        {
            // Only the first entry of a comma-separated interaction list is made here. Unity's
            // Input System applies every interaction listed on a binding.
            var depth = 0;
            var end = spec.Length;
            for (var i = 0; i < spec.Length; i++)
            {
                if (spec[i] == '(') depth++;
                else if (spec[i] == ')') depth--;
                else if (spec[i] == ',' && depth == 0)
                {
                    end = i;
                    break;
                }
            }
            var first = spec.Substring(0, end).Trim();
            var open = first.IndexOf('(');
            var name = open < 0 ? first : first.Substring(0, open).Trim();
            if (!interactionTypes.TryGetValue(name, out var type))
            {
                Debug.LogError($"No interaction '{name}' is registered with the Input System.");
                return null;
            }
            var interaction = (IInputInteraction)Activator.CreateInstance(type);
            if (open >= 0)
            {
                var parameters = first.Substring(open + 1).TrimEnd(')');
                foreach (var parameter in parameters.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var pair = parameter.Split('=');
                    var field = pair.Length == 2 ? type.GetField(pair[0].Trim(), BindingFlags.Public | BindingFlags.Instance) : null;
                    if (field == null)
                    {
                        Debug.LogError($"Interaction '{name}' has no parameter '{parameter}'.");
                        continue;
                    }
                    field.SetValue(interaction, Convert.ChangeType(pair[1].Trim(), field.FieldType, CultureInfo.InvariantCulture));
                }
            }
            return interaction;
        }

        internal static void OnActionEnabled(InputAction action)
        {
            if (!enabledActions.Contains(action))
            {
                enabledActions.Add(action);
            }
        }

        internal static void OnActionDisabled(InputAction action)
        {
            enabledActions.Remove(action);
            timedActions.Remove(action);
        }

        internal static void OnTimeoutSet(InputAction action)
        {
            if (!timedActions.Contains(action))
            {
                timedActions.Add(action);
            }
        }

        private static void Feed(string controlPath, object value)
        {
            if (!InputBinding.TryParsePath(controlPath, out var layout, out var relativePath))
            {
                throw new ArgumentException($"'{controlPath}' is not a control path such as \"<Gamepad>/buttonSouth\".", nameof(controlPath));
            }
            var device = deviceList.FirstOrDefault(d => d.MatchesLayout(layout)) ?? AddDevice(layout);
            var control = device.GetControl(relativePath)
                ?? throw new ArgumentException($"'{relativePath}' is not a control of a {layout}.", nameof(controlPath));

            var changed = new List<InputControl>();
            SetValue(control, value, changed);
            device.UpdateDerivedControls(changed);
            device.MakeCurrent();
            if (changed.Count == 0)
            {
                return;
            }

            InputUser.OnDeviceActivity(control);
            TellButtonPress(changed);
            UpdateActions(changed);
        }

        private static InputDevice AddDevice(string layout)
        {
            var type = DeviceLayouts.FirstOrDefault(t => string.Equals(t.Name, layout, StringComparison.OrdinalIgnoreCase))
                ?? throw new ArgumentException($"There is no device layout '{layout}'.", nameof(layout));
            var device = (InputDevice)Activator.CreateInstance(type, true);
            var sameKind = deviceList.Count(d => d.GetType() == type);
            device.name = sameKind == 0 ? type.Name : type.Name + sameKind;
            deviceList.Add(device);
            device.MakeCurrent();
            var handlers = onDeviceChange;
            if (handlers != null)
            {
                foreach (Action<InputDevice, InputDeviceChange> handler in handlers.GetInvocationList())
                {
                    try
                    {
                        handler(device, InputDeviceChange.Added);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
            return device;
        }

        private static void SetValue(InputControl control, object value, List<InputControl> changed)
        {
            switch (control)
            {
                case Vector2Control vectorControl:
                    if (!(value is Vector2 vector))
                    {
                        throw new ArgumentException($"{control} takes a Vector2.");
                    }
                    SetVector(vectorControl, vector, null, changed);
                    break;
                case AxisControl axisControl:
                    if (!(value is float number))
                    {
                        throw new ArgumentException($"{control} takes a float.");
                    }
                    if (axisControl.parent is Vector2Control parent)
                    {
                        var newVector = parent.WithChild(axisControl.name, number);
                        if (axisControl.Set(number))
                        {
                            changed.Add(axisControl);
                        }
                        SetVector(parent, newVector, axisControl, changed);
                    }
                    else if (axisControl.Set(number))
                    {
                        changed.Add(axisControl);
                    }
                    break;
                default:
                    throw new ArgumentException($"{control} cannot take a value.");
            }
        }

        // Sets the vector and brings its children in line, except the child that was fed.
        private static void SetVector(Vector2Control control, Vector2 vector, InputControl fedChild, List<InputControl> changed)
        {
            if (control.Set(vector))
            {
                changed.Add(control);
            }
            foreach (var child in control.Children)
            {
                if (child != fedChild && child is AxisControl axis && axis.Set(Vector2Control.ChildValue(axis.name, vector)))
                {
                    changed.Add(axis);
                }
            }
        }

        private static void TellButtonPress(List<InputControl> changed)
        {
            InputControl pressedButton = null;
            foreach (var button in changed.OfType<ButtonControl>())
            {
                if (button.pressPending)
                {
                    button.pressPending = false;
                    var synthetic = button.device is Keyboard keyboard && button == keyboard.anyKey;
                    if (pressedButton == null && !synthetic)
                    {
                        pressedButton = button;
                    }
                }
            }
            if (pressedButton != null)
            {
                anyButtonPress.Tell(pressedButton);
            }
        }

        private static void UpdateActions(List<InputControl> changed)
        {
            foreach (var action in enabledActions.ToArray())
            {
                var control = changed.FirstOrDefault(action.IsBoundTo);
                if (control != null)
                {
                    action.Evaluate(control);
                }
            }
        }

        private static void OnFrameStarted()
        {
            try
            {
                // A per-frame delta goes back to zero once its frame is over.
                foreach (var device in deviceList.ToArray())
                {
                    foreach (var delta in device.Children.OfType<Vector2Control>().Where(c => c.IsPerFrameDelta).ToArray())
                    {
                        if (delta.value != Vector2.zero && delta.changedFrame < Time.frameCount)
                        {
                            var changed = new List<InputControl>();
                            SetVector(delta, Vector2.zero, null, changed);
                            UpdateActions(changed);
                        }
                    }
                }

                var fed = fedInput.ToArray();
                fedInput.Clear();
                foreach (var (controlPath, value) in fed)
                {
                    Feed(controlPath, value);
                }

                var now = Time.realtimeSinceStartupAsDouble;
                foreach (var action in timedActions.ToArray())
                {
                    if (action.timeout == null)
                    {
                        timedActions.Remove(action);
                    }
                    else if (action.timeout.Value <= now)
                    {
                        timedActions.Remove(action);
                        action.ProcessTimeout();
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        // The world is emptied: devices go, and the actions of the old world stop without callbacks.
        private static void OnWorldReset()
        {
            foreach (var action in enabledActions.ToArray())
            {
                action.ResetState();
            }
            enabledActions.Clear();
            timedActions.Clear();
            fedInput.Clear();
            deviceList.Clear();
            Gamepad.current = null;
            Keyboard.current = null;
            Mouse.current = null;
        }

        private sealed class ButtonPressObservable : IObservable<InputControl>
        {
            private readonly List<IObserver<InputControl>> observers = new List<IObserver<InputControl>>();

            public IDisposable Subscribe(IObserver<InputControl> observer)
            {
                observers.Add(observer);
                return new Subscription(() => observers.Remove(observer));
            }

            public void Tell(InputControl control)
            {
                foreach (var observer in observers.ToArray())
                {
                    try
                    {
                        observer.OnNext(control);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }

        private sealed class Subscription : IDisposable
        {
            private Action unsubscribe;

            public Subscription(Action unsubscribe)
            {
                this.unsubscribe = unsubscribe;
            }

            public void Dispose()
            {
                unsubscribe?.Invoke();
                unsubscribe = null;
            }
        }
    }
}
