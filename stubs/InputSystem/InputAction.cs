// Stand-in for UnityEngine.InputSystem.InputAction (Input System package): an action with its bindings.
// While enabled it follows the controls its bindings name (through the asset's binding mask and the
// binding overrides): the most actuated bound control drives its value, and it raises started,
// performed and canceled by its type (see InputActionType) or by the interaction on the driving
// binding. Nothing happens until input is fed (InputSystem.FeedInput). Callbacks run when fed input
// is applied, at the start of a frame; the polling methods (WasPressedThisFrame, ...) count it for
// that frame. A change of the bindings, their overrides or the binding mask re-resolves the bindings
// and fires nothing: the controls they now name drive the action from their next change on.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Holds an action's bindings, value and phase, and raises started, performed and canceled as
    /// the controls its bindings resolve to change. Unlike the Input System package, it keeps no
    /// processors for actions or bindings, so no processor ever changes the value.
    /// </summary>
    public class InputAction
    {
        private readonly List<InputBinding> bindingList = new List<InputBinding>();
        private readonly InputActionType type;
        private readonly bool isVector2;
        private readonly string interactions;

        // The interaction made for each binding index, with the text it was made from.
        private readonly Dictionary<int, (string spec, IInputInteraction interaction)> bindingInteractions =
            new Dictionary<int, (string, IInputInteraction)>();

        private InputActionPhase phase = InputActionPhase.Disabled;
        private object currentValue;
        private InputControl activeControl;
        private int drivingBinding = -1;
        private bool pressed;
        private int pressedFrame = -1;
        private int releasedFrame = -1;
        private int performedFrame = -1;
        private IInputInteraction interaction;
        private bool warnedIncompatible;

        internal InputAction(string name, InputActionType type, string expectedControlType, string interactions)
        {
            this.name = name;
            this.type = type;
            isVector2 = string.Equals(expectedControlType, "Vector2", StringComparison.OrdinalIgnoreCase);
            this.interactions = interactions;
        }

        public string name { get; }

        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(bindingList.ToArray());

        public event Action<CallbackContext> started;

        public event Action<CallbackContext> performed;

        public event Action<CallbackContext> canceled;

        internal InputActionMap actionMap { get; set; }

        public bool enabled { get; private set; }

        internal InputActionPhase interactionPhase { get; private set; } = InputActionPhase.Disabled;

        // When the interaction's timeout runs out, in real time; null while none is set.
        internal double? timeout { get; private set; }

        internal List<InputBinding> BindingList => bindingList;

        internal string FullName => actionMap == null ? name : actionMap.name + "/" + name;

        public void Enable()
        {
            if (enabled)
            {
                return;
            }
            enabled = true;
            phase = InputActionPhase.Waiting;
            interactionPhase = InputActionPhase.Waiting;
            InputSystem.OnActionEnabled(this);
            // A value action picks up a control that is already actuated.
            if (type == InputActionType.Value)
            {
                Evaluate(null);
            }
        }

        public void Disable()
        {
            if (!enabled)
            {
                return;
            }
            if (phase == InputActionPhase.Started || phase == InputActionPhase.Performed)
            {
                Fire(InputActionPhase.Canceled);
            }
            ResetState();
        }

        public TValue ReadValue<TValue>() where TValue : struct
        {
            switch (currentValue)
            {
                case null:
                    return default;
                case TValue value:
                    return value;
                // A float read from an action that holds a Vector2 gives the vector's length in
                // this stub. The Input System package throws InvalidOperationException for this
                // mismatch instead.
                case Vector2 vector when typeof(TValue) == typeof(float):
                    return (TValue)(object)vector.magnitude;
                default:
                    throw new InvalidOperationException(
                        $"Cannot read a {typeof(TValue).Name} from action '{FullName}', which holds a {currentValue.GetType().Name}.");
            }
        }

        // True while the driving control is actuated at least to the press point (0.5).
        public bool IsPressed() => enabled && pressed;

        public bool WasPressedThisFrame() => pressedFrame == Time.frameCount;

        public bool WasReleasedThisFrame() => releasedFrame == Time.frameCount;

        public bool WasPerformedThisFrame() => performedFrame == Time.frameCount;

        public override string ToString() => FullName;

        // Disables without callbacks, dropping all state (the world is being emptied).
        internal void ResetState()
        {
            timeout = null;
            interaction?.Reset();
            interaction = null;
            currentValue = null;
            pressed = false;
            drivingBinding = -1;
            phase = InputActionPhase.Disabled;
            interactionPhase = InputActionPhase.Disabled;
            enabled = false;
            InputSystem.OnActionDisabled(this);
        }

        // Called after the bindings, their overrides or the binding mask changed.
        internal void OnBindingsChanged()
        {
            if (interaction != null && interactionPhase == InputActionPhase.Waiting)
            {
                interaction = null;
            }
            bindingInteractions.Clear();
        }

        internal bool IsBindingActive(InputBinding binding)
        {
            var mask = actionMap?.asset?.bindingMask;
            return mask == null || mask.Value.Matches(binding);
        }

        // Whether a binding of this action names the control (whatever the binding mask says).
        internal bool IsBoundTo(InputControl control)
        {
            foreach (var binding in bindingList)
            {
                if (!binding.isComposite && Names(binding.effectivePath, control))
                {
                    return true;
                }
            }
            return false;
        }

        internal static bool Names(string path, InputControl control)
        {
            return InputBinding.TryParsePath(path, out var layout, out var relativePath)
                && control.device.MatchesLayout(layout)
                && string.Equals(relativePath, control.relativePath, StringComparison.OrdinalIgnoreCase);
        }

        // Takes the value from the bound controls and raises the callbacks the change calls for.
        internal void Evaluate(InputControl changed)
        {
            if (!enabled)
            {
                return;
            }
            var driver = FindDriver(changed);
            var valueChanged = !Equals(currentValue, driver.value);
            currentValue = driver.value;
            if (driver.control != null)
            {
                activeControl = driver.control;
            }
            if (driver.bindingIndex >= 0)
            {
                drivingBinding = driver.bindingIndex;
            }
            UpdatePressed(driver.magnitude);

            if (interaction == null || interactionPhase == InputActionPhase.Waiting)
            {
                interaction = GetInteraction(drivingBinding);
            }
            if (interaction != null)
            {
                if (valueChanged)
                {
                    RunInteraction();
                }
                return;
            }

            var actuated = driver.magnitude > 0f;
            switch (type)
            {
                case InputActionType.Button:
                    if (actuated && phase == InputActionPhase.Waiting)
                    {
                        Fire(InputActionPhase.Started);
                    }
                    if (phase == InputActionPhase.Started && driver.magnitude >= ButtonControl.PressPoint)
                    {
                        Fire(InputActionPhase.Performed);
                    }
                    if (!actuated && (phase == InputActionPhase.Started || phase == InputActionPhase.Performed))
                    {
                        Fire(InputActionPhase.Canceled);
                    }
                    break;
                case InputActionType.Value:
                    if (actuated)
                    {
                        var starting = phase == InputActionPhase.Waiting;
                        if (starting)
                        {
                            Fire(InputActionPhase.Started);
                        }
                        if (starting || valueChanged)
                        {
                            Fire(InputActionPhase.Performed);
                        }
                    }
                    else if (phase == InputActionPhase.Started || phase == InputActionPhase.Performed)
                    {
                        Fire(InputActionPhase.Canceled);
                    }
                    break;
                case InputActionType.PassThrough:
                    if (valueChanged)
                    {
                        Fire(InputActionPhase.Performed);
                    }
                    break;
            }
        }

        internal void ProcessTimeout()
        {
            timeout = null;
            if (enabled && interaction != null)
            {
                RunInteraction();
            }
        }

        internal void InteractionStarted()
        {
            interactionPhase = InputActionPhase.Started;
            Fire(InputActionPhase.Started);
        }

        internal void InteractionPerformedAndStayStarted()
        {
            Fire(InputActionPhase.Performed);
            interactionPhase = InputActionPhase.Started;
            phase = InputActionPhase.Started;
        }

        internal void InteractionCanceled()
        {
            Fire(InputActionPhase.Canceled);
            InteractionWaiting();
        }

        internal void InteractionWaiting()
        {
            interactionPhase = InputActionPhase.Waiting;
            phase = InputActionPhase.Waiting;
            timeout = null;
            interaction?.Reset();
        }

        internal void InteractionSetTimeout(float seconds)
        {
            timeout = Time.realtimeSinceStartupAsDouble + seconds;
            InputSystem.OnTimeoutSet(this);
        }

        private void RunInteraction()
        {
            var context = new InputInteractionContext(this);
            try
            {
                interaction.Process(ref context);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private IInputInteraction GetInteraction(int bindingIndex)
        {
            if (bindingIndex < 0 || bindingIndex >= bindingList.Count)
            {
                return null;
            }
            var spec = bindingList[bindingIndex].effectiveInteractions;
            if (string.IsNullOrEmpty(spec))
            {
                spec = interactions;
            }
            if (string.IsNullOrEmpty(spec))
            {
                return null;
            }
            if (!bindingInteractions.TryGetValue(bindingIndex, out var made) || made.spec != spec)
            {
                made = (spec, InputSystem.CreateInteraction(spec));
                bindingInteractions[bindingIndex] = made;
            }
            return made.interaction;
        }

        private void UpdatePressed(float magnitude)
        {
            // The press point here is one fixed constant for every action. The package takes it
            // from InputSettings.defaultButtonPressPoint, or from a button control's own
            // pressPoint.
            var nowPressed = magnitude >= ButtonControl.PressPoint;
            if (nowPressed && !pressed)
            {
                pressedFrame = InputSystem.EventFrame;
            }
            else if (!nowPressed && pressed)
            {
                releasedFrame = InputSystem.EventFrame;
            }
            pressed = nowPressed;
        }

        private void Fire(InputActionPhase newPhase)
        {
            phase = newPhase;
            var handlers = newPhase switch
            {
                InputActionPhase.Started => started,
                InputActionPhase.Performed => performed,
                _ => canceled,
            };
            if (newPhase == InputActionPhase.Performed)
            {
                performedFrame = InputSystem.EventFrame;
            }
            if (newPhase == InputActionPhase.Canceled)
            {
                phase = InputActionPhase.Waiting;
            }
            if (handlers == null)
            {
                return;
            }
            var context = new CallbackContext(this, activeControl);
            foreach (Action<CallbackContext> handler in handlers.GetInvocationList())
            {
                try
                {
                    handler(context);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private struct Driver
        {
            public object value;
            public float magnitude;
            public InputControl control;
            public int bindingIndex;
        }

        // The most actuated bound control (on a tie, the one that just changed).
        private Driver FindDriver(InputControl changed)
        {
            var best = new Driver { value = isVector2 ? (object)Vector2.zero : 0f, bindingIndex = -1 };
            for (var i = 0; i < bindingList.Count; i++)
            {
                var binding = bindingList[i];
                if (binding.isPartOfComposite)
                {
                    continue;
                }
                if (binding.isComposite)
                {
                    Consider(ref best, EvaluateComposite(i, changed), changed);
                    continue;
                }
                if (!IsBindingActive(binding))
                {
                    continue;
                }
                foreach (var control in InputSystem.ResolveControls(binding.effectivePath))
                {
                    var value = ConvertValue(control);
                    if (value != null)
                    {
                        Consider(ref best, new Driver { value = value, magnitude = control.magnitude, control = control, bindingIndex = i }, changed);
                    }
                }
            }
            return best;
        }

        private static void Consider(ref Driver best, Driver candidate, InputControl changed)
        {
            if (candidate.bindingIndex < 0)
            {
                return;
            }
            if (candidate.magnitude > best.magnitude
                || (candidate.magnitude == best.magnitude && candidate.control != null
                    && (candidate.control == changed || best.control == null)))
            {
                best = candidate;
            }
        }

        private object ConvertValue(InputControl control)
        {
            switch (control.BoxedValue)
            {
                case float f when !isVector2:
                    return f;
                case Vector2 v:
                    return isVector2 ? (object)v : v.magnitude;
                default:
                    if (!warnedIncompatible)
                    {
                        warnedIncompatible = true;
                        Debug.LogWarning($"Action '{FullName}' reads a Vector2 and cannot use the control {control}.");
                    }
                    return null;
            }
        }

        // A composite and its parts: "2DVector" (parts up, down, left, right; the result is
        // normalized) or "1DAxis" (parts positive, negative).
        private Driver EvaluateComposite(int headIndex, InputControl changed)
        {
            var parts = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
            InputControl strongest = null;
            var strongestMagnitude = -1f;
            var anyActivePart = false;
            for (var i = headIndex + 1; i < bindingList.Count && bindingList[i].isPartOfComposite; i++)
            {
                var part = bindingList[i];
                if (!IsBindingActive(part))
                {
                    continue;
                }
                anyActivePart = true;
                foreach (var control in InputSystem.ResolveControls(part.effectivePath))
                {
                    var magnitude = control.magnitude;
                    parts.TryGetValue(part.name ?? "", out var partValue);
                    parts[part.name ?? ""] = Math.Max(partValue, magnitude);
                    if (magnitude > strongestMagnitude || (magnitude == strongestMagnitude && control == changed))
                    {
                        strongest = control;
                        strongestMagnitude = magnitude;
                    }
                }
            }
            if (!anyActivePart)
            {
                return new Driver { bindingIndex = -1 };
            }

            float Part(string partName) => parts.TryGetValue(partName, out var v) ? v : 0f;

            object value;
            float total;
            // Only 2DVector, Dpad and 1DAxis composites are evaluated in this stub. The package's
            // other composites, such as ButtonWithOneModifier or OneModifier, fall to the default
            // case here and never drive the action, while the package evaluates them.
            switch (bindingList[headIndex].effectivePath?.ToLowerInvariant())
            {
                case "2dvector":
                case "dpad":
                    var vector = new Vector2(Part("right") - Part("left"), Part("up") - Part("down"));
                    if (vector.magnitude > 0f)
                    {
                        // The vector is always scaled to length 1 here, like the package's default
                        // DigitalNormalized mode. A mode parameter asking for Analog or Digital is
                        // not honoured, so a half-pressed analog part still gives length 1.
                        vector = vector.normalized;
                    }
                    total = vector.magnitude;
                    value = isVector2 ? (object)vector : total;
                    break;
                case "1daxis":
                    var axis = Part("positive") - Part("negative");
                    total = Math.Abs(axis);
                    value = isVector2 ? (object)new Vector2(axis, 0f) : axis;
                    break;
                default:
                    return new Driver { bindingIndex = -1 };
            }
            return new Driver { value = value, magnitude = total, control = strongest, bindingIndex = headIndex };
        }

        // What the callbacks get: the action and the control that drives it.
        public readonly struct CallbackContext
        {
            internal CallbackContext(InputAction action, InputControl control)
            {
                this.action = action;
                this.control = control;
            }

            public InputAction action { get; }

            public InputControl control { get; }
        }
    }
}
