/*
 * Runs a three-lane rhythm race in which obstacle rows are placed one per beat and rated against
 * the player's timed inputs. StartRace must be called first: it sets the `started` flag, aligns
 * world distance with the next beat and spawns six empty rows and their lights.
 * StartObstaclesSequence then schedules the music and switches row generation from empty rows to
 * the configured sequence. Each frame, Update pops the next due TimedEvent, sets the world
 * distance from the rhythm clock, applies hits, spawns a row six events ahead and refreshes the
 * camera and highlights. ProcessInputs rates the player's input against the front row. Rows,
 * obstacles, lights, highlights and indicators are linked by their TimedEvent key, and reaching a
 * loss or a win raises OnLost or OnWon once.
 */
using Cinemachine;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using GameplayBackgrounds;
using System;
using System.Collections.Generic;
using System.Linq;
using MibeNo.Audio;
using MibeNo.Utility;
using UltEvents;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Utility;
using MibeNo;

namespace ValvaZa.DiscoSamurai.Racing
{
    public class Race : MonoBehaviour
    {
        /// <summary>
        /// At most one action is chosen per frame in ProcessInputs. Later checks overwrite earlier
        /// ones, so a jump overrides a lane press and any shoot press overrides both.
        /// </summary>
        private enum PlayerActionType
        {
            None,
            LeftLane,
            MiddleLane,
            RightLane,
            Jump,
            ShootLeft,
            ShootRight,
            ShootBoth
        }

        /// <summary>
        /// Serialized default that StartRace replaces with its own argument before any
        /// rhythm-driven work runs.
        /// </summary>
        [SerializeField] private RythmContext rhythmContext;
        [SerializeField] private GameplayUI gameplayUI;

        [Space]
        [SerializeField] private float speed = 15f;

        [Space]
        [SerializeField] private CinemachineVirtualCamera vCam;
        /// <summary>
        /// Scales the player's local x into a sideways camera offset. With 1, a player at x = 2
        /// pulls the camera target 2 units right.
        /// </summary>
        [SerializeField] private float cameraMovementPower = 1f;
        [SerializeField] private float cameraSmoothTime = 1f;

        [SerializeField] private RacePlayer player;

        [SerializeField] private RaceWorld raceWorld;

        [SerializeField] private ParticleSystem missParticlesPrefab;
        [SerializeField] private SoundEffect missedInputSound;
        [SerializeField] private SoundEffect startRevSound;

        [SerializeField] private InputsVisualiser inputsVisualiser;

        [Header("Correct moves indicators")]
        [SerializeField] private RaceMoveIndicator leftMoveIndicatorPrefab;
        [SerializeField] private RaceMoveIndicator middleMoveIndicatorPrefab;
        [SerializeField] private RaceMoveIndicator rightMoveIndicatorPrefab;
        [SerializeField] private RaceLaneMoveIndicator jumpMoveIndicatorPrefab;
        [SerializeField] private RaceMoveIndicator shootLeftMoveIndicatorPrefab;
        [SerializeField] private RaceMoveIndicator shootRightMoveIndicatorPrefab;

        [SerializeField] private RaceSegmentHighlight raceSegmentHighlightPrefab;

        /// <summary>
        /// Rows in spawn order, one per beat. The first entry is the row the player must answer
        /// now, and a null raceRow marks an empty row. Entries are added in StartRace and Update
        /// and leave through RemoveTimedEventRow, either on input or half a beat after the target
        /// time.
        /// </summary>
        private readonly List<(TimedEvent timedEvent, RaceRowConfig raceRow)> timedEventsRows = new List<(TimedEvent, RaceRowConfig)>();
        /// <summary>
        /// Live enemies with their lane (0 or 2 is what ProcessInputs looks up). Each entry is
        /// removed by the enemy's despawn callback set in SpawnRow.
        /// </summary>
        private readonly List<(TimedEvent timedEvent, int lane, EnemyObstacle enemyObstacle)> timedEventsEnemyObstacles = new List<(TimedEvent, int, EnemyObstacle)>();
        /// <summary>
        /// Regular and jump obstacles still in the world, kept so UpdateSegmentsHighlights can tint
        /// them by their event's result.
        /// </summary>
        private readonly List<(TimedEvent timedEvent, RegularObstacle regularObstacle)> timedEventsRegularObstacles = new List<(TimedEvent, RegularObstacle)>();
        private readonly List<(TimedEvent timedEvent, GameObject[] lightsObjects)> timedEventsLights = new List<(TimedEvent, GameObject[])>();

        /// <summary>
        /// Indicators grouped by event, so one input can mark every indicator of that beat correct
        /// or incorrect at once.
        /// </summary>
        private readonly Dictionary<TimedEvent, List<IRatedMoveIndicator>> moveIndicators = new Dictionary<TimedEvent, List<IRatedMoveIndicator>>();
        /// <summary>
        /// One highlight per spawned row, faded each frame by UpdateSegmentsHighlights and switched
        /// to a correct or incorrect look by ProcessInputs.
        /// </summary>
        private readonly Dictionary<TimedEvent, RaceSegmentHighlight> segmentsHighlights = new Dictionary<TimedEvent, RaceSegmentHighlight>();

        /// <summary>
        /// Road decals per event. RemoveTimedEventRow looks them up here to darken the decal of a
        /// finished row.
        /// </summary>
        private readonly List<(TimedEvent timedEvent, DecalProjector decalProjector)> segmentDecals = new List<(TimedEvent, DecalProjector)>();

        /// <summary>
        /// Input is read only when this is true on both this frame and the previous one, so the
        /// first frame after enabling ignores presses.
        /// </summary>
        public bool InputsEnabled { get; set; }

        /// <summary>
        /// `started` gates everything in Update after the despawn of missed rows. `lost` and `won`
        /// stop input and make the end events fire once.
        /// </summary>
        private bool started;
        private bool lost;
        private bool won;

        /// <summary>
        /// The last events rated right and wrong, compared against each obstacle's event to choose
        /// its highlight color.
        /// </summary>
        private TimedEvent correctInputEvent;
        private TimedEvent incorrectInputEvent;
        /// <summary>
        /// Set by any wrong input. Nothing in this class clears it, so outside GodMode one mistake
        /// ends input handling for the rest of the race.
        /// </summary>
        private bool failedInput;

        /// <summary>
        /// Counts the frames on which rows were generated. It offsets light placement so new lights
        /// continue after the six placed by StartRace.
        /// </summary>
        private int crossedEvents;

        private IRaceLifetimeEvent[] raceEvents;

        private SegmentedSong song;
        private MusicIntensity[] allowedMusicIntensities;
        
