// Stand-in for UnityEngine.InputSystem.InputActionMap (Input System package): a named set of actions
// in an asset, enabled and disabled together.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Holds a named group of actions that are enabled and disabled together. Its FindAction
    /// matches action names only, unlike the package's, which also accepts action IDs.
    /// </summary>
    public sealed class InputActionMap
    {
        private readonly List<InputAction> actionList = new List<InputAction>();

        internal InputActionMap(string name)
        {
            this.name = name;
        }

        public string name { get; }

        internal InputActionAsset asset { get; set; }

        internal IReadOnlyList<InputAction> actions => actionList;

        internal void AddAction(InputAction action)
        {
            action.actionMap = this;
            actionList.Add(action);
        }

        public void Enable()
        {
            foreach (var action in actionList)
            {
                action.Enable();
            }
        }

        public void Disable()
        {
            foreach (var action in actionList)
            {
                action.Disable();
            }
        }

        public InputAction FindAction(string actionName, bool throwIfNotFound = false)
        {
            foreach (var action in actionList)
            {
                if (string.Equals(action.name, actionName, StringComparison.OrdinalIgnoreCase))
                {
                    return action;
                }
            }
            if (throwIfNotFound)
            {
                throw new ArgumentException($"No action '{actionName}' in map '{name}'.", nameof(actionName));
            }
            return null;
        }

        public override string ToString() => name;
    }
}
