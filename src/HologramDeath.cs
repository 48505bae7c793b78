/*
 * A death that ignores the knockback and hit velocity it receives. It interrupts all the
 * character's actions, disables the colliders under the colliders object, starts a 0.6-second fade
 * and destroys the user object after one second.
 */
using MibeNo.Audio;
using MibeNo.CharacterActionsSystem;
using UnityEngine;

public class HologramDeath : DeathActionBase
{
    [SerializeField]
    private GameObject user;
    [SerializeField]
    private EnemyFX enemyFX;
    [SerializeField]
    private CharacterActions characterActions;
    [SerializeField]
    private GameObject colliders;

    private bool inProgress;

    public override bool IsInProgress()
    {
        return inProgress;
    }

    public override void Perform(Vector2 knockbackForce, SoundEffect defaultDeathSound)
    {
        PerformDeath();
    }

    public override void PerformByRunOver(Vector2 hitVelocity)
    {
        PerformDeath();
    }

    void PerformDeath()
    {
        characterActions.InterruptAllActions(this);
        // inProgress stays true from here on, since the object is destroyed a second later.
        inProgress = true;

        foreach(var collider in colliders.GetComponentsInChildren<Collider>())
        {
            collider.enabled = false;
        }

        enemyFX.FadeOut(0.6f);
        Destroy(user.gameObject, 1f);
    }
}
