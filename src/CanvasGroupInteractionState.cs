using UnityEngine;
using UnityEngine.EventSystems;

public class CanvasGroupInteractionState : UIBehaviour
{
    public bool CanvasGroupInteractable { get; set; } = true;

    protected override void OnCanvasGroupChanged()
    {
        // Reads the parent CanvasGroups up to one that ignores its parents; with none, interaction
        // counts as allowed.
        var allowed = true;
        for (var t = transform; t != null && allowed; t = t.parent)
        {
            var ignoreParents = false;
            foreach (var canvasGroup in t.GetComponents<CanvasGroup>())
            {
                allowed &= canvasGroup.interactable;
                ignoreParents |= canvasGroup.ignoreParentGroups;
            }
            if (ignoreParents)
                break;
        }
        CanvasGroupInteractable = allowed;
    }
}
