/*
 * Picks a movement direction for an enemy by rating a ring of evenly spaced directions with the
 * evaluators given to SetDirectionEvaulations and returning the best one. Each rating combines
 * every evaluator's rating and weight through GetWeightedAverage. In play mode, the gizmos draw
 * every direction scaled by its rating.
 */
using System;
using System.Linq;
using UnityEngine;
using Utility;
using static MibeNo.Utility.SpaceUtils;
using static MibeNo.Utility.MathUtility;

public class EnemyMovementBrain : MonoBehaviour
{
    [SerializeField] private EnemyController user;
    [SerializeField] private ValueProvider<CombatManager> combatManagerProvider;
    [SerializeField] private int consideredDirectionsCount = 16;
    private IDirectionEvaluator[] directionEvaluators = Array.Empty<IDirectionEvaluator>();

    private CombatManager CombatManager => combatManagerProvider.Result.GetValue();
    private Vector3 PlayerPos => this.CombatManager.Player.transform.position;
    private Vector2[] possibleDirectionsCached;

    public Vector2 GetDirection()
    {
        return FindBestDirection();
    }

    private void OnDrawGizmos()
    {
        if (Application.isPlaying == false)
            return;

        foreach (var direction in GetPossibleDirections())
        {
            var dirRating = GetDirectionRating(direction);
            Gizmos.color = Color.magenta;
            Gizmos.DrawLine(this.transform.position, this.transform.position + TopDown2DTo3D(direction) * dirRating * 2);
        }
    }

    public void SetDirectionEvaulations(IDirectionEvaluator[] directionEvaluations)
    {
        this.directionEvaluators = directionEvaluations;
    }

    private Vector2 FindBestDirection()
    {
        var possibleDirections = GetPossibleDirections();
        // The best rating starts at 0, so only directions rated above zero can win; with none, or
        // with no evaluators, Vector2.zero is returned. Ties keep the earliest direction.
        var bestDirectionTuple = (Vector2.zero, 0f);

        foreach (var dir in possibleDirections)
        {
            var rating = GetDirectionRating(dir);

            if (rating > bestDirectionTuple.Item2)
            {
                bestDirectionTuple = (dir, rating);
            }
        }

        return bestDirectionTuple.Item1;
    }

    private float GetDirectionRating(Vector2 direction)
    {
        if (directionEvaluators.IsNullOrEmpty())
            return 0f;

        var result = GetWeightedAverage(
            directionEvaluators.Select(x => x.GetEvaluation(TopDown3DTo2D(this.transform.position), direction))
            .Select(evaulation => (evaulation.Rating, evaulation.Weight)).ToArray());

        return result;
    }

    private Vector2[] GetPossibleDirections()
    {
        // The ring is rebuilt only when it is missing or when consideredDirectionsCount has
        // changed.
        if (possibleDirectionsCached == null || possibleDirectionsCached.Count() != consideredDirectionsCount)
        {
            possibleDirectionsCached = new Vector2[consideredDirectionsCount];

            for (int i = 0; i < consideredDirectionsCount; i++)
            {
                // Angles are evenly spaced: with 16 directions, i = 3 gives 3 / 16 * 360 = 67.5
                // degrees, measured from Vector3.forward around the up axis.
                var angle = (float)i / consideredDirectionsCount * 360f;
                possibleDirectionsCached[i] = TopDown3DTo2D(Quaternion.Euler(0f, angle, 0f) * Vector3.forward);
            }
        }

        return possibleDirectionsCached;
    }
}
