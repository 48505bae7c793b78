/*
 * Wraps Dash for the player with a charge system driven by rhythm time windows. A charged dash
 * spends one charge and sets a one-window cooldown; each closed window then either uses up the
 * cooldown or restores one charge up to the maximum. A dash also reports its start and planned end
 * to the combat manager, shakes the camera, pulses the gamepad and plays animation and sound, and
 * when it ends sets the move speed by how far the held input agrees with the dash direction.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.AI;
using MibeNo.Utility;
using Utility.Events;
using MibeNo.MovementSystems;

public class PlayerDash : MonoBehaviour, IBeatDash
{
    public bool InProgress => dash.InProgress;
    public int InitialMaxCharges => initialMaxCharges;
    public int MaxCharges => maxCharges;
    public int CurrentCharges { get; private set; }

    public Vector2 InputDirection {get;set;}
    public Action OnDashChargesChanged { get; set; }
    public string Name => GetType().Name;

    /// <summary>
    /// Read through the dependency object on every access; when the provided manager changes,
    /// UpdateRythmContext moves the window subscription across.
    /// </summary>
    private TimeWindowManager TimeWindowManager => ((IValueProvider<TimeWindowManager>)playerExternalDependencies).GetValue();
    private CombatManager CombatManager => combatManagerProvider.Result.GetValue();

    [SerializeField] private GameObject user;
    [SerializeField] private Dash dash;
    [SerializeField] private CharacterAnimations characterAnimations;
    [SerializeField] private MibeNo.Audio.SoundEffect slideSoundEffect;
    [SerializeField] private PlayerExternalDependencies playerExternalDependencies;
    [SerializeField] private GameObject dashEffectPrefab;
    [SerializeField] private CharacterDirection characterDirection;
    [SerializeField] private int maxCharges = 2;
    [SerializeField] private float cameraShakeForce = 0.5f;
    [SerializeField] private Vector2Event cameraShakeEvent;
    [SerializeField] private MovementController movementController;
    [SerializeField] private ValueProvider<CombatManager> combatManagerProvider;

    /// <summary>
    /// Captured in Awake before any override, so ClearMaxChargesOverride can return to the
    /// serialized value.
    /// </summary>
    private int initialMaxCharges;
    /// <summary>
    /// Closed windows still to skip before charges start coming back.
    /// </summary>
    int cooldown;

    void Awake()
    {
        initialMaxCharges = maxCharges;
        CurrentCharges = maxCharges;
        // Raised in Awake, so only listeners set before Awake receive it.
        OnDashChargesChanged?.Invoke();
    }

    void Start()
    {
        TimeWindowManager.OnWindowClosed += OnTimeWindowClosed;
        ((IObservableValueProvider<TimeWindowManager>)playerExternalDependencies).OnChanged += UpdateRythmContext;
    }

    void OnDestroy()
    {
        if (TimeWindowManager != null)
        {
            TimeWindowManager.OnWindowClosed -= OnTimeWindowClosed;
        }
        
        if(playerExternalDependencies != null)
        {
            ((IObservableValueProvider<TimeWindowManager>)playerExternalDependencies).OnChanged -= UpdateRythmContext;
        }
    }

    private void UpdateRythmContext(TimeWindowManager oldValue, TimeWindowManager newValue)
    {
        oldValue.OnWindowClosed -= OnTimeWindowClosed;
        newValue.OnWindowClosed += OnTimeWindowClosed;
    }

    public void OverrideMaxCharges(int maxCharges)
    {
        // Lowering the maximum does not remove charges already held above it; RestoreCharge just
        // stops adding.
        this.maxCharges = maxCharges;
    }

    public void ClearMaxChargesOverride()
    {
        maxCharges = initialMaxCharges;
    }
    
    public bool IsInProgress()
    {
        return InProgress;
    }

    public bool CanPerform(bool chargeRequired)
    {
        if (!chargeRequired) return true;

        return CurrentCharges > 0;
    }

    public void Perform(Vector2 topDownDirection, bool useCharge, bool useClashDodgeAnimation = false)
    {
        // A running dash is cut short so the new one starts from where the character is now.
        if (InProgress)
        {
            Interrupt();
        }

        if (topDownDirection == Vector2.zero)
        {
            topDownDirection = characterDirection.Direction.TopDown3DTo2D();
        }

        Vector3 beforeDash = movementController.CharacterMovement.Position;
        var result = dash.Perform(topDownDirection.TopDown2DTo3D(), onFinished: () => 
        {
            // Example with unit vectors: input along the dash gives dot 1 and full MaxSpeed in
            // that direction; input at right angles or backwards clamps to 0 and the character
            // stops.
            var dot = Mathf.Clamp01(Vector2.Dot(topDownDirection, InputDirection));
            movementController.SetMoveSpeed(topDownDirection * movementController.MaxSpeed * dot);
        });

        // beforeDash is read before anything moves, and the destination is the planned path end,
        // not where an interrupted dash stops.
        CombatManager.RegisterPlayerMovement(new CombatManager.WindowMovement(user, beforeDash, result.Destination));

        cameraShakeEvent.RaiseEvent(topDownDirection * cameraShakeForce);
        Singleton<GamepadVibrationsController>.GetInstance().Pulse(duration: 0.05f, lowFrequency: 0f, highFrequency: 0.3f);

        if (useClashDodgeAnimation)
        {
            characterAnimations.ClashDodge.Play();
        }
        else
        {
            characterAnimations.Dash.Play();
        }

        slideSoundEffect.Play();

        // Charges are not checked here; callers use CanPerform first, and a dash without a charge
        // leaves count and cooldown unchanged.
        if (useCharge)
        {
            CurrentCharges -= 1;
            cooldown = 1;
        }

        OnDashChargesChanged?.Invoke();
    }

    public void Interrupt()
    {
        dash.Interrupt();
    }

    public void OnTimeWindowClosed()
    {
        // Example: after a charged dash cooldown is 1, so the first closed window only clears it
        // and the second restores a charge.
        if (cooldown > 0)
        {
            cooldown--;
            return;
        }

        RestoreCharge();
    }

    private void RestoreCharge()
    {
        if (CurrentCharges >= maxCharges)
        {
            return;
        }

        CurrentCharges += 1;

        OnDashChargesChanged?.Invoke();
    }
}
