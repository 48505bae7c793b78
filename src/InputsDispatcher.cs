/*
 * Routes button input to a stack of per-owner contexts, where only the most recently started
 * context is active and receives events. Each owner gets an InputsContext that hooks an action's
 * Performed event while active. On a press it invokes only the newest subscribed callback for that
 * action or, if there are none, stores the press for a later Pull to read and clear. Callbacks are
 * wrapped so that firing an action, or pulling it, blocks the actions registered for it through
 * SetActionFrameRestrictions. The dispatcher's Updater empties that blocked set in LateUpdate, and
 * each context's own Updater clears its unread flags the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Utility;

public class InputsDispatcher
{
    #region Context managment

    /// <summary>
    /// Stack of started contexts. The last node is the current context, and the dispatcher's own
    /// context, pushed in the constructor, sits at the bottom.
    /// </summary>
    private LinkedList<InputsContext> activeContexts = new LinkedList<InputsContext>();

    private Updater updater;

    /// <summary>
    /// Every context ever created, started or not, keyed by owner. Contexts stay here after
    /// RemoveContext, so their subscriptions survive a later StartContext.
    /// </summary>
    private Dictionary<object, InputsContext> ownerMapToContext = new Dictionary<object, InputsContext>();

    /// <summary>
    /// One restriction-applying wrapper per (action, callback) pair. Keys compare by delegate
    /// equality, so unsubscribing needs a delegate with the same method and target as the one
    /// subscribed.
    /// </summary>
    private Dictionary<(InputActionsSystem.IButtonInputAction, Action<InputActionsSystem.ButtonInputContext>), Action<InputActionsSystem.ButtonInputContext>> mapActionToModifiedAction =
        new Dictionary<(InputActionsSystem.IButtonInputAction, Action<InputActionsSystem.ButtonInputContext>), Action<InputActionsSystem.ButtonInputContext>>();

    /// <summary>
    /// Maps an action to the actions it blocks until the next LateUpdate, once it fires or is
    /// pulled.
    /// </summary>
    private Dictionary<InputActionsSystem.IButtonInputAction, InputActionsSystem.IButtonInputAction[]> frameRestrictions = new Dictionary<InputActionsSystem.IButtonInputAction, InputActionsSystem.IButtonInputAction[]>();

    /// <summary>
    /// Filled by ApplyRestrictions and emptied by the updater's LateUpdate. Every context reads it
    /// through the predicate set in GetOrCreateContextForOwner.
    /// </summary>
    private HashSet<InputActionsSystem.IButtonInputAction> currentlyBlockedActions = new HashSet<InputActionsSystem.IButtonInputAction>();

    public InputsDispatcher()
    {
        StartContext(this);
        // The updater lives on its own GameObject so that its LateUpdate runs the unblocking;
        // Dispose destroys it.
        updater = new GameObject("Inputs dispatcher updater").AddComponent<Updater>();
        updater.Init(UnblockAllActions);
    }

    private InputsContext CurrentContext => activeContexts.LastOrDefault();

    public void SubscribeToInputPerformed(object ownerOfContextToUse, InputActionsSystem.IButtonInputAction inputAction, Action<InputActionsSystem.ButtonInputContext> actionToPerform)
    {
        // Removing first keeps one wrapper per (action, callback) pair in this owner's context;
        // the wrapper itself is shared by every owner that subscribes the same pair.
        UnsubscribeFromInputPerformed(ownerOfContextToUse, inputAction, actionToPerform);

        // The wrapper applies restrictions before running the callback, so the actions it blocks
        // are already blocked while the callback runs.
        if (!mapActionToModifiedAction.ContainsKey((inputAction, actionToPerform)))
        {
            mapActionToModifiedAction.Add((inputAction, actionToPerform), (InputActionsSystem.ButtonInputContext ctx) =>
            {
                ApplyRestrictions(inputAction);
                actionToPerform(ctx);
            });
        }

        // Because the subscription was just removed and is now re-added at the end, resubscribing
        // moves the callback to the top of that action's stack, making it the one invoked.
        GetOrCreateContextForOwner(ownerOfContextToUse).
            SubscribeToInputPerformed(inputAction, mapActionToModifiedAction[(inputAction, actionToPerform)]);
    }

    public void UnsubscribeFromInputPerformed(object ownerOfContextToUse, InputActionsSystem.IButtonInputAction inputAction, Action<InputActionsSystem.ButtonInputContext> actionToPerform)
    {
        if (!ownerMapToContext.ContainsKey(ownerOfContextToUse) || !mapActionToModifiedAction.ContainsKey((inputAction, actionToPerform)))
        {
            return;
        }

        var modifiedAction = mapActionToModifiedAction[(inputAction, actionToPerform)];
        ownerMapToContext[ownerOfContextToUse].UnsubscribeFromInputPerformed(inputAction, modifiedAction);
        // The shared wrapper is dropped only once no context, active or not, still holds it. Until
        // then other owners keep the same instance and can still unsubscribe it.
        if (!ownerMapToContext.Values.Any(context => context.HasMappedAction(inputAction, modifiedAction)))
        {
            mapActionToModifiedAction.Remove((inputAction, actionToPerform));
        }
    }

    /// <summary>
    /// Returns true only if the owner's context is active, the action is not blocked, and a stored
    /// press is unread. The flag is consumed, so a second call before another press returns false.
    /// A successful pull also blocks this action's restricted actions unless
    /// lockActionForFrameIfPulled is false.
    /// </summary>
    public bool PullInputWasPressedThisFrame(object ownerOfContextToUse, InputActionsSystem.IButtonInputAction inputAction, bool lockActionForFrameIfPulled = true)
    {
        if (!ownerMapToContext.ContainsKey(ownerOfContextToUse))
        {
            return false;
        }

        bool result = ownerMapToContext[ownerOfContextToUse].PullInputWasPressedThisFrame(inputAction);

        if (result && lockActionForFrameIfPulled)
        {
            ApplyRestrictions(inputAction);
        }

        return result;
    }

    /// <summary>
    /// Applies the same blocking a fired callback would, without needing a subscription.
    /// </summary>
    public void LockActionForFrame(InputActionsSystem.IButtonInputAction buttonInput)
    {
        ApplyRestrictions(buttonInput);
    }

    public bool CheckContextActive(object ownerOfContextToUse)
    {
        if (!ownerMapToContext.ContainsKey(ownerOfContextToUse))
        {
            return false;
        }

        return ownerMapToContext[ownerOfContextToUse].Active;
    }

    /// <summary>
    /// An owner already on the stack is left where it is, not moved to the top. Otherwise the
    /// current top stops listening, and the owner's context, reused if it existed, is activated and
    /// pushed.
    /// </summary>
    public void StartContext(object contextOwner)
    {
        if (activeContexts.FirstOrDefault(x => x.Owner == contextOwner) != null)
        {
            return;
        }

        if (CurrentContext != null)
        {
            CurrentContext.Deactivate();
        }
        var newContext = GetOrCreateContextForOwner(contextOwner);
        newContext.Activate();
        activeContexts.AddLast(newContext);
    }

    /// <summary>
    /// Removing a context below the top leaves the top in place; its Activate call then returns
    /// early because it is already active. Removing the top reactivates the one below it.
    /// </summary>
    public void RemoveContext(object ownerOfContextToRemove)
    {
        var removingContext = activeContexts.FirstOrDefault(context => context.Owner == ownerOfContextToRemove);
        if (removingContext == null)
        {
            return;
        }

        removingContext.Deactivate();
        activeContexts.Remove(removingContext);

        var newContext = activeContexts.Last();
        newContext.Activate();
    }

    /// <summary>
    /// Disposes every context ever created, including stopped ones, so their Performed handlers and
    /// updater objects are released too.
    /// </summary>
    public void Dispose()
    {
        updater.gameObject.SetActive(false);
        GameObject.Destroy(updater.gameObject);

        foreach (var context in ownerMapToContext.Values)
        {
            context.Dispose();
        }
    }
    #endregion

    #region Restrictions
    /// <summary>
    /// Replaces any earlier list for performedAction, copying the sequence to an array at call
    /// time. Example: registering confirm with [cancel] means that once confirm fires, cancel
    /// callbacks and pulls are ignored until the next LateUpdate.
    /// </summary>
    public void SetActionFrameRestrictions(InputActionsSystem.IButtonInputAction performedAction, IEnumerable<InputActionsSystem.IButtonInputAction> actionsToBlock)
    {
        frameRestrictions[performedAction] = actionsToBlock.ToArray();
    }

    /// <summary>
    /// Adding to a set means an action blocked by several restrictions in one frame is held once.
    /// Actions with no registered list change nothing.
    /// </summary>
    private void ApplyRestrictions(InputActionsSystem.IButtonInputAction inputAction)
    {
        if (frameRestrictions.ContainsKey(inputAction))
        {
            currentlyBlockedActions.AddRange(frameRestrictions[inputAction]);
            Debug.Log("Apply restrictions for " + inputAction.ActionID);
        }
    }

    private void UnblockAllActions()
    {
        currentlyBlockedActions.Clear();
    }
    #endregion

    /// <summary>
    /// New contexts get a predicate that reads currentlyBlockedActions, so a block applies to every
    /// owner, not only the one whose action fired.
    /// </summary>
    private InputsContext GetOrCreateContextForOwner(object contextOwner)
    {
        if (ownerMapToContext.ContainsKey(contextOwner))
        {
            return ownerMapToContext[contextOwner];
        }

        var contextToReturn = new InputsContext(contextOwner);
        contextToReturn.SetActionRestriction(inputAction => !currentlyBlockedActions.Contains<InputActionsSystem.IInputAction>(inputAction));
        ownerMapToContext.Add(contextOwner, contextToReturn);

        return contextToReturn;
    }

    /// <summary>
    /// Holds one owner's per-action state. While Active, it is hooked to each tracked action's
    /// Performed event.
    /// </summary>
    private class InputsContext
    {
        public object Owner { get; }

        public bool Active { get; private set; }

        /// <summary>
        /// Tracked actions are added lazily on the first subscribe or pull. They are never removed,
        /// even when their callback list empties.
        /// </summary>
        private Dictionary<InputActionsSystem.IButtonInputAction, InputData> dataMappedToInput = new Dictionary<InputActionsSystem.IButtonInputAction, InputData>();

        private Updater updater;

        private Func<InputActionsSystem.IButtonInputAction, bool> canPerformAction;

        public InputsContext(object owner)
        {
            Owner = owner;
            // Each context has its own updater object, named after the owner, which clears the
            // unread press and release flags in LateUpdate.
            updater = new GameObject($"Inputs context updater - {owner}").AddComponent<Updater>();

            updater.Init(() =>
            {
                foreach (var data in dataMappedToInput.Values)
                {
                    data.WasPressedEventWaitingForRead = false;
                    data.WasReleasedEventWaitingForRead = false;
                }
            });
        }

        /// <summary>
        /// Duplicate callbacks are ignored, so each delegate appears at most once in the stack.
        /// </summary>
        public void SubscribeToInputPerformed(InputActionsSystem.IButtonInputAction inputAction, Action<InputActionsSystem.ButtonInputContext> actionToPerform)
        {
            CreateInputDataIfNeeded(inputAction, inputAction.WasPressedThisFrame, inputAction.WasReleasedThisFrame);

            if (!dataMappedToInput[inputAction].MappedActions.Contains(actionToPerform))
            {
                dataMappedToInput[inputAction].MappedActions.AddLast(actionToPerform);
            }
        }

        public void UnsubscribeFromInputPerformed(InputActionsSystem.IButtonInputAction inputAction, Action<InputActionsSystem.ButtonInputContext> actionToPerform)
        {
            if (!dataMappedToInput.ContainsKey(inputAction))
            {
                return;
            }

            dataMappedToInput[inputAction].MappedActions.Remove(actionToPerform);
        }

        public bool HasMappedAction(InputActionsSystem.IButtonInputAction inputAction, Action<InputActionsSystem.ButtonInputContext> actionToPerform)
        {
            return dataMappedToInput.ContainsKey(inputAction) && dataMappedToInput[inputAction].MappedActions.Contains(actionToPerform);
        }

        /// <summary>
        /// Inactive contexts and blocked actions return false without consuming the stored flag.
        /// </summary>
        public bool PullInputWasPressedThisFrame(InputActionsSystem.IButtonInputAction inputAction)
        {
            if (!Active)
            {
                return false;
            }

            if (canPerformAction != null && !canPerformAction(inputAction))
            {
                return false;
            }

            // On the first pull, the flag is seeded from WasPressedThisFrame, so a press made
            // earlier this frame, before tracking began, is still reported.
            CreateInputDataIfNeeded(inputAction, inputAction.WasPressedThisFrame, inputAction.WasReleasedThisFrame);

            var currentState = dataMappedToInput[inputAction].WasPressedEventWaitingForRead;
            dataMappedToInput[inputAction].WasPressedEventWaitingForRead = false;
            return currentState;
        }

        public void Activate()
        {
            if (Active)
            {
                return;
            }

            Active = true;

            // Hooks every tracked action. Actions first tracked later are hooked in
            // CreateInputDataIfNeeded if the context is active at that time.
            foreach (var (action, data) in dataMappedToInput)
            {
                action.Performed += data.PerformCallback;
            }
        }

        public void Deactivate()
        {
            if (!Active)
            {
                return;
            }

            Active = false;

            // Unhooking leaves stopped contexts deaf to presses, so only the top of the stack
            // reacts.
            foreach (var (action, data) in dataMappedToInput)
            {
                action.Performed -= data.PerformCallback;
            }
        }

        public void Dispose()
        {
            foreach (var (action, data) in dataMappedToInput)
            {
                action.Performed -= data.PerformCallback;
            }

            updater.gameObject.SetActive(false);
            GameObject.Destroy(updater.gameObject);
        }

        public void SetActionRestriction(Func<InputActionsSystem.IInputAction, bool> canPerformAction)
        {
            this.canPerformAction = canPerformAction;
        }

        private void CreateInputDataIfNeeded(InputActionsSystem.IButtonInputAction inputAction, bool wasPressedEventWaitingForRead, bool wasReleasedEventWaitingForRead)
        {
            if (!dataMappedToInput.ContainsKey(inputAction))
            {
                // Perform events go through TryPerformStackTopAction. The release callback only
                // sets a flag and is merely stored on InputData.
                var dataToAdd = new InputData((context) => TryPerformStackTopAction(inputAction, context), context => dataMappedToInput[inputAction].WasReleasedEventWaitingForRead = true)
                {
                    WasPressedEventWaitingForRead = wasPressedEventWaitingForRead,
                    WasReleasedEventWaitingForRead = wasReleasedEventWaitingForRead,
                };
                dataMappedToInput.Add(inputAction, dataToAdd);

                if (Active)
                {
                    inputAction.Performed += dataMappedToInput[inputAction].PerformCallback;
                }
            }
        }

        /// <summary>
        /// Only the newest callback runs, so a later subscriber for the same action shadows earlier
        /// ones in this context until it unsubscribes. With no callbacks, the press is stored for
        /// PullInputWasPressedThisFrame.
        /// </summary>
        private void TryPerformStackTopAction(InputActionsSystem.IButtonInputAction inputAction, InputActionsSystem.ButtonInputContext context)
        {
            if (canPerformAction != null && !canPerformAction(inputAction))
            {
                return;
            }

            if (dataMappedToInput[inputAction].MappedActions.Count > 0)
            {
                dataMappedToInput[inputAction].MappedActions.Last()?.Invoke(context);
            }
            else
            {
                dataMappedToInput[inputAction].WasPressedEventWaitingForRead = true;
            }
        }
    }

    /// <summary>
    /// Per-action record holding the handler attached to Performed, the unread flags, and the
    /// callback stack whose last entry is the one invoked.
    /// </summary>
    private class InputData
    {
        public Action<InputActionsSystem.ButtonInputContext> PerformCallback { get; }

        public Action<InputActionsSystem.ButtonInputContext> ReleaseCallback { get; }

        public bool WasPressedEventWaitingForRead { get; set; }

        public bool WasReleasedEventWaitingForRead { get; set; }

        public LinkedList<Action<InputActionsSystem.ButtonInputContext>> MappedActions { get; } = new LinkedList<Action<InputActionsSystem.ButtonInputContext>>();

        public InputData(Action<InputActionsSystem.ButtonInputContext> performCallback, Action<InputActionsSystem.ButtonInputContext> releaseCallback)
        {
            PerformCallback = performCallback;
            ReleaseCallback = releaseCallback;
        }
    }
}
