/*
 * Reacts to GameManager's keychain-slot-unlocked event by playing a sound, showing the panel and
 * hiding it two seconds later. A new unlock stops the pending timer first, so the two seconds
 * count from the latest unlock.
 */
using System.Collections;
using MibeNo.Audio;
using MibeNo.UI.Animations;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;

public class GameplayKeychainSlotUnlockUI : MonoBehaviour
{
    [SerializeField] private EntryAnimation entryAnimation;
    [SerializeField] private SoundEffect unlockSound;

    private Coroutine delayedHideCoroutine;

    private void Start()
    {
        entryAnimation.HideInstant();

        GameManager.Instance.OnKeychainSlotUnlocked += ShowKeychainSlotUnlocked;
    }

    private void OnDestroy()
    {
        // Removing the handler on destroy keeps GameManager from calling into a destroyed
        // component.
        GameManager.Instance.OnKeychainSlotUnlocked -= ShowKeychainSlotUnlocked;
    }
    
    private IEnumerator DelayedHideCoro()
    {
        yield return new WaitForSeconds(2f);
        entryAnimation.Hide();
    }

    private void ShowKeychainSlotUnlocked()
    {
        if (delayedHideCoroutine != null)
        {
            StopCoroutine(delayedHideCoroutine);
        }
        unlockSound?.Play();
        entryAnimation.Show();
        delayedHideCoroutine = StartCoroutine(DelayedHideCoro());
    }
}
