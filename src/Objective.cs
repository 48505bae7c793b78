using System;

/// <summary>
/// One goal shown to the player, such as reaching an exit. The behaviour decides when it is
/// done; the objective reports completion once and cancels the behaviour only while unfinished.
/// </summary>
public class Objective
{
    private readonly IObjectiveBehaviour behaviour;
    private bool started;
    private bool completionReported;
    private bool cancelled;

    public bool Completed => behaviour.Completed;

    public event Action OnComplete;

    public Objective(IObjectiveBehaviour behaviour)
    {
        this.behaviour = behaviour;
    }

    public void Start()
    {
        if (started)
        {
            return;
        }

        started = true;
        behaviour.OnCompleted += NotifyCompleted;
        behaviour.Start();

        // The behaviour may have completed before the handler was attached.
        if (behaviour.Completed)
        {
            NotifyCompleted();
        }
    }

    /// <summary>
    /// A completed or already cancelled objective is left alone, so the behaviour's own cleanup
    /// runs at most once.
    /// </summary>
    public void Cancel()
    {
        behaviour.OnCompleted -= NotifyCompleted;

        if (cancelled || behaviour.Completed)
        {
            return;
        }

        cancelled = true;
        behaviour.Cancel();
    }

    private void NotifyCompleted()
    {
        if (completionReported || cancelled)
        {
            return;
        }

        completionReported = true;
        behaviour.OnCompleted -= NotifyCompleted;
        OnComplete?.Invoke();
    }
}
