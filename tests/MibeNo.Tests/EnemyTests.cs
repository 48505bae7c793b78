using System;
using System.Collections.Generic;
using System.Linq;
using EnemyAISystems;
using EnemySequencesSystem;
using LevelFlow;
using MibeNo.Host;
using MibeNo.MovementSystems;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace MibeNo.Tests
{
    /// <summary>
    /// A fight as the game plays it: the host's scene (host/SceneBuilder) with the first level given
    /// a combat segment, its combat groups and spawn points, a new game started from the main menu,
    /// and the level's flow starting the fight; the enemies come from enemy definitions over an enemy
    /// prefab that carries the parts the enemy code uses. The characters stand on the arena's
    /// floor, find each other by their layers and walk the straight paths of the flat navigation.
    /// </summary>
    public abstract class FightTest : EngineTest
    {
        protected readonly List<TimeWindowManager.WindowResult> Closes = new List<TimeWindowManager.WindowResult>();
        protected readonly GameManager Game;
        protected readonly DefaultLevel Level;
        protected CombatManager Combat;
        private protected readonly SceneBuilder scene;
        protected readonly Transform Prefabs;
        private CharacterModel model;
        protected CharacterModel Model => model ??= ModelPrefab();

        protected FightTest()
        {
            EngineLoop.Boot(typeof(GameManager).Assembly);
            scene = new SceneBuilder();
            Game = scene.Build();
            var holder = new GameObject("[Test prefabs]");
            holder.SetActive(false);
            Prefabs = holder.transform;
            Level = UnityEngine.Object.FindObjectsOfType<DefaultLevel>(true).Single(x => x.name == "Level 1");
        }

        public override void Dispose()
        {
            GlobalSettings.GodMode = false;
            base.Dispose();
        }

        // ---- the level ----

        /// <summary>
        /// Gives the first level one combat of these groups, then starts the level.
        /// </summary>
        protected void PlayFight(LevelConfig.EnemiesGroup[] groups, Vector3[] spawnPoints = null)
        {
            var combatGroup = new LevelConfig.CombatGroup();
            combatGroup.SetEnemiesGroups(groups.ToList());
            Set(Get<LevelConfig>(Level, "levelConfig"), "combatGroups", new List<LevelConfig.CombatGroup> { combatGroup });
            var combat = new LevelFlowSegmentContainer();
            combat.SetAsCombatSegment();
            Get<LevelFlowTimeline>(Level, "timeline").InsertSegment(combat, 0);
            PlayLevel(spawnPoints);
        }

        /// <summary>
        /// Gives the first level's arena spawn points 3 units around the player's spawn point (or
        /// at the given offsets), then starts a new game and plays until the level's gameplay logic
        /// is up.
        /// </summary>
        protected void PlayLevel(Vector3[] spawnPoints = null)
        {
            Transform points = Level.GetComponentInChildren<EnemiesGroupsSpawner>(true).transform.Find("Spawn points");
            foreach (Vector3 position in spawnPoints ?? new[] { new Vector3(0, 0, 3), new Vector3(3, 0, 0), new Vector3(0, 0, -3), new Vector3(-3, 0, 0) })
            {
                Child(points, "Spawn point").transform.localPosition = position;
            }

            RunFor(6f);
            StartNewGame();
            RunUntil(() => (Combat = UnityEngine.Object.FindObjectOfType<CombatManager>()) != null);
            Combat.GetComponent<TimeWindowManager>().OnWindowClosedWArgs += Closes.Add;
        }

        protected void PlayFight(params LevelConfig.EnemiesGroup[] groups) => PlayFight(groups, null);

        /// <summary>
        /// Presses a control for the frame that starts at the given time of the song.
        /// </summary>
        protected void PressAt(double time, string control)
        {
            RunUntil(() => Game.RhythmContext.TimeContext.TimeAtFrameStart + 1f / 60f >= time);
            InputSystem.FeedInput(control, 1f);
            EngineLoop.RunFrame(1f / 60f);
            InputSystem.FeedInput(control, 0f);
        }

        /// <summary>
        /// Presses a control on the next beat and plays until that beat's window has closed.
        /// </summary>
        protected void PressOnBeat(string control)
        {
            TimedEvent beat = Game.RhythmContext.TimedEventsQueue.NextEvent;
            PressAt(beat.TimeRange.TargetTime, control);
            RunUntil(() => Closes.Any(x => x.TimedEvent == beat), 2f);
        }

        /// <summary>
        /// Plays on until the given number of beat windows more have closed.
        /// </summary>
        protected void RunBeats(int beats)
        {
            int closes = Closes.Count + beats;
            RunUntil(() => Closes.Count >= closes, beats + 2f);
        }

        /// <summary>
        /// Plays until that many enemies have entered combat.
        /// </summary>
        protected IReadOnlyList<EnemyController> RunUntilEnemies(int count)
        {
            RunUntil(() => Combat.RegisteredEnemies.Count >= count);
            return Combat.RegisteredEnemies.ToList();
        }

        /// <summary>
        /// The beats on whose window close the enemy's attack was resolved.
        /// </summary>
        protected List<int> AttackBeats(EnemyController enemy) =>
            Closes.Where(x => x.EnemyAttackResults.Any(a => a.Attacker == enemy.gameObject)).Select(x => x.TimedEvent.Beat).ToList();

        protected MusicMode Mode() =>
            Get<MusicMode>(Get<object>(Get<object>(Game.RhythmContext.MusicController.SegmentedSongPlayer, "currentPlayer"), "mainTrackPlayer"), "musicMode");

        /// <summary>
        /// The player's light attack on the next beat (the gamepad's attack button), the stick aimed
        /// along a direction on the ground (the stick is turned 45 degrees to the camera).
        /// </summary>
        protected void AttackOnBeat(Vector3 direction)
        {
            Vector2 flat = new Vector2(direction.x, direction.z).normalized;
            InputSystem.FeedInput("<Gamepad>/leftStick", (Vector2)(Quaternion.Euler(0, 0, 45) * flat));
            PressOnBeat("<Gamepad>/buttonWest");
            InputSystem.FeedInput("<Gamepad>/leftStick", Vector2.zero);
        }

        /// <summary>
        /// The player strikes the enemy with light attacks on the beats until it has lost that much
        /// health (strikes at it may hit another enemy in front).
        /// </summary>
        protected void Hit(EnemyController enemy, int damage)
        {
            int health = Mathf.Max(0, enemy.Entity.CurrentHealth - damage);
            for (int strikes = 0; enemy.Entity.CurrentHealth > health; strikes++)
            {
                Assert.True(strikes < 2 * damage + 4, "The player's attacks did not get the enemy.");
                AttackOnBeat(enemy.transform.position - Combat.Player.transform.position);
            }
        }

        // ---- enemies ----

        protected static T Action<T>() where T : EnemyActionDefinition => ScriptableObject.CreateInstance<T>();

        protected RegularEnemyDefinition Enemy(int health, params EnemyActionDefinition[] sequence)
        {
            var definition = ScriptableObject.CreateInstance<RegularEnemyDefinition>();
            Set(definition, "actionsSequence", sequence.ToList());
            Set(definition, "EnemyPrefab", EnemyPrefab());
            Set(definition, "PossibleCharacterModelPrefabs", new[] { Model });
            Set(definition, "MaxHealth", (DifficultyBasedField<int>)health);
            Set(definition, "MaxBalance", (DifficultyBasedField<int>)3);
            Set(definition, "AggressionLevel", AggressionLevel.CloseDistance);
            return definition;
        }

        protected RegularEnemyDefinition Enemy(params EnemyActionDefinition[] sequence) => Enemy(3, sequence);

        /// <summary>
        /// An enemy that waits where it spawned (its aggression stands still), so what it stands in
        /// or beside stays as the test placed it.
        /// </summary>
        protected RegularEnemyDefinition StandingEnemy(int health = 3) =>
            Set(Enemy(health, Action<WaitSequenceActionDefinition>()), "AggressionLevel", AggressionLevel.StandStill);

        protected static LevelConfig.EnemiesGroup Group(params EnemyDefinition[] enemies) => Group(new LevelConfig.SpawnCondition(), enemies, null);

        protected static LevelConfig.EnemiesGroup Group(LevelConfig.SpawnCondition condition, EnemyDefinition[] enemies, int[] spawnPoints)
        {
            var group = new LevelConfig.EnemiesGroup();
            Set(group, "enemySpawnDatas", enemies.Select((x, i) =>
                Set(Set(new LevelConfig.EnemySpawnData(), "EnemyDefinition", x), "SpawnPointIndex", spawnPoints?[i] ?? -1)).ToList());
            Set(group, "SpawnCondition", condition);
            return group;
        }

        /// <summary>
        /// The enemy prefab: body, movement, health and balance, the AI and its sequence, the
        /// actions, the UI and effects, and a light attack and a grenade throw on objects of their
        /// own, wired as the prefab's fields point at its parts.
        /// </summary>
        protected EnemyController EnemyPrefab()
        {
            GameObject go = Child(Prefabs, "Enemy",
                typeof(Rigidbody), typeof(CapsuleCollider), typeof(UnityEngine.AI.NavMeshAgent), typeof(CustomAnimator), typeof(CharacterAnimations),
                typeof(PhysicsState), typeof(CharacterMovementNew), typeof(MovementController), typeof(CharacterDirection), typeof(CharacterMovement),
                typeof(Entity), typeof(Balance), typeof(EnemyExternalDependencies), typeof(EnemyController), typeof(EnemyEntityBehaviour),
                typeof(EnemySequenceController), typeof(EnemyConfigLoader), typeof(EnemyAI), typeof(EnemyUI), typeof(EnemyFX), typeof(Stun),
                typeof(MibeNo.CharacterActionsSystem.CharacterActions), typeof(CharacterActionsContext), typeof(CombatToolkit), typeof(Vulnerability),
                typeof(Stagger), typeof(UniversalSimpleAction), typeof(DespawnDeath), typeof(DeathAction), typeof(RanOverBehaviour), typeof(HologramDeath), typeof(InstantDash),
                typeof(EnemyAttackResponder), typeof(EnemyShield), typeof(ActionTimeState), typeof(AdaptiveMovementAction),
                typeof(CharacterControllerKnockbackable), typeof(FeetParticlesController));
            // The body on the enemies' layer, standing from the object's position up; it meets the
            // ground and its attacks find the player.
            go.layer = SceneBuilder.EnemiesLayer;
            go.GetComponent<CapsuleCollider>().center = Vector3.up;
            Set(go.GetComponent<CharacterMovementNew>(), "groundLayer", SceneBuilder.Mask(SceneBuilder.GroundLayer));
            Set(go.GetComponent<InstantDash>(), "groundLayer", SceneBuilder.Mask(SceneBuilder.GroundLayer));
            Set(go.GetComponent<EnemyAI>(), "enemiesLayer", SceneBuilder.Mask(SceneBuilder.EnemiesLayer));
            Set(go.GetComponent<MovementController>(), "moveSpeed", 4f);

            GameObject hit = Child(Child(go.transform, "Light attack", typeof(EnemyLightAttackAction)).transform, "Hit",
                typeof(AttackHit), typeof(ActionTimeState), typeof(AttackLifeCycleComponents), typeof(EnemyAttackComponents),
                typeof(AttackHitComponents), typeof(MeleeAttackLogic), typeof(DashAttackLogic), typeof(EnemyLightAttack));
            Set(go.GetComponentInChildren<EnemyLightAttackAction>(true), "comboAttacks", new[] { hit.GetComponent<EnemyLightAttack>() });
            Child(go.transform, "Grenade throw", typeof(ActionTimeState), typeof(AttackLifeCycleComponents), typeof(EnemyAttackComponents), typeof(GrenadeThrowAttackAction));

            Transform modelParent = Child(go.transform, "Model parent").transform;
            Set(go.GetComponent<EnemyConfigLoader>(), "modelParent", modelParent);
            GameObject detection = Child(go.transform, "Target detection", typeof(ReachableTargetDetection), typeof(CapsuleCollider));
            Set(detection.GetComponent<ReachableTargetDetection>(), "TargetDetectionCollider", detection.GetComponent<CapsuleCollider>());
            Set(detection.GetComponent<ReachableTargetDetection>(), "UserCollider", go.GetComponent<CapsuleCollider>());
            Set(detection.GetComponent<ReachableTargetDetection>(), "User", go.transform);
            Set(detection.GetComponent<ReachableTargetDetection>(), "TargetsLayer", SceneBuilder.Mask(SceneBuilder.PlayerLayer));
            Set(detection.GetComponent<ReachableTargetDetection>(), "GroundLayer", SceneBuilder.Mask(SceneBuilder.GroundLayer));
            detection.GetComponent<CapsuleCollider>().isTrigger = true;
            detection.GetComponent<CapsuleCollider>().radius = SceneBuilder.DetectionReach;
            var dash = go.GetComponent<InstantDash>();
            Set(dash, "dashParticlesPrefab", Child(Prefabs, "Dash particles"));
            Set(dash, "user", go.transform);
            Set(dash, "spriteModel", modelParent);
            GameObject particles = Child(go.transform, "Particles", typeof(ParticleSystem), typeof(CustomUpdateParticles), typeof(FadeOutParticles));
            particles.GetComponent<ParticleSystemRenderer>().sharedMaterial = new Material((Shader)null);
            Child(go.transform, "Push away", typeof(SphereCollider), typeof(PushAway), typeof(PushAwayCharacters)).GetComponent<SphereCollider>().isTrigger = true;
            GameObject colliders = Child(go.transform, "Colliders", typeof(PhysicsCallbacks));
            Set(go.GetComponent<DeathAction>(), "colliders", colliders);
            Set(go.GetComponent<DespawnDeath>(), "colliders", colliders);
            GameObject drip = Child(Prefabs, "Blood drip", typeof(UnityEngine.Rendering.Universal.DecalProjector), typeof(BloodDrip));
            Set(drip.GetComponent<BloodDrip>(), "bloodDripMaterialProvider", Set(ScriptableObject.CreateInstance<BloodDripMaterialProvider>(), "materialTemplate", new Material((Shader)null)));
            Wire(drip);
            var blood = Child(go.transform, "Blood", typeof(BloodDripSpawner), typeof(BloodSplashSpawner)).GetComponent<BloodDripSpawner>();
            Set(blood, "bloodDripPrefab", drip.GetComponent<BloodDrip>());
            Set(blood, "stainsTextures", new[] { new Texture2D(1, 1) });
            Child(go.transform, "Shadow", typeof(UnityEngine.Rendering.Universal.DecalProjector));
            Set(Child(go.transform, "Pulse", typeof(PulseDecalsSpawner)).GetComponent<PulseDecalsSpawner>(), "decalPrefab",
                Child(Prefabs, "Decal", typeof(UnityEngine.Rendering.Universal.DecalProjector)).GetComponent<UnityEngine.Rendering.Universal.DecalProjector>());

            var bars = Item<StatusBars>(Prefabs, "Status bars");
            Item<Bar>(Item<HealthUI>(bars.transform, "Health").transform, "Bar").FillImage.type = UnityEngine.UI.Image.Type.Filled;
            Item<Bar>(Item<BalanceUI>(bars.transform, "Balance").transform, "Bar").FillImage.type = UnityEngine.UI.Image.Type.Filled;
            Wire(bars.gameObject);
            Set(go.GetComponent<EnemyUI>(), "statusBarsPrefab", bars);
            var warning = Item<SequenceWarningIndicator>(Prefabs, "Sequence warning");
            Set(warning, "content", Rect(warning.transform, "Content"));
            Set(go.GetComponent<EnemyFX>(), "sequenceWarningIndicatorPrefab", warning);
            Wire(go);
            // The death is the regular one unless the enemy's definition picks another.
            Set(go.GetComponent<EnemyEntityBehaviour>(), "customDeathAction", null);
            return go.GetComponent<EnemyController>();
        }

        /// <summary>
        /// A character model with its animator and the animator data baked from its controller: the
        /// light attack state timed to the beat.
        /// </summary>
        protected CharacterModel ModelPrefab()
        {
            GameObject go = Child(Prefabs, "Model", typeof(CharacterModel), typeof(Animator), typeof(AnimatorStatesConfiguration), typeof(CharacterAnimationEvents));
            Set(go.GetComponent<AnimatorStatesConfiguration>(), "animatorControllerData", SceneBuilder.AnimatorData("attack_combo_1"));
            Wire(go);
            Set(go.GetComponent<CharacterModel>(), "meshRenderers", new[] { Child(go.transform, "Body", typeof(SkinnedMeshRenderer)).GetComponent<SkinnedMeshRenderer>() });
            return go.GetComponent<CharacterModel>();
        }

        // ---- building ----

        /// <summary>
        /// The host's own prefab wiring, as it wires the player: empty fields point at the object's
        /// parts.
        /// </summary>
        protected void Wire(GameObject go) => scene.Parts(go);

        protected static GameObject Child(Transform parent, string name, params Type[] parts)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            foreach (Type part in parts)
            {
                go.AddComponent(part);
            }
            return go;
        }

        protected static RectTransform Rect(Transform parent, string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return (RectTransform)go.transform;
        }

        protected T Item<T>(Transform parent, string name) where T : Component
        {
            var item = Rect(parent, name).gameObject.AddComponent<T>();
            scene.Leaves(item);
            return item;
        }
    }

    /// <summary>
    /// Enemies in a fight: their attack sequences on the beats, the combat groups spawned one after
    /// another with the music following the danger, and the group brain choosing who attacks.
    /// </summary>
    public class EnemyTests : FightTest
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AnEnemyRunsItsSequenceOnTheBeatsAndStartsItOverAfterTheCooldown(bool directorHasGameConfig)
        {
            if (!directorHasGameConfig)
            {
                // A director without a game config keeps GameConfig's defaults for the cooldowns.
                Set(UnityEngine.Object.FindObjectsOfType<GameplayLogic>(true).Single().GetComponent<EnemyAISystems.EnemiesDirector>(), "gameConfig", null);
            }
            PlayFight(Group(Enemy(Action<LightAttackSequenceActionDefinition>(), Action<WaitSequenceActionDefinition>(), Action<LightAttackSequenceActionDefinition>())));
            EnemyController enemy = RunUntilEnemies(1).Single();
            RunBeats(16);

            // Each light attack lands on the beat after it is prepared and the wait holds a beat
            // between them; after the last action the group brain waits out its cooldown between
            // enemies (4 in the game config) and prepares the sequence again.
            List<int> beats = AttackBeats(enemy);
            Assert.Equal(new[] { 2, 5, 2 }, beats.Zip(beats.Skip(1), (a, b) => b - a).Take(3));
            Assert.Empty(Errors);
        }

        [Fact]
        public void EnemyGroupsSpawnOneAfterAnotherAsTheEarlierDieAndTheMusicFollowsTheDanger()
        {
            var wait = Action<WaitSequenceActionDefinition>();
            PlayFight(Group(Enemy(5, wait)), Group(Enemy(wait), Enemy(wait), Enemy(wait)));
            EnemyController first = RunUntilEnemies(1).Single();
            Assert.Equal(MusicMode.LightCombat, Mode());

            // The next group is of three: danger once the living enemies have 4 health or less.
            Hit(first, 1);
            RunBeats(1);
            Assert.Equal(MusicMode.IntensiveCombat, Mode());
            Assert.Single(Combat.RegisteredEnemies);

            Hit(first, 4);
            IReadOnlyList<EnemyController> second = RunUntilEnemies(3);
            Assert.Equal(3, second.Select(x => x.transform.position).Distinct().Count());
            Assert.Equal(MusicMode.IntensiveCombat, Mode());

            foreach (EnemyController enemy in second)
            {
                Hit(enemy, 3);
            }
            RunUntil(() => Level.Completed, 2f);
            Assert.False(Combat.CombatInProgress);
            Assert.Empty(Errors);
        }

        [Fact]
        public void AnEnemyThrownOffBalanceDropsItsAttackAndStartsItsSequenceOverAfterTheStun()
        {
            var light = Action<LightAttackSequenceActionDefinition>();
            PlayFight(Group(Enemy(light, Action<WaitSequenceActionDefinition>(), light)));
            EnemyController enemy = RunUntilEnemies(1).Single();
            RunUntil(() => Combat.RegisteredEnemyLightAttacks.Count > 0);
            int prepared = Closes[^1].TimedEvent.Beat;

            // A hit that takes the last of its balance.
            enemy.Balance.Decrease(3);
            Assert.True(enemy.Stun.IsInProgress());
            Assert.Empty(Combat.RegisteredEnemyLightAttacks);
            RunBeats(12);

            // Stunned for the off-balance duration (4 beats) and a beat of recovery; on the next
            // close the brain prepares the sequence from its first action again.
            Assert.Equal(new[] { prepared + 7, prepared + 9 }, AttackBeats(enemy).Take(2));
            Assert.Empty(Errors);
        }

        [Theory]
        [InlineData(LevelConfig.SpawnCondition.Comparison.LessOrEqualThan, 1, 0, false)]
        [InlineData(LevelConfig.SpawnCondition.Comparison.LessOrEqualThan, 1, 1, true)]
        [InlineData(LevelConfig.SpawnCondition.Comparison.LessOrEqualThan, 0, 1, false)]
        [InlineData(LevelConfig.SpawnCondition.Comparison.GreaterOrEqualThan, 2, 0, true)]
        [InlineData(LevelConfig.SpawnCondition.Comparison.GreaterOrEqualThan, 3, 0, false)]
        public void TheNextGroupSpawnsWhenItsConditionOnTheLivingEnemiesIsMet(LevelConfig.SpawnCondition.Comparison comparison, int alive, int kills, bool spawned)
        {
            var condition = new LevelConfig.SpawnCondition();
            Set(condition, "comparison", comparison);
            Set(condition, "totalAliveEnemies", alive);
            var wait = Action<WaitSequenceActionDefinition>();
            PlayFight(Group(Enemy(wait), Enemy(wait)), Group(condition, new EnemyDefinition[] { Enemy(wait) }, null));
            foreach (EnemyController enemy in RunUntilEnemies(2).Take(kills))
            {
                Hit(enemy, 3);
            }
            RunBeats(3);

            Assert.Equal(2 - kills + (spawned ? 1 : 0), Combat.RegisteredEnemies.Count);
            Assert.Empty(Errors);
        }

        [Theory]
        [InlineData(new[] { 3 }, 0, MusicMode.IntensiveCombat)]
        [InlineData(new[] { 2 }, 0, MusicMode.LightCombat)]
        [InlineData(new[] { 1 }, 3, MusicMode.IntensiveCombat)]
        [InlineData(new[] { 1 }, 2, MusicMode.LightCombat)]
        [InlineData(new[] { 1, 3 }, 0, MusicMode.IntensiveCombat)]
        [InlineData(new[] { 2, 3 }, 0, MusicMode.LightCombat)]
        [InlineData(new[] { 1, 2 }, 0, MusicMode.LightCombat)]
        public void MusicIsIntensiveForAGroupOfThreeOrAFewLastBeforeOneOrAPlayerBelowTwoFifths(int[] groups, int playerDamage, MusicMode mode)
        {
            var wait = Action<WaitSequenceActionDefinition>();
            PlayFight(groups.Select(size => Group(Enumerable.Range(0, size).Select(_ => (EnemyDefinition)Enemy(wait)).ToArray())).ToArray());
            RunUntilEnemies(groups[0]);

            // The player has 5 health.
            Combat.Player.GetComponent<Player>().Entity.DealDamage(playerDamage);
            RunBeats(1);

            Assert.Equal(mode, Mode());
            Assert.Empty(Errors);
        }

        /// <summary>
        /// A point's score peaks 5 units from the player and falls to 0 at the player and at 12
        /// units; a given index wraps around the points.
        /// </summary>
        [Fact]
        public void EnemiesOfAGroupTakeTheBestFreeSpawnPointsOrTheirOwnIndexWrapped()
        {
            var points = new[] { new Vector3(0, 0, 2), new Vector3(0, 0, 5), new Vector3(0, 0, 9), new Vector3(0, 0, 11) };
            var wait = Action<WaitSequenceActionDefinition>();
            PlayFight(new[] { Group(new LevelConfig.SpawnCondition(), new EnemyDefinition[] { Enemy(wait), Enemy(wait), Enemy(wait) }, new[] { -1, -1, 6 }) }, points);
            RunUntilEnemies(3);

            Vector3 player = Combat.Player.transform.position;
            Assert.Equal(new[] { 5f, 9f, 9f }, Combat.CurrentEnemyGroupsSpawner.SpawnedEnemies.Select(x => Mathf.Round(Vector3.Distance(x.transform.position, player))));
            Assert.Empty(Errors);
        }

        [Fact]
        public void OneEnemyOfAGroupAttacksAtATimeWhileOneAllowedToJoinAttacksAlongside()
        {
            var light = Action<LightAttackSequenceActionDefinition>();
            RegularEnemyDefinition joining = Enemy(light);
            Set(joining, "allowAttacksWhenOthersFight", true);
            // The game's god mode keeps the player alive through the attacks.
            GlobalSettings.GodMode = true;
            PlayFight(Group(Enemy(light), Enemy(light), joining));
            IReadOnlyList<EnemyController> enemies = RunUntilEnemies(3);
            RunBeats(30);

            EnemyController secondary = enemies.Single(x => x.AI.UseSecondaryAIGroup);
            var attacks = Closes.Select(x => x.EnemyAttackResults.Select(a => a.Attacker).ToList()).Where(x => x.Count > 0).ToList();
            Assert.All(attacks, x => Assert.True(x.Count(a => a != secondary.gameObject) <= 1));
            Assert.Contains(attacks, x => x.Count == 2);
            Assert.Empty(Errors);
        }

        /// <summary>
        /// The enemy walks the straight path of the flat navigation to its place beside the player;
        /// only near the player is it picked to attack, and its attack's dash finds the player.
        /// </summary>
        [Fact]
        public void AnEnemyPlacedAwayWalksToThePlayerAndAttacks()
        {
            PlayFight(new[] { Group(Enemy(Action<LightAttackSequenceActionDefinition>())) }, new[] { new Vector3(0, 0, 12) });
            EnemyController enemy = RunUntilEnemies(1).Single();
            Entity player = Combat.Player.GetComponent<Player>().Entity;
            int health = player.CurrentHealth;

            RunUntil(() => player.CurrentHealth < health, 10f);

            Assert.InRange(Vector3.Distance(enemy.transform.position, Combat.Player.transform.position), 0f, 2f);
            Assert.Single(AttackBeats(enemy));
            Assert.Empty(Errors);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void OnlyAnEnemyWithAnAttackInItsSequenceIsPicked(bool attackInSequence)
        {
            PlayFight(new[] { Group(attackInSequence ? Enemy(Action<LightAttackSequenceActionDefinition>()) : Enemy(new EnemyActionDefinition[] { null })) },
                new[] { new Vector3(0, 0, 4) });
            EnemyController enemy = RunUntilEnemies(1).Single();
            RunBeats(8);

            Assert.Equal(attackInSequence, AttackBeats(enemy).Count > 0);
            Assert.Empty(Errors);
        }

        [Theory]
        [InlineData(AggressionLevel.CloseDistance, 15f)]
        [InlineData(AggressionLevel.MediumDistance, 5f)]
        [InlineData(AggressionLevel.LongDistance, 5f)]
        [InlineData(AggressionLevel.StandStill, 5f)]
        public void CloseFightersAreThriceAsEagerToAttack(AggressionLevel aggression, float desire)
        {
            var enemy = new GameObject("Enemy", typeof(EnemyAI)).AddComponent<EnemyController>();
            Set(enemy, "enemyAI", enemy.GetComponent<EnemyAI>());
            enemy.AI.SetAggressionLevel(aggression);

            Assert.Equal(desire, EnemyAISystems.Utility.GetEnemyAttackDesire(enemy));
        }

        /// <summary>
        /// Enemies within 8 units of the player bid for the rays around it by these angles: each
        /// of a pair closer than the minimum (70 degrees) moves away by the shortfall, across the
        /// ±180 seam too, and two in one line from the player are split as well.
        /// </summary>
        [Theory]
        [InlineData(0f, 3f, 10f, 3f, 130f)]
        [InlineData(170f, 3f, -170f, 3f, 120f)]
        [InlineData(90f, 3f, 90f, 5f, 140f)]
        [InlineData(0f, 3f, 90f, 3f, 90f)]
        public void EnemiesAroundThePlayerAreGivenAnglesAtLeastTheMinimumApart(float angleA, float distanceA, float angleB, float distanceB, float gap)
        {
            EnemyController At(float angle, float distance)
            {
                var enemy = new GameObject("Enemy").AddComponent<EnemyController>();
                enemy.transform.position = new Vector3(Mathf.Cos(angle * Mathf.Deg2Rad), 0, Mathf.Sin(angle * Mathf.Deg2Rad)) * distance;
                return enemy;
            }
            var enemies = new List<EnemyController> { At(angleA, distanceA), At(angleB, distanceB) };

            var angles = EnemyAISystems.Utility.CalculateSpacedOutAngles(enemies, new GameObject("Player").transform, 70f);

            float apart = Math.Abs(angles[enemies[0]] - angles[enemies[1]]) % 360f;
            Assert.Equal(gap, Math.Min(apart, 360f - apart), 3);
        }
    }
}
