/*
 * Shows the player entity's health as a number and as a bar fill fraction, refreshing on each
 * health change. On damage it flashes the bar white and punches its scale. Init must run before
 * Start, which subscribes to whichever entity is set then.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HealthUI : MonoBehaviour
{
    [SerializeField] private Entity playerEntity;
    [SerializeField] private TextMeshProUGUI healthValueText;
    [SerializeField] private Bar bar;

    private TweenTracker barTweensTracker = new TweenTracker();

    /// <summary>
    /// Captured in Awake and restored before each flash, so overlapping hits do not leave the bar
    /// tinted white.
    /// </summary>
    private Color originalColor;

    private void Awake()
    {
        originalColor = bar.FillImage.color;
    }

    private void Start()
    {
        UpdateHealthValue();
        playerEntity.OnHealthChange += UpdateHealthValue;
        playerEntity.OnDamageTaken += OnDamageTaken;
    }

    private void OnDestroy()
    {
        barTweensTracker.KillTrackedTweens();
    }

    public void Init(Entity entity)
    {
        playerEntity = entity;
    }

    private void OnDamageTaken(int obj)
    {
        barTweensTracker.KillTrackedTweens();
        bar.FillImage.color = originalColor;
        bar.transform.localScale = Vector3.one;
        // Two yoyo loops go to white over 0.1s and back, taking 0.2s in all, like the punch.
        Tweener barColorTween = bar.FillImage.DOColor(Color.white, 0.1f).SetLoops(2, LoopType.Yoyo);
        Tweener barScaleTween = bar.transform.DOPunchScale(Vector3.one * .5f, 0.2f);
        barTweensTracker.Register(barColorTween, barScaleTween);
    }

    private void UpdateHealthValue()
    {
        healthValueText.text = playerEntity.CurrentHealth.ToString();
        // Multiplying by 1f forces float division: 30 of 120 gives 0.25 rather than integer 0.
        bar.SetValue(1f * playerEntity.CurrentHealth / playerEntity.MaxHealth);
    }
}
