/*
 * Adapts a GameObject to IClashable by forwarding the start and release of a clash to a serialized
 * clash action and a lost clash to a break action; InProgress is read from that clash action.
 */
using System;
using UnityEngine;

public abstract class ClashableBase : MonoBehaviour, IClashable
{
    [SerializeField]
    private ClashActionBase clashAction;

    [SerializeField]
    private ClashBreakActionBase clashBreakAction;

    public bool InProgress => clashAction.IsInProgress();
    public GameObject GameObject => gameObject;

    public void InitiateClash(ClashEvent clashEvent, bool attacker, Action<ClashReleaseData> onFinished)
    {
        clashAction.StartClash(onFinished, attacker);
    }

    public void ReleaseClash(bool onBeat)
    {
        clashAction.ReleaseClash(onBeat);
    }

    public void PerformClashLost()
    {
        clashBreakAction.Perform();
    }
}
