/*
 * Defines the data passed around when a race starts: which song played, how to play a race song,
 * and what a level contains. It also defines a component that creates race copies from a disabled
 * template and tracks the current one. Callers supply the rhythm context and gameplay UI through
 * the setters first. Then they either call StartRace, which removes any previous race, prepares
 * the UI and input layer and starts the race, or call CreateRace and then StartObstaclesSequence.
 * The input-enabled flag and input mode live on the manager and are pushed to whichever race is
 * current, so they carry over between races.
 */
using MibeNo.Dialogues;
using UnityEngine;
using MibeNo;

namespace ValvaZa.DiscoSamurai.Racing
{
    /// <summary>
    /// Reports the song that was actually played and whether it came from the custom song config
    /// rather than the default one.
    /// </summary>
    public class RacePlaySongResult
    {
        public SegmentedSong Song { get; }
        public bool CustomSong { get; }

        public RacePlaySongResult(SegmentedSong song, bool isCustomSong)
        {
            Song = song;
            CustomSong = isCustomSong;
        }
    }

    /// <summary>
    /// Pairs a song with a delegate that decides how to start it. PlaySong only forwards both start
    /// configs to that delegate, so the delegate's author picks which config to use and what result
    /// to report.
    /// </summary>
    public class RaceSongConfig
    {
        public SegmentedSong Song { get; private set; }
        private System.Func<FadeableSegmentedSongPlayer.SongStartConfig, FadeableSegmentedSongPlayer.SongStartConfig, RacePlaySongResult> playSong;

        public RaceSongConfig(SegmentedSong song, System.Func<FadeableSegmentedSongPlayer.SongStartConfig, FadeableSegmentedSongPlayer.SongStartConfig, RacePlaySongResult> playSong)
        {
            Song = song;
            this.playSong = playSong;
        }

        public RacePlaySongResult PlaySong(FadeableSegmentedSongPlayer.SongStartConfig defaultSongConfig, FadeableSegmentedSongPlayer.SongStartConfig customSongConfig)
        {
            return playSong(defaultSongConfig, customSongConfig);
        }
    }

    [CreateAssetMenu(menuName = "Content/Race/Race level config")]
    public class RaceLevelConfig : ScriptableObject
    {
        [field: SerializeField, HideInInspector] public SegmentedSong Song { get; private set; }
        [field: SerializeField] public DialogueDefinition StartDialogue { get; private set; }
        [field: SerializeField] public DialogueDefinition EndDialogue { get; private set; }

        [field: SerializeField] public TutorialPopupContentData PopupTutorial { get; private set; }

        [field: SerializeField] public RaceTutorial RaceTutorial { get; private set; }
        [Header("Music config")]
        [SerializeField] public bool useLowIntensityMLoops = false;
        [SerializeField] public bool useMediumIntensityLoops = true;
        [SerializeField] public bool useHighIntensityLoops = true;
        [field: Space]
        [field: SerializeField] public RaceRowConfig[] RowsPrependInIntro { get; private set; }
        [field: SerializeField] public RaceRowConfig[] Rows { get; private set; }
    }

    public class RaceManager : MonoBehaviour
    {
        /// <summary>
        /// Kept inactive after Awake and only ever cloned, so the template itself never runs as a
        /// race.
        /// </summary>
        [SerializeField] private Race raceTemplate;

        private Race raceInstance;
        /// <summary>
        /// Starts true, so a race created before any DisableInputs call accepts input.
        /// </summary>
        private bool inputsEnabled = true;
        /// <summary>
        /// Applied to every race created by StartRace and to the current race when SetInputMode
        /// runs.
        /// </summary>
        private bool relativeInputMode;
        private bool applyPlayerCustomization;
        private RythmContext rhythmContext;
        private GameplayUI gameplayUI;

        private void Awake()
        {
            // Clones inherit this inactive state, which is why StartRace and CreateRace activate
            // each clone explicitly.
            raceTemplate.gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            // Releases the race input-layer requirement held by whichever race is current when the
            // manager itself is destroyed.
            InputManager.GetInstance().ActionsHandler.UnregisterRaceLayerRequireSource(raceInstance);
        }

        private void Update()
        {
        }

        public void SetRhythmContext(RythmContext rhythmContext)
        {
            this.rhythmContext = rhythmContext;
        }

        public void SetGameplayUI(GameplayUI gameplayUI)
        {
            this.gameplayUI = gameplayUI;
        }

        public void SetApplyPlayerCustomization(bool apply)
        {
            applyPlayerCustomization = apply;
        }

