/*
 * Channeled timed attack: start, query, cancel, or release on a target.
 */
using MibeNo.CharacterActionsSystem;

public interface IChanneledAttackAction : ITimedAction
{
    void StartChannel();

    bool IsBeingChanneled();

    void Cancel();

    AttackResult Release(Entity target, AttackResponse attackResponse);
}