        /// <summary>
        /// Intro rows followed by the main rows, built in StartObstaclesSequence and indexed by
        /// beats since obstalcesStartBeat.
        /// </summary>
        private RaceRowConfig[] obstaclesSequence;
        private int obstaclesSequenceStartEvent;
        private bool obstaclesSequenceStarted;
        private bool relativeInputMode;
        private bool inputsEnabledLastFrame;

        /// <summary>
        /// Used only after a loss, when it decays from `speed` to zero so the world coasts to a
        /// stop.
        /// </summary>
        private float visualSpeed;

        private bool generationStopped;

        private BackgroundController backgroundController;
        private ParalaxBackground paralaxBackground;

        /// <summary>
        /// World distance at the first collision. The player is then held at that world point and
        /// slides back as the road keeps moving.
        /// </summary>
        private float? playerStopDistance;

        private Vector3 originalCamPos;
        private Vector3 camVelocity;

        /// <summary>
        /// Target time of the first future event at StartRace. World distance is zero at this time.
        /// </summary>
        private float raceStartTime;

        /// <summary>
        /// Time, world distance and beat of the event that was next when the obstacle sequence
        /// began. Obstacle positions are measured from here.
        /// </summary>
        private float obstaclesStartTime;
        private float obstaclesStartWorldDistance;
        private int obstalcesStartBeat;

        public RacePlayer Player => player;

        public event Action OnLost;
        public event Action OnWon;

        /// <summary>
        /// The virtual camera stays disabled until StartRace raises its priority and enables it.
        /// </summary>
        void Awake()
        {
            backgroundController = FindObjectOfType<BackgroundController>();

            vCam.enabled = false;

            visualSpeed = speed;
            originalCamPos = vCam.transform.localPosition;
        }

        /// <summary>
        /// Removes the segment override so the music controller stops calling into a destroyed
        /// race.
        /// </summary>
        void OnDestroy()
        {
            rhythmContext.MusicController.ClearPickNextSegmentOverride(PickNextSongSegment);
        }

        void Update()
        {
            TimedEvent timedEvent = null;
            // Pops at most one due event per frame. If two targets pass within one frame, the
            // second is popped on the next frame.
            if (rhythmContext.TimedEventsQueue.NextEvent != null && rhythmContext.TimeContext.TimeAtFrameStart >= rhythmContext.TimedEventsQueue.NextEvent.TimeRange.TargetTime)
            {
                timedEvent = rhythmContext.TimedEventsQueue.NextEvent;
                rhythmContext.TimedEventsQueue.RemoveEvent(timedEvent);
            }

            // Despawn missed obstacles
            if (timedEventsRows.Count > 0)
            {
                (TimedEvent firstTimedEvent, _) = timedEventsRows.First();
                // A row the player never answered is dropped once the rhythm time is more than
                // half a beat past its target. This runs even before the race starts.
                if (rhythmContext.TimeContext.TimeAtFrameStart > firstTimedEvent.TimeRange.TargetTime + rhythmContext.BeatSystem.SecondsPerBeat / 2)
                {
                    RemoveTimedEventRow(timedEventsRows.First(), false);
                }
            }

            if (!started)
                return;

            bool completed = false;
            bool lose = false;

            // Process user inputs, if game not ended
            if (!won && !lost)
                ProcessInputs();

            RaceWorld.MoveResult moveResult;
            // Slow down when lost
            if (lost)
            {
                // Decelerates by 20 units per second each second of Time.deltaTime, so from 15 it
                // stops in 0.75 s. The movement itself uses rhythm delta time.
                visualSpeed = Mathf.MoveTowards(visualSpeed, 0, 20f * Time.deltaTime);
                float moveDistance = visualSpeed * (float)rhythmContext.TimeContext.DeltaTime;
                moveResult = raceWorld.Move(moveDistance);
            }
            else
            {
                // Distance is set absolutely from the rhythm clock rather than accumulated, so
                // frame hitches cannot drift. For example, 2 s after raceStartTime at speed 15
                // gives 30.
                moveResult = raceWorld.SetDistance((float)((rhythmContext.TimeContext.TimeAtFrameStart - raceStartTime) * speed));
            }

            // Only hits on the player's road collider count, whether from obstacles the world ran
            // into or from enemy shots.
            bool collided = moveResult.CollidersHit.Any(x => player.IsRoadCollider(x));

            List<EnemyObstacle> shotObstacles = moveResult.CollidersShot.Where(x => player.IsRoadCollider(x.collider)).Select(x => x.obstacle).ToList();
            bool hit = collided || shotObstacles.Count > 0; // Check for collisions

            // GodMode skips damage entirely. A single frame with several hits still costs one
            // ReceiveHit, while each enemy whose shot landed gets Shot().
            if (player.CurrentHealth > 0 & hit && !GlobalSettings.GodMode)
            {
                // Only the first collision records a stop point. Shots damage the player without
                // pinning it.
                if (collided && playerStopDistance == null)
                {
                    playerStopDistance = raceWorld.CoveredDistance;
                }

                foreach (EnemyObstacle shotObstacle in shotObstacles)
                {
                    shotObstacle.Shot();
                }

                player.ReceiveHit();
                player.Explode(raceWorld);

                // Player died.
                if (player.CurrentHealth <= 0)
                    lose = true;
            }

            if (playerStopDistance != null)
            {
                // Local z becomes stop distance minus covered distance. If the world moves 3 units
                // after the crash, the player sits 3 units behind its start.
                player.transform.localPosition = new Vector3(player.transform.localPosition.x, player.transform.localPosition.y, (playerStopDistance.Value - raceWorld.CoveredDistance));
            }

            if (!generationStopped)
            {
                raceWorld.SpawnRoad(); // Spawn missing road
            }

            // Rows are generated only on frames that popped an event, which gives one row per
            // beat. Each row is placed on the sixth queued event (index MinimumEventsAhead - 1),
            // so obstacles appear six beats before they must be answered.
            int minimumEventsAhead = MinimumEventsAhead;
            if (!generationStopped && timedEvent != null && rhythmContext.TimedEventsQueue.TimedEvents.Count >= minimumEventsAhead)
            {
                TimedEvent furthestEvent = rhythmContext.TimedEventsQueue.TimedEvents[minimumEventsAhead - 1];

                if (obstaclesSequenceStarted)
                {
                    // The row index counts beats of popped events since the sequence start. For
                    // example, with a popped beat of 12 and a start beat of 10, row 2 is placed on
                    // the sixth queued event.
                    int eventIndex = timedEvent.Beat - obstalcesStartBeat;

                    if (eventIndex < obstaclesSequence.Length)
                    {
                        // A null entry in the sequence still adds a tracked row, but spawns
                        // nothing for it.
                        RaceRowConfig raceRow = obstaclesSequence.ElementAtOrDefault(eventIndex % obstaclesSequence.Length);

                        timedEventsRows.Add((furthestEvent, raceRow));

                        if (raceRow != null)
                        {
                            SpawnRow(raceRow, furthestEvent);
                        }
                    }
                    else if (!lost && !won && eventIndex >= obstaclesSequence.Length + minimumEventsAhead) // If no events left
                    {
                        // Winning waits until the index is six beats past the last row, so the
                        // final rows can still be answered or missed. With 20 rows, this is at
                        // index 26.
                        completed = true;
                    }
                }
                else
                {
                    // Before the sequence starts, empty rows keep the front of timedEventsRows in
                    // step with the beat queue.
                    timedEventsRows.Add((furthestEvent, null));
                }

                // StartRace placed lights at indices 0 to 5, so crossedEvents + 6 continues that
                // series without gaps.
                SpawnLights(crossedEvents + minimumEventsAhead, furthestEvent);

                crossedEvents++;
            }

            // Update camera position
            Vector3 movingOffset = Vector3.right * player.transform.localPosition.x * cameraMovementPower;
            // SmoothDamp moves the camera toward its rest position plus the player's sideways
            // offset, taking about cameraSmoothTime to settle.
            vCam.transform.localPosition = Vector3.SmoothDamp(vCam.transform.localPosition, originalCamPos + movingOffset, ref camVelocity, cameraSmoothTime);

            Vector3 curentCameraPosition = vCam.transform.localPosition;

            // The parallax gets the covered distance and the camera's sideways offset from rest,
            // so the background follows both motions.
            paralaxBackground.SetDistance(raceWorld.CoveredDistance, curentCameraPosition.x - originalCamPos.x);

            // Move indivators
            UpdateSegmentsHighlights();

            // Dont trigger events more than once
            if (!lost && !won && lose)
            {
                // Loss is checked before completion. Both branches require neither flag set yet,
                // so OnRaceFinished and the end events run at most once.
                lost = true;
                OnRaceFinished();
                OnLost?.Invoke();
            }
            else if (!lost && !won && completed)
            {
                won = true;
                OnRaceFinished();
                OnWon?.Invoke();
            }

            // Recorded after input processing so the next frame's check can require that inputs
            // were enabled on two consecutive frames.
            inputsEnabledLastFrame = InputsEnabled;
        }

