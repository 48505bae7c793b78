using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A slider that also reports pointer presses, releases and drags, so its owner can tell a drag by
/// the user from a value set in code.
/// </summary>
public class CustomSlider : Slider
{
    public event Action OnDragged;
    public event Action OnPointerDownEvent;
    public event Action OnPointerUpEvent;

    public override void OnPointerDown(PointerEventData eventData)
    {
        base.OnPointerDown(eventData);
        OnPointerDownEvent?.Invoke();
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        base.OnPointerUp(eventData);
        OnPointerUpEvent?.Invoke();
    }

    public override void OnDrag(PointerEventData eventData)
    {
        base.OnDrag(eventData);
        OnDragged?.Invoke();
    }
}
