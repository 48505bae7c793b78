/*
 * Shows which keychain was unlocked by setting its localized name and icon, then hides after two
 * seconds. Each call stops any pending hide first, so back-to-back unlocks show the newest
 * keychain for a full two seconds.
 */
using System.Collections;
using DG.Tweening;
using MibeNo;
using MibeNo.Audio;
using MibeNo.UI;
using MibeNo.UI.Animations;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

public class GameplayKeychainUnlockUI : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI keychainName;
    [SerializeField] private Image keychainIcon;
    [SerializeField] private EntryAnimation entryAnimation;

    [SerializeField] private SoundEffect unlockSound;

    private Coroutine delayedHideCoroutine;

    private void Start()
    {
        entryAnimation.HideInstant();
    }

    private IEnumerator DelayedHideCoro()
    {
        yield return new WaitForSeconds(2f);
        entryAnimation.Hide();
    }

    public void ShowKeychainUnlocked(Keychain keychain)
    {
        if (delayedHideCoroutine != null)
        {
            StopCoroutine(delayedHideCoroutine);
        }
        unlockSound?.Play();
        // Assigning StringReference lets the LocalizeStringEvent fill in the name, instead of
        // writing text directly.
        keychainName.GetComponent<LocalizeStringEvent>().StringReference = keychain.LocalizedName;
        keychainIcon.sprite = keychain.Icon;
        entryAnimation.Show();
        delayedHideCoroutine = StartCoroutine(DelayedHideCoro());
    }
}
