using System;

/// <summary>
/// Wraps a restart check and a restart action supplied by the owner; both delegates are called on
/// demand.
/// </summary>
public class LevelRestartBehaviour
{
  public LevelRestartBehaviour(Func<bool> canRestart, Action restart)
  {
    this.canRestart = canRestart;
    this.restart = restart;
  }

  public bool CanRestart()
  {
    return canRestart();
  }

  public void Restart()
  {
    restart();
  }
  
  readonly Func<bool> canRestart;
  readonly Action restart;
}
