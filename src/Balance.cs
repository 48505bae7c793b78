/*
 * Tracks a bounded balance value that drops through direct or scheduled decreases and, on reaching
 * zero, throws its owner off balance by zeroing it, starting a countdown and triggering the stun
 * and a sound. OffBalance stays true while that countdown is positive. Each
 * DecreaseOffBalanceTimer call ticks it down, and the value refills to the maximum on the tick
 * that reaches zero. Scheduled decreases and throw-offs accumulate until
 * PerformScheduledOperations applies them in one batch. OnChanged is raised for changes, and
 * OnDecreased only when the value actually went down.
 */
using System;
using UnityEngine;

using MibeNo.Audio;

public class Balance : MonoBehaviour
{
    [SerializeField]
    private Stun stun;

    [SerializeField]
    private SoundEffect stunSound;

    [SerializeField]
    private Entity entity;

    /// <summary>
    /// Serves as both the starting value and the cap: MaxValue returns it, Increase clamps to it,
    /// and restoring refills to it.
    /// </summary>
    [SerializeField]
    private int startBalance = 6;

    private int currentBalance;
    /// <summary>
    /// Remaining ticks of the off-balance state; any value above zero means OffBalance is true.
    /// </summary>
    private int offBalanceTimer;

    private int offBalanceDuration = DefaultOffBalanceDuration;
    public const int DefaultOffBalanceDuration = 4;

    /// <summary>
    /// Pending work that PerformScheduledOperations consumes and then clears.
    /// </summary>
    private int scheduledDecrease;
    private bool scheduledThrowOff;

    public int CurrentValue => currentBalance;
    public int MaxValue => startBalance;

    public Action OnChanged { get; set; }
    public Action OnDecreased { get; set; }

    public bool OffBalance => offBalanceTimer > 0;


    private void Awake()
    {
        this.currentBalance = startBalance;
    }


    /// <summary>
    /// Refills the current value to the new maximum rather than keeping the old value; the
    /// off-balance timer is left as it is.
    /// </summary>
    public void SetMaxBalance(int newMaxBalance)
    {
        startBalance = newMaxBalance;
        this.currentBalance = startBalance;

        OnChanged?.Invoke();
    }


    public void Decrease()
    {
        Decrease(1);
    }

    public void Decrease(int amount, float? critMultiplier = null, bool allowRestunOnRecovery = false)
    {
        Decrease(amount, notify: true, critMultiplier, allowRestunOnRecovery);
    }

    /// <summary>
    /// Example: current 2, amount 3 gives -1, clamped to 0, so the throw-off runs and OnDecreased
    /// fires because 0 &lt; 2. At 0 already, a further decrease keeps 0, still calls the throw-off
    /// and raises OnChanged, but not OnDecreased.
    /// </summary>
    private void Decrease(int amount, bool notify, float? critMultiplier = null, bool allowRestunOnRecovery = false)
    {
        int previousValue = currentBalance;

        this.currentBalance -= amount;
        this.currentBalance = Math.Max(currentBalance, 0);

        if (currentBalance <= 0)
        { 
            // Passes notify false so the events are raised once by this method (or by its batching
            // caller) instead of twice.
            ThrowOffBalance(notify: false, critMultiplier, allowRestunOnRecovery);
        }

        if (notify)
        {
            OnChanged?.Invoke();

            if (currentBalance < previousValue)
            {
                OnDecreased?.Invoke();
            }
        }
    }


    public void ScheduleDecrease()
    {
        ScheduleDecrease(amount: 1);
    }

    public void ScheduleDecrease(int amount)
    {
        scheduledDecrease += amount;
    }


    /// <summary>
    /// OnChanged is raised even when the value was already at the maximum and did not change.
    /// </summary>
    public void Increase()
    {
        currentBalance++;
        currentBalance = Mathf.Min(currentBalance, startBalance);

        OnChanged?.Invoke();
    }


    public void DecreaseOffBalanceTimer()
    {
        DecreaseOffBalanceTimer(out _);
    }

    /// <summary>
    /// restored is true only on the call that brings the timer to zero. With duration 4 the timer
    /// starts at 5, so the fifth call restores. When not off balance, this returns without raising
    /// OnChanged.
    /// </summary>
    public void DecreaseOffBalanceTimer(out bool restored)
    {
        restored = false;

        if (offBalanceTimer <= 0)
        {
            return;
        }

        this.offBalanceTimer--;

        if (offBalanceTimer <= 0)
        {
            currentBalance = startBalance;
            restored = true;
        }

        OnChanged?.Invoke();
    }


    public void Restore()
    {
        Restore(notify: true);
    }

    private void Restore(bool notify)
    {
        this.offBalanceTimer = 0;
        this.currentBalance = startBalance;

        if (notify)
        {
            OnChanged?.Invoke();
        }
    }

    public void ThrowOffBalance()
    {
        ThrowOffBalance(notify: true);
    }

    public void ScheduleThrowOffBalance()
    {
        scheduledThrowOff = true;
    }

    private void ThrowOffBalance(bool notify, float? critMultiplier = null, bool allowRestunOnRecovery = false)
    {
        // If the stun is recovering and the caller allows it, the throw-off is repeated even while
        // already off balance, resetting the timer and re-running the stun.
        bool forceTrow = allowRestunOnRecovery && stun.Recovering;

        if (!forceTrow && OffBalance)
        {
            return;
        }

        this.currentBalance = 0;
        
        // The "+1" here is to ensure that the value is immediately after the AP regen tick.
        this.offBalanceTimer = offBalanceDuration + 1;

        // The stun gets the plain duration, while the timer above holds one extra tick.
        stun.PerformWithCustomCrit(offBalanceDuration, critMultiplier);

        // HACK: surrogate death check to exempt certain AI from playing the sound. This doesn't really mean anything as
        // of now, but may later.
        if (entity.CurrentHealth > 0)
        {
            stunSound.Play();
        }

        if (notify)
        {
            OnChanged?.Invoke();
        }
    }


    /// <summary>
    /// A scheduled throw-off takes precedence: any scheduled decrease is then discarded, because
    /// both are cleared afterwards. OnChanged is raised even when nothing was scheduled.
    /// </summary>
    public void PerformScheduledOperations()
    {
        int previousValue = currentBalance;

        if (scheduledThrowOff)
        {
            ThrowOffBalance(notify: false);
        }
        else
        if (scheduledDecrease > 0)
        {
            Decrease(scheduledDecrease, notify: false);
        }

        scheduledThrowOff = false;
        scheduledDecrease = 0;

        OnChanged?.Invoke();

        if (currentBalance < previousValue)
        {
            OnDecreased?.Invoke();
        }
    }


    /// <summary>
    /// Only read by the next throw-off; a timer already running keeps its value.
    /// </summary>
    public void SetOffBalanceDuration(int duration)
    {
        this.offBalanceDuration = duration;
    }
}