        void SpawnRow(RaceRowConfig row, TimedEvent timedEvent)
        {
            // Obstacles are placed 0.6 beat further than the event's segment start. The highlight
            // below uses the unshifted distance.
            float timeDistanceFixOffset = 0.6f; // Prelude to make positions of all obstacles look correct
            float distance = CalculateDistanceFromTimedEvent(timedEvent, timeDistanceFixOffset);

            List<MeshFilter> combinableObjects = new List<MeshFilter>();

            // Spawn obstacles
            for (int i = 0; i < 3; i++)
            {
                // Lanes 0 to 2 are read from the row config. Each spawned obstacle gets a despawn
                // callback that removes its own entry, so the lists hold only live objects.
                if (row[i] == RaceRowLaneConfig.Obstacle)
                {
                    (MovingWorldCollisionObject worldCollisionObject, RegularObstacle obstacle) = raceWorld.SpawnRegularObstacle(distance, i);
                    timedEventsRegularObstacles.Add((timedEvent, obstacle));
                    worldCollisionObject.AddOnDespawnAction(() =>
                    {
                        timedEventsRegularObstacles.Remove((timedEvent, obstacle));
                    });

                    combinableObjects.AddRange(obstacle.GetComponentsInChildren<MeshFilter>());
                }
                else if (row[i] == RaceRowLaneConfig.Jump)
                {
                    (MovingWorldCollisionObject worldCollisionObject, RegularObstacle obstacle) = raceWorld.SpawnJumpObstacle(distance - 0.7f, i);
                    // Jump obstacles sit 0.7 units closer than regular ones, and they ignore the
                    // player's road collider while the player is airborne.
                    timedEventsRegularObstacles.Add((timedEvent, obstacle));
                    worldCollisionObject.AddOnDespawnAction(() =>
                    {
                        timedEventsRegularObstacles.Remove((timedEvent, obstacle));
                    });
                    worldCollisionObject.SetIgnoreCollider(x => player.IsRoadCollider(x) && player.InAir);

                    combinableObjects.AddRange(obstacle.GetComponentsInChildren<MeshFilter>());
                }
                else if (row[i] == RaceRowLaneConfig.Enemy)
                {
                    // Enemies are kept out of the mesh merge, so they stay separate objects that
                    // can be shot.
                    EnemyObstacle enemyObstacle = raceWorld.SpawnEnemyObstacle(distance, i);
                    timedEventsEnemyObstacles.Add((timedEvent, i, enemyObstacle));
                    // The for loop variable is shared by all iterations, so the despawn lambda
                    // needs this per-iteration copy to remove the right lane.
                    int i_copy = i;

                    enemyObstacle.AddOnDespawnAction(() =>
                    {
                        timedEventsEnemyObstacles.RemoveAll(x => x.timedEvent == timedEvent && x.lane == i_copy);
                    });
                }
            }

            // Merge obstacles meshes
            if (combinableObjects.Count > 0)
            {
                // Regular and jump meshes of the row are merged into one object under the first
                // obstacle's parent, with an identity transform. The source renderers are
                // deactivated while their objects stay active, so colliders keep working.
                GameObject mergedMeshesObject = new GameObject("Merged mesh")
                {
                    transform =
                    {
                        parent = combinableObjects.First().transform.parent,
                        rotation = Quaternion.identity,
                        position = Vector3.zero
                    }
                };

                MeshFilter combinedMeshFilter = mergedMeshesObject.AddComponent<MeshFilter>();
                MeshRenderer combinedMeshRenderer = mergedMeshesObject.AddComponent<MeshRenderer>();
                MeshCombiner combiner = mergedMeshesObject.AddComponent<MeshCombiner>();
                combiner.DeactivateCombinedChildren = false;
                combiner.DeactivateCombinedChildrenMeshRenderers = true;
                combiner.CreateMultiMaterialMesh = true;
                // The target filter is placed first in the array, ahead of the source filters.
                combiner.CombineMeshes(combinableObjects.Prepend(combinedMeshFilter).ToArray(), false);
            }

            // Spawn event area
            float segmentDistance = CalculateDistanceFromTimedEvent(timedEvent);
            // The highlight spans exactly one beat of road, starting at the event's distance.
            RaceSegmentHighlight highlight = Instantiate(raceSegmentHighlightPrefab, transform);
            highlight.PutInWorld(raceWorld, segmentDistance, DistancePerBeat);
            segmentsHighlights[timedEvent] = highlight;
        }

