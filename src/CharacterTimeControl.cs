/*
 * Freezes and resumes a character's animation with its time context. On pause, every Animator in
 * the children gets speed 0 and every CustomAnimator is paused. On unpause, speeds go back to 1
 * and the CustomAnimators resume.
 */
using UnityEngine;

public class CharacterTimeControl : MonoBehaviour
{
    [SerializeField]
    private ValueProvider<TimeContext> timeContextProvider;

    private TimeContext TimeContext => timeContextProvider.Result.GetValue();

    private void Start()
    {
        TimeContext.OnPaused += TimeContext_OnPaused;
        TimeContext.OnUnpaused += TimeContext_OnUnpaused;
    }

    private void OnDestroy()
    {
        TimeContext.OnPaused -= TimeContext_OnPaused;
        TimeContext.OnUnpaused -= TimeContext_OnUnpaused;
    }

    private void TimeContext_OnPaused()
    {
        // Looked up at each event, so the current children are used. Inactive children are not
        // included.
        var animators = GetComponentsInChildren<Animator>();
        foreach (var animator in animators)
        {
            animator.speed = 0;
        }

        var customAnimators = GetComponentsInChildren<CustomAnimator>();
        foreach (var animator in customAnimators)
        {
            animator.SetPaused(true);
        }
    }

    private void TimeContext_OnUnpaused()
    {
        var animators = GetComponentsInChildren<Animator>();
        foreach (var animator in animators)
        {
            // Sets speed to exactly 1, replacing any other speed an animator had before the pause.
            animator.speed = 1;
        }

        var customAnimators = GetComponentsInChildren<CustomAnimator>();
        foreach (var animator in customAnimators)
        {
            animator.SetPaused(false);
        }
    }
}
