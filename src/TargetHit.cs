/// <summary>
/// Immutable outcome of an attack on one entity: the response it gave, whether that response was
/// correct, and whether the hit was deflected, critical or killed it.
/// </summary>
public class TargetHit
{

    public Entity Entity { get; }
    public AttackResponse AttackResponse { get; }

    public bool CorrectResponse { get; }

    public bool Deflected { get; }
    public bool Critical { get; }
    public bool Killed { get; }

    public TargetHit(Entity entity, AttackResponse attackResponse, bool correctResponse, bool deflected, bool critical, bool killed)
    {
        Entity = entity;
        AttackResponse = attackResponse;
        CorrectResponse = correctResponse;
        Deflected = deflected;
        Critical = critical;
        Killed = killed;
    }
}
