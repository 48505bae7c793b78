/*
 * Moves a single highlight rectangle onto the current target element, copying its anchors,
 * position and size and then stretching it by topOffset upward and bottomOffset downward. With no
 * target the highlight is hidden. Update re-applies this every frame, so the highlight follows a
 * target that moves or resizes.
 */
using MibeNo.Audio;
using UnityEngine;

public class SettingsHighlightController : MonoBehaviour
{
    [SerializeField] private RectTransform highlight;

    [SerializeField] private float topOffset;
    [SerializeField] private float bottomOffset;

    [SerializeField] private SoundEffect hoverSound;

    private RectTransform target;

    public SoundEffect HoverSound => hoverSound;

    private void Awake()
    {
        highlight.gameObject.SetActive(false);
    }

    private void Update()
    {
        UpdateHighlightState();
    }

    public void SetTarget(RectTransform target)
    {
        this.target = target;
        UpdateHighlightState();
    }

    public void RemoveTarget(RectTransform target)
    {
        // Clears only when the caller's element is the current target, so a late removal from an
        // element highlighted earlier leaves a newer target in place.
        if (this.target == target)
        {
            this.target = null;
        }

        UpdateHighlightState();
    }

    public void ClearTarget()
    {
        target = null;
        UpdateHighlightState();
    }

    private void UpdateHighlightState()
    {
        if (target != null)
        {
            highlight.gameObject.SetActive(true);
            highlight.anchorMin = target.anchorMin;
            highlight.anchorMax = target.anchorMax;
            highlight.position = target.position;
            highlight.sizeDelta = target.sizeDelta;
            highlight.offsetMax += new Vector2(0, topOffset);
            highlight.offsetMin += new Vector2(0, -bottomOffset);
        }
        else
        {
            highlight.gameObject.SetActive(false);
        }
    }
}
