using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using GameplayBackgrounds;
using MibeNo.Host;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using ValvaZa.DiscoSamurai.Racing;
using Xunit;

namespace MibeNo.Tests
{
    /// <summary>
    /// The racing mode as the game plays it: the host's main scene with a second chapter holding a
    /// racing level (its race manager, race template and world config built as the level's prefab
    /// holds them), started as the level select starts a level. The chapter's song is 120 BPM with
    /// a six-beat intro, so the level's rows follow the obstacles' start with no intro padding, and
    /// row j is met six beats (the race's spawn lead) plus j beats after the obstacles start.
    /// The rider is hit where the moving world's sweeps and overlaps meet its road collider.
    /// </summary>
    public class RaceTests : EngineTest
    {
        private const float Frame = 1f / 60f;
        private const float SecondsPerBeat = 0.5f;
        private const RaceRowLaneConfig C = RaceRowLaneConfig.Clear;
        private const RaceRowLaneConfig O = RaceRowLaneConfig.Obstacle;
        private const RaceRowLaneConfig J = RaceRowLaneConfig.Jump;
        private const RaceRowLaneConfig E = RaceRowLaneConfig.Enemy;

        private readonly RaceWatcher watcher;
        private SceneBuilder scene;

        public RaceTests()
        {
            watcher = ScriptableObject.CreateInstance<RaceWatcher>();
        }

        public override void Dispose()
        {
            GlobalSettings.GodMode = false;
            base.Dispose();
        }

        /// <summary>
        /// The level's race tutorial slot: the race hands it the race and reports the obstacles'
        /// start (the beat the first row counts from) and the race's end.
        /// </summary>
        public class RaceWatcher : RaceTutorial
        {
            public Race Race;
            public double ObstaclesStart;
            public double? End;

            public override void OnRaceStart(Race race) => Race = race;
            public override void OnObstaclesBegin() => ObstaclesStart = Rhythm.TimedEventsQueue.NextEvent.TimeRange.TargetTime;
            public override void OnRaceEnd() => End = Now;
        }

        private static RythmContext Rhythm => GameManager.Instance.RhythmContext;
        private static double Now => Rhythm.TimeContext.TimeAtFrameStart;
        private double RowTime(int row) => watcher.ObstaclesStart + (6 + row) * SecondsPerBeat;
        private RacePlayer Rider => watcher.Race.Player;

        // ---- the scene ----

        /// <summary>
        /// Boots the host's main scene with the racing level in a chapter of its own, runs the start
        /// to the main menu, starts the level as picking it in the level select does and runs until
        /// the race's obstacles have begun.
        /// </summary>
        private RacingLevel StartRace(RaceRowConfig[] rows, params (float length, float priority)[] roadPieces)
        {
            EngineLoop.Boot(typeof(GameManager).Assembly);
            scene = new SceneBuilder();
            GameManager game = scene.Build();
            // The race's world is drawn over the scene's skyline background.
            ParalaxBackgroundDefinition background = Get<SerializableDictionaryLib.SerializableDictionary<ParalaxBackgroundDefinition, ParalaxBackground>>(
                Object.FindObjectOfType<BackgroundController>(), "paralaxBackgrounds").Keys.Single();

            var chapter = new GameObject("Chapter 2");
            chapter.SetActive(false);
            chapter.transform.SetParent(Get<Transform>(game, "mainChaptersParent"), false);
            Set(chapter.AddComponent<Chapter>(), "song", RaceSong());
            RacingLevel level = BuildRacingLevel(chapter.transform, background, rows, roadPieces.Length > 0 ? roadPieces : new[] { (20f, 1f) });
            chapter.SetActive(true);

            RunFor(6f);
            // While the main menu fades out, its audio visualiser reads the song the racing level
            // scheduled ahead (NotifyChapterStartSoon) before its first bar, where the game's
            // SegmentsPlayer throws; that is the menu's, so errors count from the level's start.
            game.OnGameplayStarted += Errors.Clear;
            game.StartMainScenario(level);
            while (watcher.ObstaclesStart == 0)
            {
                EngineLoop.RunFrame(Frame);
            }
            return level;
        }

