/*
 * Component hooks for an attack: an assigned User, OnPerform with targets, and optional interrupt
 * callbacks that are empty by default.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IAttackLifeCycleComponent
{
    public GameObject User { get; set; }

    public void OnPerform(IReadOnlyList<Entity> targets);

    public void OnInterrupt() { }
    public void OnSequenceActionInterrupt() { }
}