        /// <summary>
        /// beatDelta is the number of beats until the event's target: above 1 it is still far away,
        /// between 0 and 1 it is the answer beat, and below 0 it has passed.
        /// </summary>
        void UpdateSegmentsHighlights()
        {
            foreach ((TimedEvent timedEvent, RaceSegmentHighlight highlight) in segmentsHighlights)
            {
                // Segment opacity is 0.1 while far, 1 during the answer beat, and after the target
                // it falls from 0.75 by 2 per beat. For example, 0.25 beat past gives 0.25, and
                // after 0.375 beat it reaches zero or below.
                float beatDelta = (float)(timedEvent.TimeRange.TargetTime - rhythmContext.TimeContext.PreciseTime) / rhythmContext.BeatSystem.SecondsPerBeat;

                if (beatDelta > 1)
                {
                    highlight.SetOpacity(0.1f);
                }
                else if (beatDelta < 0)
                {
                    highlight.SetOpacity(0.75f - Mathf.Abs(beatDelta) * 2f);
                }
                else
                {
                    highlight.SetOpacity(1f - Mathf.Abs(beatDelta) * 0f);
                }
            }

            (TimedEvent timedEvent, HighlightableObstacle obstacle)[] highlightables = new (TimedEvent timedEvent, HighlightableObstacle obstacle)[0]
                .Concat(timedEventsRegularObstacles.Select(x =>
                    (x.timedEvent, new HighlightableObstacle(
                        isDoneCorrectly: tEvent => tEvent == correctInputEvent, // As well as other conditions
                        setHighlightColor: x.regularObstacle.SetHighlightColor))
                ))
                .Concat(timedEventsEnemyObstacles.Select(x =>
                    (x.timedEvent, new HighlightableObstacle(
                        isDoneCorrectly: tEvent => tEvent == correctInputEvent && x.enemyObstacle.WasShot, // As well as other conditions
                        setHighlightColor: x.enemyObstacle.SetHighlightColor))
                )).ToArray();

            // The list is rebuilt each frame from both obstacle lists. The empty typed array seeds
            // Concat with the named tuple type. Enemies count as done correctly only when their
            // event was rated right and they were actually shot.
            foreach ((TimedEvent timedEvent, HighlightableObstacle highlightableObstacle) in highlightables)
            {
                Color grey = Color.white;
                UnityEngine.ColorUtility.TryParseHtmlString("#CBF1FF", out grey);
                Color green = Color.green;
                Color red = Color.red;
                // Green for a correctly handled obstacle, red for the event answered wrong,
                // otherwise the neutral color parsed just above.
                Color mainColor = highlightableObstacle.IsDoneCorrectly(timedEvent) ? green : (timedEvent == incorrectInputEvent ? red : grey);
                bool complexColor = timedEvent == incorrectInputEvent || timedEvent == correctInputEvent;


                if (timedEvent == incorrectInputEvent)
                {
                    // Obstacles of a wrongly answered event stay fully red no matter the timing.
                    highlightableObstacle.SetHighlightColor(Color.red);
                }
                else
                {
                    float beatDelta = (float)(timedEvent.TimeRange.TargetTime - rhythmContext.TimeContext.PreciseTime) / rhythmContext.BeatSystem.SecondsPerBeat;
                    if (beatDelta > 1)
                    {
                        // Obstacles more than a beat away get no highlight.
                        highlightableObstacle.SetHighlightColor(Color.clear);
                    }
                    else if (beatDelta < 0)
                    {
                        // After the target the tint fades: rated events lose 0.5 per beat, others
                        // lose 1. Because the color is multiplied and its alpha then forced back
                        // to 1, the tint darkens rather than turning transparent. For example, 0.5
                        // beat past on an unrated obstacle gives 0.25.
                        float alpha = 0.75f - Mathf.Abs(beatDelta * (complexColor ? 0.5f : 1));
                        highlightableObstacle.SetHighlightColor(ColorExtensions.WithA(mainColor * alpha, 1f));
                    }
                    else
                    {
                        float alpha = 1f - Mathf.Abs(beatDelta) * 0f;
                        highlightableObstacle.SetHighlightColor(ColorExtensions.WithA(mainColor * alpha, 1f));
                    }
                }
            }
        }

        void SpawnMoveIndicators(RaceRowConfig row, TimedEvent timedEvent)
        {
            // Don't create any indicator if row is empty
            if (!row.GetAsArray().Any(x => x != RaceRowLaneConfig.Clear))
                return;

            // Indicators sit 0.1 beat into the event's span, measured from the sequence's start
            // distance.
            float timeDistanceFixOffset = 0.1f; // Prelude to make positions of all obstacles look correct
            float moveIndicatorSpawnDistance = obstaclesStartWorldDistance + DistancePerBeat * (timedEvent.Beat + timeDistanceFixOffset);

            void CreateIndicator(RaceMoveIndicator indicatorPrefab)
            {
                // Indicators are parented to the race and registered under their event, with the
                // list created on first use.
                RaceMoveIndicator haptic = Instantiate(indicatorPrefab, transform);
                haptic.PlaceOnRoad(raceWorld, moveIndicatorSpawnDistance);

                if (!moveIndicators.ContainsKey(timedEvent))
                    moveIndicators.Add(timedEvent, new List<IRatedMoveIndicator>());

                moveIndicators[timedEvent].Add(haptic);
            }
            void CreateLaneIndicator(RaceLaneMoveIndicator indicatorPrefab, float lane)
            {
                RaceLaneMoveIndicator haptic = Instantiate(indicatorPrefab, transform);
                haptic.PlaceOnRoad(raceWorld, moveIndicatorSpawnDistance, lane);

                if (!moveIndicators.ContainsKey(timedEvent))
                    moveIndicators.Add(timedEvent, new List<IRatedMoveIndicator>());

                moveIndicators[timedEvent].Add(haptic);
            }

            // Each jump lane gets its own lane indicator.
            for (int i = 0; i < 3; i++)
            {
                if (row[i] == RaceRowLaneConfig.Jump)
                {
                    CreateLaneIndicator(jumpMoveIndicatorPrefab, i);
                }
            }

            // An enemy in lane 0 or 2 gets a shoot indicator for that side. A lane-move hint is
            // shown only when neither side has an enemy.
            if (row[0] == RaceRowLaneConfig.Enemy)
            {
                CreateIndicator(shootLeftMoveIndicatorPrefab);
            }
            if (row[2] == RaceRowLaneConfig.Enemy)
            {
                CreateIndicator(shootRightMoveIndicatorPrefab);
            }

            if (row[0] != RaceRowLaneConfig.Enemy && row[2] != RaceRowLaneConfig.Enemy)
                if (row[0] == RaceRowLaneConfig.Clear)
                {
                    // Only one move hint is made, for the first clear lane from the left. For
                    // example, with Obstacle, Clear, Clear the hint points to the middle.
                    CreateIndicator(leftMoveIndicatorPrefab);
                }
                else if (row[1] == RaceRowLaneConfig.Clear)
                {
                    CreateIndicator(middleMoveIndicatorPrefab);
                }
                else if (row[2] == RaceRowLaneConfig.Clear)
                {
                    CreateIndicator(rightMoveIndicatorPrefab);
                }
        }

