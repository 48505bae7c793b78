/*
 * Keeps a UI marker over a world-space target. Each LateUpdate projects a point 2.5 units above
 * the target through the main camera to viewport space, then to the UI camera's screen space,
 * scales it by the canvas factor and uses it as the anchored position from the bottom-left anchor
 * set in Awake. Init sets the target and starts a half-second shrink and fade of the content.
 */
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class SequenceWarningIndicator : MonoBehaviour
{
    [SerializeField] private Transform content;

    private Transform target;

    private Camera uiCamera;
    private Camera worldCamera;
    private RectTransform rectTransform;
    private Canvas canvas;

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        rectTransform.anchorMin = rectTransform.anchorMax = Vector2.zero;

        worldCamera = Camera.main;
        // First throws if no camera carries the UICamera tag.
        uiCamera = Camera.allCameras.First(x => x.CompareTag("UICamera"));
        canvas = rectTransform.GetComponentInParent<Canvas>();
    }

    public void Init(Transform target)
    {
        this.target = target;
        content.DOScale(.5f, .5f);
        foreach (Image image in content.GetComponentsInChildren<Image>())
        {
            image.DOFade(0, .5f);
        }
    }

    private void LateUpdate()
    {
        if (target == null)
        {
            return;
        }

        Vector3 uiCanvasPos = uiCamera.ViewportToScreenPoint(
            worldCamera.WorldToViewportPoint(target.position + Vector3.up * 2.5f));
        uiCanvasPos /= canvas.scaleFactor;
        rectTransform.anchoredPosition = uiCanvasPos;
    }
}
