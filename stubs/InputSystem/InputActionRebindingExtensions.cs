// Stand-in for UnityEngine.InputSystem.InputActionRebindingExtensions (Input System package): binding
// lookups and binding overrides. Overrides are saved as JSON
// {"bindings":[{"action":"Map/Action","id":"<binding id>","path":"<override path>","interactions":"..."}]}
// and loaded back onto the bindings with those ids. An interactive rebinding, once started, waits for
// the next button pressed on any device (InputSystem.onAnyButtonPress) and puts that control's path
// ("<Keyboard>/k") on the binding as its override path.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine.InputSystem
{
    public static class InputActionRebindingExtensions
    {
        // Index of the first binding the mask matches, or -1.
        public static int GetBindingIndex(this InputAction action, InputBinding bindingMask)
        {
            return action.bindings.IndexOf(b => bindingMask.Matches(b));
        }

        // The binding (of those the binding mask lets through) that names the control, or null.
        public static InputBinding? GetBindingForControl(this InputAction action, InputControl control)
        {
            foreach (var binding in action.BindingList)
            {
                if (!binding.isComposite && action.IsBindingActive(binding) && InputAction.Names(binding.effectivePath, control))
                {
                    return binding;
                }
            }
            return null;
        }

        public static RebindingOperation PerformInteractiveRebinding(this InputAction action, int bindingIndex)
        {
            return new RebindingOperation(action, bindingIndex);
        }

        public static string SaveBindingOverridesAsJson(this IInputActionCollection actions)
        {
            var list = new JArray();
            foreach (var action in actions)
            {
                foreach (var binding in action.BindingList)
                {
                    if (binding.overridePath == null && binding.overrideInteractions == null)
                    {
                        continue;
                    }
                    var entry = new JObject
                    {
                        ["action"] = action.FullName,
                        ["id"] = binding.id,
                        ["path"] = binding.overridePath ?? string.Empty,
                    };
                    if (binding.overrideInteractions != null)
                    {
                        entry["interactions"] = binding.overrideInteractions;
                    }
                    list.Add(entry);
                }
            }
            return new JObject { ["bindings"] = list }.ToString(Formatting.None);
        }

        // Puts the saved overrides back (after dropping the current ones when removeExisting). An
        // empty text holds no overrides; an entry whose binding id is not found is skipped.
        public static void LoadBindingOverridesFromJson(this IInputActionCollection actions, string json, bool removeExisting = true)
        {
            var allActions = actions.ToArray();
            if (removeExisting)
            {
                foreach (var action in allActions)
                {
                    var list = action.BindingList;
                    for (var i = 0; i < list.Count; i++)
                    {
                        var binding = list[i];
                        binding.overridePath = null;
                        binding.overrideInteractions = null;
                        list[i] = binding;
                    }
                }
            }
            if (!string.IsNullOrWhiteSpace(json))
            {
                var entries = JObject.Parse(json)["bindings"]?.Children<JObject>() ?? Enumerable.Empty<JObject>();
                foreach (var entry in entries)
                {
                    var id = (string)entry["id"];
                    foreach (var action in allActions)
                    {
                        var list = action.BindingList;
                        var index = list.FindIndex(b => b.id == id);
                        if (index < 0)
                        {
                            continue;
                        }
                        var binding = list[index];
                        binding.overridePath = (string)entry["path"];
                        binding.overrideInteractions = (string)entry["interactions"];
                        list[index] = binding;
                    }
                }
            }
            foreach (var action in allActions)
            {
                action.OnBindingsChanged();
            }
        }

        // Waits, once started, for the next button pressed, then overrides the binding with it and
        // calls OnComplete; Cancel stops the wait and calls OnCancel.
        public sealed class RebindingOperation : IDisposable, IObserver<InputControl>
        {
            private readonly InputAction action;
            private readonly int bindingIndex;
            private Action<RebindingOperation> onComplete;
            private Action<RebindingOperation> onCancel;
            private IDisposable subscription;

            internal RebindingOperation(InputAction action, int bindingIndex)
            {
                this.action = action;
                this.bindingIndex = bindingIndex;
            }

            public RebindingOperation OnComplete(Action<RebindingOperation> callback)
            {
                onComplete = callback;
                return this;
            }

            public RebindingOperation OnCancel(Action<RebindingOperation> callback)
            {
                onCancel = callback;
                return this;
            }

            public RebindingOperation Start()
            {
                subscription ??= InputSystem.onAnyButtonPress.Subscribe(this);
                return this;
            }

            public void Cancel()
            {
                if (subscription == null)
                {
                    return;
                }
                Dispose();
                onCancel?.Invoke(this);
            }

            public void Dispose()
            {
                subscription?.Dispose();
                subscription = null;
            }

            void IObserver<InputControl>.OnNext(InputControl control)
            {
                Dispose();
                var binding = action.BindingList[bindingIndex];
                binding.overridePath = $"<{control.device.GetType().Name}>/{control.relativePath}";
                action.BindingList[bindingIndex] = binding;
                action.OnBindingsChanged();
                onComplete?.Invoke(this);
            }

            void IObserver<InputControl>.OnCompleted()
            {
            }

            void IObserver<InputControl>.OnError(Exception error)
            {
            }
        }
    }
}