        void SpawnLights(int eventIndex, TimedEvent timedEvent)
        {
            // Lights sit in the middle of the event's beat. For index 3 and 7.5 units per beat,
            // they land at 26.25.
            float distance = DistancePerBeat * (eventIndex + 0.5f);
            GameObject[] lights = raceWorld.SpawnLights(distance, () =>
            {
                timedEventsLights.RemoveAll(x => x.timedEvent == timedEvent);
            });

            timedEventsLights.Add((timedEvent, lights));
        }

        void SpawnSegmentDecal(int eventIndex, TimedEvent timedEvent)
        {
            // The decal starts at the segment's beginning and is one beat long. Its despawn
            // callback removes the entry again.
            float distance = DistancePerBeat * eventIndex;
            DecalProjector decalProjector = raceWorld.SpawnSegmentDecal(distance, DistancePerBeat, () =>
            {
                segmentDecals.RemoveAll(x => x.timedEvent == timedEvent);
            });

            segmentDecals.Add((timedEvent, decalProjector));
        }

        public void StartObstaclesSequence(
            RaceRowConfig[] introObstaclesSequence,
            RaceRowConfig[] obstaclesSequence,
            RaceSongConfig raceSongConfig,
            Action onLost, Action onWon)
        {
            // Handlers are added, not replaced, so calling this again would subscribe them a
            // second time.
            OnLost += onLost;
            OnWon += onWon;

            obstaclesSequenceStartEvent = crossedEvents;

            // Start sequence
            obstaclesSequenceStarted = true;

            TimedEvent nextEvent = rhythmContext.TimedEventsQueue.NextEvent;
            
            // The still-unpopped next event marks where obstacles begin, both in time and in world
            // distance.
            obstaclesStartTime = (float)nextEvent.TimeRange.TargetTime;
            obstaclesStartWorldDistance = (obstaclesStartTime - raceStartTime) * speed;

            // Moves the target from rhythm time to DSP time by adding their difference at frame
            // start, then subtracts the song's beat offset so its first beat lands on the event.
            double startTime = obstaclesStartTime + (SmoothDSP.ValueOnFrameStart - rhythmContext.TimeContext.TimeAtFrameStart) - raceSongConfig.Song.BeatOffset;

            // Start music
            FadeableSegmentedSongPlayer.SongStartConfig songStartConfig = new FadeableSegmentedSongPlayer.SongStartConfig()
            {
                FadeConfig = new FadeableSegmentedSongPlayer.FadeConfig()
                {
                    Enabled = true,
                    Duration = 0.5f
                },
                StartDspTime = startTime,
                PickNextSegmentOverride = PickNextSongSegment,
                StartWithIntro = true
            };

            // The intro config shares the start time and fade but has no segment override and no
            // intro flag.
            FadeableSegmentedSongPlayer.SongStartConfig songStartConfigIntro = new FadeableSegmentedSongPlayer.SongStartConfig()
            {
                FadeConfig = new FadeableSegmentedSongPlayer.FadeConfig()
                {
                    Enabled = true,
                    Duration = 0.5f
                },
                StartDspTime = startTime
            };

            RacePlaySongResult songInfo = raceSongConfig.PlaySong(songStartConfig, songStartConfigIntro);

            if (!songInfo.CustomSong)
            {
                // The intro length in beats: an 8 s intro at 120 BPM gives 16.
                int eventsToFitIncro = Mathf.RoundToInt(songInfo.Song.Intro.AudioClip.length / 60 * songInfo.Song.BPM);
                // Because rows spawn six events ahead, the intro keeps only its last 16 - 6 = 10
                // rows. Padding with empty rows first ensures there are enough to take from.
                int eventsSkip = Mathf.Max(0, eventsToFitIncro - MinimumEventsAhead); // So new events should not fit intro in, because they will spawn in advance. Thats why we need to avoid loose events from intro

                // Add slop
                introObstaclesSequence =
                    Enumerable.Range(0, Mathf.Max(0, eventsToFitIncro - introObstaclesSequence.Length)).Select(x =>
                    new RaceRowConfig()).ToArray()
                    .Concat(introObstaclesSequence).ToArray();

                // Align intro events with song intro
                this.obstaclesSequence =
                    introObstaclesSequence.TakeLast(eventsSkip).Concat(obstaclesSequence).ToArray();
            }
            else
            {
                // Custom songs get the full intro followed by the main rows, with no alignment.
                this.obstaclesSequence =
                    introObstaclesSequence.Concat(obstaclesSequence).ToArray();
            }

            // The next event is read again after PlaySong, and its beat becomes the origin for row
            // indices and obstacle distances.
            nextEvent = rhythmContext.TimedEventsQueue.NextEvent;
            obstalcesStartBeat = nextEvent.Beat;

            // Play rev sound to sync with events (start before, so it syncs with started events so not to confuse player)
            startRevSound.PlayScheduled(startTime + 0.05);

            // The rev sound is scheduled 0.05 s after the music start. Then every lifetime event
            // is told that obstacles have begun.
            foreach (IRaceLifetimeEvent raceEvent in raceEvents)
            {
                raceEvent.OnObstaclesBegin();
            }
        }

