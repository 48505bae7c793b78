using System.Collections.Generic;
using System.Linq;
using DG.Tweening;

/// <summary>
/// Holds the tweens of one piece of work so they can be killed, paused or played together.
/// Tweens drop out once they are no longer active.
/// </summary>
public class TweenTracker
{
    private readonly List<Tween> tweens = new List<Tween>();

    /// <summary>
    /// The tracked tweens still active, read from the live list; copy it before doing anything
    /// that may kill tracked tweens while iterating.
    /// </summary>
    public IEnumerable<Tween> ActiveTweens => tweens.Where(x => x.IsActive());

    public void Register(params Tween[] newTweens)
    {
        tweens.RemoveAll(x => !x.IsActive());
        tweens.AddRange(newTweens.Where(x => x != null));
    }

    /// <summary>
    /// Kills every tracked tween, completing it first when asked. A tween's own callbacks may
    /// call this again; each tween is still killed only once, by whichever call reaches it first,
    /// and tweens registered by those callbacks are kept.
    /// </summary>
    public void KillTrackedTweens(bool complete = false)
    {
        foreach (Tween tween in tweens.ToArray())
        {
            if (!tweens.Remove(tween))
            {
                continue;
            }

            if (tween.IsActive())
            {
                tween.Kill(complete);
            }
        }
    }

    public void PauseTrackedTweens()
    {
        foreach (Tween tween in ActiveTweens.ToArray())
        {
            tween.Pause();
        }
    }

    public void PlayTrackedTweens()
    {
        foreach (Tween tween in ActiveTweens.ToArray())
        {
            tween.Play();
        }
    }
}
