/*
 * Carries the player response, player and timed event into each hold attack step, and collects
 * what the steps report. CombatManager builds one per update pass, runs each routine's step
 * against it, then copies its flags and attacker into its out parameters.
 */
using UnityEngine;
using MibeNo.MovementSystems;

public partial class CombatManager
{
    /// <summary>
    /// One context is shared across a whole update pass. Its flags only ever turn true, and the
    /// last reported attacker wins.
    /// </summary>
    public class HoldAttackRoutineStepContext
    {
        /// <summary>
        /// Null when the first beat runs at registration, so steps read it through null-conditional
        /// access.
        /// </summary>
        public TimeWindowManager.PlayerResponse PlayerResponse { get; }
        public Player Player { get; }
        public TimedEvent TimedEvent { get; }
        public bool ClashEngaged { get; private set; }
        public bool ClashSuccessfulResponse { get; private set; }
        public bool PlayerTakenHit { get; private set; }
        public GameObject PlayerTakenHitAttacker { get; private set; }

        public HoldAttackRoutineStepContext(TimeWindowManager.PlayerResponse playerResponse, Player player, TimedEvent timedEvent)
        {
            PlayerResponse = playerResponse;
            Player = player;
            TimedEvent = timedEvent;
        }

        public void NotifyClashEngaged() => ClashEngaged = true;
        public void NotifyClashSuccessfulResponse() => ClashSuccessfulResponse = true;
        public void NotifyPlayerTakenHit(GameObject attacker)
        {
            PlayerTakenHit = true;
            PlayerTakenHitAttacker = attacker;
        }
    }
}
