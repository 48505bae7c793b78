/*
 * Shows a scrolling credits panel, or a playtest thanks panel in its place; Open pushes it onto
 * the screen stack and Close removes it. While shown, Update moves the scroll content every frame:
 * a steady drift when auto-scroll is on, plus manual scrolling from the up/down actions or the
 * direction stick. The back input action calls Close, while the back button only raises
 * OnExitRequested for the owner to handle. Init overlays a soft-masked copy of a background
 * template.
 */
using System;
using InputActionsSystem;
using MibeNo.UI.Animations;
using MibeNo.UI.ScreensManagement;
using MibeNo.Utility;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class CreditsScreen : MonoBehaviour, IScreen
{
    [SerializeField]
    private EntryAnimation entryAnimation;
    [SerializeField]
    private MenuButton backBtn;
    [SerializeField]
    private MenuButtonsController buttonsController;
    [SerializeField]
    private MenuNavigation menuNavigation;
    [SerializeField]
    private Texture fadeMask;
    [SerializeField]
    private ScrollRect scrollRect;
    [SerializeField]
    private GameObject[] autoScrollElements;
    [SerializeField]
    private float autoScrollSpeed = 150;
    [SerializeField]
    private EntryAnimation scrollViewEntryAnimation;
    [SerializeField]
    private GameObject creditsContent;
    [SerializeField]
    private GameObject playtestThanksContent;

    private ScreenManager screenManager;
    private InputsDispatcher inputsDispatcher;
    /// <summary>
    /// Null until Start or Open sets it; Start hides the screen only while it is still null, so an
    /// Open that runs before Start is not undone.
    /// </summary>
    private bool? shown;
    private bool autoScroll;
    private Action onClosed;

    public Action OnExitRequested { get; set; }
    private IButtonInputAction BackInputAction => Singleton<InputManager>.GetInstance().ActionsHandler.UI_Back;

    private void Start()
    {
        backBtn.OnClick += () => { OnExitRequested?.Invoke(); };
        if (shown is null)
        {
            entryAnimation.HideInstant();
            menuNavigation.Disable();
            shown = false;
        }
    }

    private void Update()
    {
        if (shown == true && autoScroll)
        {
            // Auto-scroll raises the content's y by autoScrollSpeed units per second, e.g. 150 ×
            // 0.02 s = 3 units on a 50 fps frame.
            RectTransformUtils.SetAnchoredPositionY(scrollRect.content, scrollRect.content.anchoredPosition.y + autoScrollSpeed * Time.deltaTime);
        }
        if (shown == true)
        {
            var inputs = Singleton<InputManager>.GetInstance().ActionsHandler;
            float speed = 750;
            if (inputs.UI_Up.IsPressed)
            {
                RectTransformUtils.SetAnchoredPositionY(scrollRect.content, scrollRect.content.anchoredPosition.y - speed * Time.deltaTime);
            }
            if (inputs.UI_Down.IsPressed)
            {
                RectTransformUtils.SetAnchoredPositionY(scrollRect.content, scrollRect.content.anchoredPosition.y + speed * Time.deltaTime);
            }
            // The stick is read only when neither up nor down is held; holding both cancels out,
            // since they move 750 units per second in opposite directions.
            if (!inputs.UI_Up.IsPressed && !inputs.UI_Down.IsPressed)
            {
                RectTransformUtils.SetAnchoredPositionY(scrollRect.content, scrollRect.content.anchoredPosition.y - inputs.UI_Direction.Value.y * speed * Time.deltaTime);
            }
        }
    }

    public void Init(GameObject backgroundTemplate)
    {
        var sunRays = GameObject.Instantiate(backgroundTemplate, transform);
        foreach (var item in sunRays.GetComponentsInChildren<Graphic>())
        {
            // The copies stop catching raycasts, so they never block clicks on the scroll view,
            // and each gets an inverted soft alpha mask from fadeMask.
            item.raycastTarget = false;
            var script = item.gameObject.AddComponent<SoftMaskScript>();
            script.AlphaMask = fadeMask;
            script.FlipAlphaMask = true;
        }
        // Placing the copy right after the scroll view in sibling order draws it over the
        // scrolling content.
        sunRays.transform.SetSiblingIndex(scrollRect.transform.GetSiblingIndex() + 1);
    }

    public void Open(ScreenManager screenManager, InputsDispatcher inputsDispatcher, bool autoScroll = false, bool showInstant = false, Action onClosed = null, bool showPlaytestThanks = false)
    {
        this.screenManager = screenManager;
        this.inputsDispatcher = inputsDispatcher;
        this.autoScroll = autoScroll;
        this.onClosed = onClosed;

        menuNavigation.InitInputs(inputsDispatcher, this, true);
        inputsDispatcher.SubscribeToInputPerformed(this, BackInputAction, _ => { Close(); });

        creditsContent.gameObject.SetActive(!showPlaytestThanks);
        playtestThanksContent.gameObject.SetActive(showPlaytestThanks);

        foreach (var item in autoScrollElements)
        {
            item.gameObject.SetActive(autoScroll);
        }

        // Each Open restarts the scroll at the top before showing.
        RectTransformUtils.SetAnchoredPositionY(scrollRect.content, 0);

        Show(showInstant);

        screenManager.PushScreen(this, new SimpleScreenStackBehaviour(Hide, Show, Close), null);
    }

    public void Close()
    {
        Hide();
        screenManager.PopScreen(this);
        // onClosed runs after the pop, so the caller sees the screen already off the stack.
        onClosed?.Invoke();
    }

    private void Show()
    {
        Show(false);
    }

    private void Show(bool showInstant)
    {
        shown = true;
        buttonsController.Restart();
        if (showInstant)
            entryAnimation.ShowInstant();
        else
            entryAnimation.Show();
        // Hiding it instantly first makes the scroll view's entry animation replay on every show.
        scrollViewEntryAnimation.HideInstant();
        scrollViewEntryAnimation.Show();
        menuNavigation.Enable();
        inputsDispatcher.StartContext(this);
    }

    private void Hide()
    {
        // Clearing shown also stops Update from scrolling.
        shown = false;

        entryAnimation.Hide();
        scrollViewEntryAnimation.Hide();
        menuNavigation.Disable();
        inputsDispatcher.RemoveContext(this);
    }
}
