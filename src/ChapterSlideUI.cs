/*
 * Plays the full-screen chapter slide in time with the music: ShowChaptersTransition schedules the
 * song outro and sets the end-chapter state, and ShowChapterStart shows only a chapter's opening.
 * A timed-event consumer then advances the slide on each beat event according to currentState,
 * using screen transitions, content panels, background fades and song starts. Both show methods
 * set shown, which blocks a second show and makes beat events go through until Hide clears it.
 * onFinished runs once, when the sequence reaches the hidden state.
 */
using DG.Tweening;
using System;
using System.Linq;
using MibeNo.UI.Animations;
using Utility;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;

public class ChapterSlideUI : MonoBehaviour
{
    [SerializeField] private EntryAnimation entryAnimation;
    [SerializeField] private Image endChapterBackground;
    [SerializeField] private Image startChapterBackground;
    [SerializeField] private Image buildings;
    [SerializeField] private ChapterSlideContent chapterEndContent;
    [SerializeField] private ChapterSlideContent chapterStartContent;
    
    /// <summary>
    /// Stays null until Start or a show call; beat events are ignored only when it is false.
    /// </summary>
    private bool? shown = null;
    private TimedEventsQueueConsumer eventsConsumer;
    private Action onFinished;
    private State currentState;
    private Chapter endChapter;
    private Chapter startChapter;
    /// <summary>
    /// Beat on which the outro is scheduled; every end-phase step is an offset from it, for example
    /// 40, 42, 47 and 48.
    /// </summary>
    private int outroStartBeat;
    private Vector2 originalBackgroundPos;
    private Vector2 originalBuildingsPos;
    
    private void Awake()
    {
        var rhythmContext = GameManager.Instance.RhythmContext;
        
        eventsConsumer = gameObject.AddComponent<TimedEventsQueueConsumer>();
        eventsConsumer.Init(rhythmContext.TimedEventsQueue, rhythmContext.TimeContext, rhythmContext.LatencySettings);
        
        eventsConsumer.RegisterEventAction(timedEvent =>
        {
            // A null value does not return here, but currentState is then Hidden and no branch
            // matches.
            if (shown == false) return;
            
            // End sequence relative to outroStartBeat: +0 cover the screen, +2 reveal the slide,
            // +7 cover the screen when there is no next chapter, +8 close the slide then, or else
            // slide to the next chapter and start its song.
            if (currentState == State.ShowEndChapter) {
                if (timedEvent.Beat == outroStartBeat)
                {
                    ScreenTransitionsManager.GetInstance().TransitionOut();
                }
                else if (timedEvent.Beat == outroStartBeat + 2)
                {
                    // With no ending chapter, the slide goes straight to the next chapter's
                    // opening and starts its song on this beat.
                    if (endChapter == null) {
                        ScreenTransitionsManager.GetInstance().ShowCovered();
                        ScreenTransitionsManager.GetInstance().TransitionIn();
                        GameplayManager.GetInstance().GameplayLogic.MusicDirector.StartSong(startChapter.GetLevels().First(), startChapter.Song);
                        currentState = State.ShowStartChapter;
                        entryAnimation.ShowInstant();
                        chapterEndContent.HideInstant();
                        chapterStartContent.ShowInstant(startChapter);
                    } else {
                        ScreenTransitionsManager.GetInstance().ShowCovered();
                        ScreenTransitionsManager.GetInstance().TransitionIn();
                        entryAnimation.ShowInstant();
                        chapterStartContent.HideInstant();
                        chapterEndContent.HideInstant();
                        chapterEndContent.ShowInstant(endChapter);
                    }
                }
                else if (timedEvent.Beat == outroStartBeat + 7)
                {
                    if (startChapter == null)
                    {
                        ScreenTransitionsManager.GetInstance().TransitionOut();
                    }
                }
                else if (timedEvent.Beat == outroStartBeat + 8)
                {
                    // The end panel slides out to the left while the next chapter's panel enters
                    // from the right, and the backgrounds cross-fade over one second.
                    if (startChapter != null) {
                        chapterEndContent.HideToLeft();
                        chapterStartContent.ShowFromRight(startChapter);
                            
                        endChapterBackground.DOFade(0, 1).SetEase(Ease.OutCubic);
                        startChapterBackground.DOFade(1, 1).SetEase(Ease.OutCubic);
                        buildings.DOColor(startChapter.ChapterSlideTint, 1).SetEase(Ease.OutCubic);
                        currentState = State.ShowStartChapter;
                        GameplayManager.GetInstance().GameplayLogic.MusicDirector.StartSong(startChapter.GetLevels().First(), startChapter.Song);
                    } else {
                        Hide();
                        ScreenTransitionsManager.GetInstance().TransitionIn();
                        currentState = State.Hidden;
                        onFinished?.Invoke();
                    }
                }
            } else if (currentState == State.ShowStartChapter) {
                // Unlike the end phase, these checks use fixed beat numbers 5 and 7 rather than
                // offsets from outroStartBeat.
                if (timedEvent.Beat == 5)
                {
                    // The cover takes two beats, for example 1 second at 0.5 seconds per beat.
                    ScreenTransitionsManager.GetInstance().TransitionOut(duration: rhythmContext.BeatSystem.SecondsPerBeat * 2f);
                }
                else if (timedEvent.Beat >= 7)
                {
                    // Using at least 7 rather than exactly 7 still finishes if beat 7 itself is
                    // missed.
                    Hide();
                    ScreenTransitionsManager.GetInstance().TransitionIn();
                    currentState = State.Hidden;
                    onFinished?.Invoke();
                }
            }
        });
       
        originalBackgroundPos = endChapterBackground.rectTransform.anchoredPosition;
        originalBuildingsPos = buildings.rectTransform.anchoredPosition;
    }

