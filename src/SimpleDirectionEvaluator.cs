/*
 * Adapts two delegates into an IDirectionEvaluator: for each position and direction, one delegate
 * gives the rating and the other the weight, and both are returned together as an immutable
 * DirectionEvaluation.
 */
using System;
using UnityEngine;

public struct DirectionEvaluatorParams
{
    public Vector2 Position { get; }
    public Vector2 Direction { get; }

    public DirectionEvaluatorParams(Vector2 position, Vector2 direciton)
    {
        this.Position = position;
        this.Direction = direciton;
    }
}

public class SimpleDirectionEvaluator : IDirectionEvaluator
{
    private Func<DirectionEvaluatorParams, float> getRating;
    private Func<DirectionEvaluatorParams, float> getWeight;

    public SimpleDirectionEvaluator(Func<DirectionEvaluatorParams, float> getRating, Func<DirectionEvaluatorParams, float> getWeight)
    {
        this.getRating = getRating;
        this.getWeight = getWeight;
    }

    public DirectionEvaluation GetEvaluation(Vector2 position, Vector2 direction)
    {
        // Both delegates receive their own copy of the same parameters and are called on every
        // evaluation, rating first; nothing is cached.
        return new DirectionEvaluation(getRating(new DirectionEvaluatorParams(position, direction)), getWeight(new DirectionEvaluatorParams(position, direction)));
    }
}

public class DirectionEvaluation
{
    public float Rating { get; }
    public float Weight { get; }

    public DirectionEvaluation(float rating, float weight)
    {
        this.Rating = rating;
        this.Weight = weight;
    }
}
