/*
 * Sits on the popup prefab and lays out its content and buttons and controls its visibility. A
 * public Fill overload sets the body (localized text, plain text or a custom RectTransform) and
 * the title. The private Fill then parents the buttons into the layout group and registers link
 * actions. Show plays the entry animation and starts a real-time coroutine that keeps the buttons
 * non-interactable for the configured period. Button interactivity is recomputed from that lockout
 * flag combined with Interactable, and actions added through AddOnDestroyAction run when the
 * object is destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MibeNo.UI.Animations;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

public class PopupTemplate : MonoBehaviour
{
    [SerializeField]
    private EntryAnimation entryAnimation;
    [SerializeField]
    private GameObject titleSection;
    [SerializeField]
    private TextMeshProUGUI titleText;
    [SerializeField]
    private RectTransform contentHolder;
    [SerializeField]
    private TextMeshProUGUI defaultContent;
    [SerializeField]
    private HorizontalLayoutGroup buttonsLayout;
    [SerializeField]
    private TMProLinkHandler linkHandler;

    public FloatingButton[] Buttons { get; private set; }
    
    private float noninteractablePeriod;
    private bool nonInteractablePeriodActive;
    private List<Action> cleanUpActions = new List<Action>();
    
    private InputsDispatcher inputsDispatcher;
    public bool Interactable {get; private set;} = true;
    public bool AnimateShow {get; set;} = true;

    private void OnDestroy()
    {
        foreach (var cleanUpAction in cleanUpActions)
        {
            cleanUpAction.Invoke();
        }
    }

    public void Fill(
        UnityEngine.Localization.LocalizedString localizedText, FloatingButton[] buttons, 
        UnityEngine.Localization.LocalizedString localizedTitleText = null,
        Dictionary<string, Action> linkActions = null,
		InputsDispatcher inputsDispatcher = null)
    {
        // The body and title texts must carry a LocalizeStringEvent. A null title hides the title
        // section.
        defaultContent.GetComponent<LocalizeStringEvent>().StringReference = localizedText;
        titleText.GetComponent<LocalizeStringEvent>().StringReference = localizedTitleText;
        titleSection.gameObject.SetActive(localizedTitleText != null);
        this.inputsDispatcher = inputsDispatcher;
        Fill(buttons, linkActions);
    }

    public void SetLocalizedTitle(UnityEngine.Localization.LocalizedString localizedTitle)
    {
        titleText.GetComponent<LocalizeStringEvent>().StringReference = localizedTitle;
        titleSection.gameObject.SetActive(localizedTitle != null);
    }

    public void Fill(string text, FloatingButton[] buttons, string titleText = null, Dictionary<string, Action> linkActions = null, InputsDispatcher inputsDispatcher = null)
    {
        defaultContent.text = text;
        this.titleText.text = titleText;
        titleSection.gameObject.SetActive(titleText != null);
        this.inputsDispatcher = inputsDispatcher;
        Fill(buttons, linkActions);
    }

    public void Fill(RectTransform customContent, FloatingButton[] buttons, UnityEngine.Localization.LocalizedString titleLString = null)
    {
        titleText.GetComponent<LocalizeStringEvent>().StringReference = titleLString;
        Fill(buttons, null);
        // Hides the default text and moves the custom content under contentHolder with its scale
        // reset to 1. The title section's active state is left as it was.
        defaultContent.gameObject.SetActive(false);
        customContent.SetParent(contentHolder);
        customContent.transform.localScale = Vector3.one;
        LayoutRebuilder.MarkLayoutForRebuild(contentHolder);
    }

    private void Fill(FloatingButton[] buttons, Dictionary<string, Action> linkActions)
    {
        // More than two buttons use tighter spacing: three buttons (the exit popup with the survey
        // button) get 20 and two get 60.
        buttonsLayout.spacing = buttons.Length > 2 ? 20 : 60;
        Buttons = buttons;
        foreach (var button in buttons)
        {
            // Passing false keeps the button's local layout values rather than its world position.
            button.transform.SetParent(buttonsLayout.transform, false);

        }
        // Link actions are registered only when the title section is active, so a popup without a
        // title ignores linkActions.
        if (titleSection.activeSelf)
        {
            if (linkActions != null)
            {
                foreach (var linkAction in linkActions)
                {
                    linkHandler.RegisterLinkAction(linkAction.Key, linkAction.Value);
                }
            }
            titleSection.GetComponentInChildren<ContentSizeFitter>();
            LayoutRebuilder.ForceRebuildLayoutImmediate(titleSection.GetComponent<HorizontalLayoutGroup>().GetComponent<RectTransform>());
        }
    }

    public void AddOnDestroyAction(Action action)
    {
        cleanUpActions.Add(action);
    }

    public void SetNoninteractablePeriodOnShow(float period)
    {
        noninteractablePeriod = period;
    }

    public void Show() 
    {
        // Restarts the lockout on every Show; the real-time wait also runs while Time.timeScale is
        // 0.
        StartCoroutine(NoninteractablePeriodCoro());
        if (AnimateShow)
        {
            entryAnimation.Show();
        }
        else
        {
            entryAnimation.ShowInstant();
        }
    }

    public void Hide() 
    {
        entryAnimation.Hide();
    }
    
    public void HideInstant()
    {
        entryAnimation.HideInstant();
    }

    /// <summary>
    /// Requires a prior Fill, because the interaction update walks the Buttons array.
    /// </summary>
    public void SetInteractable(bool interactable)
    {
        Interactable = interactable;
        UpdateInteractionState();
    }

    private void UpdateInteractionState()
    {
        foreach (var button in Buttons)
        {
            // A button is interactable only when the lockout is over and the popup is
            // interactable.
            button.InteractableSelf = !nonInteractablePeriodActive && Interactable;
        }
    }

    private IEnumerator NoninteractablePeriodCoro()
    {
        nonInteractablePeriodActive = true;
        UpdateInteractionState();
        yield return new WaitForSecondsRealtime(noninteractablePeriod);
        nonInteractablePeriodActive = false;
        UpdateInteractionState();
    }
}
