/*
 * Runs the song picker screen. Open pauses the game's music, shows the selection popup, starts
 * beat analysis for songs with a BPM of 0 and takes over the UI inputs; Close undoes each of these
 * and hands a Result to the callback given to Open. While the screen is open, popup events preview
 * songs on the looping audioSource, open the configuration screen for new or edited songs, or
 * close the screen. Open returns early when already shown and Close when already hidden, so
 * repeated calls do nothing.
 */
using BeatAnalysis;
using System;
using System.Collections.Generic;
using System.Linq;
using MibeNo.UI.Animations;
using UnityEngine;
using UnityEngine.Localization;

namespace ValvaZa.CustomSongs
{
    public class MusicSelectionUI : MonoBehaviour
    {
        /// <summary>
        /// Outcome passed to onClosed: whether a song was picked and, if so, that song wrapped from
        /// its custom or built-in form. A null song leaves SelectedSong null.
        /// </summary>
        public class Result
        {
            public bool Selected { get; }
            public Song SelectedSong { get; }

            private Result(bool selected, Song song)
            {
                Selected = selected;
                SelectedSong = song;
            }

            public Result(bool selected, CustomSongData selectedSong)
            {
                Selected = selected;
                if (selectedSong != null)
                {
                    SelectedSong = Song.CreateCustom(selectedSong);
                }
            }

            public Result(bool selected, SegmentedSong selectedSong)
            {
                Selected = selected;
                if (selectedSong != null)
                {
                    SelectedSong = Song.CreateBuiltIn(selectedSong);
                }
            }

            public static Result CreateNotSelected()
            {
                // The cast picks the private Song overload, since a bare null would match all
                // three constructors.
                return new Result(false, (Song)null);
            }
        }

        #region Config

        public static float MinSongFileDuration => 1;

        #endregion

        #region Serialized

        [SerializeField] private EntryAnimation entryAnimation;
        [SerializeField] private SongSelectionPopup songSelectionPopup;
        [SerializeField] private SongConfigurationPopup songConfigurationPopup;
        [SerializeField] private AudioSource audioSource;

        [SerializeField] private SongConfigurationUIElements.SongConfigurationScreen songConfigurationScreen;

        [Space]
        [SerializeField] private CommonPopupsCreator commonPopupsCreator;
        [SerializeField] private PopupManager popupManager;
        /// <summary>
        /// Maps a pending clip load to the handler attached to its OnFinished.
        /// CancelScheduledSongPlays detaches each handler and empties the map.
        /// </summary>
        private Dictionary<AudioClipLoadOp, Action> scheduledSongPlays = new();

        [SerializeField] private LocalizedString errorLString;
        [SerializeField] private LocalizedString tooShortClipMessageLString;

        #endregion

        #region Runtime

        /// <summary>
        /// Null until Start or Open first sets it. Start hides the screen instantly only while it
        /// is still null, so an Open that runs before Start is not undone.
        /// </summary>
        private bool? shown;
        private Action<Result> onClosed;
        private InputsDispatcher inputsDispatcher;

        #endregion

        #region Properties

        public bool Shown => shown ?? default;
        public IReadOnlyList<CustomSongData> Songs => songSelectionPopup.Songs;

        #endregion

        #region MonoBehaviour

