/*
 * Keeps at most one popup on screen. Showing a popup first hides the current one. The shared
 * background animation and the optional GraphicRaycaster are switched on while a popup is shown
 * and off again on Hide. PickFirstAction clicks the first button of the current popup in array
 * order, for example Exit in the exit popups, and does nothing when no popup is shown.
 */
using System.Linq;
using MibeNo.UI.Animations;
using UnityEngine;
using UnityEngine.UI;

public class PopupManager : MonoBehaviour
{
    [SerializeField]
    private EntryAnimation background;
    [SerializeField]
    private GraphicRaycaster graphicRaycaster;

    private IPopup currentPopup = null;

    public bool PopupActive => currentPopup != null;
    public IPopup CurrentPopup => currentPopup;

    private void Awake()
    {
        if (graphicRaycaster != null)
        {
            graphicRaycaster.enabled = false;
        }
    }

    private void Start()
    {
        background.HideInstant();
    }

    public void ShowPopup(IPopup popup, InputsDispatcher inputsDispatcher)
    {
        // Hiding the previous popup removes its dispatcher context before the new popup starts its
        // own.
        if (currentPopup != null)
        {
            Hide();
        }
        if (graphicRaycaster != null)
        {
            graphicRaycaster.enabled = true;
        }
        background.Show();
        popup.Show(inputsDispatcher);
        currentPopup = popup;
    }

    public void Hide()
    {
        if (graphicRaycaster != null)
        {
            graphicRaycaster.enabled = false;
        }
        background.Hide();
        currentPopup?.Hide();
        currentPopup = null;
    }

    public void PickFirstAction()
    {
        if (currentPopup == null)
        {
            return;
        }
        currentPopup.Buttons.First().NotifyClicked();
    }
}
