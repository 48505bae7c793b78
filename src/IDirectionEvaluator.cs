/*
 * Gives a DirectionEvaluation for a direction taken from a 2D position.
 */
using UnityEngine;

public interface IDirectionEvaluator
{
    DirectionEvaluation GetEvaluation(Vector2 position, Vector2 direction);
}
