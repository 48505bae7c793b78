/*
 * Shows a Balance as a number and a fill bar, and plays a short flash and punch on the bar
 * whenever the balance drops. Awake saves the bar's resting fill colour and may switch the whole
 * object off from a config flag. Start draws the current value once and then subscribes to the
 * balance's change and decrease events. Each decrease kills the bar tweens still running and
 * resets the bar before new ones start, and OnDestroy kills them too.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class BalanceUI : MonoBehaviour
{
    [SerializeField]
    private Balance balance;

    [SerializeField]
    private TMPro.TextMeshProUGUI balanceText;

    [SerializeField]
    private TMPro.TextMeshProUGUI executeText;

    [SerializeField]
    private Bar bar;

    [SerializeField]
    private GameObject barSlot;

    private Color originalBarColor;

    private void Awake()
    {
        // When the flag is off the object is deactivated here, so Unity does not run Start and the
        // balance events are never subscribed.
        if (!GameConfig.ToggleBalanceBarUI)
        {
            gameObject.SetActive(false);
        }

        originalBarColor = bar.FillImage.color;
    }

    private void Start()
    {
        // Draws once before subscribing, so the text is correct before the first change event.
        UpdateText();
        balance.OnChanged += UpdateText;
        balance.OnDecreased += OnDecreased;
    }

    private void OnDestroy()
    {
        barTweensTracker.KillTrackedTweens();
    }

    private void OnDecreased()
    {
        // Stops the last flash and resets colour and scale, so quick drops start from the resting
        // state instead of stacking.
        barTweensTracker.KillTrackedTweens();
        bar.FillImage.color = originalBarColor;
        bar.transform.localScale = Vector3.one;
        // Two yoyo loops of 0.1s fade to white and back in 0.2s in total.
        var colorTween = bar.FillImage.DOColor(Color.white, 0.1f)
            .SetLoops(2, LoopType.Yoyo);
        var scaleTween = bar.transform.DOPunchScale(Vector3.one * 0.5f, 0.2f, 10);
        barTweensTracker.Register(colorTween, scaleTween);
    }

    public void Init(Balance balance)
    {
        // Must run before Start so that the subscriptions attach to this balance, not the
        // serialized one.
        this.balance = balance;
    }

    private void UpdateText()
    {
        executeText.gameObject.SetActive(false);
        barSlot.gameObject.SetActive(true);
        balanceText.SetText($"{balance.CurrentValue}");

        // The float cast keeps the ratio fractional, so 30 of 40 gives 0.75 for the fill.
        bar.SetValue((float)balance.CurrentValue / balance.MaxValue);
    }

    private TweenTracker barTweensTracker = new TweenTracker();
}
