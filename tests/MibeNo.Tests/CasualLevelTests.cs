using System.Linq;
using Cinemachine;
using LevelFlow;
using MibeNo.Dialogues;
using MibeNo.Host;
using MibeNo.MovementSystems;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using Xunit;

namespace MibeNo.Tests
{
    /// <summary>
    /// A casual (story) level as the game plays it: the host's main scene with a second chapter
    /// holding a casual level of two rooms, built as a casual level prefab holds them (the level's
    /// instance template and rooms controller, each room's camera and camera focus, the player's
    /// spawn point, exits between the rooms and the level exit), started as the level select
    /// starts a level. The player stands on the rooms' floors, walks into an exit's trigger area
    /// and presses interact.
    /// </summary>
    public class CasualLevelTests : FightTest
    {
        private CasualLevel casual;
        private RoomExit toHall;
        private CasualLevelRoom kitchen;
        private CasualLevelRoom hall;

        // ---- the level ----

        /// <summary>
        /// A kitchen (with the spawn point and a closed exit to the hall) and a hall (with the exit
        /// back and the level exit); the level opens the kitchen's exit when it starts, makes it
        /// the objective and greets the player in its flow; going through it makes the level exit
        /// the objective.
        /// </summary>
        private void BuildLevel()
        {
            var chapter = new GameObject("Chapter 2");
            chapter.SetActive(false);
            chapter.transform.SetParent(Get<Transform>(Game, "mainChaptersParent"), false);
            Set(chapter.AddComponent<Chapter>(), "song", Get<SegmentedSong>(Game, "casualLevelsSong"));
            GameObject go = Child(chapter.transform, "Flat");
            go.SetActive(false);
            casual = go.AddComponent<CasualLevel>();
            var template = go.AddComponent<CasualLevelInstance>();
            Set(template, "roomsController", Child(go.transform, "Rooms controller").AddComponent<RoomsController>());
            Set(casual, "levelTemplate", template);

            kitchen = Room(go.transform, "Kitchen", Vector3.zero);
            hall = Room(go.transform, "Hall", new Vector3(30, 0, 0));
            var spawn = Child(kitchen.transform, "Spawn point").AddComponent<PlayerSpawnPoint>();
            spawn.transform.localPosition = new Vector3(1, 0, 2);
            toHall = Exit(kitchen.transform, "To the hall", new Vector3(4, 0, 0));
            Set(toHall, "active", false);
            RoomExit toKitchen = Exit(hall.transform, "To the kitchen", new Vector3(-4, 0, 0));
            Set(toHall, "targetExit", toKitchen);
            Set(toKitchen, "targetExit", toHall);
            GameObject levelExit = TriggerArea(hall.transform, "Level exit", Vector3.zero);
            var exit = levelExit.AddComponent<LevelExit>();
            Set(exit, "triggerArea", levelExit.GetComponent<BoxCollider>());
            Set(exit, "exitFloorMark", FloorMark(levelExit.transform));
            Set(exit, "onDialogueFinished", new LevelCustomEvent());
            Set(exit, "customProfiles", new LevelExit.Profile[0]);

            var open = new CustomEventAction();
            Set(open, "objectType", CustomEventAction.ObjectType.RoomExit);
            Set(open, "targetObject", toHall);
            Set(open, "method", nameof(RoomExit.Activate));
            var objective = new CustomEventAction();
            Set(objective, "objectType", CustomEventAction.ObjectType.RoomExit);
            Set(objective, "targetObject", toHall);
            Set(objective, "method", nameof(RoomExit.SetAsObjective));
            Set(objective, "localizedStringParameter", new LocalizedString("Objectives", "go_to_the_hall"));
            var leave = new CustomEventAction();
            Set(leave, "objectType", CustomEventAction.ObjectType.LevelExit);
            Set(leave, "targetObject", exit);
            Set(leave, "method", nameof(LevelExit.SetAsObjective));
            Set(leave, "localizedStringParameter", new LocalizedString("Objectives", "leave"));
            Set(Get<LevelCustomEvent>(toHall, "onExitPerformed"), "actions", new System.Collections.Generic.List<CustomEventAction> { leave });
            var onStart = new LevelCustomEvent();
            Set(onStart, "actions", new System.Collections.Generic.List<CustomEventAction> { open, objective });
            Set(casual, "onLevelStart", onStart);
            var timeline = new LevelFlowTimeline();
            Set(timeline, "segments", new System.Collections.Generic.List<LevelFlowSegmentContainer>());
            var greeting = new LevelFlowSegmentContainer();
            greeting.SetAsDialogueSegment(DialogueDefinition.CreateInstance(new System.Collections.Generic.List<DialogueDefinition.DialogueLine>
            {
                new DialogueDefinition.DialogueLine(ScriptableObject.CreateInstance<CharacterDefinition>(), new LocalizedString("Dialogues", "welcome"))
            }));
            timeline.AddSegment(greeting);
            Set(casual, "timeline", timeline);
            chapter.SetActive(true);
        }

