using System;
using Assets.IUnified;

[System.Serializable]
public class IBeatEventCtr : IUnifiedContainer<IBeatEvent> { }

public interface IBeatEvent
{
    public System.Action OnBeat { get; set; }
}
