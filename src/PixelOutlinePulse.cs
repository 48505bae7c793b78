/*
 * Pulses an outline in time with the beat. On each beat, a tween fades the outline color linearly
 * from the start color to the end color over one beat. Colors reach the ProPixelizerFX wrapper
 * only through UpdateOutline, which writes only while the pulse is active and the component is
 * enabled. Disabling the component clears the outline, and destroying it disposes the wrapper and
 * kills the tween.
 */
using System;
using DG.Tweening;
using DG.Tweening.Plugins;
using UnityEngine;

public class PixelOutlinePulse : BeatBasedFX
{
    #region Unity Editor

    #region Inspector Variables

    [SerializeField]
    private GameObject target;
    [SerializeField]
    private int outlineID = 10;
    [SerializeField]
    private Color flashStartColor;
    [SerializeField]
    private Color flashEndColor;

    #endregion

    #endregion

    #region Public Properties

    public ProPixelizerFX ProPixelizerFX => proPixelizerFX;

    #endregion

    #region Private Variables

    private ProPixelizerFX proPixelizerFX;

    private bool active = true;

    private Color targetColor;

    private Tween pulseTween;

    #endregion

    #region Unity Callback Functions

    private void Awake()
    {
        // The wrapper is built once, on the target or else on this GameObject. Calling SetTarget
        // after Awake does not rebuild it.
        proPixelizerFX = new ProPixelizerFX(target != null ? target.gameObject : gameObject);
        proPixelizerFX.StopOutlineFlash();
        proPixelizerFX.SetOutlineColor(Color.clear);
        UpdateOutline();
        // Every wrapped material gets the outline ID cast to a byte.
        Array.ForEach(proPixelizerFX.Materials, x => x.SetOutlineID((byte)outlineID));
    }

    private void OnDisable()
    {
        proPixelizerFX.StopOutlineFlash();
        proPixelizerFX.SetOutlineColor(Color.clear);
    }

    #endregion

    #region Public Functions

    public void Activate()
    {
        active = true;
        UpdateOutline();
    }

    /// <summary>
    /// Deactivating stops further color writes but leaves the last written color on screen.
    /// </summary>
    public void Deactivate()
    {
        active = false;
        UpdateOutline();
    }

    public void SetTarget(GameObject target)
    {
        this.target = target;
    }

    public void SetFlashColors(Color flashStartColor, Color flashEndColor)
    {
        this.flashStartColor = flashStartColor;
        this.flashEndColor = flashEndColor;
    }

    #endregion

    #region Private Functions

    protected override void OnStartAction()
    {
        
    }

    protected override void OnDestroyAction()
    {
        proPixelizerFX.Dispose();
        pulseTween.Kill();
    }

    protected override void OnBeatAction()
    {
        targetColor = flashStartColor;

        // Any running pulse is killed first, so two tweens never write the color at once.
        if (pulseTween.IsActive())
        {
            pulseTween.Kill();
        }

        pulseTween = DOTween.To(() => targetColor, (Color newVal) =>
        {
            targetColor = newVal;
            UpdateOutline();
        },            
        flashEndColor,
        BeatSystem.SecondsPerBeat).SetEase(Ease.Linear);
    }

    private void UpdateOutline()
    {
        // The null check covers calls that arrive before Awake has built the wrapper.
        if (proPixelizerFX != null && active && enabled)
        {
            proPixelizerFX.SetOutlineColor(targetColor);
        }
    }

    #endregion
}
