/*
 * Plays the assigned state on layer 0 from a random normalized time in Start, so spawned instances
 * are out of sync; Set must run before Start.
 */
using UnityEngine;

public class CustomerInstance : MonoBehaviour
{
    [SerializeField] private string animationState;
    [SerializeField] private Animator animator;

    public void Set(Animator animator, string animationState)
    {
        this.animator = animator;
        this.animationState = animationState;
    }

    private void Start()
    {
        this.animator.Play(animationState, 0, UnityEngine.Random.value);
    }
}
