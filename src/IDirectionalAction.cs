/*
 * Declares an action performed along a top-down two-dimensional direction.
 */
using UnityEngine;

public interface IDirectionalAction
{
    void Perform(Vector2 topDownDirection);
}
