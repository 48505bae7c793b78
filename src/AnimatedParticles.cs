/*
 * Steps an Animator and a paused ParticleSystem by hand at a fixed rate, advancing both by the
 * same time step taken from accumulated frame time.
 */
using UnityEngine;

public class AnimatedParticles : MonoBehaviour {
    [SerializeField]
    private float updatesPerSecond = 60;
    [SerializeField]
    private Animator animator;
    [SerializeField]
    private ParticleSystem particleSystem;

    private float timeFromLastFrame;
    private float TimeStep => 1 / updatesPerSecond;

    private void Start() {
        animator.enabled = false;
        particleSystem.Pause();
    }

    private void Update() {
        timeFromLastFrame += Time.deltaTime;

        // At 60 updates per second and a 0.04 s frame, two steps run and about 0.0067 s carries
        // over to the next frame.
        while (timeFromLastFrame >= TimeStep) {
            timeFromLastFrame -= TimeStep;
            
            animator.Update(TimeStep);
            particleSystem.Simulate(TimeStep, true, false, false);
        }
    }

    private void OnValidate() {
        updatesPerSecond = Mathf.Clamp(updatesPerSecond, 1, 1000);
    }
}
