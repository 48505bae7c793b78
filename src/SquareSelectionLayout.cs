/*
 * A carousel-style layout group that lays active children in a horizontal row centred on a
 * displayed index. The displayed index eases toward SelectedIndex every frame using unscaled time,
 * so the motion keeps going when timeScale is 0. Children fade and shrink with distance from that
 * index. In the editor, when not playing, the layout system snaps positions through
 * SetLayoutHorizontal.
 */
using System;
using System.Collections.Generic;
using NaughtyAttributes;
using MibeNo.Utility;
using UnityEngine;
using UnityEngine.UI;

public class SquareSelectionLayout : LayoutGroup
{
    [SerializeField] private float spacing = 100f;
    [SerializeField] private float transitionSpeed = 1f;
    [SerializeField] private float scaleFallOff = 0.25f;
    [SerializeField] private float uiScaleRelevance;

    public int SelectedIndex { get; private set; }
    public event Action OnChanged;

    private float DisplayedIndex { get; set; }

    private RectTransform rectTransform;

    protected override void Awake()
    {
        base.Awake();
        rectTransform = GetComponent<RectTransform>();
    }

    private void Update()
    {
        // Lerp clamps the factor to 1. At 60 fps with transitionSpeed 1 the factor is about 0.167,
        // so each frame closes about a sixth of the remaining gap.
        DisplayedIndex = Mathf.Lerp(DisplayedIndex, SelectedIndex, Time.unscaledDeltaTime * 10f * transitionSpeed);
        UpdatePositions();
    }

    public override void CalculateLayoutInputVertical()
    {
    }

    public override void SetLayoutVertical()
    {
    }

    public override void SetLayoutHorizontal()
    {
        // At runtime Update owns positioning; this only previews in edit mode.
        if (Application.isPlaying)
        {
            return;
        }

        DisplayedIndex = SelectedIndex;
        UpdatePositions();
    }

    private void UpdatePositions()
    {
        IReadOnlyList<RectTransform> children = GetChildren();

        int counter = 0;

        foreach (RectTransform child in children)
        {
            CanvasGroup canvasGroup = child.GetComponent<CanvasGroup>();

            if (canvasGroup != null)
            {
                // Distance 1 or less gives full opacity, 1.5 or more gives none, and 1.25 gives
                // 0.5.
                canvasGroup.alpha = Mathf.InverseLerp(1.5f, 1, Mathf.Abs(DisplayedIndex - counter));
            }

            // With scaleFallOff 0.25, a child 2 slots away is at half size and one 4 or more away
            // is at 0.
            child.transform.localScale = Vector3.one * Mathf.Max(0, 1f - Mathf.Abs(DisplayedIndex - counter) * scaleFallOff);

            child.SetAnchorsX(0.5f);

            // Non-negative relevance blends toward GlobalSettings.UIScale: UIScale 1.5 with
            // relevance 0.5 gives 1.25. Negative relevance divides instead: UIScale 2 with
            // relevance -1 gives 0.5.
            float scale = uiScaleRelevance >= 0 ? 1 + (GlobalSettings.UIScale - 1) * uiScaleRelevance : 1 / (GlobalSettings.UIScale * Mathf.Abs(uiScaleRelevance));
            child.anchoredPosition = new Vector2((counter - DisplayedIndex) * spacing * scale, 0f);

            counter++;
        }
    }

    /// <summary>
    /// Only active RectTransform children count, so indices refer to this filtered list, not to raw
    /// sibling order.
    /// </summary>
    public IReadOnlyList<RectTransform> GetChildren()
    {
        List<RectTransform> childrenList = new List<RectTransform>();

        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            if (child.gameObject.activeSelf)
            {
                if (child is RectTransform rectTransform)
                {
                    childrenList.Add(rectTransform);
                }
            }
        }

        return childrenList;
    }

    [Button(null, EButtonEnableMode.Playmode)]
    public void SelectPrevious()
    {
        SelectedIndex = Mathf.Clamp(SelectedIndex - 1, 0, GetChildren().Count - 1);
        OnChanged?.Invoke();
    }

    [Button(null, EButtonEnableMode.Playmode)]
    public void SelectNext()
    {
        SelectedIndex = Mathf.Clamp(SelectedIndex + 1, 0, GetChildren().Count - 1);
        OnChanged?.Invoke();
    }

    public void Select(int index, bool instant = false)
    {
        // OnChanged is raised even when clamping leaves the index unchanged.
        SelectedIndex = Mathf.Clamp(index, 0, GetChildren().Count - 1);

        if (instant)
        {
            DisplayedIndex = SelectedIndex;
            UpdatePositions();
        }

        OnChanged?.Invoke();
    }
}
