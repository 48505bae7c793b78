/*
 * Keeps a two-point line renderer stretched between two transforms, each shifted by its own
 * offset, refreshing on enable, on start and every frame. Either endpoint can be swapped at
 * runtime; while either is null the line keeps its last positions.
 */
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class LineFromTo : MonoBehaviour
{
    [SerializeField] private Transform from;
    [SerializeField] private Transform to;
    [SerializeField] private Vector3 fromOffset;
    [SerializeField] private Vector3 toOffset;

    private LineRenderer lineRenderer;
    
    private void Awake()
    {
        lineRenderer = GetComponent<LineRenderer>();
    }

    private void OnEnable()
    {
        UpdateLine();
    }

    private void Start()
    {
        UpdateLine();
    }

    private void Update()
    {
        UpdateLine();
    }

    public void SetFrom(Transform from)
    {
        this.from =  from;
    }

    public void SetTo(Transform to)
    {
        this.to = to;
    }

    private void UpdateLine()
    {
        if (from == null || to == null)
            return;

        lineRenderer.positionCount = 2;
        lineRenderer.SetPositions(new Vector3[]
        {
            from.position + fromOffset,
            to.position + toOffset
        });
    }
}
