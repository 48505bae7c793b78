/*
 * Declares an interactable with a position, an interact call and a show-interactable toggle.
 */
using UnityEngine;

public interface IInteractable
{
    Vector3 Position { get; }
    void Interact();
    void ShowInteractable(bool interactable);
}
