using MibeNo.MovementSystems;
using MibeNo.Utility;
using UnityEngine;

/// <summary>
/// A small scene kept aside for latency calibration: its own rhythm context, so calibration music
/// and beats never touch gameplay, and a player model that swings on the beat as feedback for the
/// player's presses.
/// </summary>
public class RhythmCalibrationRoom : MonoBehaviour
{
    [SerializeField] private RythmContext rhythmContext;
    [SerializeField] private Player player;
    [Tooltip("What the player swings at; without it the player attacks the way it faces.")]
    [SerializeField] private Transform attackTarget;

    public RythmContext RhythmContext => rhythmContext;
    public Player Player => player;

    /// <summary>
    /// Swings at the beat closest to now: the one just passed or the next one.
    /// </summary>
    public void PerformAttack()
    {
        PerformAttack(FindClosestEvent());
    }

    /// <summary>
    /// Swings so the hit lands on the given beat. Does nothing without a beat.
    /// </summary>
    public void PerformAttack(TimedEvent timedEvent)
    {
        if (timedEvent == null)
        {
            return;
        }

        player.PlayerActions.LightAttackAction.Perform(GetAttackDirection(), timedEvent, null);
    }

    private TimedEvent FindClosestEvent()
    {
        TimedEventsQueue queue = rhythmContext.TimedEventsQueue;
        TimedEvent previous = queue.LastRemovedEvent;
        TimedEvent next = queue.NextEvent;
        if (previous == null || next == null)
        {
            return next ?? previous;
        }

        double now = rhythmContext.TimeContext.TimeAtFrameStart;
        return now - previous.TimeRange.TargetTime <= next.TimeRange.TargetTime - now ? previous : next;
    }

    private Vector2 GetAttackDirection()
    {
        if (attackTarget != null)
        {
            Vector2 toTarget = SpaceUtils.TopDown3DTo2D(attackTarget.position - player.transform.position);
            if (toTarget.sqrMagnitude > 0f)
            {
                return toTarget.normalized;
            }
        }

        return SpaceUtils.TopDown3DTo2D(player.CharacterDirection.Direction).normalized;
    }
}
