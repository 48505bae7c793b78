/*
 * Carries state between a level being loaded and the player that loads it: the previous level and
 * its exit direction, the loaded level's restart, checkpoint and skip behaviours, and a
 * prioritized tip. The loaded level registers its behaviours through the setters and calls
 * NotifyFinished when done. That call sets Finished and passes a FinishResult with the skip flag
 * to the callback given at construction.
 */
using System;
using UnityEngine;

public class LoadLevelContext
{
    /// <summary>
    /// Only the constructor assigns this, from its onFinished argument.
    /// </summary>
    private event Action<FinishResult> OnFinished;
    
    public LevelsPlayer LevelsPlayer { get; }

    public Level PreviousLevel { get; }
    public Vector3 PreviousLevelExitDirection { get; } = Vector3.right;
    /// <summary>
    /// The loaded level may overwrite this. It defaults to right.
    /// </summary>
    public Vector3 LoadedLevelExitDirection { get; set; } = Vector3.right;

    public ActionReference OnTransitionRef { get; }
    
    public LevelRestartBehaviour LevelRestartBehaviour { get; private set; }
    public LevelRestartToCheckpointBehaviour LevelRestartToCheckpointBehaviour { get; private set; }
    public LevelSkipBehaviour LevelSkipBehaviour { get; private set; }

    public UnityEngine.Localization.LocalizedString PrioritizedTip { get; set; }
    
    public bool Finished { get; private set; }

    public LoadLevelContext(LevelsPlayer levelsPlayer, Level previousLevel, Vector3 previousLevelExitDirection, Action<FinishResult> onFinished, ActionReference onTransitionRef)
    {
        LevelsPlayer = levelsPlayer;
        PreviousLevel = previousLevel;
        PreviousLevelExitDirection = previousLevelExitDirection;
        OnFinished = onFinished;
        OnTransitionRef = onTransitionRef;
    }

    /// <summary>
    /// Reports a normal finish, not a skip.
    /// </summary>
    public void NotifyFinished()
    {
        NotifyFinished(false);
    }

    /// <summary>
    /// Finished is set before the callback, so handlers already see it as true. Calling again
    /// invokes the callback again.
    /// </summary>
    public void NotifyFinished(bool skip)
    {
        Finished = true;
        OnFinished?.Invoke(new FinishResult(skip));
    }
    
    public void SetRestartBehaviour(LevelRestartBehaviour levelRestartBehaviour)
    {
        LevelRestartBehaviour = levelRestartBehaviour;
    }
    
    public void SetRestartToCheckpointBehaviour(LevelRestartToCheckpointBehaviour levelRestartBehaviour)
    {
        LevelRestartToCheckpointBehaviour = levelRestartBehaviour;
    }
    
    public void SetSkipBehaviour(LevelSkipBehaviour levelSkipBehaviour)
    {
        LevelSkipBehaviour = levelSkipBehaviour;
    }

    public class FinishResult
    {
        public bool Skip { get; }

        public FinishResult(bool skip)
        {
            Skip = skip;
        }
    }
}
