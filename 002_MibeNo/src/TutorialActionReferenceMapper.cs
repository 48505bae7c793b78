using System;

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
        // One shared wrapper slot: unsubscribe removes the most recently created wrapper, so only
        // one subscription at a time is undone correctly.
        Action<T> tryPerformAction = null;
        actionReferenceMapper = new ActionReferenceMapper<T>(
                a => 
                {
                    tryPerformAction = param => { TryPerformAction(a, param); };
                    this.subscribe(tryPerformAction);
                },
                a => this.unsubscribe(tryPerformAction));
    }

    public ActionReference CreateActionReference()
    {
        return actionReferenceMapper.CreateActionReference();
    }

    void TryPerformAction(Action<T> action, T parameter)
    {
        if (isParameterConsidered(parameter))
        {
            action(parameter);
        }
    }
}
