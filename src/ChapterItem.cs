/*
 * Renders a chapter tile in selected or unselected style, as locked or open. SetChapter must run
 * before either style call, since they read Chapter and the colors captured on the first
 * SetChapter. A locked tile shows a black thumbnail and the locked name string. It also shows the
 * demo notice or the lock icon, chosen by demo mode and whether the chapter is in the demo.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

public class ChapterItem : MonoBehaviour
{
    [SerializeField]
    TextMeshProUGUI nameText;
    [SerializeField]
    Image image;
    [SerializeField]
    Image textBackground;
    [SerializeField]
    Image border;
    [SerializeField]
    Image gradient;
    [SerializeField]
    Image lockedIcon;
    [SerializeField]
    TextMeshProUGUI unavailableInDemoText;
    [SerializeField]
    LocalizedString lockedLString;

    public Chapter Chapter { get; private set; }

    /// <summary>
    /// True only in demo mode for a chapter not flagged IncludedInDemo; demo mode must be set
    /// before styling, since it is read then.
    /// </summary>
    bool LockedByDemo => demoMode && !Chapter.IncludedInDemo;

    Color originalTextBackgroundColor;
    Color originalLockedIconColor;

    bool initialized;
    bool demoMode;

    public bool SetDemoMode(bool demoMode)
    {
        return this.demoMode = demoMode;
    }

    public void SetChapter(Chapter chapter)
    {
        // Thumbnail and original colors are taken only on the first call; later calls replace
        // Chapter alone.
        if (!initialized) {
            image.sprite = chapter.Thumbnail;
            originalTextBackgroundColor = textBackground.color;
            originalLockedIconColor = lockedIcon.color;
            initialized = true;
        }
        Chapter = chapter;
    }

    public void SetSelected(bool locked)
    {
        gradient.gameObject.SetActive(true);
        border.color = Color.white;
        // The demo notice and the lock icon never show together, and neither shows when locked is
        // false.
        unavailableInDemoText.gameObject.SetActive(locked && LockedByDemo);
        unavailableInDemoText.color = Color.white;
        lockedIcon.gameObject.SetActive(locked && !LockedByDemo);
        lockedIcon.color = originalLockedIconColor;
        if (locked)
        {
            // A black tint renders the thumbnail as a solid black shape.
            image.color = Color.black;
            textBackground.color = originalTextBackgroundColor;
            nameText.color = Color.white;
        }
        else
        {
            image.color = Color.white;
            textBackground.color = originalTextBackgroundColor;
            nameText.color = Color.white;
        }
        UpdateNameText(locked);
    }

    public void SetNotSelected(bool locked)
    {
        gradient.gameObject.SetActive(false);
        border.color = new Color(0.9f, 0.9f, 0.9f, 1f);
        unavailableInDemoText.gameObject.SetActive(locked && LockedByDemo);
        unavailableInDemoText.color = new Color(0.7f, 0.7f, 0.7f, 1);

        lockedIcon.gameObject.SetActive(locked && !LockedByDemo);
        // Multiplying by 0.6 darkens all four channels including alpha; the result then goes
        // through WithA(1f).
        lockedIcon.color = (originalLockedIconColor * 0.6f).WithA(1f); ;
        if (locked)
        {
            image.color = Color.black;
            textBackground.color = new Color(0.6f, 0.6f, 0.6f, 1);
            nameText.color = new Color(0.7f, 0.7f, 0.7f, 1f);
            
        }
        else
        {
            image.color = new Color(0.6f, 0.6f, 0.6f, 1);
            textBackground.color = new Color(0.6f, 0.6f, 0.6f, 1);
            nameText.color = new Color(0.7f, 0.7f, 0.7f, 1f);
        }
        UpdateNameText(locked);
    }

    void UpdateNameText(bool locked)
    {
        if (locked)
        {
            // Locked tiles show the locked string instead of the chapter name.
            nameText.GetComponent<LocalizeStringEvent>().StringReference = lockedLString;
        }
        else
        {
            nameText.GetComponent<LocalizeStringEvent>().StringReference = Chapter.LocalizedName;
            // An empty localized name falls back to DevName, written straight into the text after
            // the reference is set.
            if (Chapter.LocalizedName.IsEmpty)
            {
                nameText.text = Chapter.DevName;
            }
        }
    }
}
