/*
 * Base contract for objects the player can interact with: subclasses supply interaction,
 * activation, visibility, objective and profile handling, while animated show and hide fall back
 * to the instant versions unless overridden.
 */
using UnityEngine;
using UnityEngine.Localization;

public abstract class InteractableObject : MonoBehaviour, IInteractable
{
    public Vector3 Position => transform.position;

    public abstract void Interact();
    public abstract void ShowInteractable(bool interactable);

    public abstract void Activate();
    public abstract void Deactivate();

    public abstract void Hide();
    public virtual void HideAnimated() => Hide();

    public abstract void Show();
    public virtual void ShowAnimated() => Show();

    public abstract void SetAsObjective(LocalizedString objectiveMessageLString);

    public abstract void SetProfile(string profile);
}
