/*
 * Points a decal along the move input and shows it only while a gamepad is in use. On request, it
 * fades the decal's opacity to zero or back to the opacity captured at first initialization.
 */
using DG.Tweening;
using MibeNo.Utility;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class DirectionIndicator : MonoBehaviour
{
    [SerializeField]
    private DecalProjector decal;
    /// <summary>
    /// Serialized together with initialized, so the opacity is captured once and later Awake calls
    /// keep that value.
    /// </summary>
    [SerializeField, HideInInspector]
    private float originalOpacity;
    [SerializeField, HideInInspector]
    private bool initialized;

    private Tween fadeTween;

    private void Awake()
    {
        if (!initialized)
        {
            initialized = true;
            originalOpacity = decal.fadeFactor;
        }
    }

    private void Start()
    {
        UpdateDecalActive();
        Singleton<InputManager>.GetInstance().OnSchemeChanged += InputManager_OnSchemeChanged;
    }

    private void OnDestroy()
    {
        fadeTween.Kill();
        Singleton<InputManager>.GetInstance().OnSchemeChanged -= InputManager_OnSchemeChanged;
    }

    private void InputManager_OnSchemeChanged(InputManager.SchemeChangeData schemeChangeData)
    {
        UpdateDecalActive();
    }

    private void UpdateDecalActive()
    {
        decal.gameObject.SetActive(Singleton<InputManager>.GetInstance().IsUsingGamepad());
    }

    private void LateUpdate()
    {
        Vector2 direction = Singleton<InputManager>.GetInstance().ActionsHandler.InGame_Move.Value;

        // With no input, the indicator returns to its local rest rotation.
        if (direction == Vector2.zero)
        {
            transform.localRotation = Quaternion.identity;
            return;
        }

        // The input is first turned by -45 degrees through the Rotated extension. SignedAngle is
        // positive counterclockwise while the yaw about Y is positive clockwise seen from above,
        // hence the negated angle.
        direction = direction.Rotated(-45);
        float angle = Vector2.SignedAngle(Vector2.up, direction);
        transform.rotation = Quaternion.Euler(0f, -angle, 0f);
    }

    public void FadeIn(float duration)
    {
        // Killing a running fade before starting another keeps two tweens from driving the opacity
        // at once.
        if (fadeTween.IsActive())
            fadeTween.Kill();

        fadeTween = decal.DoFade(originalOpacity, duration);
    }

    public void FadeOut(float duration)
    {
        if (fadeTween.IsActive())
            fadeTween.Kill();

        fadeTween = decal.DoFade(0, duration);
    }
}
