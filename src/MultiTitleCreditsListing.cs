/*
 * Builds a credits entry with a person's name and one text line per localized title. Each line is
 * a clone of a hidden template, bound through its LocalizeStringEvent. Set also works outside play
 * mode, so the clones are kept in a serialized array and are rebuilt only when they no longer
 * match the titles.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;

public class MultiTitleCreditsListing : MonoBehaviour, ICreditsRebuildable
{
    [SerializeField]
    private string personName;
    [SerializeField]
    private LocalizedString[] titles;
    [SerializeField]
    private TextMeshProUGUI personNameText;
    [SerializeField]
    private TextMeshProUGUI titleTextTemplate;

    /// <summary>
    /// Serialized so that clones made earlier can be matched against titles later instead of being
    /// created again.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    private TextMeshProUGUI[] createdTitles = new TextMeshProUGUI[0];

    private void Start()
    {
        Set(personName, titles);
    }

    public void Set(string personName, LocalizedString[] titles)
    {
        this.personName = personName;
        this.titles = titles;

        titleTextTemplate.gameObject.SetActive(false);
        RecreateTitlesIfNeeded();

        personNameText.text = personName;

        // Outside play mode a blank name shows a placeholder; in play mode a blank name is shown
        // as is.
        if (!Application.IsPlaying(this) && string.IsNullOrWhiteSpace(personName))
        {
            personNameText.text = "<Person name>";
        }
    }

    private void RecreateTitlesIfNeeded()
    {
        // Rebuilds nothing when the counts match, no clone is null, and each clone's
        // StringReference equals the title at the same index. Any mismatch rebuilds every line.
        if (titles.Length == createdTitles.Length && !createdTitles.Any(x => x == null) && !titles.Zip(createdTitles, (i1, i2) => (i1, i2)).Any(pair => pair.i1 != pair.i2.GetComponent<LocalizeStringEvent>().StringReference))
        {
            return;
        }
        foreach (var created in createdTitles.Where(x => x != null).ToArray())
        {
            // DestroyImmediate is used because Destroy is not allowed outside play mode; ToArray
            // copies the list before the objects go.
            DestroyImmediate(created.gameObject);
        }
        createdTitles = new TextMeshProUGUI[0];
        var createdTitlesList = new List<TextMeshProUGUI>();
        foreach (var title in titles)
        {
            var current = Instantiate(titleTextTemplate, titleTextTemplate.transform.parent);
            current.gameObject.SetActive(true);
            current.GetComponent<LocalizeStringEvent>().StringReference = title;
            createdTitlesList.Add(current);
        }
        createdTitles = createdTitlesList.ToArray();
    }

    public void Rebuild() => Set(personName, titles);
}
