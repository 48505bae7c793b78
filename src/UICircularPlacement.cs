/*
 * Spreads the active children that have a RectTransform evenly around a circle of a set radius.
 * The first child goes at the top, and the rest follow clockwise. Placement runs on demand from an
 * inspector button, or every frame, in the editor as well, when the update flag is on.
 */
using NaughtyAttributes;
using UnityEngine;


[ExecuteInEditMode]
public class UICircularPlacement : MonoBehaviour
{
    [SerializeField] private float radius = 50.0f;
    /// <summary>
    /// When on, Update repositions the children every frame.
    /// </summary>
    [SerializeField] private bool update;


    private void Update()
    {
        if (update)
            UpdatePositions();
    }

    [Button]
    public void UpdatePositions()
    {
        // Counts children already placed, which gives each child its slot on the circle.
        var nonHiddenChildrenCounter = 0;
        var nonHiddenChildrenCount = 0;

        // First pass counts the eligible children so the angle step is known before any child is
        // placed.
        for (var i = 0; i < transform.childCount; i++)
        {
            var child = transform.GetChild(i);

            // Uses activeSelf, so a child counts even when a parent object is inactive.
            if (child.gameObject.activeSelf && child.GetComponent<RectTransform>() != null)
                nonHiddenChildrenCount++;
        }

        for (var i = 0; i < transform.childCount; i++)
        {
            var child = transform.GetChild(i);

            if (!child.gameObject.activeSelf)
                continue;

            var rectTransform = child.GetComponent<RectTransform>();

            if (rectTransform == null)
                continue;

            // The angle step divides by the number of active children, so they are spread evenly
            // around the full circle.
            rectTransform.anchoredPosition =
                Quaternion.AngleAxis((float)nonHiddenChildrenCounter / nonHiddenChildrenCount * 360, Vector3.back) *
                Vector3.up * radius;

            nonHiddenChildrenCounter++;
        }
    }
}
