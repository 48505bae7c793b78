/*
 * Emits particles along a smoothed path between frames. Each LateUpdate adds the transform's
 * position to a short history, which becomes the knots of a spline. The newest segment of that
 * spline is sampled into several points. The simulation helper then moves the paused
 * ParticleSystem to each point and advances it a slice of the frame, using rotations blended from
 * last frame's rotation to the current one. The position history and previous rotation persist
 * between frames. OnEnable seeds the history with two copies of the current position so the first
 * spline already has a segment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Splines;

[RequireComponent(typeof(ParticleSystem))]
public class InterframeParticles : MonoBehaviour {
    public ParticleSystem ParticleSystem { get; private set; }

    [SerializeField]
    private int simulationsPerFrame = 8;
    [SerializeField]
    private float timeScale = 1;
    [SerializeField]
    private int previousPositionsMaxSize = 5;

    private InterframeParticlesSimulation interframeParticlesSimulation;
    private Quaternion previousRotation = Quaternion.identity;
    private LinkedList<Vector3> previousPositions = new LinkedList<Vector3>();
    
    private SplineContainer splineContainer;
    private Spline Spline => splineContainer.Spline;
    
    /// <summary>
    /// Last frame's sample points, kept only for drawing gizmos.
    /// </summary>
    private Vector3[] displayedPositions = new Vector3[] { };
    
    private void OnValidate() {
        // Pushes time scale edits made in the inspector during play mode into the running
        // simulation.
        if (Application.isPlaying && interframeParticlesSimulation != null) {
            interframeParticlesSimulation.TimeScale = timeScale;
        }
    }
    
    private void Awake() {
        ParticleSystem = GetComponent<ParticleSystem>();
        interframeParticlesSimulation = new InterframeParticlesSimulation(ParticleSystem);
        interframeParticlesSimulation.TimeScale = timeScale;
    }

    private void Start() {
        splineContainer = new GameObject("SplineContainer").AddComponent<SplineContainer>();
        splineContainer.transform.parent = transform;
        
        ParticleSystem.Pause();
    }

    private void OnEnable() {
        previousPositions.Clear();
        previousPositions.AddLast(transform.position);
        previousPositions.AddLast(transform.position);
    }

    private void OnDrawGizmos() {
        Gizmos.color = Color.blue;
        foreach (Vector3 pos in displayedPositions) {
            Gizmos.DrawSphere(pos, 0.05f);
        }
    }

    private void LateUpdate() {
        previousPositions.AddLast(transform.position);
        // With the default limit of 5, the oldest position is dropped once a sixth arrives.
        if (previousPositions.Count > previousPositionsMaxSize) {
            previousPositions.RemoveFirst();
        }

        Spline.Knots = previousPositions.Select(x => new BezierKnot(x)).ToArray();
        Spline.SetTangentMode(TangentMode.AutoSmooth);
        splineContainer.transform.position = Vector3.zero;
        splineContainer.transform.rotation = Quaternion.identity;
        
        // Normalized position of the second-to-last knot, so only the newest segment, from last
        // frame's position to this one, is sampled; with 5 knots this is knot index 3.
        float startNormalized = Spline.ConvertIndexUnit(Spline.Knots.Count() - 2f, PathIndexUnit.Knot, PathIndexUnit.Normalized);
        Vector3[] positions = SampleSpline(Spline, simulationsPerFrame, startNormalized);

        // Sample i gets a rotation slerped from last frame's rotation to the current one; with 8
        // samples, sample i uses t = i/7.
        Quaternion[] rotations = positions.Length > 1
            ? Enumerable.Range(0, positions.Length)
                .Select(i => Quaternion.Slerp(previousRotation, transform.rotation, i / (float)(positions.Length - 1)))
                .ToArray()
            : new[] { transform.rotation };
        interframeParticlesSimulation.SimulateFrameForPoints(positions, rotations);
        
        displayedPositions = positions;
        previousRotation = transform.rotation;
    }

    /// <summary>
    /// Spreads pointsCount samples evenly from startNormalized to 1, evaluating the spline at each
    /// parameter with zero extra distance; with start 0.75 and 8 points, the parameters step by
    /// about 0.036 up to 1.
    /// </summary>
    private Vector3[] SampleSpline(Spline spline, int pointsCount, float startNormalized = 0) {
        float splineLength = spline.GetLength(); // Discard
        
        return Enumerable.Range(0, pointsCount)
            .Select(x => spline.GetPointAtLinearDistance(startNormalized + x / (float)(pointsCount - 1) * (1 - startNormalized), 0, out _))
            .Select(x => (Vector3)x).ToArray();
    }
}

public class InterframeParticlesSimulation {
    public ParticleSystem ParticleSystem { get; }
    public float TimeScale { get; set; } = 1;
    
    public InterframeParticlesSimulation(ParticleSystem particleSystem) {
        ParticleSystem = particleSystem;
    }

    /// <summary>
    /// Splits this frame's delta time evenly across the points and moves the system to each point
    /// before simulating its slice, so particles already alive keep moving while the emitter
    /// travels. One particle is emitted, at the last point. rotations needs at least as many
    /// entries as positions.
    /// </summary>
    public void SimulateFrameForPoints(Vector3[] positions, Quaternion[] rotations) {
        for (int i = 0; i < positions.Length; i++) {
            ParticleSystem.transform.position = positions[i];
            ParticleSystem.transform.rotation = rotations[i];
            if (i == positions.Length - 1) {
                ParticleSystem.Emit(1);
            }
            // With 8 points, a deltaTime of 0.016 and a scale of 1, each slice is 0.002 s.
            ParticleSystem.Simulate(Time.deltaTime / positions.Length * TimeScale, true, false, false);
        }
    }
}
