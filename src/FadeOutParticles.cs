using UnityEngine;

public class FadeOutParticles : MonoBehaviour
{
    [SerializeField] ParticleSystem particleSystem;
    public ParticleSystem ParticleSystem => particleSystem;

    public void Play() =>
        particleSystem.Play();

    public void Attach(SkinnedMeshRenderer skinnedMeshRenderer)
    {
        // The shape module is a struct that forwards its property writes to the particle system,
        // so setting fields on this local copy changes the emitter.
        var shape = particleSystem.shape;
        shape.shapeType = ParticleSystemShapeType.SkinnedMeshRenderer;
        shape.skinnedMeshRenderer = skinnedMeshRenderer;
    }

    /// <summary>
    /// The Unity editor calls Reset when the component is added or reset, filling the field from a
    /// ParticleSystem on the same GameObject.
    /// </summary>
    void Reset() => particleSystem = GetComponent<ParticleSystem>();
}