        private void Start()
        {
            // Previews loop instead of stopping at the clip's end.
            audioSource.loop = true;

            if (!shown.HasValue)
            {
                shown = false;
                entryAnimation.HideInstant();
            }

            songSelectionPopup.OnSongPicked += (song) =>
            {
                Close(new Result(true, song));
            };

            songSelectionPopup.OnBuiltInSongPicked += (song) =>
            {
                Close(new Result(true, song));
            };

            songSelectionPopup.OnBackRequested += () =>
            {
                Close(Result.CreateNotSelected());
            };

            songSelectionPopup.OnSongEditRequested += (song) =>
            {
                audioSource.Stop();
                // Frees the generated data of every other song before the configuration screen
                // loads this one.
                GameManager.Instance.CustomSongsManager.ClearMemory(song);
                OpenSongConfiguration(song);
            };

            songSelectionPopup.OnSongSelected += (song) =>
            {
                CancelScheduledSongPlays();
                
                if (song == null)
                {
                    audioSource.Stop();
                    return;
                }
                
                // The streamed clip is generated on first selection and reused afterward. If
                // generation fails, this handler starts no new playback.
                if (song.StreamedClip == null)
                {
                    var result = song.GenerateStreamedClip();
                    if (!result.Success)
                    {
                        return;
                    }
                }
                
                PlayCustomSong(song);
            };

            songSelectionPopup.OnBuiltInSongSelected += (song) =>
            {
                CancelScheduledSongPlays();
                PlayBuiltInSong(song);
            };

            songSelectionPopup.OnNewSongAdded += (newSong) =>
            {
                OpenSongConfiguration(newSong);
            };

            songSelectionPopup.OnNewSongAddError += () =>
            {
                // Declared before assignment so the OK callback can capture it and destroy the
                // popup it belongs to.
                PopupCreator.TemplateBasedPopup popup = null;
                popup = commonPopupsCreator.CreateOkPopup(
                    popupManager.transform,
                    errorLString,
                    tooShortClipMessageLString,
                    () =>
                    {
                        popupManager.Hide();
                        popup.Destroy();
                    },
                    inputsDispatcher);
                popupManager.ShowPopup(popup, inputsDispatcher);
            };
        }

        private void CancelScheduledSongPlays()
        {
            foreach (var scheduledSongPlay in scheduledSongPlays)
            {
                scheduledSongPlay.Key.OnFinished -= scheduledSongPlay.Value;
            }
            scheduledSongPlays.Clear();
        }

        private void OpenSongConfiguration(CustomSongData song)
        {
            audioSource.Stop();
            CancelScheduledSongPlays();

            songSelectionPopup.OnInvisible();
            // The callback reshows the list in every case. A file that failed to open skips
            // playback. Otherwise confirmed settings are written to the song before it plays
            // again, and a cancelled edit plays it unchanged.
            songConfigurationScreen.Open(song, inputsDispatcher, (result) =>
            {
                if (result.FailedToOpenFile)
                {
                    songSelectionPopup.OnVisible();
                    return;
                }

                if (result.Confirmed)
                {
                    song.SetBPM(result.BPM);
                    song.SetNormalizedBeatOffset(result.NormalizedBeatOffset);
                    song.SetTrimStart(result.TrimStart);
                    song.SetTrimEnd(result.TrimEnd);
                }

                PlayCustomSong(song);
                songSelectionPopup.OnVisible();
            });
        }

        private void PlayCustomSong(CustomSongData song)
        {
            audioSource.clip = song.StreamedClip;
            audioSource.Play();
        }

        private void PlayBuiltInSong(SegmentedSong song)
        {
            // Previews only the first segment; First throws if the song has no segments.
            audioSource.clip = song.Segments.First().AudioClip;
            audioSource.Play();
        }

        public void Open(IEnumerable<CustomSongData> customSongs, Song currentlySelectedSong, InputsDispatcher inputsDispatcher, Action<Result> onClosed)
        {
            if (shown == true) return;
            shown = true;

            // Paused here and unpaused in Close, so only the preview plays while the screen is
            // open.
            GameManager.Instance.RhythmContext.MusicController.Pause();

            this.inputsDispatcher = inputsDispatcher;
            this.onClosed = onClosed;
            entryAnimation.Show();

            foreach (var song in customSongs)
            {
                // A BPM of 0 marks a song not yet analyzed. Its clip is generated asynchronously
                // and, once loaded, the analyzer's BPM and offset are stored both as the working
                // values and as the detected ones.
                if (song.BPM == 0)
                {
                    var op = song.GenerateAudioClipAsync(GameManager.Instance);
                    op.OnFinished += () =>
                    {
                        if (op.Result.Success)
                        {
                            var analysisResult = new BeatAnalyzer().Analyze(song.GeneratedAudioClip, song.GetClipData());
                            song.SetBPM(analysisResult.DetectedBPM);
                            song.SetDetectedBPM(analysisResult.DetectedBPM);
                            song.SetNormalizedBeatOffset(analysisResult.DetectedNormalizedOffset);
                            song.SetDetectedNormalizedBeatOffset(analysisResult.DetectedNormalizedOffset);
                        }
                    };
                }
            }
            
            songSelectionPopup.Open(customSongs, inputsDispatcher, this, currentlySelectedSong);
            songSelectionPopup.OnVisible();
            
            // Each subscription here has a matching unsubscribe in Close, keyed to this screen as
            // the context.
            inputsDispatcher.StartContext(this);
            inputsDispatcher.SubscribeToInputPerformed(this, Singleton<InputManager>.GetInstance().ActionsHandler.UI_Select, UI_Select_Performed);
            inputsDispatcher.SubscribeToInputPerformed(this, Singleton<InputManager>.GetInstance().ActionsHandler.UI_Action1, UI_Action1_Performed);
            inputsDispatcher.SubscribeToInputPerformed(this, Singleton<InputManager>.GetInstance().ActionsHandler.UI_Action2, UI_Action2_Performed);
            inputsDispatcher.SubscribeToInputPerformed(this, Singleton<InputManager>.GetInstance().ActionsHandler.UI_Back, Back_Performed);
        }

