/*
 * Shows a Flow on a four-segment bar with a combo counter. It answers the Flow's events with a
 * segment pop and sound on bar gain, a sound on flow out, and a warning flash with particles above
 * the player on shortage. The panel appears only while any power is enabled and no hide is
 * requested, and it refreshes on flow changes and on each power's enabled change.
 */
using DG.Tweening;
using System.Linq;
using MibeNo.Audio;
using MibeNo.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utility;

public class FlowUI : MonoBehaviour
{
    [SerializeField]
    private Flow flow;
    [SerializeField]
    private SegmentedBar amountBar;
    [SerializeField]
    private TextMeshProUGUI comboText;
    [SerializeField]
    private Image warningBackground;
    [SerializeField]
    private MibeNo.UI.Animations.EntryAnimation entryAnimation;
    [SerializeField]
    private GameObject powersUI;
    [SerializeField]
    private MibeNo.Audio.SoundEffect flowBarGainedSound;
    [SerializeField]
    private SoundEffect flowUsedOutSound;
    [SerializeField]
    private ParticleSystem noFlowParticlesPrefab;

    private int FlowPerSegment => flow.MaxValue / amountBar.SegmentsCount;

    private PowerUI[] powerUIs;
    private int lastDisplayedFlowAmount;
    private bool hideFlowRequired;

    private void Awake()
    {
        // Includes inactive children, so powers under disabled objects still count.
        powerUIs = powersUI.GetComponentsInChildren<PowerUI>(true);
    }

    private void Start()
    {
        // Segments are set before SetFlow so UpdateContent's segment-count check passes on the
        // first refresh.
        amountBar.SetSegmentsCount(4);
        if (flow != null)
            SetFlow(flow);
        UpdateContent();
    }

    private void OnDestroy()
    {
        if (flow != null)
        {
            foreach (var singlePowerUI in powerUIs)
            {
                var power = singlePowerUI.Power;
                power.OnEnabledChanged -= UpdateContent;
            }
            flow.OnChanged -= UpdateContent;
            flow.OnFlowShortage -= ShowFlowShortage;
            flow.OnBarGained -= ShowBarGained;
            flow.OnFlowOut -= ShowFlowOut;
        }
    }

    public void SetFlow(Flow flow)
    {
        // Unsubscribes from the old flow and the powers before resubscribing, so calling this
        // again with the same flow, as Start does, adds no duplicate handlers.
        if (this.flow != null)
        {
            foreach (var singlePowerUI in powerUIs)
            {
                var power = singlePowerUI.Power;
                power.OnEnabledChanged -= UpdateContent;
            }
            this.flow.OnChanged -= UpdateContent;
            this.flow.OnFlowShortage -= ShowFlowShortage;
            this.flow.OnBarGained -= ShowBarGained;
            this.flow.OnFlowOut -= ShowFlowOut;
        }
        this.flow = flow;

        UpdateContent();
        foreach (var singlePowerUI in powerUIs)
        {
            var power = singlePowerUI.Power;
            power.OnEnabledChanged += UpdateContent;
        }
        flow.OnChanged += UpdateContent;
        flow.OnFlowShortage += ShowFlowShortage;
        flow.OnBarGained += ShowBarGained;
        flow.OnFlowOut += ShowFlowOut;
    }

    public void UnrequireFlowHidden()
    {
        hideFlowRequired = false;
        UpdateContent();
    }
    public void RequireFlowHidden()
    {
        hideFlowRequired = true;
        UpdateContent();
    }

    private void UpdateContent()
    {
        if (flow != null && amountBar.SegmentsCount > 0)
        {
            lastDisplayedFlowAmount = flow.CurrentValue;
            // CurrentValue reports the maximum while Infinite, so the bar then shows full;
            // otherwise, e.g., 60 of 100 fills 0.6.
            amountBar.SetNormalizedValue((float)flow.CurrentValue / (float)flow.MaxValue);
            comboText.text = flow.ActionsInARow > 0 ? $"Combo X{flow.ActionsInARow}" : "";
        }

        // The panel is shown only with a flow, a segmented bar, at least one enabled power and no
        // hide request.
        bool show = flow != null && amountBar.SegmentsCount > 0 && powerUIs.Any(x => x.Power.Enabled) && !hideFlowRequired;
        if (show)
            entryAnimation.Show();
        else
            entryAnimation.HideInstant();
        // Ignoring layout while hidden frees the panel's space in its layout group.
        entryAnimation.GetComponent<LayoutElement>().ignoreLayout = !show;
    }

    /// <summary>
    /// Skipped when no power is enabled. barIndex comes from Flow's 25-point segments, and the pop
    /// restarts from scale 1.25 if a tween is still running.
    /// </summary>
    private void ShowBarGained(int barIndex)
    {
        if (powerUIs.None(x => x.Power.Enabled))
            return;

        flowBarGainedSound.Play();
        var gainedBar = amountBar.Segments[barIndex];
        gainedBar.transform.DOKill();
        gainedBar.transform.localScale = Vector3.one * 1.25f;
        gainedBar.transform.DOScale(1f, 0.4f).SetEase(Ease.OutQuad);
    }
    private void ShowFlowOut()
    {
        if (powerUIs.None(x => x.Power.Enabled))
            return;

        flowUsedOutSound.Play();
    }

    /// <summary>
    /// Unlike the other handlers this runs even with no power enabled; the alpha snaps to 1 and
    /// fades to 0 over 0.3 seconds.
    /// </summary>
    private void ShowFlowShortage()
    {
        warningBackground.DOKill();
        warningBackground.color = warningBackground.color.WithA(1);
        warningBackground.DOColor(warningBackground.color.WithA(0), 0.3f).SetEase(Ease.InOutSine);

        // Particles are parented to the player 2.4 units above it and destroy themselves when they
        // stop; with no GameplayManager instance only the flash plays.
        var gameplayManager = Singleton<GameplayManager>.GetInstance();
        if (gameplayManager != null)
        {
            var particles = Instantiate(noFlowParticlesPrefab, gameplayManager.Player.transform.position + Vector3.up * 2.4f, Quaternion.identity, gameplayManager.Player.transform);
            particles.SetStopAction(ParticleSystemStopAction.Destroy);
            particles.Play();
        }
    }
}
