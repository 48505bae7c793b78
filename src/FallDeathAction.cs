/*
 * Makes a character die as a physics body. It switches the entity to a non-kinematic rigidbody
 * launched along the knockback with custom gravity and drag, disables movement and all colliders,
 * and after a delay fades the character out and destroys it. The work runs through a character
 * action behaviour whose condition always allows it and which first interrupts all the character's
 * other actions. Once started, inProgress is never reset; the object is destroyed two seconds
 * after the fade begins.
 */
using System.Collections;
using MibeNo.Animations;
using MibeNo.CharacterActionsSystem;
using MibeNo.Utility;
using Utility;
using UnityEngine;
using MibeNo.Audio;
using MibeNo.MovementSystems;

public class FallDeathAction : CharacterActionBase, ITimedAction
{
    [SerializeField]
    private CharacterActions characterActions;
    [SerializeField]
    private CharacterAnimations characterAnimations;
    [SerializeField]
    private CharacterDirection characterDirection;
    [SerializeField]
    private EnemyFX enemyFX;
    [SerializeField]
    private Entity entity;
    [SerializeField]
    private GameObject model;
    [SerializeField]
    private GameObject colliders;

    private CharacterActionBehaviour characterAction;
    private bool inProgress;

    void Awake()
    {
        characterAction = new CharacterActionBehaviour(() => true, this);
        characterAction.SetInterruptBehaviour(new InterruptAllBehaviour(characterActions));
    }

    public void Perform(Vector2 knockbackForce, float fadeOutDelay, SoundEffect deathSound, float gravity = 10)
    {
        characterAction.Perform(() =>
        {
            inProgress = true;
            characterAnimations.KnockdownDeath.Play();
            deathSound.Play();

            Vector3 knockbackForce3D = knockbackForce.TopDown2DTo3D();

            // The top-down knockback is scaled by a random factor between 11 and 11.5; for
            // example, a knockback of length 1 gives a launch speed of about 11 to 11.5.
            Vector3 verticalForce = knockbackForce3D * Random.Range(11f, 11.5f);
            RandomUtility.GetRandomVectorFromRange(-Vector3.one, Vector3.one);

            float drag = 3;

            var ragdollController = model.GetComponentInChildren<RagdollController>();

            var characterMovement = entity.GetComponent<CharacterMovementNew>();
            var physicsState = entity.GetComponent<PhysicsState>();
            physicsState.RegisterUnstoppableMovement();
            characterMovement.enabled = false;

            entity.GetComponent<Collider>().enabled = false;

            foreach (var collider in colliders.GetComponentsInChildren<Collider>())
            {
                collider.enabled = false;
            }

            var rigidbody = entity.GetComponent<Rigidbody>();
            rigidbody.isKinematic = false;
            rigidbody.useGravity = false;
            // Gravity comes from a ConstantForce instead of the rigidbody's own gravity, so its
            // strength follows the gravity parameter, which defaults to 10.
            rigidbody.gameObject.AddComponent<ConstantForce>().force = Vector3.down * gravity;
            rigidbody.velocity = verticalForce;
            // A drag of 3 slows the launch velocity over time.
            rigidbody.drag = drag;
            rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
            rigidbody.MovePosition(rigidbody.position + Vector3.up * 0.2f);

            StartCoroutine(DelayedFadeOut(fadeOutDelay));

            // The character turns to face against the knockback direction.
            characterDirection.FaceDirection(-knockbackForce3D.normalized, false);
        });
    }

    private IEnumerator DelayedFadeOut(float fadeOutDelay)
    {
        yield return new WaitForSeconds(fadeOutDelay);
        enemyFX.FadeOut(0.5f);
        Destroy(entity.gameObject, 2);
    }

    public bool IsInProgress()
    {
        return inProgress;
    }
}
