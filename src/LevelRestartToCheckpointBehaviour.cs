using System;

/// <summary>
/// Bundles the checkpoint restart check, restart action and a test for whether it matches a full
/// level restart. Each method only invokes its delegate, so results are computed at call time, not
/// construction.
/// </summary>
public class LevelRestartToCheckpointBehaviour
{
  public LevelRestartToCheckpointBehaviour(Func<bool> canRestart, Action restart, Func<bool> isSameAsLevelRestart)
  {
    this.canRestart = canRestart;
    this.restart = restart;
    this.isSameAsLevelRestart = isSameAsLevelRestart;
  }

  public bool CanRestart()
  {
    return canRestart();
  }

  public void Restart()
  {
    restart();
  }

  public bool IsSameAsLevelRestart()
  {
    return isSameAsLevelRestart();
  }
  
  readonly Func<bool> canRestart;
  readonly Action restart;
  readonly Func<bool> isSameAsLevelRestart;
}
