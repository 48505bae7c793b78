/*
 * Shows each new input timing from a TimingsDebug as a marker on a horizontal bar, as millisecond
 * statistics, and as a scatter chart of recent latencies drawn into a texture. Awake resolves the
 * TimingsDebug and creates the texture. Start subscribes ShowTiming to OnNewTiming, and OnDestroy
 * removes it. ShowTiming places the marker and the correct-range band, refreshes the texts from
 * TimingsDebug's averaging methods, then redraws the chart. ActionTiming is a separate small class
 * for a tolerance window around a target time.
 */
using Syrus.Plugins.ChartEditor;
using System.Linq;
using MibeNo.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class ActionsTimingBar : MonoBehaviour
{
    [SerializeField] private TimingsDebug timingsDebug;
    [SerializeField] private RectTransform correctArea;
    [SerializeField] private RectTransform pressTimeIndicator;
    [SerializeField] private TextMeshProUGUI timeFromBeatText;
    [SerializeField] private TextMeshProUGUI timeFromBeatAvgText;
    [SerializeField] private TextMeshProUGUI timeFromBeatAvgByTimeText;
    [SerializeField] private TextMeshProUGUI standardDeviationText;
    [SerializeField] private TextMeshProUGUI actionNameText;
    [SerializeField] private RawImage graphImage;

    /// <summary>
    /// When true, DrawChart widens graphYRange to fit large latencies, capped at 150 ms; it never
    /// narrows it again.
    /// </summary>
    [SerializeField] private bool adjustY = true;
    /// <summary>
    /// Half-height of the chart's vertical axis in milliseconds; the chart spans -graphYRange to
    /// +graphYRange.
    /// </summary>
    private float graphYRange = 50;

    private Texture2D graphTexture;
    /// <summary>
    /// Seconds of history: DrawChart keeps only timings this recent, uses it as the chart's x
    /// extent, and the Avg and SDev texts use it as their window.
    /// </summary>
    private const float GraphTimeRange = 60f;
    private int averageSamplesCount = 10;

    private TimeContext TimeContext { get { return timingsDebug.TimeContext; } }
    private bool graphDirty = true;

    private void Awake()
    {
        if (timingsDebug == null)
        {
            timingsDebug = FindObjectOfType<TimingsDebug>();
        }

        if (timingsDebug == null)
        {
            // Without a TimingsDebug there is nothing to show, so the bar disables itself and
            // never creates its texture.
            gameObject.SetActive(false);
            return;
        }

        // The casts truncate the graph image's rect size to whole pixels, so the chart resolution
        // is fixed at Awake.
        graphTexture = new Texture2D((int)graphImage.rectTransform.rect.width, (int)graphImage.rectTransform.rect.height);
        graphImage.texture = graphTexture;
    }

    private void Start()
    {
        timingsDebug.OnNewTiming += ShowTiming;
    }

    private void OnDestroy()
    {
        timingsDebug.OnNewTiming -= ShowTiming;
    }

    private void ShowTiming(TimingsDebug.Timing timing)
    {
        var correctDeviationRange = new RangedFloat() { minValue = -.08f, maxValue = .08f };
        var maxDeviation = .5f;

        // Maps latency onto a 0..1 anchor with zero at the centre and ±maxDeviation at the edges;
        // with maxDeviation 0.5 this is latency + 0.5, so 0.1 s late lands at 0.6 and 0.5 s early
        // at 0.
        float timeMapped = timing.Latency / maxDeviation * .5f + 0.5f;
        pressTimeIndicator.SetAnchorsX(timeMapped);
        pressTimeIndicator.anchoredPosition = new Vector2(0f, pressTimeIndicator.anchoredPosition.y);

        // The same mapping turns the ±0.08 s window into anchors 0.42 and 0.58.
        var mappedRangeMin = correctDeviationRange.minValue / maxDeviation * .5f + 0.5f;
        var mappedRangeMax = correctDeviationRange.maxValue / maxDeviation * .5f + 0.5f;

        var mappedCorrectDeviationRange = new RangedFloat() { minValue = mappedRangeMin, maxValue = mappedRangeMax };

        correctArea.anchorMin = new Vector2(mappedCorrectDeviationRange.minValue, correctArea.anchorMin.y);
        correctArea.anchorMax = new Vector2(mappedCorrectDeviationRange.maxValue, correctArea.anchorMax.y);
        correctArea.offsetMin = correctArea.offsetMax = Vector2.zero;

        // Seconds become rounded milliseconds, e.g. 0.0234 s shows as 23ms.
        timeFromBeatText.text = $"{Mathf.RoundToInt(timing.Latency * 1000)}ms";
        timeFromBeatAvgText.text = $"Avg{averageSamplesCount}: {Mathf.RoundToInt(timingsDebug.CalculateAverageLatencyBySamples(averageSamplesCount) * 1000)}ms";
        timeFromBeatAvgByTimeText.text = $"Avg{GraphTimeRange:0}s: {Mathf.RoundToInt(timingsDebug.CalculateAverageLatencyByTime(GraphTimeRange) * 1000)}ms";
        standardDeviationText.text = $"SDev{GraphTimeRange:0}s: {Mathf.RoundToInt(timingsDebug.CalculateLatencyStandardDeviationByTime(GraphTimeRange) * 1000)}ms";
        actionNameText.text = timing.ActionID;

        DrawChart();

    }

    private void DrawChart()
    {
        var lastTimings = timingsDebug.PlayerInputTimings.Where(x => TimeContext.TimeAtFrameStart - x.Time <= GraphTimeRange).ToArray();

        // With no recent timings the texture keeps whatever was last drawn.
        if (lastTimings.Length == 0)
        {
            return;
        }

        // Only the final element of the filtered sequence is checked, not the largest; a final
        // latency of -0.2 s gives 200 ms, which exceeds 50 and raises the range to the 150 ms cap.
        var maxLatency = Mathf.Abs(lastTimings.Last().Latency * 1000f);
        if (adjustY && maxLatency > graphYRange)
        {
            graphYRange = Mathf.Min(maxLatency, 150);
        }

        GUIChartEditor.BeginChart(
            new Rect(0, 0, graphTexture.width, graphTexture.height),
            Color.black,
            GUIChartEditorOptions.ChartBounds(0, GraphTimeRange, -graphYRange, graphYRange),
            GUIChartEditorOptions.SetOrigin(ChartOrigins.Lower),
            GUIChartEditorOptions.ShowAxes(Color.gray),
            GUIChartEditorOptions.ShowGrid(GraphTimeRange, 50, new Color(0.1f, 0.1f, 0.1f), false),
            GUIChartEditorOptions.DrawToTexture(graphTexture)
        );

        var x0 = lastTimings.First();

        // x is seconds since the first kept timing, so the oldest point sits at the left edge; y
        // is latency in milliseconds.
        var latencyPoints = lastTimings.Select(x => new Vector2((float)(x.Time - x0.Time), x.Latency * 1000)).ToArray();

        foreach (var point in latencyPoints)
        {
            GUIChartEditor.PushPoint(point, Color.yellow);
        }

        GUIChartEditor.EndChart();
    }
}

public class ActionTiming
{
    public float TargetTime { get; }
    public float PossibleTimeBefore { get; }
    public float PossibleTimeAfter { get; }

    public ActionTiming(float targetTime, float possibleTimeBefore, float possibleTimeAfter)
    {
        TargetTime = targetTime;
        PossibleTimeBefore = possibleTimeBefore;
        PossibleTimeAfter = possibleTimeAfter;
    }

    /// <summary>
    /// Both ends are inclusive: target 2, before 0.1 and after 0.2 accept 1.9 through 2.2.
    /// </summary>
    public bool TimeInRange(float time)
    {
        return time >= TargetTime - PossibleTimeBefore && time <= TargetTime + PossibleTimeAfter;
    }
}