        public void StartRace(
            GameplayUI gameplayUI,
            RythmContext rhythmContext,
            SegmentedSong song,
            RaceRowConfig[] obstaclesSequence,
            MusicIntensity[] allowedMusicIntensities,
            IRaceLifetimeEvent[] raceEvents = null)
        {
            // The obstaclesSequence argument is only scanned below to set the input visualiser's
            // mode and is not stored. The real sequence arrives in StartObstaclesSequence.
            this.gameplayUI = gameplayUI;
            this.rhythmContext = rhythmContext;
            // A missing raceEvents array becomes empty, so later loops need no null check.
            this.raceEvents = raceEvents != null ? raceEvents : new IRaceLifetimeEvent[0];

            this.song = song;
            this.allowedMusicIntensities = allowedMusicIntensities;

            started = true;

            vCam.Priority = 100;
            vCam.enabled = true;

            // Set distances
            while (rhythmContext.TimedEventsQueue.NextEvent.TimeRange.TargetTime <= rhythmContext.TimeContext.TimeAtFrameStart)
            {
                // Events already due are discarded, so the race begins at the first future beat.
                // This expects the queue to hold a future event.
                rhythmContext.TimedEventsQueue.RemoveEvent(rhythmContext.TimedEventsQueue.NextEvent);
            }
            // fraction is how far the current beat has progressed. An event 0.25 beat away gives
            // 0.75, and the distance starts at -0.25 of a beat, reaching zero exactly at
            // raceStartTime.
            float fraction = 1f - (float)(rhythmContext.TimedEventsQueue.NextEvent.TimeRange.TargetTime - rhythmContext.TimeContext.TimeAtFrameStart) / rhythmContext.BeatSystem.SecondsPerBeat;
            raceWorld.SetCoveredDistance((fraction - 1) * DistancePerBeat);

            raceStartTime = (float)rhythmContext.TimedEventsQueue.NextEvent.TimeRange.TargetTime;

            paralaxBackground = raceWorld.BackgroundDefinition.Show(backgroundController, new BackgroundSwitchContext(Vector2.up));

            paralaxBackground.SetDistance(raceWorld.CoveredDistance, 0f);

            raceWorld.SpawnRoad();

            // Spawn initial obstacles
            for (int i = 0; i < MinimumEventsAhead; i++)
            {
                // Seeds six empty rows with lights at indices 0 to 5, so the queue must already
                // hold at least six events.
                TimedEvent timedEvent = rhythmContext.TimedEventsQueue.TimedEvents[i];
                timedEventsRows.Add((timedEvent, null));
                SpawnLights(i, timedEvent);
            }

            // Prepare player
            player.Prepare(rhythmContext, raceWorld);

            // The health UI reads the player through delegates. Max-health change listeners are
            // passed as null.
            gameplayUI.PlayerHealthUI.SetPlayerBehaviour(new PlayerHealthUI.PlayerBehaviour(
                        getMaxHealth: () => player.MaxHealth,
                        getCurrentHealth: () => player.CurrentHealth,
                        addOnHealthChangeListener: action => player.OnHealthChanged += action,
                        removeOnHealthChangeListener: action => player.OnHealthChanged -= action,
                        addOnMaxHealthChangeListener: null,
                        removeOnMaxHealthChangeListener: null));

            foreach (IRaceLifetimeEvent raceEvent in this.raceEvents)
            {
                raceEvent.OnRaceStart(this);
            }

            inputsVisualiser.Activate();

            // Scans the rows passed here for enemies or jumps, so the visualiser shows only the
            // controls that can be needed.
            bool enemiesPossible = obstaclesSequence.Any(x => x.GetAsArray().Any(laneConfig => laneConfig == RaceRowLaneConfig.Enemy));
            bool jumpsPossible = obstaclesSequence.Any(x => x.GetAsArray().Any(laneConfig => laneConfig == RaceRowLaneConfig.Jump));
            inputsVisualiser.SetMode(jumpsPossible, enemiesPossible);
        }

        public void InputsVisualiserSetActive(bool active)
        {
            inputsVisualiser.gameObject.SetActive(active);
        }

        public void ApplyPlayerCustomization()
        {
            player.ApplyCustomization();
        }

        SegmentedSong.Segment PickNextSongSegment(SegmentedSong.Segment previousSegment)
        {
            // An empty or null intensity list allows every segment. Otherwise only segments with
            // an allowed intensity are kept.
            var filteredSegments = allowedMusicIntensities != null && allowedMusicIntensities.Length > 0 ? song.Segments.Where(x => allowedMusicIntensities.Contains(x.Intensity)).ToArray() : song.Segments;

            if (filteredSegments.Length == 0)
            {
                // Returns null when no segment matches.
                return null;
            }

            // Otherwise the segment after the previous one in the filtered list is returned,
            // looping back to the start.
            return CollectionsUtility.GetNextItemLooped(filteredSegments, previousSegment);
        }

        void OnRaceFinished()
        {
            // The segment override is removed at the race end, and each lifetime event gets
            // OnRaceEnd.
            rhythmContext.MusicController.ClearPickNextSegmentOverride(PickNextSongSegment);

            foreach (IRaceLifetimeEvent raceEvent in raceEvents)
            {
                raceEvent.OnRaceEnd();
            }
        }

        public void DeprioritizeCamera()
        {
            // Priority 1 is far below the 100 set at start, so other virtual cameras can take over
            // the view.
            vCam.Priority = 1;
        }

        public void StopGeneration()
        {
            // Stops both road spawning and row generation in Update. Completion is only detected
            // inside generation, so from then on Update cannot declare a win.
            generationStopped = true;
        }

        public void SetInputMode(bool relative)
        {
            relativeInputMode = relative;
        }

        public void SetWorldConfig(RaceWorldConfig worldConfig)
        {
            raceWorld.SetConfig(worldConfig);
        }

        public void GenerateWorld()
        {
            raceWorld.SpawnRoad();
        }

        // ------- Obstacles' effects ---------

        void RemoveTimedEventRow((TimedEvent timedEvent, RaceRowConfig raceRow) timedEventsRow, bool byInput)
        {
            // Reference equality on the tuple removes this exact row.
            timedEventsRows.Remove(timedEventsRow);

            int lightsIndex = timedEventsLights.FindIndex(x => x.timedEvent == timedEventsRow.timedEvent);
            if (lightsIndex != -1)
            {
                var (timedEvent, lightsObjects) = timedEventsLights[lightsIndex];
            }

            var decalIndex = segmentDecals.FindIndex(x => x.timedEvent == timedEventsRow.timedEvent);
            if (decalIndex != -1)
            {
                var (timedEvent, decalProjector) = segmentDecals[decalIndex];
                // The material is copied first so only this decal changes color.
                Material material = Instantiate(decalProjector.material);
                decalProjector.material = material;
                Color originalColor = material.GetColor("_Color");
                Color.RGBToHSV(originalColor, out float decalHue, out float decalStain, out float decalValue);
                // The value is set to 0 while hue and saturation are kept, and the original alpha
                // is restored on the result.
                var desaturateDecal = Color.HSVToRGB(decalHue, decalStain, 0f);
                desaturateDecal.a = originalColor.a;

                if (byInput)
                {
                    // A row answered by input snaps 30% toward dark (20% when it expired), then
                    // tweens fully dark over 0.3 s with InCubic easing.
                    material.SetColor("_Color", Color.Lerp(originalColor, desaturateDecal, 0.3f));
                    material.DOColor(desaturateDecal, "_Color", 0.3f).SetEase(Ease.InCubic);
                }
                else
                {
                    material.SetColor("_Color", Color.Lerp(originalColor, desaturateDecal, 0.2f));
                    material.DOColor(desaturateDecal, "_Color", 0.3f).SetEase(Ease.InCubic);
                }
            }
        }

