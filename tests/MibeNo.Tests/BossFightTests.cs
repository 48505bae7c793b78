using System.Collections.Generic;
using System.Linq;
using EnemySequencesSystem;
using LevelFlow;
using MibeNo.MovementSystems;
using UnityEngine;
using ValvaZa.DiscoSamurai.BossFights;
using Xunit;

namespace MibeNo.Tests
{
    /// <summary>
    /// A boss fight as the level's flow runs it: the first level opens with a boss-fight segment
    /// and its config (the boss, its phases with their events, songs and QTE rhythms), in the host's
    /// scene with its boss-fight and grenade prefabs, boss UI and duel camera. The player's strikes
    /// are fed as mouse clicks.
    /// </summary>
    public class BossFightTests : FightTest
    {
        private const float HalfBeat = 0.25f;

        private BossFight Fight => Combat.GetComponentInChildren<BossFight>();

        private EnemyController Boss => Get<EnemyController>(Fight, "bossEnemy");

        private void PlayBossFight(params BossPhaseConfig[] phases)
        {
            var boss = ScriptableObject.CreateInstance<BossEnemyDefinition>();
            Set(boss, "EnemyPrefab", EnemyPrefab());
            Set(boss, "CharacterModelPrefab", Model);
            var config = Set(Set(new BossFightConfig(), "Boss", boss), "Phases", phases);
            var segment = Set(new LevelFlowSegmentContainer(), "segmentType", LevelFlowSegmentType.BossFight);
            Set(segment.BossFightSegment, "config", config);
            Get<LevelFlowTimeline>(Level, "timeline").InsertSegment(segment, 0);

            // Plays until the fight has started and closed its first beat window.
            PlayLevel();
            RunUntil(() => Fight != null);
            RunBeats(1);
        }

        /// <summary>
        /// A phase: its health, its event, its QTE rhythm of four half-beats (strikes on the first
        /// and third) and its song of 8 beats whose every beat is mapped to the given action.
        /// </summary>
        private static BossPhaseConfig Phase(BossFightEventContainer phaseEvent, EnemyActionDefinition songAction, int health = 3)
        {
            var song = ScriptableObject.CreateInstance<SegmentedSong>();
            song.Init(120f, 0f, null, new[] { new SegmentedSong.Segment(AudioClip.Create("Boss song", Frequency * 4, 2, Frequency, false), MusicIntensity.Medium) });
            var phase = Set(Set(Set(Set(new BossPhaseConfig(), "MaxHealth", health), "MaxBalance", 3), "PhaseEvent", phaseEvent), "Song", song);
            Set(phase, "SongActionsMapping", Set(new SongActionsMapping(), "clipsMappings", new List<ClipActionsMapping>()));
            Set(phase, "Qte", Set(new BossQteSequence(), "HalfBeatBasedRhythm", new[] { true, false, true, false }));
            phase.Validate();
            EnemyActionDefinition[] actions = phase.SongActionsMapping.ClipsMappings[0].Actions;
            for (int i = 0; i < actions.Length; i++)
            {
                actions[i] = songAction;
            }
            return phase;
        }

        private static BossFightEventContainer Summon(EnemyDefinition[] enemies, params EnemyActionDefinition[] bossActions)
        {
            var summon = Set(Set(new BossFightSummonEnemiesEvent(), "enemies", enemies), "bossActions", bossActions);
            return Set(Set(new BossFightEventContainer(), "eventType", BossFightEventType.SummonEnemies), "bossFightSummonEnemiesEvent", summon);
        }

        /// <summary>
        /// Grenade steps: a spawn step throws at the positions given, relative to the player's spawn
        /// point (a group of the level), a null step waits.
        /// </summary>
        private BossFightEventContainer Grenades(params Vector3[][] steps)
        {
            var spawnSteps = steps.Select(positions =>
            {
                var step = Set(new GrenadesSpawnStep(), "stepType", positions == null ? GrenadesSpawnStepType.Wait : GrenadesSpawnStepType.Spawn);
                var groups = new List<BossGrenadesGroup>();
                if (positions != null)
                {
                    var group = Child(Level.transform, "Grenades", typeof(BossGrenadesGroup)).GetComponent<BossGrenadesGroup>();
                    foreach (Vector3 position in positions)
                    {
                        Child(group.transform, "Grenade position", typeof(BossGrenadePosition)).transform.localPosition = position;
                    }
                    groups.Add(group);
                }
                return Set(step, "groupsToSpawn", groups);
            }).ToArray();
            var grenades = Set(new BossFightGrenadesSpawnEvent(), "steps", spawnSteps);
            return Set(Set(new BossFightEventContainer(), "eventType", BossFightEventType.SpawnGrenades), "bossFightGrenadesSpawnEvent", grenades);
        }

        private void KillSummonedEnemies()
        {
            foreach (EnemyController summoned in Combat.RegisteredEnemies.Where(x => x != Boss).ToList())
            {
                Hit(summoned, 3);
            }
        }

        /// <summary>
        /// Breaks the boss's balance and plays its QTE: the rhythm is shown from the second
        /// half-beat after the beat the QTE starts on, and repeated from the tenth (its four
        /// half-beats and six more); the player strikes on the required half-beats given.
        /// </summary>
        private void PlayQte(params bool[] strikes)
        {
            Boss.Balance.Decrease(3);
            BossQTE qte = Get<BossQTE>(Fight, "qte");
            RunUntil(() => qte.InProgress);
            double firstHalfBeat = Closes[^1].TimedEvent.TimeRange.TargetTime + 2 * HalfBeat;
            for (int i = 0; i < strikes.Length; i++)
            {
                if (strikes[i])
                {
                    PressAt(firstHalfBeat + (10 + 2 * i) * HalfBeat, "<Mouse>/leftButton");
                }
            }
            RunUntil(() => !qte.InProgress);
        }

