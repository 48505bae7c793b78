/*
 * Runs a chapter picker. Init wires the buttons once, and Show(...) stores the chapter list,
 * callback and demo flag, fills one pooled item per chapter, animates in and pushes the screen
 * onto the stack. Keyboard and gamepad actions go through the buttons' NotifyClicked, so inputs
 * and clicks share the handlers set up in Init. Play hides the screen and hands the selected
 * chapter to the callback, while Back hides it with the other slide-out and pops it. The shown
 * flag turns repeated private Show and Hide calls into no-ops, so input subscriptions are never
 * added or removed twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InputActionsSystem;
using MibeNo.UI.Animations;
using MibeNo.UI.ScreensManagement;
using MibeNo.Utility;
using UnityEngine;
using UnityEngine.Events;

public class ChapterSelectScreen : MonoBehaviour, IScreen
{
    [SerializeField]
    private FieldPool<ChapterItem> chapterItemsPool;
    [SerializeField]
    private FloatingButton backBtn;
    [SerializeField]
    private FloatingButton playBtn;
    [SerializeField]
    private FloatingButton leftArrowBtn;
    [SerializeField]
    private FloatingButton rightArrowBtn;
    [SerializeField]
    private SquareSelectionLayout chaptersLayout;
    [SerializeField]
    private EntryAnimation backgroundAnimation;
    [SerializeField]
    private SlideThroughAnimation windowAnimation;

    private ScreenManager screenManager;
    private InputsDispatcher inputsDispatcher;
    private List<Chapter> chapters;
    private bool shown;
    private bool demoMode;

    private Action<Chapter> onChapterSelected;

    public IReadOnlyList<Chapter> Chapters => chapters;

    private void Start()
    {
        backBtn.SetInputIcon(Singleton<InputManager>.GetInstance().ActionsHandler.UI_Back);
        playBtn.SetInputIcon(Singleton<InputManager>.GetInstance().ActionsHandler.UI_Select);
    }

    /// <summary>
    /// Handlers are attached with +=, so this must run once; a second call would make every click
    /// fire twice.
    /// </summary>
    public void Init()
    {
        backBtn.OnClicked += () =>
        {
            Close();
        };
        playBtn.OnClicked += () =>
        {
            // SelectedIndex indexes chapters directly, which holds because Show fills pool item i
            // with chapter i.
            SelectChapter(chapters[chaptersLayout.SelectedIndex]);
        };
        chaptersLayout.OnChanged += UpdateDisplay;
        leftArrowBtn.OnClicked += () =>
        {
            chaptersLayout.SelectPrevious();
        };
        rightArrowBtn.OnClicked += () =>
        {
            chaptersLayout.SelectNext();
        };
        // Starting fully hidden lets the first Show play the entry and slide-in animations from
        // their hidden state.
        backgroundAnimation.HideInstant();
        windowAnimation.SlideOutInstant();
    }

    /// <summary>
    /// Each input handler goes through NotifyClicked instead of acting directly, so keyboard or
    /// gamepad presses reuse the click logic from Init.
    /// </summary>
    private void UI_Left_Performed(ButtonInputContext obj)
    {
        leftArrowBtn.NotifyClicked();
    }

    private void UI_Right_Performed(ButtonInputContext obj)
    {
        rightArrowBtn.NotifyClicked();
    }

    private void UI_Select_Performed(ButtonInputContext obj)
    {
        playBtn.NotifyClicked();
    }

    private void UI_Back_Performed(ButtonInputContext obj)
    {
        backBtn.NotifyClicked();
    }

    public void UpdateDisplay()
    {
        // Play is shown only for a chapter that passes ChapterIsUnlocked, and the right arrow uses
        // the layout's child count, not the chapter count, to find the last index.
        playBtn.SetActive(ChapterIsUnlocked(chapters[chaptersLayout.SelectedIndex]));
        leftArrowBtn.SetActive(chaptersLayout.SelectedIndex > 0);
        rightArrowBtn.SetActive(chaptersLayout.SelectedIndex < chaptersLayout.GetChildren().Count - 1);
        for (int i = 0; i < chapterItemsPool.Instances.Count; i++)
        {
            Chapter chapter = chapterItemsPool.Instances[i].Chapter;
            ChapterItem chapterItem = chapterItemsPool.Instances[i];
            bool locked = !ChapterIsUnlocked(chapter);
            // Every item gets its own locked state, and only the one at the layout selection is
            // drawn selected.
            if (i == chaptersLayout.SelectedIndex)
            {
                chapterItem.SetSelected(locked);
            }
            else
            {
                chapterItem.SetNotSelected(locked);
            }
        }
    }

    private bool ChapterIsUnlocked(Chapter chapter)
    {
        // In demo mode a chapter also needs IncludedInDemo, so an unlocked, playable chapter
        // outside the demo still shows as locked.
        bool result = chapter.Unlocked && chapter.Playable;
        if (demoMode)
        {
            result &= chapter.IncludedInDemo;
        }
        return result;
    }

    public void Show(ScreenManager screenManager, InputsDispatcher inputsDispatcher, List<Chapter> chapters, Action<Chapter> onChapterSelected, bool demoMode)
    {
        // These are stored before Show runs because Show reads chapters, demoMode and
        // inputsDispatcher.
        this.screenManager = screenManager;
        this.inputsDispatcher = inputsDispatcher;
        this.chapters = chapters;
        this.demoMode = demoMode;
        this.onChapterSelected = onChapterSelected;

        Show();

        // The stack behaviour gets Hide(true), Show and Close; since Show and Hide check shown,
        // repeated calls from the stack leave the state unchanged.
        screenManager.PushScreen(this, new SimpleScreenStackBehaviour(() =>
        {
            Hide(true);
        }, Show, Close), null);
    }

    private void Show()
    {
        if (shown)
        {
            return;
        }
        shown = true;

        backBtn.SetActive(true);
        playBtn.SetActive(true);

        // The pool is sized to the chapter list so that item indices line up with chapter indices.
        chapterItemsPool.PrepareInstances(chapters.Count);
        for (int i = 0; i < chapters.Count; i++)
        {
            chapterItemsPool.Instances[i].SetDemoMode(demoMode);
            chapterItemsPool.Instances[i].SetChapter(chapters[i]);
        }
        UpdateDisplay();

        backgroundAnimation.Show();
        windowAnimation.SlideIn();

        // The input context starts before the four subscriptions, all keyed to this screen; Hide
        // removes the context and drops them again.
        inputsDispatcher.StartContext(this);
        inputsDispatcher.SubscribeToInputPerformed(this, Singleton<InputManager>.GetInstance().ActionsHandler.UI_Left, UI_Left_Performed);
        inputsDispatcher.SubscribeToInputPerformed(this, Singleton<InputManager>.GetInstance().ActionsHandler.UI_Right, UI_Right_Performed);
        inputsDispatcher.SubscribeToInputPerformed(this, Singleton<InputManager>.GetInstance().ActionsHandler.UI_Select, UI_Select_Performed);
        inputsDispatcher.SubscribeToInputPerformed(this, Singleton<InputManager>.GetInstance().ActionsHandler.UI_Back, UI_Back_Performed);
    }

    private void SelectChapter(Chapter chapter)
    {
        // Hiding first releases this screen's inputs before the callback runs, and unlike Close
        // the screen is not popped from the stack here.
        Hide(true);
        onChapterSelected?.Invoke(chapter);
    }

    private void Hide(bool toLeft)
    {
        if (!shown)
        {
            return;
        }
        shown = false;

        backgroundAnimation.Hide();
        if (toLeft)
        {
            windowAnimation.SlideOut1();
        }
        else
        {
            windowAnimation.SlideOut2();
        }
        inputsDispatcher.RemoveContext(this);
        inputsDispatcher.UnsubscribeFromInputPerformed(this, Singleton<InputManager>.GetInstance().ActionsHandler.UI_Left, UI_Left_Performed);
        inputsDispatcher.UnsubscribeFromInputPerformed(this, Singleton<InputManager>.GetInstance().ActionsHandler.UI_Right, UI_Right_Performed);
        inputsDispatcher.UnsubscribeFromInputPerformed(this, Singleton<InputManager>.GetInstance().ActionsHandler.UI_Select, UI_Select_Performed);
        inputsDispatcher.UnsubscribeFromInputPerformed(this, Singleton<InputManager>.GetInstance().ActionsHandler.UI_Back, UI_Back_Performed);
    }

    public void Close()
    {
        // This uses the other slide-out from chapter selection, then takes the screen off the
        // stack.
        Hide(false);
        screenManager.PopScreen(this);
    }
}