        private static CasualLevelRoom Room(Transform level, string name, Vector3 position)
        {
            GameObject go = Child(level, name);
            go.transform.localPosition = position;
            var room = go.AddComponent<CasualLevelRoom>();
            GameObject floor = Child(go.transform, "Floor", typeof(BoxCollider));
            floor.layer = SceneBuilder.GroundLayer;
            floor.GetComponent<BoxCollider>().center = Vector3.down * 0.5f;
            floor.GetComponent<BoxCollider>().size = new Vector3(12, 1, 8);
            Set(room, "vCam", Child(go.transform, "Camera").AddComponent<CinemachineVirtualCamera>());
            Set(room, "cameraFollow", Set(Child(go.transform, "Camera focus").AddComponent<ArenaCameraFocusPoint>(), "arenaCenter", go.transform));
            foreach (string unityEvent in new[] { "configureDefaults", "configureWhenDay", "configureWhenDawnDusk", "configureWhenNight" })
            {
                Set(room, unityEvent, new UnityEvent());
            }
            return room;
        }

        private static RoomExit Exit(Transform room, string name, Vector3 position)
        {
            GameObject go = TriggerArea(room, name, position);
            var exit = go.AddComponent<RoomExit>();
            Set(exit, "triggerArea", go.GetComponent<BoxCollider>());
            Set(exit, "floorMark", FloorMark(go.transform));
            foreach (string levelEvent in new[] { "onBeforeExitDialoguePerformed", "onExitPerformed", "onAfterExitDialoguePerformed" })
            {
                Set(exit, levelEvent, new LevelCustomEvent());
            }
            return exit;
        }

        /// <summary>
        /// An exit's trigger area across the room.
        /// </summary>
        private static GameObject TriggerArea(Transform room, string name, Vector3 position)
        {
            GameObject go = Child(room, name, typeof(BoxCollider));
            go.transform.localPosition = position;
            var area = go.GetComponent<BoxCollider>();
            area.isTrigger = true;
            area.center = Vector3.up;
            area.size = new Vector3(1, 2, 8);
            return go;
        }

        private static ExitFloorMark FloorMark(Transform exit)
        {
            GameObject go = Child(exit, "Floor mark", typeof(UnityEngine.Rendering.Universal.DecalProjector), typeof(SpriteRenderer));
            go.GetComponent<UnityEngine.Rendering.Universal.DecalProjector>().material = new Material((Shader)null);
            var mark = go.AddComponent<ExitFloorMark>();
            Set(mark, "floorDecal", go.GetComponent<UnityEngine.Rendering.Universal.DecalProjector>());
            Set(mark, "floorSprite", go.GetComponent<SpriteRenderer>());
            return mark;
        }

        // ---- playing ----

        private static Player LivePlayer => GameplayManager.GetInstance().Player;

        /// <summary>
        /// The copy of a part of the level template in the level instance being played.
        /// </summary>
        private static T Live<T>(T part) where T : Component =>
            GameplayManager.GetInstance().LevelInstance.GetComponentsInChildren<T>(true)
                .Single(x => x.name == part.name);

        /// <summary>
        /// The player walks east (W and D held: up and right on the screen) until the area it
        /// walked into is the one it can use, and presses interact.
        /// </summary>
        private static void Interact(Component area)
        {
            InputSystem.FeedInput("<Keyboard>/w", 1f);
            InputSystem.FeedInput("<Keyboard>/d", 1f);
            RunUntil(() => LivePlayer.GetComponent<PlayerEnvironmentInteractions>().CurrentInteractable == area.GetComponent<IInteractable>(), 5f);
            InputSystem.FeedInput("<Keyboard>/w", 0f);
            InputSystem.FeedInput("<Keyboard>/d", 0f);
            Press("<Keyboard>/f", 1f / 60f);
        }

        private LevelFlowTimelinePlayer StartLevel()
        {
            BuildLevel();
            RunFor(6f);
            Game.StartMainScenario(casual);
            LevelFlowTimelinePlayer flow = null;
            RunUntil(() => (flow = Object.FindObjectOfType<LevelFlowTimelinePlayer>()) != null);
            return flow;
        }

