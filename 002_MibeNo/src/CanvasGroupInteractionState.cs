using UnityEngine;
using UnityEngine.EventSystems;

public class CanvasGroupInteractionState : UIBehaviour
{
    public bool CanvasGroupInteractable { get; set; } = true;

    protected override void OnCanvasGroupChanged()
    {
        // Reads the nearest parent CanvasGroup; with none, interaction counts as allowed.
        var canvasGroup = GetComponentInParent<CanvasGroup>();
        if (canvasGroup != null)
        {
            CanvasGroupInteractable = canvasGroup.interactable;
        }
        else
        {
            CanvasGroupInteractable = true;
        }
    }
}
