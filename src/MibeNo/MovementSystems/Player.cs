/*
 * Groups references to the player's combat, movement, effects and physics components into one
 * MonoBehaviour, so other code can reach them all through a single object. Each property is
 * assigned in the inspector through its serialized backing field and is read-only from code. The
 * only logic here reports whether any power attack is unlocked.
 */
using MibeNo.CharacterActionsSystem;
using NaughtyAttributes;
using UnityEngine;

namespace MibeNo.MovementSystems
{
    /// <summary>
    /// Aggregates the player's components; it holds no state of its own beyond these
    /// inspector-assigned references.
    /// </summary>
    public class Player : MonoBehaviour
    {
        [field: SerializeField] public Entity Entity { get; private set; }
        [field: SerializeField] public PlayerDeathAction DeathAction { get; private set; }
        [field: SerializeField] public PlayerDash Dash { get; private set; }
        [field: SerializeField] public InstantDash InstantDash { get; private set; }
        [field: SerializeField] public Parry Parry { get; private set; }
        [field: SerializeField] public Flow Flow { get; private set; }
        [field: SerializeField] public LightAttackComboAttack LightAttackCombo { get; private set; }
        [field: SerializeField] public PlayerHeavyAttack HeavyAttack { get; private set; }
        [field: SerializeField] public PlayerKickAttack Kick { get; private set; }
        [field: SerializeField] public KickPowerAttackAction KickPower { get; private set; }
        [field: SerializeField] public PlayerShootAttack Shoot { get; private set; }
        [field: SerializeField] public ShootPowerAttackAction ShootPower { get; private set; }
        [field: SerializeField] public ThrowAction ThrowPower { get; private set; }
        [field: SerializeField] public PlayerActions PlayerActions { get; private set; }
        [field: SerializeField] public PlayerTimedActions PlayerTimedActions { get; private set; }
        [field: SerializeField] public PlayerInteractions PlayerInteractions { get; private set; }
        [field: SerializeField] public CharacterDirection CharacterDirection { get; private set; }
        [field: SerializeField] public PlayerAttackResponder AttackResponder { get; private set; }
        [field: SerializeField] public PlayerExternalDependencies ExternalDependencies { get; private set; }
        [field: SerializeField] public CharacterActionsController ActionsController { get; private set; }
        [field: SerializeField] public PlayerFX FX { get; private set; }
        [field: SerializeField] public CharacterActions CharacterActions { get; private set; }
        [field: SerializeField] public CharacterMovement CharacterMovement { get; private set; }
        [field: SerializeField] public PlayerModelController ModelController { get; private set; }
        [field: SerializeField] public Rigidbody Rigidbody { get; private set; }
        [field: SerializeField] public CharacterAnimations Animations { get; private set; }
        
        
       
        /// <summary>
        /// True when at least one of the kick, throw or shoot power actions has Enabled set. With
        /// short-circuit ||, KickPower is always read, ThrowPower only when kick is disabled, and
        /// ShootPower only when both are disabled. PlayerFX combines this with the flow amount and
        /// combat state to decide whether the hair emission pulses.
        /// </summary>
        public bool IsAnyPowerUnlocked() => KickPower.Enabled || ThrowPower.Enabled || ShootPower.Enabled;
    }
}
