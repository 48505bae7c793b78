/*
 * Drives a Unity Animator by hand instead of letting it update itself. The Animator is disabled in
 * Start or SetAnimator, and LateUpdate advances it with Animator.Update in fixed steps: 18 per
 * second, or 60 while the base layer is in a transition. State changes go through the play and
 * cross-fade methods, which record ActiveState. GoToState looks up a transition registered by
 * DefineTransition for the pair (ActiveState, target) and cross-fades with its time, or plays the
 * target at once when none exists. Refresh caches the index of the layer named "Base Layer" for
 * the layer-specific calls, and speed and motion queries go to the states configuration by state
 * name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Animator = UnityEngine.Animator;

public class CustomAnimator : MonoBehaviour
{
    [SerializeField] private Animator animator;
    [SerializeField] private AnimatorStatesConfiguration statesConfiguration;
    [SerializeField] private bool log = false;

    /// <summary>
    /// Tuple equality compares its items with Equals, and State does not override Equals, so a
    /// lookup matches only the same State instances that were passed to DefineTransition, not other
    /// States with the same name.
    /// </summary>
    private Dictionary<Tuple<State, State>, Transition> definedTransitions = new(2000);

    /// <summary>
    /// Real time not yet spent on whole steps; after each LateUpdate it is below the step size used
    /// in that frame.
    /// </summary>
    private float totalTimeToEvaluate;
    private bool paused;

    public State ActiveState { get; private set; }
    /// <summary>
    /// Stays 0 until Refresh runs while the animator's object is active in the hierarchy.
    /// </summary>
    private int BaseLayerIndex { get; set; }

    private void Awake()
    {
        Refresh();
    }

    private void Start()
    {
        // Disable the animator
        if (animator != null)
        {
            animator.enabled = false;
        }

        Refresh();
    }

    private void OnEnable()
    {
        Refresh();
    }

    private void LateUpdate()
    {
        if (paused)
        {
            return;
        }
        // Unscaled time, so Time.timeScale (including 0) does not slow this animator; only
        // SetPaused stops it.
        totalTimeToEvaluate += Time.unscaledDeltaTime;

        // Use higher resolution during transitions.
        int fps = animator.IsInTransition(BaseLayerIndex) ? 60 : 18;
        var timeStep = 1f / fps;

        float timePassed = 0f;
        // Whole steps are summed into one Update call. At 18 steps per second (about 0.0556 s
        // each), a 0.1 s frame advances 0.0556 and carries 0.0444; the next 0.1 s frame makes
        // 0.1444, advances two steps (0.111) and carries 0.0333.
        while (totalTimeToEvaluate >= timeStep)
        {
            totalTimeToEvaluate -= timeStep;
            timePassed += timeStep;
        }
        // A frame shorter than one step leaves the pose unchanged, which gives the stepped motion.
        if (timePassed > 0)
        {
            animator.Update(timePassed);
        }
    }

    public void SetPaused(bool paused)
    {
        this.paused = paused;
    }

    public void SetAnimator(Animator animator)
    {
        this.animator = animator;

        // Disable the animator upon assign
        animator.enabled = false;

        // Get the assigned animator config
        this.statesConfiguration = animator.GetComponent<AnimatorStatesConfiguration>();

        Refresh();
    }

    public void CrossFadeToState(State newState, float duration, float offset = 0)
    {
        // Duration and offset are in seconds here; ActiveState is set afterwards, so GoToState
        // uses the new state as the next transition source.
        animator.CrossFadeInFixedTime(newState.Name, duration, BaseLayerIndex, offset);

        // Evaluate immediately. Required when the frame update time step is large.
        animator.Update(0f);

        ActiveState = newState;

        LogPlayState(ActiveState);
    }

    /// <summary>
    /// Duration and offset are fractions of the state's length rather than seconds.
    /// </summary>
    public void CrossFadeToStateNormalized(State newState, float normalizedDuration, float normalizedOffset = 0)
    {
        animator.CrossFade(newState.Name, normalizedDuration, BaseLayerIndex, normalizedOffset);

        // Evaluate immediately. Required when the frame update time step is large.
        animator.Update(0f);

        ActiveState = newState;

        LogPlayState(ActiveState);
    }

    public void PlayState(State newState, float offset = 0)
    {
        // Unlike the cross-fades there is no immediate Update(0), so the new pose appears on the
        // next stepped LateUpdate.
        animator.PlayInFixedTime(newState.Name, BaseLayerIndex, offset);
        ActiveState = newState;

        LogPlayState(ActiveState);
    }

    public void PlayNewState(string stateName)
    {
        // Uses no layer index and wraps the name in a fresh State, so this ActiveState can never
        // match a pair registered with DefineTransition, and the next GoToState plays its target
        // directly.
        animator.Play(stateName);

        ActiveState = new State(stateName);

        LogPlayState(ActiveState);
    }

    public void PlayStateNormalized(State newState, float normalizedOffset)
    {
        animator.Play(newState.Name, BaseLayerIndex, normalizedOffset);
        ActiveState = newState;

        LogPlayState(ActiveState);
    }

    public void GoToState(State newState)
    {
        // Without a registered pair the change is instant via PlayState with zero offset; with
        // one, transition.Time is read as seconds or as a normalized fraction according to
        // TimeNormalized.
        if (definedTransitions.TryGetValue(new Tuple<State, State>(ActiveState, newState), out Transition transition))
        {
            if (transition.TimeNormalized)
            {
                this.CrossFadeToStateNormalized(newState, transition.Time);
            }
            else
            {
                this.CrossFadeToState(newState, transition.Time);
            }
        }
        else
        {
            this.PlayState(newState);
        }
    }

    /// <summary>
    /// Returns null when the exact pair of instances was never defined.
    /// </summary>
    public Transition GetTransition(State sourceState, State targetState)
    {
        if (definedTransitions.TryGetValue(new Tuple<State, State>(sourceState, targetState), out Transition transition))
            return transition;
        else return null;
    }

    public void DefineTransition(State sourceState, State targetState, Transition transition)
    {
        var key = new Tuple<State, State>(sourceState, targetState);
        // The indexer replaces any transition already stored for the same pair instead of
        // throwing.
        definedTransitions[key] = transition;
    }

    public bool IsInTransition()
    {
        return animator.IsInTransition(BaseLayerIndex);
    }

    public void SetStateSpeed(State state, float speed)
    {
        // statesConfiguration comes from the inspector or from the component on the animator
        // passed to SetAnimator.
        statesConfiguration.SetStateSpeed(state.Name, speed);
    }

    public Motion GetStateMotion(State state)
    {
        return statesConfiguration.GetStateMotion(state.Name);
    }

    public float GetStateBaseSpeed(State state)
    {
        return statesConfiguration.GetStateBaseSpeed(state.Name);
    }

    /// <summary>
    /// Called from Awake, OnEnable, Start and SetAnimator; while the animator's object is inactive,
    /// BaseLayerIndex keeps its previous value.
    /// </summary>
    private void Refresh()
    {
        if (animator != null)
        {
            if (animator.gameObject.activeInHierarchy)
            {
                BaseLayerIndex = animator.GetLayerIndex("Base Layer");
            }
        }
    }

    void LogPlayState(State state)
    {
        if (log)
        {
            Debug.Log("CustomAnimator/ Play state: " + state?.Name, this);
        }
    }

    public class State
    {
        public State(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        /// <summary>
        /// Recomputed from Name on every access.
        /// </summary>
        public int Hash => Animator.StringToHash(Name);
    }

    public class Transition
    {
        /// <summary>
        /// Immutable once built; time is seconds or a normalized fraction depending on the flag.
        /// </summary>
        public Transition(float time, bool normalized)
        {
            this.Time = time;
            this.TimeNormalized = normalized;
        }

        public float Time { get; }
        public bool TimeNormalized { get; }
    }
}