    private void Start()
    {
        // A show call made before Start has already set shown, so it is not hidden here.
        if (shown.HasValue)
        {
            return;
        }

        shown = false;
        entryAnimation.HideInstant();
    }

    private void Hide()
    {
        shown = false;
        entryAnimation.HideInstant();
    }

    public void ShowChapterEnd(Chapter chapter, System.Action onFinished = null)
    {
        ShowChaptersTransition(chapter, null, onFinished);
    }

    public void ShowChaptersTransition(Chapter chapter, Chapter nextChapter, System.Action onFinished = null)
    {
        if (shown == true)
        {
            throw new System.InvalidOperationException();
        }

        shown = true;

        var rhythmContext = GameManager.Instance.RhythmContext;
        
        // The outro starts on the next whole beat.
        outroStartBeat = rhythmContext.BeatSystem.GetNextBeat();
        
        var beatDSP = rhythmContext.BeatSystem.GetBeatDSPTime(outroStartBeat);

        // if outro coming up too soon, skip it
        if (beatDSP - SmoothDSP.ValueOnFrameStart < 0.15f) 
        {
            // For example, if the next beat falls 0.10 seconds after the frame start, it is too
            // close, so the following beat is used.
            ++outroStartBeat;
            beatDSP = rhythmContext.BeatSystem.GetBeatDSPTime(outroStartBeat);
        }
        
        rhythmContext.MusicController.SegmentedSongPlayer.ScheduleOutro(beatDSP);
        
        this.onFinished = onFinished;
        currentState = State.ShowEndChapter;
        endChapter = chapter;
        startChapter = nextChapter;
        // The end background starts opaque and the start background transparent; the fade on beat
        // outroStartBeat + 8 swaps them.
        endChapterBackground.color = endChapterBackground.color.WithA(1);
        startChapterBackground.color = startChapterBackground.color.WithA(0);
        
        if (chapter != null)
        {
            endChapterBackground.sprite = chapter.ChapterSlideBackground;
        }

        if (nextChapter != null)
        {
            startChapterBackground.sprite = nextChapter.ChapterSlideBackground;
        }

        if (chapter != null)
        {
            buildings.color = chapter.ChapterSlideTint;
        }

        // A 10-second drift covers the longer end-plus-start sequence, against 6 seconds for a
        // start alone.
        AnimateBackground(10);
    }

    public void ShowChapterStart(Chapter chapter, Action onFinished)
    {
        if (shown == true)
        {
            throw new System.InvalidOperationException();
        }

        shown = true;
        this.onFinished = onFinished;
        // The player is disabled through the scenario helper above the chapter, so
        // GetComponentInParent must find one.
        chapter.GetComponentInParent<CommonScenarioUtility>().DisablePlayer(GameplayManager.GetInstance().Player);
        ScreenTransitionsManager.GetInstance().ShowCovered();
        ScreenTransitionsManager.GetInstance().TransitionIn();
        entryAnimation.ShowInstant();
        chapterEndContent.HideInstant();
        chapterStartContent.ShowInstant(chapter);
        endChapterBackground.color = endChapterBackground.color.WithA(0);
        startChapterBackground.color = startChapterBackground.color.WithA(1);
        startChapterBackground.sprite = chapter.ChapterSlideBackground;
        buildings.color = chapter.ChapterSlideTint;
        currentState = State.ShowStartChapter;

        // Unlike ShowChaptersTransition, no outro is scheduled, so beat events drive only the
        // start-phase checks.
        AnimateBackground(6);
    }
    
    private void AnimateBackground(float duration)
    {
        startChapterBackground.rectTransform.anchoredPosition = originalBackgroundPos;
        // Earlier tweens are killed after the position reset, so a leftover drift cannot fight the
        // new one; the backgrounds move right by 100 and the buildings left by 100 over the
        // duration.
        startChapterBackground.rectTransform.DOKill();
        startChapterBackground.rectTransform.DOAnchorPosX(startChapterBackground.rectTransform.anchoredPosition.x + 100, duration);

        endChapterBackground.rectTransform.anchoredPosition = originalBackgroundPos;
        endChapterBackground.rectTransform.DOKill();
        endChapterBackground.rectTransform.DOAnchorPosX(endChapterBackground.rectTransform.anchoredPosition.x + 100, duration);
        
        buildings.rectTransform.anchoredPosition = originalBuildingsPos;
        buildings.rectTransform.DOKill();
        buildings.rectTransform.DOAnchorPosX(buildings.rectTransform.anchoredPosition.x - 100, duration);
    }

    private enum State
    {
        Hidden,
        ShowEndChapter,
        ShowStartChapter
    }

    /// <summary>
    /// An inspector button, usable only in play mode, that runs the transition from the current
    /// level's chapter to the next one.
    /// </summary>
    [Button(enabledMode: EButtonEnableMode.Playmode)]
    void Debug_ShowEndChapter()
    {
        var chapter = GameManager.Instance.LevelsPlayer.CurrentLevel.Chapter;
        var nextChapter = GameManager.Instance.Chapters.GetNextItem(chapter);
        
        ShowChaptersTransition(chapter, nextChapter);
    }
}
