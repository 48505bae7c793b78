/*
 * Plays a fixed sound effect each time the attack is performed, whatever the targets are.
 */
using System.Collections.Generic;
using MibeNo.Audio;
using UnityEngine;

public class AttackOnPerformSound : MonoBehaviour, IAttackLifeCycleComponent
{
    [SerializeField]
    private SoundEffect soundEffect;
    public GameObject User { get; set; }

    public void OnPerform(IReadOnlyList<Entity> targets)
    {
        soundEffect.Play();
    }
}
