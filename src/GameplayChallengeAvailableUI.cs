/*
 * Announces a challenge for a keychain: it plays the unlock sound, animates the panel in, sets the
 * keychain icon and swaps in the localized unlock-condition text. The temporary variant restarts a
 * single delayed-hide coroutine, so repeated calls extend the display to the latest duration
 * instead of hiding early.
 */
using System.Collections;
using MibeNo.Audio;
using MibeNo.UI.Animations;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;

public class GameplayChallengeAvailableUI : MonoBehaviour
{
    [SerializeField] private EntryAnimation entryAnimation;
    [SerializeField] private SoundEffect unlockSound;
    [SerializeField] private LevelItemKeychainIcon keychainIcon;
    [SerializeField] private TextMeshProUGUI challengeTextGui;

    private Coroutine delayedHideCoroutine;

    private void Start()
    {
        entryAnimation.HideInstant();
    }

    private IEnumerator DelayedHideCoro(float delay)
    {
        yield return new WaitForSeconds(delay);
        entryAnimation.Hide();
    }

    public void ShowChallengeAvailable(Keychain keychain)
    {
        unlockSound?.Play();
        entryAnimation.Show();
        keychainIcon.SetKeychain(keychain);
        challengeTextGui.GetComponent<LocalizeStringEvent>().StringReference = keychain.LocalizedUnlockCondition;
    }

    public void Hide()
    {
        // Stopping the pending timer keeps an earlier timer from hiding a panel that was shown
        // again later.
        if (delayedHideCoroutine != null)
        {
            StopCoroutine(delayedHideCoroutine);
        }
        entryAnimation.Hide();
    }

    public void ShowChallengeAvailableTemporarily(Keychain keychain, float duration)
    {
        ShowChallengeAvailable(keychain);

        if (delayedHideCoroutine != null)
        {
            StopCoroutine(delayedHideCoroutine);
        }
        delayedHideCoroutine = StartCoroutine(DelayedHideCoro(duration));
    }
}
