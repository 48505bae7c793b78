/*
 * Pairs an animator with a state name and layer, which defaults to "Base Layer", so callers can
 * ask whether that state is playing.
 */
using MibeNo.Utility;
using UnityEngine;

public class AnimState
{
    Animator Animator { get; }
    string State { get; }
    string Layer { get; }

    public AnimState(Animator animator, string state, string layer = "Base Layer")
    {
        Animator = animator;
        State = state;
        Layer = layer;
    }

    public bool InProgress()
    {
        return AnimatorUtils.IsStatePlaying(Animator, Layer, State);
    }
}
