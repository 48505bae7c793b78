/*
 * Wraps a subscribe and an unsubscribe delegate so callers can attach and detach handlers without
 * holding the event's owner; the generic form does the same for handlers taking one argument. Each
 * method just forwards the handler to the stored delegate.
 */
using System;
using UnityEngine;

public class ActionReference
{
    private readonly Action<Action> subscribe;
    private readonly Action<Action> unsubscribe;

    public ActionReference(Action<Action> subscribe, Action<Action> unsubscribe)
    {
        this.subscribe = subscribe;
        this.unsubscribe = unsubscribe;
    }

    public void Subscribe(Action func) => subscribe(func);

    public void Unsubscribe(Action func) => unsubscribe(func);
}

public class ActionReference<T>
{
    private readonly Action<Action<T>> subscribe;
    private readonly Action<Action<T>> unsubscribe;

    public ActionReference(Action<Action<T>> subscribe, Action<Action<T>> unsubscribe)
    {
        this.subscribe = subscribe;
        this.unsubscribe = unsubscribe;
    }

    public void Subscribe(Action<T> func) => subscribe(func);

    public void Unsubscribe(Action<T> func) => unsubscribe(func);
}
