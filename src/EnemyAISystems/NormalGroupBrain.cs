/*
 * Decides which enemy attacks the player and where every enemy should stand. Enemies are split
 * into a primary and a secondary group context, and each holds at most one planned enemy, one
 * currently fighting enemy and a cooldown counted in window closes. Each beat goes only to those
 * active enemies, and at each window close OnWindowClosedUpdateGroup advances the fighter's
 * sequence, handles interruptions and posture breaks, counts the cooldown down, promotes the
 * planned enemy and plans a new one by weighted random choice. UpdatePreferredPositions runs on a
 * 0.1 timer driven by UpdateState and again at every window close, scanning points around the
 * player and giving each enemy a destination.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MibeNo.MovementSystems;
using Utility;

namespace EnemyAISystems
{
    public class NormalGroupBrain : IGroupBrain
    {
        public int Priority => 0;
        
        private Player player;
        private GameConfig gameConfig;
        /// <summary>
        /// Holds the same list reference passed to the constructor, which the group lambdas also
        /// filter, so group membership is re-read from this list each time getEnemies is invoked.
        /// </summary>
        private IReadOnlyList<EnemyController> AllEnemies { get; }
        /// <summary>
        /// Built with UpdatePreferredPositions and a 0.1 interval, and advanced only by UpdateState
        /// with the frame's delta time.
        /// </summary>
        private RepeatingAction positionsInfoUpdateRepeatingAction;


        /// <summary>
        /// Builds a new two-element array on each read, primary first, holding the current field
        /// values.
        /// </summary>
        public EnemyGroupContext[] GroupContexts => new[]
        {
            primaryGroupContext,
            secondaryGroupContext,
        };
        
        public class EnemyGroupContext
        {
            /// <summary>
            /// Number of window closes the group still skips before it may promote or plan. A value
            /// stored as X - 1 is decremented in the same close, so X = 3 stores 2, and that close
            /// and the next two are skipped, with planning resuming on the third close after.
            /// </summary>
            public int cooldown;
            public readonly Func<IReadOnlyList<EnemyController>> getEnemies;
            
             private EnemyController currentlyFightingEnemy;

            public EnemyController CurrentlyFightingEnemy
            {
                // A dead enemy reads as null here, but the field keeps its reference until it is
                // set again.
                get => currentlyFightingEnemy != null && currentlyFightingEnemy.Entity.CurrentHealth > 0 ? currentlyFightingEnemy : null;
                set => currentlyFightingEnemy = value;
            }

            private EnemyController plannedEnemy;

            public EnemyController PlannedEnemy
            {
                get => plannedEnemy != null && plannedEnemy.Entity.CurrentHealth > 0 ? plannedEnemy : null;
                set => plannedEnemy = value;
            }
            
            public EnemyGroupContext(Func<IReadOnlyList<EnemyController>> getEnemies)
            {
                this.getEnemies = getEnemies;
            }
        }

        public NormalGroupBrain(IReadOnlyList<EnemyController> enemies, Player player,
            CharacterMovementNew obstructionDetectionMovement, GameConfig gameConfig,
            LayerMask groundLayer, LayerMask enemiesLayer)
        {
            AllEnemies = enemies;
            this.player = player;
            // A missing config leaves the cooldowns and pauses at GameConfig's defaults.
            this.gameConfig = gameConfig != null ? gameConfig : ScriptableObject.CreateInstance<GameConfig>();
            this.groundLayer = groundLayer;
            this.enemiesLayer = enemiesLayer;
            
            positionsInfoUpdateRepeatingAction = new RepeatingAction(UpdatePreferredPositions, 0.1f);

            // The test uses the parameter, so a null config takes the split branch. There, the
            // groups divide on UseSecondaryAIGroup and each can have its own fighter, allowing two
            // attackers at once. Otherwise every enemy is in the primary group and the secondary
            // one is always empty, so at most one enemy attacks.
            if (gameConfig == null || gameConfig.AllowMutlipleEnemiesAttackingAtOnce.GetValue(GlobalSettings.DifficultyLevel))
            {
                primaryGroupContext =
                    new EnemyGroupContext(() => enemies
                        .Where(x => x.AI.UseSecondaryAIGroup == false).ToArray());
                secondaryGroupContext =
                    new EnemyGroupContext(() => enemies
                        .Where(x => x.AI.UseSecondaryAIGroup == true).ToArray());
            }
            else
            {
                primaryGroupContext =
                    new EnemyGroupContext(() => enemies
                        .ToList());
                secondaryGroupContext =
                    new EnemyGroupContext(() => Array.Empty<EnemyController>());
            }
            
            
            // The evaluator receives a lambda returning the obstruction-detection movement rather
            // than the movement itself.
            offensivePositionsEvaluator = new OffensivePositionsEvaluator(
                groundLayer, () => obstructionDetectionMovement);
        }
        
        /// <summary>
        /// Draws the scan results stored by the last UpdatePreferredPositions, magenta for the
        /// first scan and cyan for the second.
        /// </summary>
        public void DrawGizmos()
        {
            if (offensivePositionEvaluationResult != null)
            {
                foreach (var rayScan in offensivePositionEvaluationResult.RayScansResults)
                {
                    Gizmos.color = Color.magenta.WithA(0.5f);
                    Gizmos.DrawLine(rayScan.Ray.origin, rayScan.Ray.origin + (rayScan.Ray.direction * rayScan.RaycastDistance));
                
                    Gizmos.color = Color.magenta;
                    foreach (var position in rayScan.Positions)
                    {
                        // Sphere radius scales with the position's weight, so weight 1 draws a 0.1
                        // sphere.
                        Gizmos.DrawSphere(position.Position, 0.1f * position.Weight);
                    }
                }
            }
            
            
            if (rangedEnemiesOffensivePositionEvaluationResult != null)
            {
                foreach (var rayScan in rangedEnemiesOffensivePositionEvaluationResult.RayScansResults)
                {
                    Gizmos.color = Color.cyan.WithA(0.5f);
                    Gizmos.DrawLine(rayScan.Ray.origin, rayScan.Ray.origin + (rayScan.Ray.direction * rayScan.RaycastDistance));
                
                    Gizmos.color = Color.cyan;
                    foreach (var position in rayScan.Positions)
                    {
                        Gizmos.DrawSphere(position.Position, 0.1f * position.Weight);
                    }
                }
            }
            


            foreach (var enemy in AllEnemies)
            {
                // Runs the full EnemyCanAttack check, including its path cast, for each enemy on
                // every gizmo draw.
                Gizmos.color = EnemyCanAttack(enemy) ? Color.green : Color.red;
                Gizmos.DrawSphere(enemy.transform.position + Vector3.up * 1.75f, 0.1f);
            }
        }

        public bool CanBeUsed() => AllEnemies.Count > 0;

        public void UpdateState()
        {
            positionsInfoUpdateRepeatingAction.Update(Time.deltaTime);
        }

        /// <summary>
        /// Only each group's fighting and planned enemies receive the beat, and all other enemies
        /// get nothing here.
        /// </summary>
        public void OnBeat(TimedEvent timedEvent)
        {
            OnBeatUpdateGroupContext(primaryGroupContext, timedEvent);
            OnBeatUpdateGroupContext(secondaryGroupContext, timedEvent);
        }
        
        private void OnBeatUpdateGroupContext(EnemyGroupContext enemyGroupContext, TimedEvent timedEvent)
        {
            if (enemyGroupContext.CurrentlyFightingEnemy != null)
            {
                enemyGroupContext.CurrentlyFightingEnemy.SequenceController.OnBeat(timedEvent);
            }
            if (enemyGroupContext.PlannedEnemy != null)
            {
                enemyGroupContext.PlannedEnemy.SequenceController.OnBeat(timedEvent);
            }
        }

        public void OnWindowClosed(TimedEvent timedEvent, TimeWindowManager.WindowResult windowResult)
        {
            // Positions are recomputed before either group changes, so preferred distances here
            // still reflect the fighters and planned enemies left by the previous close.
            UpdatePreferredPositions();
            
            OnWindowClosedUpdateGroup(primaryGroupContext, timedEvent, windowResult);
            OnWindowClosedUpdateGroup(secondaryGroupContext, timedEvent, windowResult);
        }

        public void InterruptSequences()
        {
            foreach (var groupContext in GroupContexts)
            {
                InterruptSequence(groupContext);
            }
        }
        
        /// <summary>
        /// Stops both active enemies of one group and starts the posture-break cooldown, stored
        /// minus one like the other cooldowns. Only the fighter has its warning hidden here.
        /// </summary>
        private void InterruptSequence(EnemyGroupContext groupContext)
        {
            if (groupContext.PlannedEnemy != null)
            {
                groupContext.PlannedEnemy.SequenceController.InterruptSequence(true);
                groupContext.PlannedEnemy = null;
            }
            if (groupContext.CurrentlyFightingEnemy != null)
            {
                groupContext.CurrentlyFightingEnemy.SequenceController.InterruptSequence(true);
                groupContext.CurrentlyFightingEnemy.FX.HideSequenceWarning();
                groupContext.CurrentlyFightingEnemy = null;
            }
            
            groupContext.cooldown = gameConfig.CooldownAfterPlayerPostureBreak.GetValue(GlobalSettings.DifficultyLevel) - 1;
        }
        
        private void OnWindowClosedUpdateGroup(EnemyGroupContext groupContext,
            TimedEvent timedEvent, TimeWindowManager.WindowResult windowResult)
        {
            var enemies = groupContext.getEnemies.Invoke();

            // A fighter marked interrupted during this window is treated like a player posture
            // break.
            bool hitStunEnemy = groupContext.CurrentlyFightingEnemy?.AI.MarkedInterrupted ?? false;
            bool applyPostureBreak = windowResult.PlayerPostureBreak || hitStunEnemy;

            // A planned enemy interrupted before it started is dropped and the between-enemies
            // cooldown begins.
            if (groupContext.PlannedEnemy != null &&
                groupContext.PlannedEnemy.AI.MarkedInterrupted)
            {
                groupContext.PlannedEnemy.FX.HideSequenceWarning();
                groupContext.PlannedEnemy = null;
                groupContext.cooldown = gameConfig.CooldownBetweenEnemies.GetValue(GlobalSettings.DifficultyLevel) - 1;
            }

            if (groupContext.CurrentlyFightingEnemy != null)
            {
                
                // An interrupted fighter does not advance, but it is still checked below for a
                // finished sequence or stun.
                if (groupContext.CurrentlyFightingEnemy.AI.MarkedInterrupted == false)
                {
                    groupContext.CurrentlyFightingEnemy.SequenceController.WindowCloseAdvanceState(
                        new EnemySequencesSystem.EnemySequenceAction.UpdateStateParams(timedEvent, windowResult, applyPostureBreak));
                }
                
                // A finished sequence or a running stun ends the fight and starts the
                // between-enemies cooldown.
                if (groupContext.CurrentlyFightingEnemy.SequenceController.IsSequenceFinished() ||
                    groupContext.CurrentlyFightingEnemy.Stun.IsInProgress())
                {
                    Debug.Log("Sequence finished");
                    
                    groupContext.CurrentlyFightingEnemy.FX.HideSequenceWarning();
                    groupContext.CurrentlyFightingEnemy = null;
                    groupContext.cooldown = gameConfig.CooldownBetweenEnemies.GetValue(GlobalSettings.DifficultyLevel) - 1;
                }
            }
            

            // Runs after the checks above, so the posture-break cooldown replaces any cooldown
            // they set.
            if (applyPostureBreak)
            {
                InterruptSequence(groupContext);
            }

            // Clears the flag only for this group's enemies, and only after every read above, so
            // each mark lasts one window.
            foreach (EnemyController enemy in enemies)
            {
                enemy.AI.MarkedInterrupted = false;
            }
            
            // Math.Max keeps a longer existing cooldown, and PauseAfterKill is stored without the
            // minus one. For example, a cooldown of 2 and a pause of 4 give 4, which becomes 3
            // below, so four closes are skipped in all.
            if (groupContext.PlannedEnemy == null && windowResult.KilledEnemies.Count > 0)
            {
                groupContext.cooldown = Mathf.Max(groupContext.cooldown, gameConfig.PauseAfterKill.GetValue(GlobalSettings.DifficultyLevel));
            }

            // While cooling down, nothing is promoted or planned this close.
            if (groupContext.cooldown > 0)
            {
                groupContext.cooldown--;
                return;
            }
            
            // A planned enemy becomes the fighter at the next close that is not cooling down, and
            // its sequence advances at once with posture break off.
            if (groupContext.PlannedEnemy != null)
            {
                groupContext.CurrentlyFightingEnemy = groupContext.PlannedEnemy;
                groupContext.PlannedEnemy = null;
                
                groupContext.CurrentlyFightingEnemy.SequenceController.WindowCloseAdvanceState(
                    new EnemySequencesSystem.EnemySequenceAction.UpdateStateParams(timedEvent, windowResult, false));
            }

            // Planning needs no fighter in this group and no stunned enemy in any group.
            if (groupContext.CurrentlyFightingEnemy == null &&
               AllEnemies.None(x => x.Stun.IsInProgress()))
            {
                var candidates = enemies;
                candidates = candidates.Where(EnemyCanAttack).ToList();
                
                if (candidates.Count == 0)
                {
                    return;
                }
                
                // Weight is attack desire, times 0.3 for an enemy on a hazard. For example, desire
                // 1.0 on a hazard weighs 0.3, below an off-hazard enemy with desire 0.5.
                groupContext.PlannedEnemy = candidates
                    .RandomElementWeighted(enemy => Utility.GetEnemyAttackDesire(enemy) * (enemy.AI.IsOnHazard() ? 0.3f : 1.0f));
                // Actions are prepared before the check, and the warning shows only if the
                // prepared sequence has non-idle actions.
                groupContext.PlannedEnemy.SequenceController.PrepareActions(timedEvent);
                
                if (groupContext.PlannedEnemy.SequenceController.SequenceContainsNonIdleActions())
                {
                    groupContext.PlannedEnemy.FX.ShowSequenceWarning();
                }
            }
        }
        
        /// <summary>
        /// Puts both groups on the between-enemies cooldown, stored minus one as elsewhere.
        /// </summary>
        public void RefreshCooldowns()
        {
            foreach (var groupContext in GroupContexts)
            {
                groupContext.cooldown = gameConfig.CooldownBetweenEnemies.GetValue(GlobalSettings.DifficultyLevel) - 1;
            }
        }

        /// <summary>
        /// Checks run in order: combat participation, no stun and a non-idle sequence. A ranged
        /// sequence then needs only a straight-line distance of 20 or less. Any other sequence
        /// needs a clear cast toward the player and a distance of 4.5 or less.
        /// </summary>
        private bool EnemyCanAttack(EnemyController enemy)
        {
            if (enemy.AI.ParticipateInCombat == false)
            {
                return false;
            }
            
            if (enemy.Stun.IsInProgress())
            {
                return false;
            }
            
            if (enemy.SequenceController.SequenceContainsNonIdleActions() == false)
            {
                return false;
            }

            if (enemy.SequenceController.SequenceContainsRangedAttack())
            {
                Vector3 direction = player.transform.position - enemy.transform.position;
                return direction.magnitude <= 20.0f;
            }


            Vector3 vectorToPlayer = player.transform.position - enemy.transform.position;

            float playerTargetingShift = 0.5f;
            // The cast against the ground and enemy layers stops 0.5 short of the player, so an
            // enemy 4 away casts 3.5.
            bool clearPath = enemy.GetComponent<CharacterMovementNew>().IsClearPath(vectorToPlayer.normalized,
                vectorToPlayer.magnitude - playerTargetingShift,
                groundLayer | enemiesLayer, out float _);

            return clearPath && vectorToPlayer.magnitude <= 4.5f + 0.0f;
        }

        private LayerMask groundLayer;
        private LayerMask enemiesLayer;
        
        private OffensivePositionsEvaluator offensivePositionsEvaluator;

        private EnemyGroupContext primaryGroupContext;
        private EnemyGroupContext secondaryGroupContext;
        /// <summary>
        /// Kept after each update for the gizmos and for the near-enemy lookup.
        /// </summary>
        private OffensivePositionsEvaluator.Result offensivePositionEvaluationResult;
        private OffensivePositionsEvaluator.Result rangedEnemiesOffensivePositionEvaluationResult;
        
        

        #region Positions Info Update
        private void UpdatePreferredPositions()
        {
            List<EnemyController> rangedEnemies = AllEnemies
                .Where(x => x.SequenceController.SequenceContainsRangedAttack()).ToList();

            // The first scan covers 16 angles from 1.25 to 5 units around the player and measures
            // with the character's cast.
            offensivePositionEvaluationResult = offensivePositionsEvaluator.EvaluateAttackingPositions(
                player.transform.position,
                anglesCovered: 16,
                maxDistance: 5f,
                minDistance: 1.25f,
                stepSize: 0.75f,
                height: 0.25f,
                validatePaths: false,
                useCharacterCast: true);
            
            

            // Holds enemies closer than 8 to the player, and these are spaced at least 70 apart in
            // angle and then given their own angle offsets.
            var distantEnemies = AllEnemies.Where(x => Vector3.Distance(x.transform.position, player.transform.position) < 8.0f).ToList();
            var enemyToAngle = Utility.CalculateSpacedOutAngles(distantEnemies, player.transform, 70.0f);
            
            
            // The keys are copied first so the dictionary can be written while looping.
            foreach (var enemy in enemyToAngle.Keys.ToList())
            {
                enemyToAngle[enemy] += enemy.AI.PreferredAngleOffset;
            }
            
            
            // The enemies at 8 or farther, handled apart from the bidding below.
            var nearEnemies = new HashSet<EnemyController>(AllEnemies.Except(distantEnemies));
            // True when either group has a fighter or a planned enemy, including one chosen at the
            // previous close.
            bool enemiesAttackInProgress = GroupContexts.Any(x =>
                x.CurrentlyFightingEnemy != null || x.PlannedEnemy != null);
            

            
            // Keys are compared by instance, so each enemy gets exactly one entry.
            var enemiesPreferredDistances = new Dictionary<EnemyController, float>(
                Unity.VisualScripting.ReferenceEqualityComparer<EnemyController>.Instance);
            
            foreach (var enemy in AllEnemies)
            {
                float preferredDistance;
                
                // Melee enemies that are fighting or planned aim for 2.0 to close in, while ranged
                // ones keep their aggression distance.
                if (!enemy.SequenceController.SequenceContainsRangedAttack() &&
                    GroupContexts.Any(x => enemy == x.CurrentlyFightingEnemy || enemy == x.PlannedEnemy))
                {
                    preferredDistance = 2.0f;
                }
                else
                {
                    switch (enemy.AI.AggressionLevel)
                    {
                        case AggressionLevel.LongDistance: preferredDistance = 8.0f; break;
                        case AggressionLevel.StandStill: preferredDistance = 0.0f; break;
                        case AggressionLevel.CloseDistance: preferredDistance = 3.25f; break;
                        case AggressionLevel.MediumDistance: preferredDistance = 4.0f; break;
                        // Any aggression level not listed throws here and aborts the whole update.
                        default: throw new NotImplementedException();
                    }

                    // Other enemies hang back during an attack, close from 3.25 to 4.5 and medium
                    // from 4.0 to 4.75.
                    if (enemiesAttackInProgress)
                    {
                        switch (enemy.AI.AggressionLevel)
                        {
                            case AggressionLevel.CloseDistance:
                                preferredDistance += 1.25f;
                                break;
                            case AggressionLevel.MediumDistance:
                                preferredDistance += 0.75f;
                                break;
                        }
                    }

                    // A boss with an active barrier stays at least 6 away.
                    if (enemy.AI.IsBoss && enemy.CombatToolkit.Barrier.Active)
                        preferredDistance = Mathf.Max(preferredDistance, 6);
                }
                
                enemiesPreferredDistances.Add(enemy, preferredDistance);
            }

            foreach (var enemy in enemiesPreferredDistances.Keys.ToList())
            {
                // The per-enemy offset is added last, after every rule above, including the boss
                // minimum.
                enemiesPreferredDistances[enemy] += enemy.AI.PreferredDistanceOffset;
            }

            
            (OffensivePositionsEvaluator.OffensivePosition Position, float Value) GetBestPosition(
                OffensivePositionsEvaluator.RayScanResult rayScanResult, EnemyController enemy,
                float areaCostImportance)
            {
                // Picks the ray's position with the highest score, based on distance error from
                // the enemy's preferred distance and on area cost.
                return rayScanResult.Positions.Select(x => (x, GetValue(x))).MaxBy(x => x.Item2);

                float GetValue(OffensivePositionsEvaluator.OffensivePosition offensivePosition)
                {
                    float error = Mathf.Abs((player.transform.position - offensivePosition.Position).magnitude -
                                            enemiesPreferredDistances[enemy]);

                    // Worked example: an error of 5 gives sqrt(5 / 20) = 0.5, then 1 - 0.5 = 0.5,
                    // and 0.5 to the power 1.25 is about 0.42, while any error of 20 or more
                    // scores 0. The second factor with importance 0.5 is 1 at AreaCost 1 and 0.75
                    // at AreaCost 2.
                    return Mathf.Pow(1.0f - Mathf.Clamp01(Mathf.Pow(error / 20.0f, 0.5f)), 1.25f) * 
                           Mathf.Lerp(1.0f - areaCostImportance, 1.0f, 1.0f / offensivePosition.AreaCost);
                }
            }
            

            (OffensivePositionsEvaluator.OffensivePosition Position, float Value) GetBestPositionForNonRanged(
                OffensivePositionsEvaluator.RayScanResult rayScanResult, EnemyController enemy)
            {
                return GetBestPosition(rayScanResult, enemy, 0.5f);
            }

            (OffensivePositionsEvaluator.OffensivePosition Position, float Value) GetBestPositionForRanged(
                OffensivePositionsEvaluator.RayScanResult rayScanResult, EnemyController enemy)
            {
                return GetBestPosition(rayScanResult, enemy, 0.5f);
            }


            // Assigns rays from the first scan to the enemies closer than 8, guided by their
            // spaced-out angles.
            var raysAssignment = new BiddingBasedRaysAssignment(player);
            var assignments = raysAssignment.Assign(offensivePositionEvaluationResult, distantEnemies,
                     Array.Empty<OffensivePositionsEvaluator.RayScanResult>(), enemyToAngle, GetBestPositionForNonRanged);
            
            foreach (var (enemy, raycastResult) in assignments)
            {
                var (position, _) = GetBestPositionForNonRanged(raycastResult, enemy);
                enemy.AI.SetTargetDestination(position.Position);
            }

            // Each enemy at 8 or more takes the non-empty ray nearest in angle to its bearing from
            // the player, and several enemies may share a ray. With no such ray, its destination
            // is left unchanged.
            foreach (var enemy in nearEnemies)
            {
                var scanResult = offensivePositionEvaluationResult.RayScansResults
                    .Where(x => x.Positions.Count > 0)
                    .MinBy(x => Vector3.Angle(x.Ray.direction, enemy.transform.position - player.transform.position));

                if (scanResult != null)
                {
                    var (position, _) = GetBestPositionForNonRanged(scanResult, enemy);
                    enemy.AI.SetTargetDestination(position.Position);
                }
            }
            
            
            // This second scan reaches 8.5 from the player, with its own tuning values, and
            // measures along plain rays instead of the character's cast. The bidding below assigns
            // its positions.
            rangedEnemiesOffensivePositionEvaluationResult = offensivePositionsEvaluator.EvaluateAttackingPositions(
                player.transform.position,
                anglesCovered: 16,
                maxDistance: 8.5f,
                minDistance: 1.25f,
                stepSize: 1.25f,
                height: 1.25f,
                validatePaths: true,
                useCharacterCast: false);

            // Ranged enemies bid without angle hints. For an enemy assigned here, this destination
            // is the last one set in the pass.
            var rangedAssignment = new BiddingBasedRaysAssignment(player);
            var rangerAssignments = rangedAssignment.Assign(rangedEnemiesOffensivePositionEvaluationResult, rangedEnemies,
                Array.Empty<OffensivePositionsEvaluator.RayScanResult>(), new Dictionary<EnemyController, float>(), GetBestPositionForRanged);
            
            foreach (var (enemy, raycastResult) in rangerAssignments)
            {
                var (position, _) = GetBestPositionForRanged(raycastResult, enemy);
                enemy.AI.SetTargetDestination(position.Position);
            }
        }
        
        private void SpaceOutEnemies(List<EnemyController> enemies, float minAngle)
        {
            var angles = Utility.CalculateSpacedOutAngles(enemies, player.transform, minAngle);
        }
        #endregion
    }
}
