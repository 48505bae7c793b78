/*
 * Shows the sword trail and fades a light to 0.5 intensity over 0.2 s when an attack animation
 * starts, then hides the trail and fades the light back to 0 when it finishes.
 */
using DG.Tweening;
using UnityEngine;

public class SwordTrailController : MonoBehaviour
{
    [SerializeField] private CharacterAnimationEvents animationEvents;
    [SerializeField] private GameObject swordTrail;
    [SerializeField] private Light light;

    // Start is called before the first frame update
    void Start()
    {
        // Starts hidden and dark, so only the animation events turn them on.
        swordTrail.gameObject.SetActive(false);
        light.intensity = 0;
        animationEvents.onAttackStarted += AnimationEvents_onAttackStarted;
        animationEvents.onAttackFinished += AnimationEvents_onAttackFinished;
    }

    private void OnDestroy()
    {
        // Skips unsubscribing when the events reference is missing or already destroyed.
        if(animationEvents == null)
        {
            return;
        }
        animationEvents.onAttackStarted -= AnimationEvents_onAttackStarted;
        animationEvents.onAttackFinished -= AnimationEvents_onAttackFinished;
    }

    private void AnimationEvents_onAttackStarted()
    {
        swordTrail.gameObject.SetActive(true);
        light.DOIntensity(0.5f, 0.2f);
    }

    private void AnimationEvents_onAttackFinished()
    {
        swordTrail.gameObject.SetActive(false);
        light.DOIntensity(0, 0.2f);
    }
}
