/*
 * Registers an interactable with the player while the player's interaction collider is inside a
 * trigger collider, and unregisters it when the player leaves or the collider is destroyed. Setup
 * subscribes to the trigger callbacks and must be called once before the behaviour does anything.
 * Activate and Deactivate re-register or unregister the player who is currently inside. The type
 * decides whether the player sees an object or an area.
 */
using System;
using Unity.VisualScripting;
using UnityEngine;

public class TriggerBasedInteractableBehaviour
{
    public enum InteractableType 
    { 
        Item,
        Area
    }

    public InteractableType Type { get; }

    /// <summary>
    /// Starts active, so a player who enters before any Activate call is registered.
    /// </summary>
    private bool active = true;

    private Collider collider;
    private IInteractable interactable;
    /// <summary>
    /// The player currently inside the trigger. It is null when nobody is inside.
    /// </summary>
    private PlayerEnvironmentInteractions playerEnvironmentInteractions;

    public TriggerBasedInteractableBehaviour(Collider collider, IInteractable interactable, InteractableType interactableType)
    {
        this.collider = collider;
        this.interactable = interactable;
        Type = interactableType;
    }

    public void Setup()
    {
        PhysicsCallbacks physicsCallbacks = collider.gameObject.GetOrAddComponent<PhysicsCallbacks>();
        physicsCallbacks.OnTriggerEnterEvent += (collider) =>
        {
            // The lambda's collider is the one that entered, not the field. It must be a solid
            // collider whose rigidbody is tagged Player, and it must be that player's designated
            // interaction collider.
            if (!collider.isTrigger && collider.attachedRigidbody != null && collider.attachedRigidbody.CompareTag("Player"))
            {
                PlayerEnvironmentInteractions playerEnvironmentInteractions = collider.attachedRigidbody.GetComponent<PlayerEnvironmentInteractions>();
                if (playerEnvironmentInteractions.IsColliderForInteractions(collider))
                {
                    this.playerEnvironmentInteractions = playerEnvironmentInteractions;
                    // Entering while inactive only stores the player, and registration follows on
                    // a later Activate.
                    UpdatePlayer();
                }
            }
        };

        physicsCallbacks.OnTriggerExitEvent += (collider) =>
        {
            // An exit with no stored player is ignored.
            if (!collider.isTrigger && collider.attachedRigidbody != null && collider.attachedRigidbody.CompareTag("Player") && playerEnvironmentInteractions != null)
            {
                if (playerEnvironmentInteractions.IsColliderForInteractions(collider))
                {
                    UnregisterInteractable(playerEnvironmentInteractions);
                    playerEnvironmentInteractions = null;
                }
            }
        };

        this.collider.AddComponent<CallOnDestroy>().AddCallback(() =>
        {
            if (playerEnvironmentInteractions != null)
            {
                // The destroy flag is passed on so that the player's unregister can treat teardown
                // apart from a normal exit.
                UnregisterInteractable(playerEnvironmentInteractions, true);
                playerEnvironmentInteractions = null;
            }
        });
    }

    public void Activate()
    {
        active = true;
        UpdatePlayer();
    }

    public void Deactivate()
    {
        active = false;
        UpdatePlayer();
    }

    private void UpdatePlayer()
    {
        if (playerEnvironmentInteractions == null)
            return;

        // With no player inside, state changes are only stored and take effect on the next enter.
        if (!active)
            UnregisterInteractable(playerEnvironmentInteractions);
        else
            RegisterInteractable(playerEnvironmentInteractions);
    }

    private void RegisterInteractable(PlayerEnvironmentInteractions playerEnvironmentInteractions)
    {
        if (Type == InteractableType.Item)
            playerEnvironmentInteractions.RegisterInteractableObject(interactable);
        else if (Type == InteractableType.Area)
            playerEnvironmentInteractions.RegisterInteractableArea(interactable);
    }

    private void UnregisterInteractable(PlayerEnvironmentInteractions playerEnvironmentInteractions, bool calledFromOnDestroy = false)
    {
        if (Type == InteractableType.Item)
            playerEnvironmentInteractions.UnregisterInteractableObject(interactable, calledFromOnDestroy);
        else if (Type == InteractableType.Area)
            playerEnvironmentInteractions.UnregisterInteractableArea(interactable, calledFromOnDestroy);
    }
}
