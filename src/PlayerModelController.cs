/*
 * Switches the player between two character models at runtime from play-mode inspector buttons.
 * Each switch hides one model and shows the other. It then points the custom animator at the shown
 * model's Animator and rebinds animation events from that model's CharacterAnimationEvents
 * component.
 */
using NaughtyAttributes;
using UnityEngine;

public class PlayerModelController : MonoBehaviour
{
    [SerializeField]
    private CustomAnimator animator;

    [SerializeField]
    private CharacterAnimations characterAnimations;

    [SerializeField]
    private Animator virtualModel;

    [SerializeField]
    private Animator casualModel;

    [Button(enabledMode: EButtonEnableMode.Playmode)]
    public void SetVirtualModel()
    {
        casualModel.gameObject.SetActive(false);
        virtualModel.gameObject.SetActive(true);

        this.animator.SetAnimator(virtualModel);
        characterAnimations.SetAnimationEvents(virtualModel.GetComponent<CharacterAnimationEvents>());
    }


    [Button(enabledMode: EButtonEnableMode.Playmode)]
    public void SetCasualModel()
    {
        virtualModel.gameObject.SetActive(false);
        casualModel.gameObject.SetActive(true);

        this.animator.SetAnimator(casualModel);
        characterAnimations.SetAnimationEvents(casualModel.GetComponent<CharacterAnimationEvents>());
    }
}
