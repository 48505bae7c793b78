/*
 * Adapts an event that passes a T to the parameterless ActionReference: each plain Action
 * subscribed is wrapped in an Action<T> that ignores its value, and the wrapper is stored under
 * the Action so that unsubscribe can detach it.
 */
using System;
using System.Collections.Generic;

public class ActionReferenceMapper<T>
{
    private readonly Action<Action<T>> subscribe;
    private readonly Action<Action<T>> unsubscribe;
    private readonly Dictionary<Action, Action<T>> actionsMap = new();

    public ActionReferenceMapper(Action<Action<T>> subscribe, Action<Action<T>> unsubscribe)
    {
        this.subscribe = subscribe;
        this.unsubscribe = unsubscribe;
    }

    public ActionReference CreateActionReference()
    {
        return new ActionReference(
            subscribe: a =>
            {
                Action<T> subscribe = _ => a();
                // Subscribing the same Action twice overwrites the stored wrapper while both
                // wrappers stay on the event, so only the second can be detached later.
                actionsMap[a] = subscribe;
                this.subscribe(subscribe);
            },
            unsubscribe: a =>
            {
                // Throws KeyNotFoundException for an Action that was never subscribed or was
                // already removed.
                Action<T> unsubscribe = actionsMap[a];
                actionsMap.Remove(a);
                this.unsubscribe(unsubscribe);
            });
    }
}
