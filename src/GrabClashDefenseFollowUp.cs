/*
 * Grab follow-up after a clash defence. It supplies its animation to the base class, and on
 * perform it plays a sound, dashes 0.75 along the character's facing and spawns its effect with an
 * empty entity list.
 */
using MibeNo.Audio;
using UnityEngine;

public class GrabClashDefenseFollowUp : ClashDefenseFollowUpBase
{
    [SerializeField]
    private SoundEffect performSound;
    [SerializeField]
    private SpawnObject_AttackComponent spawnFxComponent;
    [SerializeField]
    private InstantDash instantDash;

    protected override CharacterAnimations.TimeControlledCustomStateAnimation GetCounterOffenceFollowUpAnimation(
        CharacterAnimations characterAnimations)
    {
        return characterAnimations.GrabClashCounterOffenceFollowUp;
    }

    protected override void OnPerform()
    {
        performSound.Play();
        instantDash.DashInDirection(transform.forward, 0.75f);
        spawnFxComponent.OnPerform(new Entity[0]);
    }
}