        private static SegmentedSong RaceSong()
        {
            var song = ScriptableObject.CreateInstance<SegmentedSong>();
            song.name = "Race song";
            AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * Frequency), 2, Frequency, false);
            song.Init(120f, 0f, Clip("Intro", 3f), new[] { new SegmentedSong.Segment(Clip("Loop", 4f), MusicIntensity.Medium) });
            return song;
        }

        /// <summary>
        /// The racing level's prefab: its camera, the race manager with the race template (camera,
        /// rider, world, input hints), the world config with its road pieces and obstacle templates,
        /// and the prefabs the race copies (miss particles, segment highlight, road light, enemy).
        /// The rest of the parts are found as the host's scene finds them.
        /// </summary>
        private RacingLevel BuildRacingLevel(Transform chapter, ParalaxBackgroundDefinition background, RaceRowConfig[] rows, (float length, float priority)[] roadPieces)
        {
            GameObject go = Child(chapter, "Racing level");
            go.SetActive(false);
            Child(go.transform, "Camera").AddComponent<CinemachineVirtualCamera>();
            var level = go.AddComponent<RacingLevel>();
            var config = ScriptableObject.CreateInstance<RaceLevelConfig>();
            Set(config, "Rows", rows);
            Set(config, "RowsPrependInIntro", new RaceRowConfig[0]);
            Set(config, "RaceTutorial", watcher);
            Set(level, "raceConfig", config);

            Transform prefabs = Child(go.transform, "Prefabs").transform;
            prefabs.gameObject.SetActive(false);
            var highlight = Child(prefabs, "Segment highlight").AddComponent<RaceSegmentHighlight>();
            highlight.gameObject.AddComponent<DecalProjector>().material = new Material((Shader)null);

            var manager = Child(go.transform, "Race manager").AddComponent<RaceManager>();
            var race = Child(manager.transform, "Race").AddComponent<Race>();
            Child(race.transform, "Race camera").AddComponent<CinemachineVirtualCamera>();
            Set(race, "player", BuildRider(race.transform, prefabs));
            var world = Child(race.transform, "World").AddComponent<RaceWorld>();
            world.gameObject.AddComponent<AutoDespawner>();
            Set(world, "movingWorldObjectsParent", Child(world.transform, "Moving objects").transform);
            Set(world, "roadLightPrefab", Child(prefabs, "Road light"));
            Set(world, "enemyObstaclePrefab", BuildEnemy(prefabs));
            var inputs = Child(race.transform, "Input hints").AddComponent<InputsVisualiser>();
            foreach (string hint in new[] { "leftLaneInput", "middleLaneInput", "rightLaneInput", "shootLeftInput", "jumpInput", "shootRightInput" })
            {
                var indicator = Child(inputs.transform, hint).AddComponent<RoadInputIndicator>();
                indicator.gameObject.AddComponent<DecalProjector>().material = new Material((Shader)null);
                Set(inputs, hint, indicator);
            }
            Set(race, "missParticlesPrefab", Child(prefabs, "Miss particles").AddComponent<ParticleSystem>());
            Set(race, "raceSegmentHighlightPrefab", highlight);
            Set(manager, "raceTemplate", race);

            var worldConfig = Child(go.transform, "World config").AddComponent<RaceWorldConfig>();
            Set(worldConfig, "backgroundDefinition", background);
            Transform road = Child(worldConfig.transform, "Road").transform;
            foreach (var (length, priority) in roadPieces)
            {
                var piece = Child(road, $"Road (priority {priority})").AddComponent<RoadSegmentTemplate>();
                Set(piece, "length", length);
                Set(piece, "priority", priority);
            }
            Set(worldConfig, "regularObstacleTemplatesParent", ObstacleTemplates(worldConfig.transform, "Obstacle"));
            Set(worldConfig, "jumpObstacleTemplatesParent", ObstacleTemplates(worldConfig.transform, "Jump obstacle"));
            Set(level, "raceWorldConfig", worldConfig);

            scene.Parts(go);
            return level;
        }

        /// <summary>
        /// The rider: the bike model and its wreck, the collider the road's obstacles hit, the
        /// animated character, the particles, the bullet trail and the camera shake events.
        /// </summary>
        private static RacePlayer BuildRider(Transform race, Transform prefabs)
        {
            GameObject go = Child(race, "Rider");
            var rider = go.AddComponent<RacePlayer>();
            Set(rider, "model", Child(go.transform, "Model"));
            Set(rider, "wreckModel", Child(go.transform, "Wreck"));
            Set(rider, "laneChangeCurve", AnimationCurve.Linear(0, 0, 1, 1));
            rider.laneChangeSpeed = 5f;
            foreach (string shake in new[] { "shootShakeEvent", "movementShakeEvent", "explosionShakeEvent" })
            {
                Set(rider, shake, ScriptableObject.CreateInstance<global::Utility.Events.Vector2Event>());
            }
            Child(go.transform, "Road collider").AddComponent<BoxCollider>();
            Character(go.transform);
            GameObject trail = Child(prefabs, "Bullet trail");
            trail.AddComponent<ParticleSystem>();
            trail.AddComponent<CustomUpdateParticles>();
            Set(rider, "bulletTrailPrefab", trail.AddComponent<BulletTrailFX>());
            Child(go.transform, "Motor").AddComponent<CustomizedMotorModel>();
            return rider;
        }

        /// <summary>
        /// An enemy in a car beside the road: its body, its gun sight, its character and car models.
        /// </summary>
        private static EnemyObstacle BuildEnemy(Transform prefabs)
        {
            GameObject go = Child(prefabs, "Enemy");
            go.AddComponent<Rigidbody>();
            var enemy = go.AddComponent<EnemyObstacle>();
            Set(enemy, "mainCollider", go.AddComponent<BoxCollider>());
            Set(enemy, "gunSightCollider", Child(go.transform, "Gun sight").AddComponent<BoxCollider>());
            Set(enemy, "gunSightLaser", Child(go.transform, "Laser"));
            Set(enemy, "model", Child(go.transform, "Model").transform);
            Set(enemy, "carModel", Child(go.transform, "Car").transform);
            var animations = Character(go.transform);
            Get<ValueProvider<RythmContext>>(animations, "rythmContextProvider").Result = GameManager.Instance.RhythmContext;
            return enemy;
        }

        /// <summary>
        /// An animated character with particles beside it, as the rider and the enemies have.
        /// </summary>
        private static CharacterAnimations Character(Transform parent)
        {
            GameObject go = Child(parent, "Character");
            go.AddComponent<Animator>();
            Set(go.AddComponent<AnimatorStatesConfiguration>(), "animatorControllerData", ScriptableObject.CreateInstance<AnimatorControllerData>());
            go.AddComponent<CustomAnimator>();
            GameObject particles = Child(parent, "Particles");
            particles.AddComponent<ParticleSystem>();
            particles.AddComponent<CustomUpdateParticles>();
            return go.AddComponent<CharacterAnimations>();
        }

        /// <summary>
        /// Two obstacle templates, the one of priority 0 never to be picked; an obstacle's body is
        /// its template.
        /// </summary>
        private static Transform ObstacleTemplates(Transform config, string name)
        {
            Transform parent = Child(config, name + "s").transform;
            foreach (float priority in new[] { 0f, 1f })
            {
                GameObject obstacle = Child(parent, $"{name} {priority}");
                obstacle.AddComponent<Rigidbody>();
                obstacle.AddComponent<BoxCollider>();
                Set(obstacle.AddComponent<RegularObstacleTemplate>(), "priority", priority);
            }
            return parent;
        }

        private static GameObject Child(Transform parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go;
        }

        private static RaceRowConfig Row(RaceRowLaneConfig left, RaceRowLaneConfig middle, RaceRowLaneConfig right)
        {
            var row = new RaceRowConfig();
            Set(row, "LeftLaneConfig", left);
            Set(row, "MiddleLaneConfig", middle);
            Set(row, "RightLaneConfig", right);
            return row;
        }

        private static void RunUntil(double time)
        {
            while (Now + Frame < time)
            {
                EngineLoop.RunFrame(Frame);
            }
            EngineLoop.RunFrame((float)(time - Now));
        }

        /// <summary>
        /// Presses a control at the given time and releases it the frame after.
        /// </summary>
        private static void PressAt(double time, string control)
        {
            RunUntil(time);
            InputSystem.FeedInput(control, 1f);
            EngineLoop.RunFrame(Frame);
            InputSystem.FeedInput(control, 0f);
            EngineLoop.RunFrame(Frame);
        }

        /// <summary>
        /// The verdict the race showed on a row's segment: green for a right input, red for a wrong
        /// one, clear for none.
        /// </summary>
        private static Color Verdict(RaceSegmentHighlight highlight)
        {
            return highlight.GetComponent<DecalProjector>().material.GetColor("_Color");
        }

        // ---- tests ----

        [Fact]
        public void ARaceRunsOnTheSongMovesTheRiderOnTheBeatAndIsWonAfterItsLastRow()
        {
            var rows = new[] { Row(C, O, O), Row(O, C, C), Row(O, C, O) };
            RacingLevel level = StartRace(rows);
            var completed = new List<Level>();
            GameManager.Instance.OnLevelCompleted += result => completed.Add(result.Level);
            RaceWorld world = watcher.Race.GetComponentInChildren<RaceWorld>();

            // The world is moved with the song's time, 15 units a second.
            double before = Now;
            float distance = world.CoveredDistance;
            RunFor(1f);
            Assert.Equal(15f * (float)(Now - before), world.CoveredDistance - distance, 2);

            // Each row spawns six beats ahead, its obstacles in the lanes it names.
            RunUntil(RowTime(0) - 1.5);
            var obstacles = Object.FindObjectsOfType<RegularObstacle>()
                .GroupBy(x => Mathf.RoundToInt(x.transform.localPosition.z))
                .OrderBy(x => x.Key)
                .Select(x => x.Select(o => Mathf.RoundToInt(o.transform.localPosition.x / 2f) + 1).OrderBy(lane => lane))
                .ToList();
            Assert.Equal(new[] { new[] { 1, 2 }, new[] { 0 }, new[] { 0, 2 } }, obstacles.Select(x => x.ToArray()));

            // Left, right and middle on the rows' beats take the rider to the clear lanes.
            var lanes = new List<(int lane, float x)>();
            string[] keys = { "<Keyboard>/a", "<Keyboard>/d", "<Keyboard>/w" };
            for (int i = 0; i < rows.Length; i++)
            {
                PressAt(RowTime(i) - 0.05, keys[i]);
                RunFor(0.42f);
                lanes.Add((Rider.TargetLane, Rider.transform.localPosition.x));
            }
            Assert.Equal(new[] { (0, -2f), (2, 2f), (1, 0f) }, lanes);
            Assert.Equal(new[] { Color.green, Color.green, Color.green }, Object.FindObjectsOfType<RaceSegmentHighlight>().Select(Verdict));

            // The race is won on the beat after the last row; the level then finishes, the last
            // of the game, which goes back to the main menu.
            RunFor(1f);
            Assert.InRange(watcher.End.Value, RowTime(rows.Length), RowTime(rows.Length) + 0.02);
            Assert.Equal(new Level[] { level }, completed);
            Assert.Equal(Rider.MaxHealth, Rider.CurrentHealth);
            RunFor(2f);
            Assert.True(scene.MainMenuShown);
            Assert.Empty(Errors);
        }

        /// <summary>
        /// A lane key is right when its lane is clear, the row has no enemy and the rider ends in a
        /// lane without an obstacle; a jump when the rider's lane is clear or a jump and the row has
        /// no enemy; a shot when there is an enemy on that side, or the rider's lane is clear and no
        /// enemy waits on the other side. The rider moves, jumps or shoots either way.
        /// </summary>
        [Theory]
        [InlineData(C, O, O, "<Keyboard>/a", true, 0)]
        [InlineData(O, O, C, "<Keyboard>/a", false, 0)]
        [InlineData(O, C, O, "<Keyboard>/w", true, 1)]
        [InlineData(C, C, E, "<Keyboard>/a", false, 0)]
        [InlineData(J, J, J, "<Keyboard>/space", true, 1)]
        [InlineData(O, O, O, "<Keyboard>/space", false, 1)]
        [InlineData(E, C, C, "<Mouse>/leftButton", true, 1)]
        [InlineData(C, C, E, "<Mouse>/leftButton", false, 1)]
        [InlineData(C, C, E, "<Mouse>/rightButton", true, 1)]
        public void AnInputOnARowsBeatIsJudgedByTheRowsLanes(RaceRowLaneConfig left, RaceRowLaneConfig middle, RaceRowLaneConfig right, string key, bool correct, int lane)
        {
            StartRace(new[] { Row(left, middle, right) });
            int jumps = 0, shots = 0;
            Rider.OnJumped += () => jumps++;
            Rider.OnShotLeft += () => shots++;
            Rider.OnShotRight += () => shots++;

            PressAt(RowTime(0) - 0.05, key);
            RunFor(0.3f);

            Assert.Equal(correct ? Color.green : Color.red, Verdict(Object.FindObjectOfType<RaceSegmentHighlight>()));
            Assert.Equal(lane, Rider.TargetLane);
            Assert.Equal(key.EndsWith("space") ? 1 : 0, jumps);
            Assert.Equal(key.StartsWith("<Mouse>") ? 1 : 0, shots);
            // A shot at an enemy on its side takes it down.
            bool shotEnemy = key.StartsWith("<Mouse>") && correct && (left == E || right == E);
            Assert.Equal(shotEnemy, Object.FindObjectOfType<EnemyObstacle>()?.WasShot == true);
            Assert.Empty(Errors);
        }

        [Fact]
        public void ARiderLeftInAnObstaclesLaneIsHitUntilTheRaceIsLost()
        {
            StartRace(new[] { Row(C, O, C), Row(C, C, C) });

            RunUntil(RowTime(1));

            Assert.Equal(0, Rider.CurrentHealth);
            // Lost on the obstacle, long before the race would be won after its last row.
            Assert.InRange(watcher.End.Value, RowTime(0) - 0.1, RowTime(0) + 0.5);
            Assert.Empty(Errors);
        }

        /// <summary>
        /// After a wrong input the race takes no more inputs, unless god mode is on.
        /// </summary>
        [Theory]
        [InlineData(false, 0)]
        [InlineData(true, 2)]
        public void AWrongInputEndsTheInputsUnlessInGodMode(bool godMode, int laneAfter)
        {
            GlobalSettings.GodMode = godMode;
            StartRace(new[] { Row(O, O, C), Row(C, C, C) });

            PressAt(RowTime(0) - 0.05, "<Keyboard>/a");
            PressAt(RowTime(1) - 0.05, "<Keyboard>/d");

            Assert.Equal(laneAfter, Rider.TargetLane);
            Assert.Empty(Errors);
        }

        /// <summary>
        /// A row takes one input, within half a beat of its beat; a second press before the next
        /// row's window opens is ignored.
        /// </summary>
        [Fact]
        public void EachRowTakesOneInputWithinHalfABeatOfItsBeat()
        {
            StartRace(new[] { Row(C, C, C), Row(C, C, C) });

            PressAt(RowTime(0) - 0.2, "<Keyboard>/a");
            Assert.Equal(0, Rider.TargetLane);
            PressAt(RowTime(0) + 0.1, "<Keyboard>/d");
            Assert.Equal(0, Rider.TargetLane);
            PressAt(RowTime(1) - 0.2, "<Keyboard>/d");
            Assert.Equal(2, Rider.TargetLane);
            Assert.Empty(Errors);
        }

        /// <summary>
        /// The road is pieces picked by their priority weights (a piece of priority 0 never), laid
        /// end to end up to the spawn distance ahead; obstacles are picked the same way.
        /// </summary>
        [Fact]
        public void TheRoadIsLaidEndToEndFromPiecesPickedByPriority()
        {
            Random.InitState(7);
            StartRace(new[] { Row(O, C, O), Row(O, C, O) }, (1f, 0f), (0.5f, 1f), (1f, 19f));
            RunUntil(RowTime(0));

            RoadSegment[] road = Object.FindObjectsOfType<RoadSegment>().OrderBy(x => x.transform.localPosition.z).ToArray();
            int ones = road.Count(x => x.name.StartsWith("Road (priority 1)"));
            int nineteens = road.Count(x => x.name.StartsWith("Road (priority 19)"));
            Assert.Equal(road.Length, ones + nineteens);
            // One in twenty picks, against one in two if the weights were ignored.
            Assert.InRange(ones, 1, road.Length / 6);
            for (int i = 1; i < road.Length; i++)
            {
                float gap = road[i].transform.localPosition.z - road[i - 1].transform.localPosition.z;
                Assert.Equal((road[i].Length + road[i - 1].Length) / 2, gap, 3);
            }
            Assert.True(road.Last().transform.localPosition.z >= watcher.Race.GetComponentInChildren<RaceWorld>().SpawnDistance);
            Assert.Equal(new[] { true, true, true, true }, Object.FindObjectsOfType<RegularObstacle>().Select(x => x.name.StartsWith("Obstacle 1")));
            Assert.Empty(Errors);
        }
    }
}
