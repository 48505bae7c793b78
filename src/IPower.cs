using System;

/// <summary>
/// Is implemented by player powers. Is used to implement Special Actions
/// that can be enabled in the Player Class by the designers
/// </summary>
public interface IPower
{
    public bool Enabled { get; }
    public FlowModule FlowModule { get; }
    /// <summary>
    /// A settable delegate, so assigning it with = drops earlier listeners.
    /// </summary>
    public Action OnEnabledChanged { get; set; }
}
