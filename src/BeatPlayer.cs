/*
 * Runs actions keyed by beat index, counted from the Play call, on a beat event it subscribes to
 * when constructed. Each beat advances the counter and delays that beat's actions through DOTween;
 * the finish callback runs once, after an action on the highest beat fires. Cancel stops playback
 * and unsubscribes.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Utility;

public class BeatPlayer
{
    private readonly ActionReference beatEvent;
    
    private int nextBeat;
    private bool playing;
    private System.Action onFinished;
    private Dictionary<int, List<BeatAction>> beatActions = new();
    
    public BeatPlayer(ActionReference beatEvent)
    {
        this.beatEvent = beatEvent;
        beatEvent.Subscribe(OnBeat);
    }

    public void Cancel()
    {
        playing = false;
        beatEvent.Unsubscribe(OnBeat);
    }

    public void AddAction(System.Action action, int beat)
    {
        AddAction(action, beat, 0);
    }
    
    public void AddAction(System.Action action, int beat, float delay)
    {
        // Several actions may share a beat, and they keep the order in which they were added.
        if (!beatActions.ContainsKey(beat))
        {
            beatActions.Add(beat, new List<BeatAction>());
        }
        beatActions[beat].Add(new BeatAction(action, delay));
    }

    public void Play(System.Action onFinished)
    {
        nextBeat = 0;
        playing = true;
        this.onFinished = onFinished;
    }
    
    private void OnBeat()
    {
        if(!playing)
            return;
        
        if (beatActions.ContainsKey(nextBeat))
        {
            // The last beat is the highest key at the moment the beat arrives, so adding actions
            // for a higher beat extends the sequence.
            bool lastBeat = beatActions.Keys.Max() == nextBeat;
            foreach (var beatAction in beatActions[nextBeat])
            {
                DOVirtual.DelayedCall(beatAction.Delay, () =>
                {
                    // A cancel after the beat also drops the actions the beat scheduled.
                    if (!playing)
                        return;
                    beatAction.Action?.Invoke();
                    if (lastBeat)
                    {
                        // When several actions sit on the last beat, the callback follows
                        // whichever delayed call fires first and is then cleared.
                        onFinished?.Invoke();
                        onFinished = null;
                    }
                });
            }
        }
        nextBeat++;
        
    }
    
    private struct BeatAction
    {
        public System.Action Action { get; }
        public float Delay { get; }

        public BeatAction(System.Action action, float delay)
        {
            Action = action;
            Delay = delay;
        }
    }
}