        private void UI_Action1_Performed(InputActionsSystem.ButtonInputContext obj)
        {
            // Delete and edit are ignored while the configuration popup is up, so they act only on
            // the song list.
            if (songConfigurationPopup.Shown)
            {
                return;
            }

            songSelectionPopup.SelectDeleteCurrent();
        }

        private void UI_Action2_Performed(InputActionsSystem.ButtonInputContext obj)
        {
            if (songConfigurationPopup.Shown)
            {
                return;
            }
            
            songSelectionPopup.SelectEditCurrent();
        }

        /// <summary>
        /// Select goes to the configuration popup when it is shown; otherwise it confirms the
        /// list's current selection.
        /// </summary>
        private void UI_Select_Performed(InputActionsSystem.ButtonInputContext obj)
        {
            if (songConfigurationPopup.Shown)
            {
                songConfigurationPopup.Confirm();
                return;
            }
            songSelectionPopup.ConfirmSelect();
        }

        private void Back_Performed(InputActionsSystem.ButtonInputContext obj)
        {
            // Back first closes the configuration popup if it is open. Only when there was nothing
            // to close does the whole screen close with no song.
            bool backFurther = Back();
            if (!backFurther)
            {
                Close();
            }
        }

        public void Close()
        {
            Close(Result.CreateNotSelected());
        }

        private void Close(Result result)
        {
            if (shown == false) return;
            shown = false;

            // Frees generated data for every song except the picked custom one; with no pick,
            // every song is freed.
            GameManager.Instance.CustomSongsManager.ClearMemory(result.SelectedSong?.CustomSong);

            entryAnimation.Hide();
            CancelScheduledSongPlays();
            audioSource.Stop();
            GameManager.Instance.RhythmContext.MusicController.Unpause();
            songSelectionPopup.OnInvisible();
            inputsDispatcher.RemoveContext(this);
            inputsDispatcher.UnsubscribeFromInputPerformed(this, Singleton<InputManager>.GetInstance().ActionsHandler.UI_Select, UI_Select_Performed);
            inputsDispatcher.UnsubscribeFromInputPerformed(this, Singleton<InputManager>.GetInstance().ActionsHandler.UI_Action1, UI_Action1_Performed);
            inputsDispatcher.UnsubscribeFromInputPerformed(this, Singleton<InputManager>.GetInstance().ActionsHandler.UI_Action2, UI_Action2_Performed);
            inputsDispatcher.UnsubscribeFromInputPerformed(this, Singleton<InputManager>.GetInstance().ActionsHandler.UI_Back, Back_Performed);
            // The callback is cleared before it runs, so a callback that calls Open again keeps
            // the new callback that Open stores.
            var closedSubscribers = onClosed;
            onClosed = null;
            closedSubscribers?.Invoke(result);
        }

        /// <summary>
        /// Returns true when it handled the back action by closing the configuration popup.
        /// </summary>
        public bool Back()
        {
            if (songConfigurationPopup.Shown)
            {
                songConfigurationPopup.Close();
                return true;
            }

            return false;
        }

        #endregion
    }
}
