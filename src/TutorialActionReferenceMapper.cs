/*
 * Turns a raw subscribe/unsubscribe pair into an ActionReference whose subscribers only hear
 * accepted event arguments. The mapper's subscribe callback builds a filtering wrapper per action,
 * stores it keyed by that action and registers it through the supplied subscribe delegate. Its
 * unsubscribe callback looks the wrapper up and passes that same instance to the supplied
 * unsubscribe delegate.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Wraps a typed event so only parameters passing the predicate invoke the subscriber.
/// </summary>
public class TutorialActionReferenceMapper<T>
{
    readonly ActionReferenceMapper<T> actionReferenceMapper;
    readonly Action<Action<T>> subscribe;
    readonly Action<Action<T>> unsubscribe;
    readonly Func<T, bool> isParameterConsidered;

    public TutorialActionReferenceMapper(Action<Action<T>> subscribe, Action<Action<T>> unsubscribe, Func<T, bool> isParameterConsidered)
    {
        this.subscribe = subscribe;
        this.unsubscribe = unsubscribe;
        this.isParameterConsidered = isParameterConsidered;
        // Each subscribed action keeps its own wrapper, so unsubscribe removes the matching one.
        var tryPerformActions = new Dictionary<Action<T>, Action<T>>();
        actionReferenceMapper = new ActionReferenceMapper<T>(
                a => 
                {
                    Action<T> tryPerformAction = param => { TryPerformAction(a, param); };
                    tryPerformActions[a] = tryPerformAction;
                    this.subscribe(tryPerformAction);
                },
                a =>
                {
                    Action<T> tryPerformAction;
                    // An action that was never subscribed, or was already removed, is ignored
                    // here.
                    if (tryPerformActions.TryGetValue(a, out tryPerformAction))
                    {
                        tryPerformActions.Remove(a);
                        this.unsubscribe(tryPerformAction);
                    }
                });
    }

    public ActionReference CreateActionReference()
    {
        return actionReferenceMapper.CreateActionReference();
    }

    void TryPerformAction(Action<T> action, T parameter)
    {
        // A rejected parameter is dropped silently, and the predicate runs separately for each
        // subscribed wrapper on every raise.
        if (isParameterConsidered(parameter))
        {
            action(parameter);
        }
    }
}
