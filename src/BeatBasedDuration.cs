/*
 * On entering an animator state, sets that state's speed so the clip, minus a configurable
 * overtime, ends just as the next timed event is visually due; the rhythm context is looked up
 * once from a parent provider and cached.
 */
using UnityEngine;

public class BeatBasedDuration : StateMachineBehaviour
{
    [SerializeField]
    private float overtime;

    [SerializeField]
    private bool log;

    private RythmContext rhythmContext;

    private TimedEventsQueue TimedEventsQueue
    {
        get { return rhythmContext.TimedEventsQueue; }
    }

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (rhythmContext == null)
        {
            var provider = animator.GetComponentInParent<IValueProvider<RythmContext>>();
            if (provider != null)
                rhythmContext = provider.GetValue();
        }

        if (rhythmContext == null)
            return;
        
        // Abs keeps the duration positive when the speed multiplier is negative.
        float durationInSeconds = Mathf.Abs(stateInfo.length*stateInfo.speedMultiplier);

        if (TimedEventsQueue == null || TimedEventsQueue.TimedEvents.Count < 2)
            return;
        
        var timeToNextEvent = (float)(
            TimedEventsQueue.NextEvent.TimeRange.TargetTime +
            rhythmContext.LatencySettings.VisualOffsetRelativeToTimedEvents -
            rhythmContext.TimeContext.PreciseTime);

        // Example: a 1 s state with 0.2 s overtime and 0.4 s left to the event gives speed 2, so
        // 0.8 s of the clip plays before the event and the last 0.2 s plays after it.
        float animationSpeed = (durationInSeconds - overtime) / timeToNextEvent;
        animator.GetComponent<AnimatorStatesConfiguration>().SetStateSpeed(stateInfo.shortNameHash, animationSpeed);
        
        if (log)
            Debug.Log(
                $"BeatBasedAnimation/ Speed adjustment: {animationSpeed:0.000}, Target duration: {timeToNextEvent}");
    }
}
