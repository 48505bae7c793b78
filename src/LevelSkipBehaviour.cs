using System;

/// <summary>
/// Holds a skip check and a skip action, evaluating each delegate only when called.
/// </summary>
public class LevelSkipBehaviour
{
  public LevelSkipBehaviour(Func<bool> canSkip, Action skip)
  {
    this.canSkip = canSkip;
    this.skip = skip;
  }

  public bool CanSkip()
  {
    return canSkip();
  }

  public void Skip()
  {
    skip();
  }
  
  readonly Func<bool> canSkip;
  readonly Action skip;
}
