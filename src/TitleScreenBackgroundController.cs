/*
 * Moves title-screen UI elements in parallax and slides a shine toward a target offset in [-1, 1]
 * per axis. SetTargetOffset clamps and stores the target. Each LateUpdate eases two separate
 * offsets toward it, one for the elements and one for the shine, each with its own lerp speed but
 * a shared speed cap. Elements are then placed relative to the anchored positions recorded in
 * Start.
 */
using System.Collections.Generic;
using UnityEngine;

public class TitleScreenBackgroundController : MonoBehaviour
{
    [Space]
    [SerializeField] private List<MovableBackgroundElement> movableBackgroundElements;

    [Space] 
    [SerializeField] private float lerpSpeed = 0.5f;
    [SerializeField] private float shineLerpSpeed = 0.5f;
    [SerializeField] private float maxSpeed = 2f;

    [Space] 
    [SerializeField] private RangedFloat shineNormalizedRange = new() { rangeMin = -1, rangeMax = 1, minValue = -0.5f, maxValue = 0.5f };
    [SerializeField] private RectTransform shineStartPos;
    [SerializeField] private RectTransform shineEndPos;
    [SerializeField] private RectTransform shine;
    
    private Vector2 targetNormalizedOffset;
    public Vector2 TargetNormalizedOffset => targetNormalizedOffset;
    
    private Dictionary<RectTransform, Vector2> originalPositions = new ();
    private Vector2 currentNormalizedOffset;
    private Vector2 currentShineNormalizedOffset;

    private void Start()
    {
        foreach (MovableBackgroundElement element in movableBackgroundElements)
        {
            originalPositions[element.rectTransform] = element.rectTransform.anchoredPosition;
        }
    }

    private void LateUpdate()
    {
        // Lerp eases toward the target and MoveTowards caps each step at maxSpeed per second. E.g.
        // current 0, target 1, lerpSpeed 0.5, deltaTime 0.02: the lerp step is 0.01, below the
        // 0.04 cap, so it is kept.
        currentNormalizedOffset = Vector2.MoveTowards(currentNormalizedOffset, Vector2.Lerp(currentNormalizedOffset, targetNormalizedOffset, lerpSpeed * Time.deltaTime), maxSpeed * Time.deltaTime);
        currentShineNormalizedOffset = Vector2.MoveTowards(currentShineNormalizedOffset, Vector2.Lerp(currentShineNormalizedOffset, targetNormalizedOffset, shineLerpSpeed * Time.deltaTime), maxSpeed * Time.deltaTime);
        UpdatePositions();
    }

    public void SetTargetOffset(Vector2 normalizedOffset)
    {
        normalizedOffset = new Vector2(Mathf.Clamp(normalizedOffset.x, -1f, 1f), Mathf.Clamp(normalizedOffset.y, -1f, 1f));
        targetNormalizedOffset = normalizedOffset;
    }

    private void UpdatePositions()
    {
        foreach (MovableBackgroundElement element in movableBackgroundElements)
        {
            // Element lists must match what Start recorded, or the lookup throws. E.g. maxOffset
            // (20, 10) at offset (0.5, -1) adds (10, -10).
            Vector2 newPosition = originalPositions[element.rectTransform] + Vector2.Scale(element.maxOffset, currentNormalizedOffset);
            element.rectTransform.anchoredPosition = newPosition;
        }

        // Only x drives the shine. InverseLerp maps minValue..maxValue onto 0..1 and clamps, so
        // with the default range -0.5..0.5 an offset of 0 puts the shine halfway along.
        float shineNormalizedOffset = Mathf.InverseLerp(shineNormalizedRange.minValue, shineNormalizedRange.maxValue, currentShineNormalizedOffset.x);
        shine.anchorMin = Vector2.Lerp(shineStartPos.anchorMin, shineEndPos.anchorMin, shineNormalizedOffset);
        shine.anchorMax = Vector2.Lerp(shineStartPos.anchorMax, shineEndPos.anchorMax, shineNormalizedOffset);
        // Zeroing the anchored position pins the shine exactly to the interpolated anchors.
        shine.anchoredPosition = Vector2.zero;
    }
    
    [System.Serializable]
    public class MovableBackgroundElement
    {
        public RectTransform rectTransform;
        public Vector2 maxOffset;
    }
}