        void ProcessInputs()
        {
            // Do not take inputs if game is not started or ended
            if (((failedInput && !GlobalSettings.GodMode) || (!InputsEnabled || !inputsEnabledLastFrame)))
                return;

            (TimedEvent timedEvent, RaceRowConfig obstacleConfig) = timedEventsRows.FirstOrDefault();

            // Final test and cleaning
            bool timedEventReachable = false;
            // The front row is the one being rated. An empty list yields a null event and a null
            // row, and the row counts as reachable within half a beat either side of its target.
            // At 0.5 s per beat, that window is ±0.25 s.
            if (timedEvent != null)
            {
                timedEventReachable =
                    rhythmContext.TimeContext.TimeAtFrameStart <= timedEvent.TimeRange.TargetTime + rhythmContext.BeatSystem.SecondsPerBeat / 2f &&
                    rhythmContext.TimeContext.TimeAtFrameStart >= timedEvent.TimeRange.TargetTime - rhythmContext.BeatSystem.SecondsPerBeat / 2f;
            }

            // Only enemies of the front row's event are considered, so shootTimedEvent is that
            // event or null.
            int shootTimedEventIndex = timedEventsEnemyObstacles.FindIndex(x => x.timedEvent == timedEvent);
            TimedEvent shootTimedEvent = shootTimedEventIndex == -1 ? null : timedEventsEnemyObstacles[shootTimedEventIndex].timedEvent;
            bool shootTimedEventReachable = false;
            if (shootTimedEvent != null)
            {
                shootTimedEventReachable =
                    rhythmContext.TimeContext.TimeAtFrameStart <= shootTimedEvent.TimeRange.TargetTime + rhythmContext.BeatSystem.SecondsPerBeat / 2f &&
                    rhythmContext.TimeContext.TimeAtFrameStart >= shootTimedEvent.TimeRange.TargetTime - rhythmContext.BeatSystem.SecondsPerBeat / 2f;
            }

            PlayerActionType actionType = PlayerActionType.None;

            if (timedEventReachable)
            {
                if (relativeInputMode)
                {
                    if (Singleton<InputManager>.GetInstance().ActionsHandler.InGame_Motor_Left.WasPressedThisFrame)
                    {
                        // In relative mode Left moves from the middle lane to the left lane, and
                        // from any other lane back to the middle. Right mirrors this.
                        actionType = player.TargetLane == 1 ? PlayerActionType.LeftLane : PlayerActionType.MiddleLane;
                    }

                    if (Singleton<InputManager>.GetInstance().ActionsHandler.InGame_Motor_Right.WasPressedThisFrame)
                    {
                        actionType = player.TargetLane == 1 ? PlayerActionType.RightLane : PlayerActionType.MiddleLane;
                    }
                }
                else
                {
                    if (Singleton<InputManager>.GetInstance().ActionsHandler.InGame_Motor_Left.WasPressedThisFrame)
                        actionType = PlayerActionType.LeftLane;
                    if (Singleton<InputManager>.GetInstance().ActionsHandler.InGame_Motor_Middle.WasPressedThisFrame)
                        actionType = PlayerActionType.MiddleLane;
                    if (Singleton<InputManager>.GetInstance().ActionsHandler.InGame_Motor_Right.WasPressedThisFrame)
                        actionType = PlayerActionType.RightLane;
                }


                // Lane and jump actions need the front row to be in its window.
                if (Singleton<InputManager>.GetInstance().ActionsHandler.InGame_Motor_Jump.WasPressedThisFrame)
                    actionType = PlayerActionType.Jump;
            }

            if (timedEventReachable || shootTimedEventReachable)
            {
                // Pressing both shoot buttons in the same frame gives ShootBoth. Shooting also
                // works when only the enemy row is in its window.
                if (Singleton<InputManager>.GetInstance().ActionsHandler.InGame_Motor_ShootLeft.WasPressedThisFrame && Singleton<InputManager>.GetInstance().ActionsHandler.InGame_Motor_ShootRight.WasPressedThisFrame)
                    actionType = PlayerActionType.ShootBoth;
                else if (Singleton<InputManager>.GetInstance().ActionsHandler.InGame_Motor_ShootLeft.WasPressedThisFrame)
                    actionType = PlayerActionType.ShootLeft;
                else if (Singleton<InputManager>.GetInstance().ActionsHandler.InGame_Motor_ShootRight.WasPressedThisFrame)
                    actionType = PlayerActionType.ShootRight;
            }

            bool shotInputMistake = false;
            if (actionType != PlayerActionType.None)
            {
                bool correctInput = true;
                // Check correctness
                if (actionType == PlayerActionType.LeftLane)
                {
                    player.MoveToLane(0);
                    // A lane move is correct on an empty row. Otherwise the chosen lane must be
                    // clear, the row must have no enemy, and the TargetLane reported after
                    // MoveToLane must not hold an obstacle.
                    correctInput = obstacleConfig == null ? true : obstacleConfig[0] == RaceRowLaneConfig.Clear && !obstacleConfig.GetAsArray().Any(x => x == RaceRowLaneConfig.Enemy) && obstacleConfig[player.TargetLane] != RaceRowLaneConfig.Obstacle;
                }
                else if (actionType == PlayerActionType.MiddleLane)
                {
                    player.MoveToLane(1);
                    correctInput = obstacleConfig == null ? true : obstacleConfig[1] == RaceRowLaneConfig.Clear && !obstacleConfig.GetAsArray().Any(x => x == RaceRowLaneConfig.Enemy) && obstacleConfig[player.TargetLane] != RaceRowLaneConfig.Obstacle;
                }
                else if (actionType == PlayerActionType.RightLane)
                {
                    player.MoveToLane(2);
                    correctInput = obstacleConfig == null ? true : obstacleConfig[2] == RaceRowLaneConfig.Clear && !obstacleConfig.GetAsArray().Any(x => x == RaceRowLaneConfig.Enemy) && obstacleConfig[player.TargetLane] != RaceRowLaneConfig.Obstacle;
                }
                else if (actionType == PlayerActionType.Jump)
                {
                    player.Jump();
                    // A jump is correct when the target lane is clear or holds a jump obstacle and
                    // the row has no enemy.
                    correctInput = obstacleConfig == null ? true : (obstacleConfig[player.TargetLane] == RaceRowLaneConfig.Clear || obstacleConfig[player.TargetLane] == RaceRowLaneConfig.Jump) && !obstacleConfig.GetAsArray().Any(x => x == RaceRowLaneConfig.Enemy);
                }
                else
                {
                    // Shots are rated against the enemy row's config when one exists.
                    if (shootTimedEvent != null)
                        obstacleConfig = timedEventsRows.First(x => x.timedEvent == shootTimedEvent).raceRow;
                    
                    if (actionType == PlayerActionType.ShootLeft || actionType == PlayerActionType.ShootBoth)
                    {
                        EnemyObstacle enemyObstacle = timedEventsEnemyObstacles.Find(x => x.timedEvent == shootTimedEvent && x.lane == 0).enemyObstacle;

                        // A shot at a reachable enemy aims at its character 1.5 units up and hits
                        // it. Otherwise the shot goes 10 units ahead, turned 30 degrees to that
                        // side.
                        if (shootTimedEventReachable && enemyObstacle != null)
                        {
                            player.ShootLeft(enemyObstacle.CharacterPosition + Vector3.up * 1.5f);
                            enemyObstacle.GetShot();
                        }
                        else
                        {
                            player.ShootLeft(player.transform.position + Vector3.up * 1.5f + Quaternion.Euler(0, -30, 0) * player.transform.forward * 10f);
                        }

                        // A side shot is correct if that side has an enemy, or if the player's
                        // lane is clear and the other side has none.
                        shotInputMistake = correctInput = obstacleConfig == null ? true : obstacleConfig[0] == RaceRowLaneConfig.Enemy || obstacleConfig[player.TargetLane] == RaceRowLaneConfig.Clear && obstacleConfig[2] != RaceRowLaneConfig.Enemy ;
                    }

                    if (actionType == PlayerActionType.ShootRight || actionType == PlayerActionType.ShootBoth)
                    {
                        EnemyObstacle enemyObstacle = timedEventsEnemyObstacles.Find(x => x.timedEvent == shootTimedEvent && x.lane == 2).enemyObstacle;

                        if (shootTimedEventReachable && enemyObstacle != null)
                        {
                            player.ShootRight(enemyObstacle.CharacterPosition + Vector3.up * 1.5f);
                            enemyObstacle.GetShot();
                        }
                        else
                        {
                            player.ShootRight(player.transform.position + Vector3.up * 1.5f + Quaternion.Euler(0, 30, 0) * player.transform.forward * 10f);
                        }
                        
                        shotInputMistake = correctInput = obstacleConfig == null ? true : obstacleConfig[2] == RaceRowLaneConfig.Enemy || obstacleConfig[player.TargetLane] == RaceRowLaneConfig.Clear && obstacleConfig[0] != RaceRowLaneConfig.Enemy;
                    }

                    if (actionType == PlayerActionType.ShootBoth)
                    {
                        // For ShootBoth this final rating replaces both side ratings: an enemy on
                        // either side, or a clear player lane, is enough.
                        shotInputMistake = correctInput = obstacleConfig == null ? true : obstacleConfig[0] == RaceRowLaneConfig.Enemy || obstacleConfig[2] == RaceRowLaneConfig.Enemy || obstacleConfig[player.TargetLane] == RaceRowLaneConfig.Clear;
                    }
                }

                if (!correctInput)
                {
                    // The miss particles play 3 units above the player and destroy themselves once
                    // they stop.
                    ParticleSystem ui = Instantiate(missParticlesPrefab, player.transform);
                    ui.transform.localPosition = Vector3.up * 3;
                    ui.SetStopAction(ParticleSystemStopAction.Destroy);
                    ui.Play();

                    missedInputSound.Play();

                    failedInput = true;
                }

                // Mark by input result
                if (timedEvent != null && moveIndicators.ContainsKey(timedEvent))
                {
                    // Every indicator and the highlight of the rated event show the result, and
                    // the event is stored for highlight coloring.
                    foreach (IRatedMoveIndicator hapticButtonChecker in moveIndicators[timedEvent])
                    {
                        if (correctInput)
                        {
                            hapticButtonChecker.MarkCorrect();
                        }
                        else
                        {
                            hapticButtonChecker.MarkIncorrect();
                        }
                    }
                }

                if (timedEvent != null && segmentsHighlights.ContainsKey(timedEvent))
                {
                    if (correctInput)
                    {
                        segmentsHighlights[timedEvent].ShowCorrectInput();
                    }
                    else
                    {
                        segmentsHighlights[timedEvent].ShowIncorrectInput();
                    }
                }

                if (timedEvent != null)
                {
                    if (correctInput)
                    {
                        correctInputEvent = timedEvent;
                    }
                    else
                    {
                        incorrectInputEvent = timedEvent;
                    }
                }

                // Remove non-completed shoot obstacle row (as opposed to completed ones)
                bool intactShootRow = shootTimedEvent != null && shotInputMistake && timedEventsEnemyObstacles.Exists(x => x.timedEvent == shootTimedEvent && x.enemyObstacle.WasShot == false);

                // Remove processed event from UI and memory 
                if (timedEventReachable && !intactShootRow)
                {
                    // The row stays when a shot was rated correct but an enemy of that event is
                    // still unshot, leaving it for a second shot. Otherwise a row in its window is
                    // removed as answered.
                    RemoveTimedEventRow(timedEventsRows.First(), true);
                }
            }
        }

