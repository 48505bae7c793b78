using System;
using MibeNo.Utility.Containters;

[System.Serializable]
public class IBeatEventCtr : IUnifiedContainer<IBeatEvent> { }

public interface IBeatEvent
{
    public System.Action OnBeat { get; set; }
}
