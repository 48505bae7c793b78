/// <summary>
/// Each emitter has a Name, so callers can pick one without holding a typed reference.
/// </summary>
public interface ISlashGenerationEmitter
{
    /// <summary>
    /// Name that will be used to call this emitter
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Events that triggers the effect to start. It will spawn the effect accordingly
    /// </summary>
    void Emit();

    /// <summary>
    /// Event that will cancel the emitting and finish the emitter of the destruction effect
    /// </summary>
    void Stop();
}
