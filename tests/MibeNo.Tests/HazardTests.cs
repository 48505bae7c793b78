using System.Linq;
using EnemySequencesSystem;
using MibeNo.Host;
using MibeNo.MovementSystems;
using MibeNo.Utility;
using Unity.AI.Navigation;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using Xunit;

namespace MibeNo.Tests
{
    /// <summary>
    /// The hazards of a fight's arena, built in the first level as a level prefab holds them (the
    /// art blank, its materials naming their shaders): an electric floor tile, a traffic lane with
    /// its car and an explosive barrel. Each finds whom it hurts by the colliders of the scene.
    /// </summary>
    public class HazardTests : FightTest
    {
        private Transform Arena => Level.GetComponentInChildren<Arena>(true).transform;

        private static Material Art() => new Material(Shader.Find("ProPixelizer/SRP/PixelizedWithOutline"));

        private static ParticleSystem Particles(Transform parent, string name)
        {
            GameObject go = Child(parent, name, typeof(ParticleSystem), typeof(CustomUpdateParticles));
            go.GetComponent<ParticleSystemRenderer>().sharedMaterial = Art();
            return go.GetComponent<ParticleSystem>();
        }

        /// <summary>
        /// A tile of electric floor (a 3 by 3 area) that shocks for two beats after a countdown of
        /// two.
        /// </summary>
        private void ElectricFloor(Vector3 position)
        {
            GameObject tile = Child(Arena, "Electric floor", typeof(BoxCollider), typeof(NavMeshModifierVolume), typeof(ElectricFloorBeheaviour), typeof(ElectricFloorWires));
            tile.transform.localPosition = position;
            var area = tile.GetComponent<BoxCollider>();
            area.isTrigger = true;
            area.center = Vector3.up * 0.5f;
            area.size = new Vector3(3, 1, 3);
            Set(tile.GetComponent<ElectricFloorBeheaviour>(), "electrocutionArea", area);
            Set(tile.GetComponent<ElectricFloorBeheaviour>(), "hitLayers", SceneBuilder.Mask(SceneBuilder.EnemiesLayer));
            var wires = tile.GetComponent<ElectricFloorWires>();
            var wire = Child(tile.transform, "Wire", typeof(MeshRenderer)).GetComponent<MeshRenderer>();
            wire.sharedMaterial = Art();
            Set(wires, "wiresMeshRenderers", new[] { wire });
            Set(wires, "floorActiveElectricParticles", Particles(tile.transform, "Active sparks"));
            Set(wires, "floorAmbientElectricParticles", Particles(tile.transform, "Ambient sparks"));
            Set(wires, "explosionParticles", new[] { 1, 2, 3 }.Select(count => Particles(tile.transform, "Countdown " + count)).ToArray());
            var floor = tile.AddComponent<ElectricFloor>();
            Set(floor, "Duration", 2);
            Set(floor, "Cooldown", 2);
            Wire(tile);
        }

        /// <summary>
        /// A traffic lane across the arena along x at the given depth, whose car crosses every
        /// eight beats and runs over what its detection boxes sweep.
        /// </summary>
        private void VehicleLane(float z)
        {
            GameObject lane = Child(Arena, "Vehicle lane", typeof(HazardLaneDefinition), typeof(NavMeshModifierVolume), typeof(VehicleLaneVisuals), typeof(LaneArrowsWarning));
            lane.transform.localPosition = new Vector3(0, 0, z);
            var definition = lane.GetComponent<HazardLaneDefinition>();
            Set(definition, "activeAreaStart", Child(lane.transform, "Start").transform);
            Set(definition, "activeAreaEnd", Child(lane.transform, "End").transform);
            definition.transform.Find("Start").localPosition = new Vector3(-8, 0, 0);
            definition.transform.Find("End").localPosition = new Vector3(8, 0, 0);
            var visuals = lane.GetComponent<VehicleLaneVisuals>();
            Set(visuals, "edges", new[] { Particles(lane.transform, "Edge"), Particles(lane.transform, "Other edge") });
            var plane = Child(lane.transform, "Plane", typeof(MeshRenderer)).GetComponent<MeshRenderer>();
            plane.sharedMaterial = Art();
            Set(visuals, "plane", plane);
            var arrow = Child(Prefabs, "Lane arrow", typeof(DecalProjector)).AddComponent<LaneArrow>();
            Set(arrow, "decalProjector", arrow.GetComponent<DecalProjector>());
            var arrows = Set(new FieldPool<LaneArrow>(), "instanceTemplate", arrow);
            Set(lane.GetComponent<LaneArrowsWarning>(), "laneArrowsPool", arrows);
            Set(lane.GetComponent<LaneArrowsWarning>(), "arrowsMaterial", Art());

            GameObject car = Child(lane.transform, "Car", typeof(BoxCollider), typeof(VehicleTargetDetector), typeof(LaneHazardCarBehaviour));
            var detector = car.GetComponent<VehicleTargetDetector>();
            foreach (string side in new[] { "player", "enemies" })
            {
                var box = Child(car.transform, side + " detection", typeof(BoxCollider)).GetComponent<BoxCollider>();
                box.isTrigger = true;
                box.size = new Vector3(2, 2, 4);
                Set(detector, side + "DetectionCollider", box);
            }
            Set(detector, "playerLayer", SceneBuilder.Mask(SceneBuilder.PlayerLayer));
            Set(detector, "enemiesLayer", SceneBuilder.Mask(SceneBuilder.EnemiesLayer));
            var behaviour = car.GetComponent<LaneHazardCarBehaviour>();
            Set(behaviour, "impactParticles", Particles(car.transform, "Impact"));
            Set(behaviour, "collider", car.GetComponent<BoxCollider>());
            Set(behaviour, "vehicle", car);
            Set(behaviour, "models", Child(car.transform, "Models").transform);
            Child(car.transform.Find("Models"), "Model");
            lane.AddComponent<VehicleLaneHazard>();
            Wire(lane);
        }

