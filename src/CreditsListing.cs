/*
 * Shows one credits entry, a localized title and a person name; the title object is hidden when
 * the string is null or empty. Start and Rebuild both reapply the stored values through Set, which
 * also stores values passed in by other code.
 */
using DG.Tweening;
using MibeNo.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;

public class CreditsListing : MonoBehaviour, ICreditsRebuildable
{
    [SerializeField]
    private string personName;
    [SerializeField]
    private LocalizedString title;
    [SerializeField]
    private TextMeshProUGUI titleText;
    [SerializeField]
    private TextMeshProUGUI personNameText;

    private void Start()
    {
        Set(personName, title);
    }

    public void Set(string personName, LocalizedString title)
    {
        this.personName = personName;
        this.title = title;

        if (title is null || title.IsEmpty)
        {
            titleText.gameObject.SetActive(false);
        }
        else
        {
            titleText.gameObject.SetActive(true);
            titleText.GetComponent<LocalizeStringEvent>().StringReference = title;
        }

        personNameText.text = personName;
        
        // Outside play mode a blank name shows a placeholder, so the entry stays visible while it
        // is edited.
        if (!Application.IsPlaying(this) && string.IsNullOrWhiteSpace(personName))
            personNameText.text = "<Person name>";
    }

    public void Rebuild()
    {
        Set(personName, title);
    }
}