        [Fact]
        public void TheLevelStartsInItsMainRoomThePlayerMovesThroughItsExitsAndLeavesThroughTheLevelExit()
        {
            LevelFlowTimelinePlayer flow = StartLevel();
            var levelsPlayer = Get<LevelsPlayer>(Game, "levelsPlayer");
            CasualLevelRoom liveKitchen = Live(kitchen), liveHall = Live(hall);
            RoomExit liveToHall = Live(toHall);

            // The player stands at the spawn point of the kitchen, the room shown with its camera
            // live; the level's start event has opened the exit to the hall.
            Assert.Equal(liveKitchen.transform.position + new Vector3(1, 0, 2), LivePlayer.transform.position);
            Assert.True(liveKitchen.gameObject.activeSelf);
            Assert.False(liveHall.gameObject.activeSelf);
            Assert.Equal(100, liveKitchen.VCam.Priority);
            Assert.True(Get<bool>(liveToHall, "active"));
            Assert.False(Get<bool>(toHall, "active"));

            // The flow greets the player; the level can be restarted only while it runs.
            RunFor(2f);
            Assert.Equal("welcome", Get<TMPro.TextMeshProUGUI>(Get<SpeechBubbleUI>(GameplayManager.GetInstance().GameplayUI.DialogueUI, "speechBubble"), "text").text);
            Assert.True(levelsPlayer.CanRestartCurrentLevel());
            Press("<Keyboard>/space", 1f / 60f);
            RunFor(0.5f);
            Assert.True(flow.Completed);
            Assert.False(levelsPlayer.CanRestartCurrentLevel());

            // Through the exit the player comes out at the hall's exit back (still slowing from
            // the walk), standing on the hall's floor; the camera and the shown room follow.
            Interact(liveToHall);
            RunFor(0.5f);
            Assert.InRange(Vector3.Distance(Live(Get<RoomExit>(toHall, "targetExit")).transform.position, LivePlayer.transform.position), 0f, 0.2f);
            Assert.Equal(0f, LivePlayer.transform.position.y, 2);
            Assert.True(liveHall.VCam.isActiveAndEnabled);
            Assert.Equal(100, liveHall.VCam.Priority);
            Assert.False(liveKitchen.gameObject.activeSelf);

            // The level exit, the objective set on the way into the hall, ends the level on the
            // beat after it is used.
            Objective leave = Get<Objective>(GameplayManager.GetInstance().ObjectiveManager, "currentObjective");
            Interact(liveHall.GetComponentInChildren<LevelExit>());
            Assert.True(leave.Completed);
            RunUntil(() => casual.Completed, 3f);
            Assert.Empty(Errors);
        }

        [Fact]
        public void AnObjectiveShowsItsToastUntilThePlayerGoesThroughItsExit()
        {
            StartLevel();
            RunFor(2f);
            Press("<Keyboard>/space", 1f / 60f);
            var toasts = Get<System.Collections.Generic.List<Toast>>(GameplayManager.GetInstance().GameplayUI.ToastController, "toasts");

            Assert.Equal("go_to_the_hall", Get<TMPro.TextMeshProUGUI>(Assert.Single(toasts), "text").text);
            // Going through the exit completes the objective; the next one, the level exit, takes
            // its place.
            Interact(Live(toHall).GetComponent<Collider>());
            Assert.Equal("leave", Get<TMPro.TextMeshProUGUI>(Assert.Single(toasts), "text").text);
            Assert.Empty(Errors);
        }

        /// <summary>
        /// The pause menu's restart, while the level's flow runs.
        /// </summary>
        [Fact]
        public void ARestartRespawnsTheLevelInPlaceAndPlaysItFromItsStartAgain()
        {
            StartLevel();
            var levelsPlayer = Get<LevelsPlayer>(Game, "levelsPlayer");
            GameObject first = GameplayManager.GetInstance().LevelInstance;
            Vector3 place = first.transform.position;
            RunFor(2f);

            levelsPlayer.RestartCurrentLevel();
            RunFor(0.1f);
            GameObject second = GameplayManager.GetInstance().LevelInstance;
            DialogueUI dialogue = GameplayManager.GetInstance().GameplayUI.DialogueUI;
            Assert.False(Get<bool>(dialogue, "shown"));
            Assert.True(first == null);
            Assert.Equal(place, second.transform.position);
            Assert.Equal(Live(kitchen).transform.position + new Vector3(1, 0, 2), LivePlayer.transform.position);

            // The start event and the flow run again on the new copy of the level.
            LevelFlowTimelinePlayer flow = null;
            RunUntil(() => (flow = second.GetComponent<LevelFlowTimelinePlayer>()) != null);
            RunFor(2f);
            Assert.Equal(0, flow.CurrentSegmentIndex);
            Assert.True(Get<bool>(dialogue, "shown"));
            Assert.True(Get<bool>(Live(toHall), "active"));
            Assert.Empty(Errors);
        }
    }
}
