/*
 * Spawns two one-shot effects above the object, particles one unit up and a second effect two
 * units up, each set to destroy itself once it stops.
 */
using UnityEngine;
using MibeNo.Utility;

public class ExecuteFX : MonoBehaviour
{
    [SerializeField] private ParticleSystem executeParticlesPrefab;
    [SerializeField] private GameObject whamEffectPrefab;

    public void ShowFX()
    {
        var particlesInstance = Instantiate(executeParticlesPrefab, transform.position + Vector3.up * 1f, Quaternion.identity);
        particlesInstance.SetStopAction(ParticleSystemStopAction.Destroy);

        var whamInstance = Instantiate(whamEffectPrefab, transform.position + Vector3.up * 2f, Quaternion.identity).GetComponent<ParticleSystem>();
        whamInstance.SetStopAction(ParticleSystemStopAction.Destroy);
    }
}
