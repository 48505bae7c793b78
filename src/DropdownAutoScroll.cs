/*
 * Scrolls an open TMP dropdown list so that an item selected by keyboard or gamepad is brought
 * into view. Selections from pointer events return early.
 */
using TMPro;
using UI.Sabotage.Gameplay;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(TMP_Dropdown.DropdownItem))]
public class DropdownAutoScroll : MonoBehaviour, ISelectHandler
{
    public void OnSelect(BaseEventData eventData)
    {
        if (eventData is PointerEventData) return;

        TMP_Dropdown parentDropdown = gameObject.GetComponentInParent<TMP_Dropdown>();
        Scrollbar scrollBar = gameObject.GetComponentInParent<ScrollRect>().verticalScrollbar;
        TMP_Dropdown.DropdownItem ddItem = GetComponent<TMP_Dropdown.DropdownItem>();

        // This guard also avoids dividing by zero, since Count - 1 is 0 when the list has a single
        // option.
        if(parentDropdown.options.Count > 1)
        {
            if (scrollBar.direction == Scrollbar.Direction.TopToBottom)
            {
                // Maps the item's index onto the scrollbar range, clamped to at least 0.001. For
                // example, index 2 of 5 options gives 2 / 4 = 0.5.
                scrollBar.value = Mathf.Max(0.001f, (float)ddItem.Index / ((float)parentDropdown.options.Count - 1));
            }
            else
            {
                // For the other scrollbar direction the fraction is inverted, so index 2 of 5
                // gives 1 - 0.5 = 0.5 and index 0 gives 1.
                scrollBar.value = Mathf.Max(0.001f, 1 - (float)ddItem.Index / ((float)parentDropdown.options.Count - 1));
            }
        }
    }
}
