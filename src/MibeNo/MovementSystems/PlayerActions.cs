/*
 * Exposes the player's concrete action objects, such as parry, dash, power attacks, clash and
 * posture break, as read-only properties assigned in the inspector. The movement action is the
 * exception: it is reached through an IDirectionalAction interface rather than a concrete type.
 */
using JetBrains.Annotations;
using MibeNo.CharacterActionsSystem;
using UnityEngine;

namespace MibeNo.MovementSystems
{
    public class PlayerActions : MonoBehaviour
    {
        [field: SerializeField] public ParryAction ParryAction { get; private set; }
        [field: SerializeField] public ParrySuccessAction ParrySuccessAction { get; private set; }
        [field: SerializeField] public SweepParryAction SweepParryAction { get; private set; }
        [field: SerializeField] public PlayerDashAction DashAction { get; private set; }
        [field: SerializeField] public KickPowerAttackAction KickAttackAction { get; private set; }
        [field: SerializeField] public ShootPowerAttackAction ShootAttackAction { get; private set; }
        [field: SerializeField] public ThrowAction ThrowAction { get; private set; }
        [field: SerializeField] public PowerAttackAction FlayAttackAction { get; private set; }
        [field: SerializeField] public LightAttackComboAttackAction LightAttackAction { get; private set; }
        [field: SerializeField] public ChanneledAttackAction HeavyAttackAction { get; private set; }
        [field: SerializeField] public MovementAction MovementAction { get; private set; }
        /// <summary>
        /// Private serialized holder for the move action; UsedImplicitly marks it as written by
        /// Unity serialization rather than by code.
        /// </summary>
        [field: SerializeField] [UsedImplicitly] private DirectionalActionCtr MoveCtr { get; set; }
        /// <summary>
        /// Returns the directional action stored in MoveCtr.Result, so callers see it only through
        /// the IDirectionalAction interface.
        /// </summary>
        public IDirectionalAction Move => MoveCtr.Result;
        [field: SerializeField] public ClashAction Clash { get; private set; }
        [field: SerializeField] public GrabClashAction GrabClash { get; private set; }
        [field: SerializeField] public QteGetReadyAction QteGetReady { get; private set; }
        [field: SerializeField] public PostureBreakAction PostureBreak { get; private set; }
    }
}
