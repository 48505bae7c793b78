/*
 * Keeps a health and balance bar group on screen above an entity. Each LateUpdate it projects the
 * entity's position through the world camera and maps the result onto the UI camera.
 */
using System.Linq;
using UnityEngine;

public class StatusBars : MonoBehaviour
{
    [SerializeField] private Entity entity;
    [SerializeField] private float heightOffset;

    [SerializeField] private HealthUI healthUI;
    [SerializeField] private BalanceUI balanceUI;

    private Camera uiCamera;
    private Camera worldCamera;

    private RectTransform rectTransform;
    private Canvas canvas;

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();

        // Anchoring at the bottom-left corner makes anchoredPosition a plain offset from the
        // screen's bottom-left.
        rectTransform.anchorMin = rectTransform.anchorMax = Vector2.zero;

        worldCamera = Camera.main;
        // First throws if no camera is tagged UICamera.
        uiCamera = Camera.allCameras.First(x => x.CompareTag("UICamera"));

        canvas = rectTransform.GetComponentInParent<Canvas>();
    }

    private void LateUpdate()
    {
        var barsViewportPosition = worldCamera.WorldToViewportPoint(entity.transform.position + Vector3.up * heightOffset);
        // Viewport coordinates carry the point from the world camera into the UI camera's pixel
        // space.
        var barsScreenPosition = uiCamera.ViewportToScreenPoint(barsViewportPosition);

        // Turns screen pixels into canvas units so the position matches scaled canvases.
        barsScreenPosition /= canvas.scaleFactor;

        rectTransform.anchoredPosition = barsScreenPosition;
    }

    public void Init(Entity entity, Balance balance)
    {
        this.entity = entity;

        healthUI.Init(entity);
        balanceUI.Init(balance);
    }
}
