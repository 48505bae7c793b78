/*
 * Declares a query returning the destructible obstacles to destroy for a given direction.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IMeleeDestructionAttack
{
    IReadOnlyList<IDestructibleObject> GetObstaclesToDestroy(Vector2 direction);
}
