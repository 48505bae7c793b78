/*
 * Runs a list of timeline actions one after another, each action calling back Proceed when it
 * finishes so the next one starts, until the last action is reached or Stop is called.
 */
using System.Collections.Generic;
using System.Linq;
using Utility;

public class TimelinePlayer
{
    private List<ITimelinePlayerAction> timelineActions = new List<ITimelinePlayerAction>();

    private bool stop;
    private ITimelinePlayerAction currentAction;

    public void Play()
    {
        if (timelineActions.Count == 0)
        {
            return;
        }

        // Actions appended during playback do not affect this run.
        var timelineActionsCopy = new List<ITimelinePlayerAction>(timelineActions);

        void Proceed()
        {
            if (currentAction == timelineActionsCopy.Last() || stop)
            {
                return;
            }

            // GetNextItem picks the action following currentAction, which is null on the first
            // run.
            currentAction = timelineActionsCopy.GetNextItem(currentAction);
            currentAction.Play(Proceed);
        }
        
        Proceed();
    }

    public void AppendTimelineAction(ITimelinePlayerAction timelineAction)
    {
        timelineActions.Add(timelineAction);
    }

    public void Stop()
    {
        // The flag stops Proceed from starting further actions; only the running action is
        // cancelled.
        stop = true;

        if (currentAction is not null)
        {
            currentAction.Cancel();
        }
    }
}
