/*
 * Runs the song list popup: it re-raises the list view's choice, selection and edit events as its
 * own, and its select button picks between adding a new song, a built-in song or a custom one.
 * Adding a song opens a native file dialog, decodes the chosen file, rejects files shorter than
 * MusicSelectionUI.MinSongFileDuration, runs beat analysis, and then adds and selects a new
 * CustomSongData. Open must be called before adding, since it supplies the inputs dispatcher that
 * the input-block coroutine uses.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;

namespace ValvaZa.CustomSongs
{
    public class SongSelectionPopup : MonoBehaviour
    {
        [SerializeField] private SongsListView songsListView;
        [Space]
        [SerializeField] private FloatingButton selectBtn;
        [SerializeField] private FloatingButton backBtn;
        [Space]
        [SerializeField] private HintsPanelController hintsPanelController;
        [SerializeField] private UnityEngine.Localization.LocalizedString editSelectedHintLString;
        [SerializeField] private UnityEngine.Localization.LocalizedString deleteSelectedHintLString;

        private InputHint deleteHint;
        private InputHint editHint;

        public IReadOnlyList<CustomSongData> Songs => songsListView.Songs;

        public event Action<CustomSongData> OnSongPicked;
        public event Action<CustomSongData> OnSongSelected;
        public event Action<SegmentedSong> OnBuiltInSongPicked;
        public event Action<SegmentedSong> OnBuiltInSongSelected;
        public event Action<CustomSongData> OnSongEditRequested;
        public event Action<CustomSongData> OnNewSongAdded;
        public event Action OnNewSongAddError;
        public event Action OnBackRequested;

        /// <summary>
        /// ConfirmSelect, SelectEditCurrent and SelectDeleteCurrent do nothing while this is set;
        /// Open clears it.
        /// </summary>
        bool blocked = false;

        private InputsDispatcher inputsDispatcher;

        private void Start()
        {
            songsListView.OnSongChosen += song =>
            {
                OnSongPicked?.Invoke(song);
            };
            songsListView.OnSongSelected += song =>
            {
                OnSongSelected?.Invoke(song);
            };
            songsListView.OnBuiltInSongChosen += song =>
            {
                OnBuiltInSongPicked?.Invoke(song);
            };
            songsListView.OnBuiltInSongSelected += song =>
            {
                OnBuiltInSongSelected?.Invoke(song);
            };
            songsListView.AddNewSongChosen += () =>
            {
                OpenNewSongSelection();
            };
            songsListView.OnSongEditRequested += song =>
            {
                OnSongEditRequested?.Invoke(song);
            };
            // The add-new entry takes priority; otherwise a built-in song wins over the custom one
            // returned with it.
            selectBtn.OnClicked += () =>
            {
                if (songsListView.AddNewSongSelected)
                {
                    OpenNewSongSelection();
                    return;
                }

                (var customSong, var builtInSong) = songsListView.GetSelectedSong();
                if (builtInSong != null)
                {
                    OnBuiltInSongPicked?.Invoke(builtInSong);
                }
                else
                {
                    OnSongPicked?.Invoke(customSong);
                }
            };
            backBtn.OnClicked += () =>
            {
                OnBackRequested?.Invoke();
            };

            backBtn.SetInputIcon(InputManager.Instance.ActionsHandler.UI_Back);
            selectBtn.SetInputIcon(InputManager.Instance.ActionsHandler.UI_Select);

            // Both hints start hidden; OnVisible and OnInvisible toggle them together with
            // resuming and pausing the list.
            deleteHint = hintsPanelController.CreateHint(InputManager.Instance.ActionsHandler.UI_Action1, deleteSelectedHintLString);
            editHint = hintsPanelController.CreateHint(InputManager.Instance.ActionsHandler.UI_Action2, editSelectedHintLString);
            deleteHint.gameObject.SetActive(false);
            editHint.gameObject.SetActive(false);
        }

        public void Open(IEnumerable<CustomSongData> customSongs, InputsDispatcher inputsDispatcher, object inputsContextOwner, Song currentlySelectedSong)
        {
            blocked = false;
            this.inputsDispatcher = inputsDispatcher;
            songsListView.InitInputs(inputsDispatcher, inputsContextOwner);
            songsListView.SetSongs(customSongs);
            // Selection follows SetSongs, so it applies to the list just set.
            songsListView.SelectSong(currentlySelectedSong);
        }

        public void OnVisible()
        {
            deleteHint.gameObject.SetActive(true);
            editHint.gameObject.SetActive(true);
            songsListView.Unpause();
        }

        public void OnInvisible()
        {
            deleteHint.gameObject.SetActive(false);
            editHint.gameObject.SetActive(false);
            songsListView.Pause();
        }

        private void OpenNewSongSelection()
        {
            // Single-file dialog limited to mp3, wav and ogg.
            var extensions = new[] {
                new SFB.ExtensionFilter("Sound Files", "mp3", "wav", "ogg") };
            var paths = SFB.StandaloneFileBrowser.OpenFilePanel("Select song", "", extensions, false);

            // Started after the dialog call returns, whether or not a file was chosen.
            StartCoroutine(NewSongWindowInputBlockCoro());

            if (paths.Length > 0)
            {
                var path = paths[0];
                var createClipResult = CustomSongsLoader.CreateAudioClipFromFile(path);
                // A file that fails to decode is dropped silently, without OnNewSongAddError; only
                // a file that is too short raises that event.
                if (createClipResult.Success == false)
                    return;

                if (createClipResult.AudioClip.length < MusicSelectionUI.MinSongFileDuration)
                {
                    OnNewSongAddError?.Invoke();
                    return;
                }


                {
                    var detector = new BeatAnalysis.BeatAnalyzer();
                    // Passes no sample buffer and -1 for both trims, unlike DetectBPM, which
                    // always supplies the buffer and real trims.
                    var analysisResult = detector.Analyze(createClipResult.AudioClip, null, -1, -1);
                    // The detected BPM and offset seed both the editable and the detected values.
                    // The name is the file name with its extension, the trims span 0 to the full
                    // length, and the volume scale is 1.
                    var newData = new CustomSongData(path, Path.GetFileName(path), analysisResult.DetectedBPM, analysisResult.DetectedNormalizedOffset, 0, createClipResult.AudioClip.length, 1, analysisResult.DetectedBPM, analysisResult.DetectedNormalizedOffset);
                    songsListView.AddCustomSong(newData);
                    songsListView.SelectCustomSong(newData);
                    OnNewSongAdded?.Invoke(newData);
                }
            }
        }

        //This is a fix for native file explorer sending input events to the game.
        private IEnumerator NewSongWindowInputBlockCoro()
        {
            // A fresh object serves as a context owner that nothing else holds, so removing it
            // removes only this context.
            object temporaryIinputsContext = new object();
            inputsDispatcher.StartContext(temporaryIinputsContext);

            InputManager.Instance.ActionsHandler.PauseSteam();
            // Input stays blocked for two frames before Steam input and the normal context return.
            yield return null;
            yield return null;
            InputManager.Instance.ActionsHandler.UnpauseSteam();

            inputsDispatcher.RemoveContext(temporaryIinputsContext);
        }

        public void ConfirmSelect()
        {
            if (blocked)
                return;
            selectBtn.NotifyClicked();
        }

        /// <summary>
        /// Only removes the song from the list view; no event is raised here.
        /// </summary>
        public void DeleteSong(CustomSongData song)
        {
            songsListView.RemoveSong(song);
        }

        public void SelectEditCurrent()
        {
            if (blocked)
                return;
            songsListView.SelectEditCurrent();
        }
        public void SelectDeleteCurrent()
        {
            if (blocked)
                return;
            songsListView.SelectDeleteCurrent();
        }
    }
}
