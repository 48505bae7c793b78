/// <summary>
/// A credits element that can be rebuilt on demand through Rebuild.
/// </summary>
public interface ICreditsRebuildable
{
    void Rebuild();
}
