// Stand-in for UnityEngine.InputSystem.InputActionSetupExtensions (Input System package): adding and
// erasing an action's bindings.
using System;

namespace UnityEngine.InputSystem
{
    public static class InputActionSetupExtensions
    {
        public static BindingSyntax AddBinding(this InputAction action, InputBinding binding)
        {
            binding.action = action.name;
            binding.id ??= Guid.NewGuid().ToString();
            action.BindingList.Add(binding);
            action.OnBindingsChanged();
            return new BindingSyntax(action, action.BindingList.Count - 1);
        }

        public static BindingSyntax ChangeBinding(this InputAction action, int index)
        {
            if (index < 0 || index >= action.BindingList.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }
            return new BindingSyntax(action, index);
        }

        // One binding of an action, to change.
        public readonly struct BindingSyntax
        {
            /// <summary>
            /// Only Erase is offered here; the Input System's BindingSyntax can also change a
            /// binding's path, groups, interactions and more.
            /// </summary>
            private readonly InputAction action;
            private readonly int index;

            internal BindingSyntax(InputAction action, int index)
            {
                this.action = action;
                this.index = index;
            }

            // Removes the binding; a composite goes with its parts.
            public void Erase()
            {
                var list = action.BindingList;
                var count = 1;
                if (list[index].isComposite)
                {
                    while (index + count < list.Count && list[index + count].isPartOfComposite)
                    {
                        count++;
                    }
                }
                list.RemoveRange(index, count);
                action.OnBindingsChanged();
            }
        }
    }
}