        [Fact]
        public void TheBossIsShieldedAndRunsItsOwnActionsWhileItsSummonedEnemiesLiveThenAttacksToTheSong()
        {
            var light = Action<LightAttackSequenceActionDefinition>();
            var wait = Action<WaitSequenceActionDefinition>();
            // The game's god mode keeps the player alive through the boss's attacks.
            GlobalSettings.GodMode = true;
            PlayBossFight(Phase(Summon(new EnemyDefinition[] { Enemy(wait), Enemy(wait) }, light, wait, wait), light));
            RunBeats(8);

            // The summoning actions are loaded on the second window close and run over and over:
            // the light attack lands two beats later, then waits two beats.
            Assert.True(Boss.CombatToolkit.Barrier.Active);
            Assert.False(Boss.AI.ParticipateInCombat);
            Assert.Equal(3, Combat.RegisteredEnemies.Count);
            Assert.Equal(new[] { 3, 7 }, AttackBeats(Boss));

            KillSummonedEnemies();
            RunBeats(1);
            Assert.False(Boss.CombatToolkit.Barrier.Active);
            Assert.True(Boss.AI.ParticipateInCombat);

            // The group brain takes the boss back; its actions now come from the song, which maps
            // an attack to every beat, so it strikes on beats in a row.
            bool Struck(TimeWindowManager.WindowResult close) => close.EnemyAttackResults.Any(a => a.Attacker == Boss.gameObject);
            RunUntil(() => Struck(Closes[^1]) && Struck(Closes[^2]), 8f);
            Assert.Empty(Errors);
        }

        [Theory]
        [InlineData(true, true, 1)]
        [InlineData(true, false, 2)]
        [InlineData(false, false, 3)]
        public void TheQteStartedByBreakingTheBossBalanceDealsADamageForEachStrikeOnTheRhythm(bool first, bool second, int health)
        {
            var wait = Action<WaitSequenceActionDefinition>();
            PlayBossFight(Phase(Summon(new EnemyDefinition[] { Enemy(wait) }, wait), wait));
            KillSummonedEnemies();
            RunBeats(2);

            PlayQte(first, second);
            RunBeats(1);

            // The boss lives on, so its phase event starts again: the shield and the summons.
            Assert.Equal(health, Boss.Entity.CurrentHealth);
            Assert.True(Boss.CombatToolkit.Barrier.Active);
            Assert.Equal(2, Combat.RegisteredEnemies.Count);
            Assert.Empty(Errors);
        }

        [Fact]
        public void AQteTakingTheLastHealthStartsTheNextPhaseAndInTheLastPhaseEndsTheFight()
        {
            var wait = Action<WaitSequenceActionDefinition>();
            var light = Action<LightAttackSequenceActionDefinition>();
            PlayBossFight(Phase(Summon(new EnemyDefinition[] { Enemy(wait) }, wait), wait, health: 2),
                Phase(Summon(new EnemyDefinition[] { Enemy(wait), Enemy(wait) }, wait), light, health: 2));
            KillSummonedEnemies();
            RunBeats(2);

            PlayQte(true, true);
            RunBeats(2);
            Assert.Equal(1, Get<int>(Fight, "bossPhase"));
            Assert.Equal(2, Boss.Entity.CurrentHealth);
            Assert.True(Boss.CombatToolkit.Barrier.Active);
            Assert.Equal(3, Combat.RegisteredEnemies.Count);

            KillSummonedEnemies();
            RunBeats(2);
            PlayQte(true, true);
            RunBeats(4);
            Assert.Equal(0, Boss.Entity.CurrentHealth);
            Assert.False(Combat.CustomCombatInProgress);
            Assert.True(Level.Completed);
            Assert.Empty(Errors);
        }

        [Fact]
        public void TheBossThrowsEachSpawnStepsGrenadesOnTheBeatAfterItWindsUpAndDropsItsShieldOnceTheyHaveExploded()
        {
            var light = Action<LightAttackSequenceActionDefinition>();
            Vector3 away = new Vector3(6, 0, 0);
            PlayBossFight(Phase(Grenades(new[] { Vector3.zero }, null, new[] { away, -away }), light));
            Entity player = Combat.Player.GetComponent<Player>().Entity;
            int health = player.CurrentHealth;
            var thrown = new List<(int beat, Vector3 target)>();
            Combat.OnGrenadeThrowRoutineAdded += grenade => thrown.Add((Closes[^1].TimedEvent.Beat + 1, grenade.TargetPosition - Combat.Player.transform.position));
            RunBeats(3);

            // The boss winds up on a window close and throws a spawn step's grenades on the next
            // beat: the first step on the beat after the fight's first close (beat 0 of the boss
            // song), the third after the wait step.
            Assert.Equal(new[] { (1, Vector3.zero), (3, away), (3, -away) }, thrown);
            Assert.True(Boss.CombatToolkit.Barrier.Active);

            // Each explodes two beats after it was thrown; the player stood in the first blast. The
            // shield drops on the close the last ones explode (beat 5).
            RunBeats(2);
            Assert.Empty(Combat.GrenadeThrowRoutines);
            Assert.Equal(health - 1, player.CurrentHealth);
            Assert.False(Boss.CombatToolkit.Barrier.Active);
            Assert.Empty(Errors);
        }
    }
}
