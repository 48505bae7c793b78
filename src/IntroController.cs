/*
 * Controls the intro's photosensitivity warning and provides a coroutine wait that ends after a
 * duration or on any input. Initialization hides the warning instantly and runs once, either in
 * Start or at the first ShowPhotosensitivityWarning call, whichever comes first. Because of that,
 * a later Start cannot hide a warning that is already shown. The wait listens to both the input
 * system's any-button stream and an input manager event, and unsubscribes from both when it
 * finishes.
 */
using System;
using System.Collections;
using MibeNo.UI.Animations;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization.Components;

public class IntroController : MonoBehaviour
{
    [SerializeField] private EntryAnimation photosensitivityWarningEntryAnim;
    [SerializeField] private LocalizeStringEvent[] photosensitivityWarningLocStringEvents;

    private bool initialized;

    /// <summary>
    /// Minimal observer adapter for the onAnyButtonPress observable; completion and errors are
    /// ignored.
    /// </summary>
    private class SimpleObserver<T> : IObserver<T>
    {
        private readonly Action<T> processValue;

        public SimpleObserver(Action<T> processValue)
        {
            this.processValue = processValue;
        }

        public void OnCompleted()
        {
        }

        public void OnError(Exception error)
        {
        }

        public void OnNext(T value)
        {
            processValue?.Invoke(value);
        }
    }

    private void Start()
    {
        TryInitialize();
    }

    private void TryInitialize()
    {
        if (initialized)
        {
            return;
        }

        initialized = true;

        photosensitivityWarningEntryAnim.HideInstant();
    }

    public void ShowPhotosensitivityWarning()
    {
        TryInitialize();
        photosensitivityWarningEntryAnim.Show();
    }

    public void HidePhotosensitivityWarning()
    {
        photosensitivityWarningEntryAnim.Hide();
    }

    public IEnumerator WaitForDurationOrUntilInput(float duration)
    {
        bool anyButtonPressed = false;

        IDisposable anyButtonSubscription = InputSystem.onAnyButtonPress.Subscribe(new SimpleObserver<InputControl>(
            _ =>
            {
                Debug.Log("Any button press");
                anyButtonPressed = true;
            })
        );

        Action anyButtonPress = () => anyButtonPressed = true;
        Singleton<InputManager>.GetInstance().ActionsHandler.AnySteamActionPerformed += anyButtonPress;

        float startTime = Time.time;
        // Checked once per frame. With a duration of 5, a press at 2 seconds ends the loop on the
        // next frame.
        while (Time.time - startTime < duration && !anyButtonPressed)
        {
            yield return null;
        }

        // Both subscriptions are removed only when the coroutine runs to this point. Stopping the
        // coroutine earlier skips these lines.
        anyButtonSubscription.Dispose();
        Singleton<InputManager>.GetInstance().ActionsHandler.AnySteamActionPerformed -= anyButtonPress;
    }
}
