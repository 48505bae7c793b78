/*
 * Wraps each direct child of this object in its own Canvas at startup and copies render mode and
 * scaler settings from serialized templates. Awake fills the child-to-canvas map that GetCanvas
 * and GetAllCanvases read. A canvas is enabled only while no source holds a hide request on it, so
 * separate callers can hide the same canvas without undoing each other.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class GameplayCanvasesInitializer : MonoBehaviour
{
    [SerializeField] private Canvas canvasTemplate;
    [SerializeField] private CanvasScaler canvasScalerTemplate;

    /// <summary>
    /// Keyed by the original child, not by the wrapper, so a child that already had a Canvas maps
    /// to that Canvas.
    /// </summary>
    private Dictionary<GameObject, Canvas> registeredCanvases = new();
    /// <summary>
    /// Each canvas has its own set of request sources, so a repeated request from the same source
    /// counts once.
    /// </summary>
    private Dictionary<Canvas, HashSet<object>> canvasesHideRequests = new();



    private void Awake()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            Canvas canvas = child.GetComponent<Canvas>();

            if (canvas == null)
            {
                // The wrapper is created under the same parent, so it is this object's last child
                // until it is moved below.
                GameObject canvasGameObject = new GameObject(child.name + " - Canvas") { transform = { parent = child.transform.parent } };
                canvas = canvasGameObject.AddComponent<Canvas>();

                RectTransform canvasRectTransform = canvas.GetComponent<RectTransform>();
                canvasRectTransform.anchorMin = Vector2.zero;
                canvasRectTransform.anchorMax = Vector2.one;
                canvasRectTransform.offsetMin = Vector2.zero;
                canvasRectTransform.offsetMax = Vector2.zero;

                // Taking the child's sibling index keeps the draw order. Once the child is
                // reparented, the wrapper sits at index i, childCount is unchanged and the loop
                // moves on to the next original child.
                canvasGameObject.transform.SetSiblingIndex(child.transform.GetSiblingIndex());

                child.transform.parent = canvas.transform;
            }

            canvas.renderMode = canvasTemplate.renderMode;
            registeredCanvases[child.gameObject] = canvas;

            // An existing CanvasScaler is left as it is; only a newly added one copies the five
            // template settings.
            if (canvas.GetComponent<CanvasScaler>() == null)
            {
                CanvasScaler scaler = canvas.gameObject.AddComponent<CanvasScaler>();
                scaler.uiScaleMode = canvasScalerTemplate.uiScaleMode;
                scaler.scaleFactor = canvasScalerTemplate.scaleFactor;
                scaler.referenceResolution = canvasScalerTemplate.referenceResolution;
                scaler.screenMatchMode = canvasScalerTemplate.screenMatchMode;
                scaler.matchWidthOrHeight = canvasScalerTemplate.matchWidthOrHeight;
            }

            if (canvas.GetComponent<GetCanvasScaleFromSettings>() == null)
            {
                canvas.gameObject.AddComponent<GetCanvasScaleFromSettings>();
            }
        }
    }

    public Canvas GetCanvas(GameObject gameObject)
    {
        if (!registeredCanvases.ContainsKey(gameObject)) return null;
        return registeredCanvases[gameObject];
    }

    public IReadOnlyList<Canvas> GetAllCanvases()
    {
        // Builds a new list on each call, so callers get a snapshot that later changes to the map
        // do not affect.
        return registeredCanvases.Values.ToList();
    }

    public void RegisterCanvasHideRequest(Canvas canvas, object requestSource)
    {
        if (!canvasesHideRequests.ContainsKey(canvas))
        {
            canvasesHideRequests[canvas] = new HashSet<object>();
        }

        canvasesHideRequests[canvas].Add(requestSource);
        UpdateCanvas(canvas);
    }

    public void UnregisterCanvasHideRequest(Canvas canvas, object requestSource)
    {
        // Unregistering from a canvas with no entry creates an empty set, and UpdateCanvas then
        // enables the canvas.
        if (!canvasesHideRequests.ContainsKey(canvas))
        {
            canvasesHideRequests[canvas] = new HashSet<object>();
        }

        canvasesHideRequests[canvas].Remove(requestSource);
        UpdateCanvas(canvas);
    }

    private void UpdateCanvas(Canvas canvas)
    {
        if (canvasesHideRequests.TryGetValue(canvas, out HashSet<object> hideRequests))
        {
            // Example: two sources request a hide and one unregisters, so Count is 1 and the
            // canvas stays off; it turns back on only when the second source also unregisters.
            canvas.enabled = hideRequests.Count == 0;
        }
        else
        {
            canvas.enabled = true;
        }
    }
}
