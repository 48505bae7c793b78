/*
 * Draws one level card with its thumbnail, name, lock state and optional keychain icon, using a
 * bright style when selected and a dimmed style otherwise. SetLevel must run before the styling
 * methods. It caches the colours they restore and sets the Level that the name is built from.
 */
using MibeNo.Utility;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class LevelItem : MonoBehaviour
{
    [SerializeField] TMPro.TextMeshProUGUI nameText;
    [SerializeField] Image dioramaImage;
    [SerializeField] Image textBackground;
    [SerializeField] Image border;
    [SerializeField] Image gradient;
    [SerializeField] Image lockedIcon;

    [SerializeField] LocalizedString lockedLString;

    [SerializeField] LevelItemKeychainIcon keychainIcon;

    Color originalTextBackgroundColor;
    Color originalLockedIconColor;

    /// <summary>
    /// Guards the one-time colour cache, so later tints never overwrite the captured originals.
    /// </summary>
    bool initialized;

    public Level Level { get; private set; }

    public void SetLevel(Level level)
    {
        if (!initialized)
        {
            originalTextBackgroundColor = textBackground.color;
            originalLockedIconColor = lockedIcon.color;
            initialized = true;
        }

        Level = level;

        dioramaImage.sprite = level.Thumbnail;
        SetSelected(false);

        // The icon shows only for a DefaultLevel whose keychain to unlock exists and can be
        // unlocked.
        if (level is DefaultLevel defaultLevel && defaultLevel.KeychainToUnlock != null &&
            defaultLevel.KeychainToUnlock.CanBeUnlocked)
        {
            keychainIcon.gameObject.SetActive(true);
            keychainIcon.SetKeychain(defaultLevel.KeychainToUnlock);
        }
        else
        {
            keychainIcon.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The parameter is the lock state, not the selection; a locked card draws its thumbnail in
    /// black and shows the locked caption instead of the name.
    /// </summary>
    public void SetSelected(bool locked)
    {
        gradient.gameObject.SetActive(true);
        border.color = Color.white;

        lockedIcon.gameObject.SetActive(locked);
        lockedIcon.color = originalLockedIconColor;

        if (locked)
        {
            dioramaImage.color = Color.black;
            textBackground.color = originalTextBackgroundColor;
            nameText.color = Color.white;
        }
        else
        {
            dioramaImage.color = Color.white;
            textBackground.color = originalTextBackgroundColor;
            nameText.color = Color.white;
        }

        UpdateNameText(locked);
    }

    public void SetNotSelected(bool locked)
    {
        gradient.gameObject.SetActive(false);
        border.color = new Color(0.9f, 0.9f, 0.9f, 1);

        lockedIcon.gameObject.SetActive(locked);
        // The icon is darkened by scaling its original colour by 0.6 and then applying WithA(1).
        lockedIcon.color = (originalLockedIconColor * 0.6f).WithA(1);

        if (locked)
        {
            dioramaImage.color = Color.black;
            textBackground.color = new Color(0.6f, 0.6f, 0.6f, 1);
            nameText.color = new Color(0.7f, 0.7f, 0.7f, 1);
        }
        else
        {
            dioramaImage.color = new Color(0.6f, 0.6f, 0.6f, 1);
            textBackground.color = new Color(0.6f, 0.6f, 0.6f, 1);
            nameText.color = new Color(0.7f, 0.7f, 0.7f, 1);
        }

        UpdateNameText(locked);
    }

    void UpdateNameText(bool locked)
    {
        if (locked)
        {
            nameText.GetComponent<UnityEngine.Localization.Components.LocalizeStringEvent>().StringReference = lockedLString;
        }
        else
        {
            // The string reference is cleared before the plain name is written, so the component
            // is not left pointing at the locked caption.
            nameText.GetComponent<UnityEngine.Localization.Components.LocalizeStringEvent>().StringReference = null;
            nameText.text = GetNameString();
        }
    }

    string GetNameString()
    {
        // A non-empty DevName wins; otherwise the label is the one-based chapter and level
        // position, e.g. chapter Index 1 and the third level give "2-3". A level missing from its
        // chapter's list gives IndexOf -1, which shows as level 0.
        if (!string.IsNullOrEmpty(Level.DevName))
        {
            return Level.DevName;
        }

        int chapterNumber = Level.Chapter.Index;
        int levelNumber = System.Array.IndexOf(Level.Chapter.GetLevels(), Level);
        return $"{chapterNumber + 1}-{levelNumber + 1}";
    }
}
