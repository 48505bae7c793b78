/*
 * A death that ignores the knockback and run-over velocity it is given. Either entry point
 * interrupts the character's actions, disables every collider under the colliders object, fades
 * the enemy out over 0.6 seconds and destroys the user object one second later.
 */
using MibeNo.Audio;
using MibeNo.CharacterActionsSystem;
using UnityEngine;

public class DespawnDeath : DeathActionBase
{
    [SerializeField]
    private GameObject user;
    [SerializeField]
    private EnemyFX enemyFX;
    [SerializeField]
    private CharacterActions characterActions;
    [SerializeField]
    private CharacterAnimations characterAnimations;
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
        inProgress = true;

        foreach (var collider in colliders.GetComponentsInChildren<Collider>())
        {
            collider.enabled = false;
        }

        enemyFX.FadeOut(0.6f);
        // The one-second destroy delay outlasts the 0.6-second fade, so the fade can finish before
        // the object is removed.
        Destroy(user.gameObject, 1f);
    }
}
