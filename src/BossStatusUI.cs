/*
 * Shows or hides a boss status panel through an entry animation and forwards value and max calls
 * to a health bar and a stamina bar. Prioritize grows the chosen bar to full scale and shrinks the
 * other to half over 0.3 s.
 */
using DG.Tweening;
using MibeNo.UI.Animations;
using UnityEngine;

public class BossStatusUI : MonoBehaviour
{
    [field: SerializeField] private EntryAnimation entryAnimation;
    
    [field: SerializeField] private BossStatusBar healthBar;
    
    [field: SerializeField] private BossStatusBar staminaBar;
    
    private TweenTracker tweenTracker = new TweenTracker();

    private void Start()
    {
        // Hidden instantly at start, so the panel only appears after Show.
        entryAnimation.HideInstant();
    }

    private void OnDestroy()
    {
        tweenTracker.KillTrackedTweens();
    }

    public void Show()
    {
        entryAnimation.Show();
    }

    public void Hide()
    {
        entryAnimation.Hide();
    }
    
    public void SetHealthBarValue(int value)
    {
        healthBar.SetValue(value);
    }

    public void SetHealthBarMax(int max)
    {
        healthBar.SetMax(max);
    }

    public void PrioritizeHealthBar()
    {
        PrioritizeBars(healthBar, staminaBar);
    }
    
    public void SetStaminaBarValue(int value)
    {
        staminaBar.SetValue(value);
    }
    
    public void SetStaminaBarMax(int max)
    {
        staminaBar.SetMax(max);
    }

    public void PrioritizeStaminaBar()
    {
        PrioritizeBars(staminaBar, healthBar);
    }

    private void PrioritizeBars(BossStatusBar biggerBar, BossStatusBar smallerBar)
    {
        // Kills earlier scale tweens first, so switching priority quickly does not leave two
        // tweens fighting over one bar.
        biggerBar.transform.DOKill();
        smallerBar.transform.DOKill();
        
        var tween1 = biggerBar.transform.DOScale(1, 0.3f).SetEase(Ease.OutCubic);
        var tween2 = smallerBar.transform.DOScale(0.5f, 0.3f).SetEase(Ease.OutCubic);
        
        tweenTracker.Register(tween1, tween2);
    }
}
