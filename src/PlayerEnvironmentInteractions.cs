/*
 * Tracks the interactables the player could use and picks one of them as the current one. Outside
 * callers register items and areas into two separate sets. Every register, every non-destroy
 * unregister and every frame recompute the choice: the nearest item in front of the player wins,
 * and if there is none, the area closest in angle to the player's forward direction wins. When the
 * choice changes, the old interactable is told to hide and the new one to show.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PlayerEnvironmentInteractions : MonoBehaviour
{
    [SerializeField] private Collider interactionsCollider;
    
    public IInteractable CurrentInteractable { get; private set; }

    private HashSet<IInteractable> interactableItems = new HashSet<IInteractable>();
    private HashSet<IInteractable> interactableAreas = new HashSet<IInteractable>();

    public void RegisterInteractableObject(IInteractable interactable)
    {
        interactableItems.Add(interactable);
        UpdateCurrentInteractable();
    }
    
    /// <summary>
    /// When calledFromOnDestroy is true, no recompute runs and ShowInteractable is not called; the
    /// current interactable is only cleared if it is the one being removed.
    /// </summary>
    public void UnregisterInteractableObject(IInteractable interactable, bool calledFromOnDestroy = false)
    {
        interactableItems.Remove(interactable);
        if (!calledFromOnDestroy)
            UpdateCurrentInteractable();
        else
        {
            if (CurrentInteractable == interactable)
                CurrentInteractable = null;
        }
    }

    public void RegisterInteractableArea(IInteractable interactable)
    {
        interactableAreas.Add(interactable);
        UpdateCurrentInteractable();
    }
    
    public void UnregisterInteractableArea(IInteractable interactable, bool calledFromOnDestroy = false)
    {
        interactableAreas.Remove(interactable);
        if (!calledFromOnDestroy)
            UpdateCurrentInteractable();
        else
        {
            if (CurrentInteractable == interactable)
                CurrentInteractable = null;
        }
    }

    private void Update()
    {
        UpdateCurrentInteractable();
    }

    private void UpdateCurrentInteractable()
    {
        // Only items are filtered to the front half-space (angle under 90 degrees), while areas
        // are never filtered. For example, with an item at 95 degrees and an area at 150 degrees,
        // the area is chosen.
        var itemsSortedByDistance = interactableItems
                                    .Where(item => Vector3.Angle(transform.forward, item.Position - transform.position) < 90f)
                                    .OrderBy(item => Vector3.Distance(item.Position, transform.position));
        var areasSortedByAngle = interactableAreas.OrderBy(area => Vector3.Angle(transform.forward, area.Position - transform.position));
        var result = itemsSortedByDistance.Concat(areasSortedByAngle).FirstOrDefault();
        // The early return stops ShowInteractable from being called every frame while the choice
        // stays the same.
        if (CurrentInteractable == result)
            return;
        CurrentInteractable?.ShowInteractable(false);
        CurrentInteractable = result;
        CurrentInteractable?.ShowInteractable(true);
    }

    /// <summary>
    /// Lets trigger callbacks tell this component's interaction collider apart from the player's
    /// other colliders.
    /// </summary>
    public bool IsColliderForInteractions(Collider collider)
    {
        return collider == interactionsCollider;
    }
}
