/// <summary>
/// Keychain that turns on crit marking for kick hits while it is applied and turns it off again in
/// Unapply.
/// </summary>
public class KickMarkCritKeychain : Keychain
{
    public override void Apply(GameplayManager gameplayManager)
    {
        gameplayManager.Player.Kick.SetMarkCritOnHit(true);
    }

    public override void Unapply(GameplayManager gameplayManager)
    {
        gameplayManager.Player.Kick.SetMarkCritOnHit(false);
    }
}
