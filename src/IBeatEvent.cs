/*
 * Declares the OnBeat callback contract, plus a serializable container type for values of that
 * interface.
 */
using System;
using Assets.IUnified;

[System.Serializable]
public class IBeatEventCtr : IUnifiedContainer<IBeatEvent> { }

public interface IBeatEvent
{
    System.Action OnBeat { get; set; }
}