        /// <summary>
        /// An explosive barrel: its body on the interactive environment's layer, where the player's
        /// shots and target detection look, and its blast of the given radius.
        /// </summary>
        private void Barrel(Vector3 position, float blastRadius)
        {
            GameObject barrel = Child(Arena, "Barrel", typeof(Rigidbody), typeof(CapsuleCollider), typeof(ExplosiveHazardConfig), typeof(ExplosiveBehaviour));
            barrel.transform.localPosition = position;
            barrel.layer = SceneBuilder.InteractiveEnvironmentLayer;
            barrel.GetComponent<Rigidbody>().isKinematic = true;
            barrel.GetComponent<CapsuleCollider>().center = Vector3.up;
            var blast = Child(barrel.transform, "Blast", typeof(SphereCollider)).GetComponent<SphereCollider>();
            blast.isTrigger = true;
            blast.radius = blastRadius;
            Set(barrel.GetComponent<ExplosiveHazardConfig>(), "gameConfig", Game.GameConfig);
            var explosive = barrel.GetComponent<ExplosiveBehaviour>();
            Set(explosive, "rootObject", barrel);
            Set(explosive, "explosionParticlesPrefab", Child(Prefabs, "Explosion", typeof(ParticleSystem)).GetComponent<ParticleSystem>());
            Set(explosive, "explosionArea", blast);
            Set(explosive, "hitLayers", SceneBuilder.Mask(SceneBuilder.EnemiesLayer, SceneBuilder.PlayerLayer));
            Set(explosive, "cameraShakeEvent", ScriptableObject.CreateInstance<global::Utility.Events.Vector2Event>());
            Wire(barrel);
        }

        /// <summary>
        /// The tile, configured with the level template while it is inactive, shocks on beats 2
        /// and 3 of its cycle of four.
        /// </summary>
        [Fact]
        public void AnEnemyOnAnActiveElectricFloorTileIsShocked()
        {
            ElectricFloor(new Vector3(0, 0, 3));
            PlayFight(new[] { Group(StandingEnemy(5)) }, new[] { new Vector3(0, 0, 3) });
            EnemyController enemy = RunUntilEnemies(1).Single();

            RunBeats(4);

            Assert.InRange(enemy.Entity.CurrentHealth, 0, 4);
            Assert.Empty(Errors);
        }

        [Fact]
        public void ACarCrossingItsLaneRunsOverTheEnemyStandingInIt()
        {
            VehicleLane(3);
            PlayFight(new[] { Group(StandingEnemy(5)) }, new[] { new Vector3(0, 0, 3) });
            EnemyController enemy = RunUntilEnemies(1).Single();

            RunUntil(() => enemy.Entity.CurrentHealth == 0, 8f);

            Assert.Empty(Errors);
        }

        /// <summary>
        /// The player stands in the lane; the car runs over what health is left, and the death
        /// screen follows the fall.
        /// </summary>
        [Fact]
        public void ACarRunningOverThePlayerGivesTheDeathScreen()
        {
            VehicleLane(0);
            PlayFight(new[] { Group(StandingEnemy(5)) }, new[] { new Vector3(0, 0, 3) });
            RunUntilEnemies(1);
            Entity player = Combat.Player.GetComponent<Player>().Entity;

            RunUntil(() => player.CurrentHealth == 0, 8f);
            RunFor(2f);

            Assert.True(GameplayManager.GetInstance().GameplayUI.DeathMenu.Shown);
            Assert.Empty(Errors);
        }

        /// <summary>
        /// The level starts the player with full flow and the shot unlocked; the player shoots the
        /// barrel (the gamepad's shoot button, aimed with the stick) on the beat.
        /// </summary>
        [Fact]
        public void AShotExplosiveBarrelHurtsTheEnemyInItsBlastAndNotThePlayerOutsideIt()
        {
            var config = Get<LevelConfig>(Level, "levelConfig");
            Set(config, "startWithMaxFlow", true);
            Set(config, "unlockShootAttack", true);
            Barrel(new Vector3(1.5f, 0, 3.5f), 2.5f);
            PlayFight(new[] { Group(StandingEnemy(5)) }, new[] { new Vector3(0, 0, 3) });
            EnemyController enemy = RunUntilEnemies(1).Single();
            Entity player = Combat.Player.GetComponent<Player>().Entity;
            int health = player.CurrentHealth;
            RunBeats(2);

            InputSystem.FeedInput("<Gamepad>/leftStick", (Vector2)(Quaternion.Euler(0, 0, 45) * new Vector2(1.5f, 3.5f).normalized));
            PressOnBeat("<Gamepad>/rightShoulder");
            InputSystem.FeedInput("<Gamepad>/leftStick", Vector2.zero);
            RunBeats(1);

            Assert.InRange(enemy.Entity.CurrentHealth, 0, 4);
            Assert.Equal(health, player.CurrentHealth);
            Assert.Empty(Errors);
        }
    }
}
