/*
 * A dash moves along a top-down direction, limited by maxRange; OnFinished is the settable
 * completion callback.
 */
using System;
using UnityEngine;

public interface IDash
{
    Action OnFinished { get; set; }

    void Perform(Vector2 topDownDirection, float maxRange); // Dash
}
