/*
 * Declares destroying obstacles along a given two-dimensional direction.
 */
using UnityEngine;

public interface IMeleeDestructiveAttack
{
    void DestructObstacles(Vector2 direction);
}
