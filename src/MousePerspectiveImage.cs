/*
 * Each frame, shifts a UI element against the mouse, offsetting it from the anchored position
 * captured in Awake.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class MousePerspectiveImage : MonoBehaviour
{
    [SerializeField]
    private float offsetPower = 1;
    private RectTransform rectTransform;
    private Vector2 originalPos;

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        originalPos = rectTransform.anchoredPosition;
    }
    
    void Update()
    {
        var mousePos = Input.mousePosition;
        var normalizedMousePos = Vector2.Scale(mousePos, new Vector2(1.0f / Screen.width, 1.0f / Screen.height));
        // With the mouse at the right edge, normalized x is 1, so with offsetPower 1 x moves by
        // -(1 - 0.5) * 100 = -50; at the screen centre there is no offset.
        rectTransform.anchoredPosition = originalPos - (normalizedMousePos - new Vector2(0.5f, 0.5f)) * offsetPower * 100;

    }
}
