using InputActionsSystem;
using UnityEngine;

/// <summary>
/// One player power on the flow meter: shown only while the power is enabled, with the input that
/// triggers it, and dimmed while the flow can't pay for it.
/// </summary>
public class PowerUI : MonoBehaviour
{
    [SerializeField] private AdaptiveInputActionIcon inputIcon;
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private float unaffordableAlpha = 0.35f;

    private Flow flow;

    public IPower Power { get; private set; }

    private void OnDestroy()
    {
        Unbind();
    }

    /// <summary>
    /// Binding again first unhooks the previous power and flow.
    /// </summary>
    public void SetPower(Flow flow, IPower power, IInputAction inputAction)
    {
        Unbind();

        this.flow = flow;
        Power = power;

        inputIcon.SetAction(inputAction);

        Power.OnEnabledChanged += UpdateState;
        this.flow.OnChanged += UpdateState;

        UpdateState();
    }

    private void Unbind()
    {
        if (Power != null)
        {
            Power.OnEnabledChanged -= UpdateState;
        }

        if (flow != null)
        {
            flow.OnChanged -= UpdateState;
        }
    }

    private void UpdateState()
    {
        gameObject.SetActive(Power.Enabled);
        canvasGroup.alpha = Power.FlowModule.CanAfford() ? 1f : unaffordableAlpha;
    }
}
