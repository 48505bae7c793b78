/*
 * Plays the character animation that matches a serialized attack kind when the attack is
 * performed. The two indexed animations take the attack index and use one beat from the rhythm
 * context as their duration.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class AttackAnimationComponent : MonoBehaviour, IAttackLifeCycleComponent
{
    [SerializeField]
    protected CharacterAnimations characterAnimations;

    [SerializeField]
    protected Attack attackType;

    [SerializeField]
    private int attackIndex;

    [SerializeField]
    private ValueProvider<RythmContext> rhythmContextProvider;
    
    public GameObject User { get; set; }
    public int AttackIndex => attackIndex;

    public void OnPerform(IReadOnlyList<Entity> targets)
    {
        // The duration passed on is the length of one beat, read from the rhythm context at
        // perform time.
        PlayAnimation(rhythmContextProvider.Result.GetValue().BeatSystem.SecondsPerBeat);
    }

    public void PlayAnimation(float duration)
    {
        switch (attackType)
        {
            case Attack.Light:
                characterAnimations.LightAttack.Play(attackIndex, duration);
                break;
            case Attack.Heavy:
                characterAnimations.Thrust.Play();
                break;
            case Attack.Shoot:
                characterAnimations.Shoot.Play();
                break;
            case Attack.Kick:
                characterAnimations.Kick.Play();
                break;
            case Attack.RifleShoot:
                characterAnimations.RifleShoot.Play();
                break;
            case Attack.Calibration:
                characterAnimations.CalibrationAttack.Play(attackIndex, duration);
                break;
        }
    }

    protected enum Attack
    {
        Light,
        Heavy,
        Shoot,
        Kick,
        RifleShoot,
        /// <summary>
        /// Calibration has the explicit value 6, so the value 5 has no member.
        /// </summary>
        Calibration = 6
    }
}
