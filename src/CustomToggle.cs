/*
 * A toggle whose empty submit override leaves its value unchanged on submit events.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CustomToggle : Toggle
{
    public override void OnSubmit(BaseEventData eventData)
    {
            
    }
}
