/*
 * Makes an objective that completes when the given InteractableEnvironment raises OnInteracted. It
 * wraps that event's add and remove in an ActionReference and hands Start, Cancel and Completed to
 * an EventBasedObjectiveBehaviour, whose OnCompleted is re-raised as this class's own.
 */
using System;
using UnityEngine.Localization;

public class InteractObjectiveBehaviour : IObjectiveBehaviour
{
    private EventBasedObjectiveBehaviour eventBasedObjectiveBehaviour;

    public event Action OnCompleted;
    public bool Completed => eventBasedObjectiveBehaviour.Completed;

    public InteractObjectiveBehaviour(LocalizedString messageLString, GameplayUI gameplayUI, InteractableEnvironment interactableEnvironment)
    {
        // The two lambdas let the inner behaviour add and remove its handler without knowing which
        // type owns the event.
        ActionReference eventReference = new ActionReference
        (
            a =>
            {
                interactableEnvironment.OnInteracted += a;
            },
            a =>
            {
                interactableEnvironment.OnInteracted -= a;
            }
        );
        eventBasedObjectiveBehaviour = new EventBasedObjectiveBehaviour(messageLString, gameplayUI, eventReference);
        eventBasedObjectiveBehaviour.OnCompleted += () =>
        {
            OnCompleted?.Invoke();
        };
    }

    public void Cancel()
    {
        eventBasedObjectiveBehaviour.Cancel();
    }

    public void Start()
    {
        eventBasedObjectiveBehaviour.Start();
    }
}
