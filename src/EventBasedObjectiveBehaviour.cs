/*
 * Turns any subscribable event into an objective. Start shows a localized toast and subscribes a
 * one-shot handler through the ActionReference. The first time the event fires, the handler
 * unsubscribes itself, closes the toast, sets Completed and raises OnCompleted. Cancel closes the
 * toast and unsubscribes without completing.
 */
using System;
using UnityEngine.Localization;

public class EventBasedObjectiveBehaviour : IObjectiveBehaviour
{
    private readonly LocalizedString messageLString;
    private readonly GameplayUI gameplayUI;
    private ActionReference eventActionReference;

    private Toast toast;
    /// <summary>
    /// The handler is kept in a field so that the same delegate instance can be passed to
    /// Unsubscribe, both from inside the handler and from Cancel.
    /// </summary>
    private Action onInteracted;

    public bool Completed { get; private set; }

    public event Action OnCompleted;

    public EventBasedObjectiveBehaviour(LocalizedString messageLString, GameplayUI gameplayUI, ActionReference eventActionReference)
    {
        this.messageLString = messageLString;
        this.gameplayUI = gameplayUI;
        this.eventActionReference = eventActionReference;
    }

    public void Start()
    {
        toast = gameplayUI.GameplayUIController.ShowToast(messageLString.GetLocalizedString());
        onInteracted = new Action(() =>
        {
            eventActionReference.Unsubscribe(onInteracted);
            gameplayUI.GameplayUIController.CloseCurrentToast();
            Completed = true;
            OnCompleted?.Invoke();
        });
        eventActionReference.Subscribe(onInteracted);
    }

    public void Cancel()
    {
        gameplayUI.GameplayUIController.CloseCurrentToast();
        eventActionReference.Unsubscribe(onInteracted);
    }
}
