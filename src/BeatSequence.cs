/// <summary>
/// Runs one action per beat event, then unsubscribes on the beat after the last one; each Play call
/// keeps its own counter, so three actions run on beats one to three and the handler detaches on
/// beat four.
/// </summary>
public class BeatSequence
{
    private readonly ActionReference beatEvent;
    private readonly System.Action[] beatActions;

    public BeatSequence(ActionReference beatEvent, System.Action[] beatActions)
    {
        this.beatEvent = beatEvent;
        this.beatActions = beatActions;
    }

    public void Play()
    {
        int currentBeatActionIndex = 0;
        System.Action onBeat = null;
        onBeat = () =>
        {
            if (currentBeatActionIndex >= beatActions.Length)
            {
                beatEvent.Unsubscribe(onBeat);
                return;
            }

            beatActions[currentBeatActionIndex]();
            currentBeatActionIndex++;
        };
        beatEvent.Subscribe(onBeat);
    }
}
