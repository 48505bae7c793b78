/*
 * Runs a particle system at a fixed rate under script control. The system is kept paused, and
 * Update passes elapsed time (scaled or unscaled) to Simulate, which advances the system and its
 * children in whole steps of 1/updatesPerSecond and carries the remainder. Once the system's time
 * reaches its duration with no live particles in it or its children, the configured stop action is
 * carried out here and advancing stops until Play is called.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class CustomUpdateParticles : MonoBehaviour
{
    [SerializeField] private float updatesPerSecond = 60f;
    [SerializeField] private bool playOnAwake = true;
    [SerializeField] private bool useTimeScale = true;

    private ParticleSystem particleSystem;

    private float timeFromLastFrame;

    private bool play;

    public event System.Action OnDestroy;

    public bool UseTimeScale
    {
        get => useTimeScale;
        set => useTimeScale = value;
    }

    /// <summary>
    /// At the default 60 updates per second this is about 0.0167 s.
    /// </summary>
    private float TimeStep => 1 / updatesPerSecond;

    private void Awake()
    {
        particleSystem = GetComponent<ParticleSystem>();
        play = playOnAwake;
    }

    private void Start()
    {
        particleSystem.Pause(true);
    }

    private void Update()
    {
        // Any normal playback is paused again, so the system advances only through Simulate.
        if (particleSystem.isPlaying)
            particleSystem.Pause(true);

        if (!play)
            return;
        
        Simulate(useTimeScale ? Time.deltaTime : Time.unscaledDeltaTime);
    }

    public void Simulate(float time)
    {
        timeFromLastFrame += time;
        // Each step simulates children too, without restarting. At 60 per second, a 0.04 s input
        // runs two steps and carries about 0.0067 s to the next call.
        while (timeFromLastFrame >= TimeStep)
        {
            timeFromLastFrame -= TimeStep;
            particleSystem.Simulate(TimeStep, true, false, false);
        }

        // A paused system never fires its stop action itself, so the configured action is
        // reproduced here once time passes the duration and every particle has died.
        if (particleSystem.time >= particleSystem.main.duration && !HasLiveParticles())
        {
            switch (particleSystem.main.stopAction)
            {
                case ParticleSystemStopAction.Disable:
                    particleSystem.gameObject.SetActive(false);
                    break;
                case ParticleSystemStopAction.Destroy:
                    Destroy(particleSystem.gameObject);
                    // Destroy takes effect at the end of the frame, so listeners still see the
                    // object when the event runs.
                    OnDestroy?.Invoke();
                    break;
                case ParticleSystemStopAction.Callback:
                    particleSystem.gameObject.SendMessage("OnParticleSystemStopped");
                    break;
            }

            // Cleared for every stop action, including None, so Update stops calling Simulate
            // instead of repeating the stop action each frame.
            play = false;
        }
    }

    private bool HasLiveParticles()
    {
        foreach (var system in particleSystem.GetComponentsInChildren<ParticleSystem>())
        {
            if (system.particleCount > 0)
                return true;
        }
        return false;
    }

    private void OnValidate()
    {
        // Keeps TimeStep between 0.001 s and 1 s and never divides by zero; this runs only when
        // values change in the editor.
        updatesPerSecond = Mathf.Clamp(updatesPerSecond, 1, 1000);
    }

    public void Play()
    {
        // Play starts the hierarchy, but the next Update pauses it again; resetting each child's
        // time restarts the duration check.
        particleSystem.Play(true);
        foreach (var particle in particleSystem.GetComponentsInChildren<ParticleSystem>())
        {
            particle.time = 0; // reset particle time for children too.
        }
        play = true;
        // Drops leftover time from a previous run so the first step starts fresh.
        timeFromLastFrame = 0;
    }

    public void Stop(ParticleSystemStopBehavior stopBehaviour = ParticleSystemStopBehavior.StopEmittingAndClear)
    {
        particleSystem.Stop(true, stopBehaviour);
        play = false;
    }
}