        // ---- Helpers ---
        int MinimumEventsAhead => 6;
         /// <summary>
         /// Rows are kept six events ahead. One beat of road is speed times seconds per beat, for
         /// example 15 × 0.5 = 7.5.
         /// </summary>
         float DistancePerBeat => speed * rhythmContext.BeatSystem.SecondsPerBeat;
        /// <summary>
        /// For a start distance of 100, 7.5 units per beat, beat 14 with start beat 10, and an
        /// offset of 0.6: 100 + 7.5 × 4.6 = 134.5.
        /// </summary>
        float CalculateDistanceFromTimedEvent(TimedEvent timedEvent, float offsetFixInBeats = 0) => obstaclesStartWorldDistance + DistancePerBeat * (timedEvent.Beat - obstalcesStartBeat + offsetFixInBeats);

        /// <summary>
        /// Wraps a correctness test and a color setter as delegates, so regular and enemy obstacles
        /// share one coloring loop.
        /// </summary>
        private class HighlightableObstacle
        {
            private readonly Func<TimedEvent, bool> isDoneCorrectly;
            private readonly Action<Color> setHighlightColor;

            public HighlightableObstacle(Func<TimedEvent, bool> isDoneCorrectly, Action<Color> setHighlightColor)
            {
                this.isDoneCorrectly = isDoneCorrectly;
                this.setHighlightColor = setHighlightColor;
            }

            public bool IsDoneCorrectly(TimedEvent timedEvent)
            {
                return isDoneCorrectly(timedEvent);
            }

            public void SetHighlightColor(Color color)
            {
                setHighlightColor(color);
            }
        }
    }
}
