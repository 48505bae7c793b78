/*
 * Creates an InputMaster action set in Awake, enables it and calls SubscribeInputEvents on enable,
 * and calls UnsubscribeInputEvents before disabling it on disable. Subclasses fill in the two
 * hooks, and any override of Awake must call the base so inputActions exists before OnEnable uses
 * it.
 */
using UnityEngine;

namespace DTH.InputHandlers
{
    /// <summary>
    /// Base class for objects that have to receive input events.
    /// </summary>
    public abstract class InputBehaviour : MonoBehaviour
    {
        protected InputMaster inputActions;

        protected virtual void Awake()
        {
            inputActions = new InputMaster();
        }

        protected virtual void OnEnable()
        {
            inputActions.Enable();
            SubscribeInputEvents();
        }

        protected virtual void OnDisable()
        {
            UnsubscribeInputEvents();
            inputActions.Disable();
        }

        protected virtual void SubscribeInputEvents()
        {
        }

        protected virtual void UnsubscribeInputEvents()
        {
        }
    }
}
