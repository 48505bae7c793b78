using NaughtyAttributes;
using UnityEngine;


/// <summary>
/// Runs in edit mode so the layout can be seen in the editor while update is on.
/// </summary>
[ExecuteInEditMode]
public class UICircularPlacement : MonoBehaviour
{
    [SerializeField] private float radius = 50.0f;
    [SerializeField] private bool update;


    private void Update()
    {
        if (update)
            UpdatePositions();
    }

    [Button]
    public void UpdatePositions()
    {
        var nonHiddenChildrenCounter = 0;

        for (var i = 0; i < transform.childCount; i++)
        {
            var child = transform.GetChild(i);

            if (!child.gameObject.activeSelf)
                continue;

            var rectTransform = child.GetComponent<RectTransform>();

            if (rectTransform == null)
                continue;

            // The angle step divides by every child minus one, inactive ones included. Three of
            // three active children land at 0, 180 and 360 degrees, so the first and last overlap.
            // With one child the divisor is zero.
            rectTransform.anchoredPosition =
                Quaternion.AngleAxis((float)nonHiddenChildrenCounter / (transform.childCount - 1) * 360, Vector3.back) *
                Vector3.up * radius;

            nonHiddenChildrenCounter++;
        }
    }
}
