using UnityEngine;

/// <summary>
/// Plays an idle animation on the model under modelSlot and fades visibility through characterFX.
/// </summary>
public class InteractableCharacter : InteractableEnvironment
{
    [SerializeField] CustomAnimator animator;
    [SerializeField] Transform modelSlot;
    [SerializeField] UniversalCharacterFX characterFX;
    [SerializeField] string idleAnimationState;

    protected override void Start()
    {
        base.Start();

        PlayAnimation();
    }

    /// <summary>
    /// Re-enabling replays the idle state, including after ShowAnimated activates the object.
    /// </summary>
    private void OnEnable()
    {
        PlayAnimation();
    }

    /// <summary>
    /// One fixed token per instance marks this hide among the deactivators.
    /// </summary>
    object hideAnimationDeactivator = new object();

    public override void HideAnimated()
    {
        visibilitySetExternally = true;
        deactivators.Add(hideAnimationDeactivator);
        characterFX.FadeOut(0.5f);
    }

    public override void ShowAnimated()
    {
        // Read before SetActive(true), which would make it always false.
        bool instantHide = !gameObject.activeSelf;
        visibilitySetExternally = true;
        gameObject.SetActive(true);
        // Drops the hide token and refreshes the behaviour, as Show does after activating.
        UnregisterDeactivator(hideAnimationDeactivator);
        if (instantHide)
        {
            // when we exit player state, we would often show characters that were hidden with hideAnimated (but due to deactivation they werent played).
            // so its a nice case to hide them instantly
            characterFX.HideInstant();
        }
        characterFX.FadeIn(0.5f);
    }

    private void PlayAnimation()
    {
        // With no model in the slot nothing plays.
        var model = modelSlot.GetComponentInChildren<CharacterModel>();
        if (model != null)
        {
            animator.SetAnimator(model.Animator);
            animator.PlayState(new CustomAnimator.State(idleAnimationState), 0f);
        }
    }
}
