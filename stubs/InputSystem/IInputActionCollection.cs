// Stand-in for UnityEngine.InputSystem.IInputActionCollection (Input System package): a set of actions
// (an asset, or the class generated from one) with one binding mask over all of them.
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public interface IInputActionCollection : IEnumerable<InputAction>
    {
        // While set, only bindings the mask matches are used (see InputBinding.Matches).
        InputBinding? bindingMask { get; set; }
    }
}
