/// <summary>
/// An attack that can be interrupted at a given timed event; InterruptSequenceAction does nothing
/// unless overridden.
/// </summary>
public interface IInterruptableAttack
{
    void InterruptAtEvent(TimedEvent timedEvent);

    void InterruptSequenceAction()
    {
    }
}