        public void StartRace(RaceWorldConfig raceWorldConfig, SegmentedSong song, RaceRowConfig[] obstaclesSequence, MusicIntensity[] allowedMusicIntensities
            , IRaceLifetimeEvent[] raceEvents = null)
        {
            // Removing the old race first also unregisters it from the input layer before the new
            // race registers.
            DestroyRace();

            // SetGameplayUI and SetRhythmContext must have been called before this point,
            // otherwise these UI calls dereference a null reference.
            gameplayUI.GameplayMenu.Init(rhythmContext);
            gameplayUI.LowerUI.Init(rhythmContext);
            gameplayUI.GameplayUIController.UnrequireStatusUI();

            // Cloned under the template's parent so the new race sits at the same place in the
            // hierarchy. It must be activated because it copies the template's inactive state.
            raceInstance = Instantiate(raceTemplate, raceTemplate.transform.parent);
            raceInstance.gameObject.SetActive(true);

            // Input mode and enabled state are applied before the race starts, so its first frame
            // already uses the manager's settings.
            raceInstance.SetInputMode(relativeInputMode);
            UpdateRaceInputs();

            InputManager.GetInstance().ActionsHandler.RegisterRaceLayerRequireSource(raceInstance);

            raceInstance.SetWorldConfig(raceWorldConfig);
            if (applyPlayerCustomization)
            {
                raceInstance.ApplyPlayerCustomization();
            }
            raceInstance.StartRace(gameplayUI, rhythmContext, song, obstaclesSequence, allowedMusicIntensities
                , raceEvents ?? new IRaceLifetimeEvent[] { });
        }

        /// <summary>
        /// Only clones, activates and configures a race. Unlike StartRace, it does not remove the
        /// previous race, prepare the UI, apply input settings or register the input layer, and it
        /// overwrites the tracked reference.
        /// </summary>
        public Race CreateRace(RaceWorldConfig raceWorldConfig)
        {
            raceInstance = Instantiate(raceTemplate, raceTemplate.transform.parent);
            raceInstance.gameObject.SetActive(true);
            raceInstance.SetWorldConfig(raceWorldConfig);
            return raceInstance;
        }

        public void StartObstaclesSequence(RaceRowConfig[] introObstaclesSequence, RaceRowConfig[] obstaclesSequence
            , RaceSongConfig raceSongConfig, System.Action onLost, System.Action onWon)
        {
            // Without a current race the call does nothing, and the won and lost callbacks are
            // never raised.
            if (raceInstance != null)
            {
                raceInstance.StartObstaclesSequence(introObstaclesSequence, obstaclesSequence, raceSongConfig, onLost, onWon);
            }
        }

        public void DestroyRace()
        {
            if (raceInstance != null)
            {
                // Deactivated right away because Destroy only takes effect at the end of the
                // frame. Clearing the reference afterwards makes repeated calls do nothing.
                raceInstance.gameObject.SetActive(false);
                Destroy(raceInstance.gameObject);
                InputManager.GetInstance().ActionsHandler.UnregisterRaceLayerRequireSource(raceInstance);
                raceInstance = null;
            }
        }

        /// <summary>
        /// Only lowers the race camera's priority; the race stays alive until DestroyRace.
        /// </summary>
        public void PrepareForDestroy()
        {
            if (raceInstance != null)
            {
                raceInstance.DeprioritizeCamera();
            }
        }

        public void EnableInputs()
        {
            inputsEnabled = true;
            UpdateRaceInputs();
        }

        public void DisableInputs()
        {
            inputsEnabled = false;
            UpdateRaceInputs();
        }

        /// <summary>
        /// Pushes the stored flag to the current race. When no race exists, the flag is only kept
        /// and is applied by StartRace later.
        /// </summary>
        private void UpdateRaceInputs()
        {
            if (raceInstance != null)
            {
                raceInstance.InputsEnabled = inputsEnabled;
            }
        }

        /// <summary>
        /// Stores the mode for future races and applies it to the current one, if any.
        /// </summary>
        private void SetInputMode(bool relative)
        {
            relativeInputMode = relative;
            if (raceInstance != null)
            {
                raceInstance.SetInputMode(relativeInputMode);
            }
        }
    }

    /// <summary>
    /// Indicator placed along the road at a given distance, which can be marked correct or
    /// incorrect.
    /// </summary>
    public abstract class RaceMoveIndicator : MonoBehaviour, IRatedMoveIndicator
    {
        public abstract void MarkCorrect();
        public abstract void MarkIncorrect();
        public abstract void PlaceOnRoad(RaceWorld world, float distance);
    }

    /// <summary>
    /// Same as RaceMoveIndicator but also takes a lane value, which is a float so it can sit
    /// between lanes.
    /// </summary>
    public abstract class RaceLaneMoveIndicator : MonoBehaviour, IRatedMoveIndicator
    {
        public abstract void MarkCorrect();
        public abstract void MarkIncorrect();

        public abstract void PlaceOnRoad(RaceWorld world, float distance, float lane);
    }
}
