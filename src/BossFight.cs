/*
 * Runs a rhythm-driven boss fight made of phases. StartBossFight spawns the boss, subscribes to
 * the time window manager's window-closed and half-beat events, and starts phase 0. Each phase
 * sets health and balance limits, schedules its song and triggers its event (summoned enemies or
 * grenade steps) while the boss sits behind a barrier. Window closures advance that event and
 * start the QTE when the boss is off balance, and Update polls the QTE, applies its hits as
 * damage, then replays the event, starts the next phase or finishes. The second class maps beat
 * numbers to boss actions by chaining randomly chosen action sets. Configure must be called before
 * StartBossFight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using NaughtyAttributes;
using ValvaZa.DiscoSamurai.BossFights;
using MibeNo.Audio;
using MibeNo.Dialogues;
using MibeNo.MovementSystems;
using MibeNo.Utility;
using UnityEngine;
using Utility;
using ValvaZa.DiscoSamurai;
using static BossFightConfig;
using EnemySequencesSystem;
using MibeNo;

/// <summary>
/// Upravena trida, nebude spouset cutscenu s cernymi pruhy diky time pressure (escapuje se velmi rychle).
/// - Tyto pruhy se budou zobrazovat pouze pri baterkovem QTE, tzn. dostane se do pruhu rychle i bez time pressure.
/// </summary>
public class BossFight : MonoBehaviour
{
    // Nastaveni prechodu do endingu
    [Header("Transition to ending")]
    [SerializeField] private Ease toEndingCutEaseIn = Ease.OutQuad;
    [SerializeField] private Ease toEndingCutEaseOut = Ease.InQuad;
    /// <summary>
    /// Passed with the two eases to TriangleCutUI.ShowTransition, both for the ending transition in
    /// Update and for the play-mode debug button.
    /// </summary>
    [SerializeField] private float toEndingCutDuration = 0.2f;
    [SerializeField] private float toEndingCutPauseDuration = 0.1f;

    /// <summary>
    /// Receives its dependencies in StartBossFight; OnWindowClosed starts it with Initiate and
    /// Update polls UpdateState on every unpaused frame.
    /// </summary>
    [SerializeField] private BossQTE qte;
    [SerializeField] private SoundEffect grenadesThrowSound;
    [SerializeField] private SoundEffect musicTransitionSound;
    /// <summary>
    /// Instantiated as a child of this object only when the config asks for the ending; the
    /// ending's completion callback ends the fight.
    /// </summary>
    [SerializeField] private LastBossFightEnding endingPrefab;

    private CommonScenarioUtility commonScenarioUtility;
    private CombatManager combatManager;
    private RythmContext rhythmContext;
    private Level level;
    private DefaultLevelInstance levelInstance;
    private BossStatusUI bossStatusUI;
    private GameplayUI gameplayUI;
    private CinematicBars cinematicBars;

    private BossFightConfig config;
    private EnemyController bossEnemy;

    /// <summary>
    /// Invoked through OnFinish when the last phase is done, either at once or after the ending
    /// sequence completes.
    /// </summary>
    private Action onFinished;

    /// <summary>
    /// started gates the unsubscribe and QTE cleanup in Cancel; canceled and finished make Update
    /// return early, so nothing runs after the fight is over.
    /// </summary>
    private bool started;
    private bool canceled;
    /// <summary>
    /// Index into config.Phases; it only grows, by one each time Update starts the next phase.
    /// </summary>
    private int bossPhase;
    private bool finished;

    // --------

    private TimeWindowManager TimeWindowManager => rhythmContext.TimeWindowManager;

    /// <summary>
    /// Window closures left before the boss gets its own action sequence in a summon-enemies phase;
    /// it is set to 2, so the sequence is assigned on the second closure that finds summoned
    /// enemies alive behind the barrier.
    /// </summary>
    private int bossOnPhaseStartDelay;

    /// <summary>
    /// Position in the grenade phase's step list; it starts below zero so the first window closure
    /// only looks ahead to step 0.
    /// </summary>
    private int currentGrenadesSpawnStepIndex;
    /// <summary>
    /// True from the start of a grenade phase until all steps have run and no grenade throw routine
    /// is left, at which point the boss loses its barrier.
    /// </summary>
    private bool grenadesSpawningInProgress;

    /// <summary>
    /// These flags are set directly or from a dialogue's completion callback and are consumed in
    /// Update, where the next phase or the finish actually runs.
    /// </summary>
    private bool startNextPhaseScheduled;
    private bool finishScheduled;

    /// <summary>
    /// Enemies from the current summon event; each removes itself on death, and an empty list at a
    /// window closure ends the boss's invulnerability.
    /// </summary>
    private List<EnemyController> summonedEnemies = new();

    /// <summary>
    /// Set when a half beat found the boss off balance, so the following window closure starts the
    /// QTE even if ShouldStartQte no longer holds by then.
    /// </summary>
    private bool halfBeatScheduledQte;

    // --------

    public void Configure(CombatManager combatManager, RythmContext rhythmContext, Level level, DefaultLevelInstance levelInstance, BossFightConfig config)
    {
        // StartBossFight, Cancel and OnDestroy all read these references, so this must run before
        // any of them.
        this.combatManager = combatManager;
        this.rhythmContext = rhythmContext;
        this.level = level;
        this.levelInstance = levelInstance;
        this.config = config;
    }

    public void StartBossFight(CommonScenarioUtility commonScenarioUtility, Action onFinished)
    {
        this.commonScenarioUtility = commonScenarioUtility;
        this.onFinished = onFinished;
        // Marks the fight as live, so Cancel knows to interrupt the QTE and remove the handlers.
        started = true;

        gameplayUI = Singleton<GameplayManager>.GetInstance().GameplayUI;
        cinematicBars = gameplayUI.CinematicBars;

        // Beats from the shared timed events queue reach OnBeat through this consumer, which is
        // added to this object and is destroyed along with it.
        TimedEventsQueueConsumer timedEventsConsumer = gameObject.AddComponent<TimedEventsQueueConsumer>();
        timedEventsConsumer.Init(rhythmContext.TimedEventsQueue, rhythmContext.TimeContext, rhythmContext.LatencySettings);
        timedEventsConsumer.RegisterEventAction(OnBeat);

        bossPhase = 0;
        // These handlers drive the phase events and the QTE; they are removed in OnDestroy, in
        // Cancel and when the fight finishes.
        TimeWindowManager.OnWindowClosedWArgs += OnWindowClosed;
        TimeWindowManager.OnHalfBeatEvaluated += OnHalfBeatEvaluated;

        combatManager.CustomCombatInProgress = true;
        // Skipped when PrespawnBoss already placed the boss; otherwise the boss fades in instead
        // of appearing at once.
        if (bossEnemy == null)
            SpawnBoss(false);

        bossEnemy.EnterCombat();

        bossStatusUI = gameplayUI.BossStatusUI;
        bossStatusUI.PrioritizeStaminaBar();
        bossStatusUI.Show();

        qte.SetDependencies(rhythmContext, combatManager, bossStatusUI, commonScenarioUtility);
        commonScenarioUtility.CombatStart(combatManager.Player.GetComponent<Player>(), false, false);

        // Phase setup needs bossStatusUI and the QTE's dependencies, so it comes last.
        StartPhase(0);
    }

    private void OnDestroy()
    {
        // Removing a handler that was never added does nothing on a C# event, so this runs whether
        // or not the fight started.
        TimeWindowManager.OnWindowClosedWArgs -= OnWindowClosed;
        TimeWindowManager.OnHalfBeatEvaluated -= OnHalfBeatEvaluated;

        combatManager.CustomCombatInProgress = false;
    }

    public void Cancel()
    {
        canceled = true;

        if (bossEnemy != null)
        {
            bossEnemy.gameObject.SetActive(false);
            Destroy(bossEnemy.gameObject);
        }

        if (summonedEnemies != null)
        {
            combatManager.EnemySpawner.DestroySpawnedEnemies();
        }

        // The handlers, the QTE and the cinematic bars are only in use once StartBossFight has
        // run, so their cleanup is guarded by started.
        if (started)
        {
            qte.Interrupt();
            TimeWindowManager.OnWindowClosedWArgs -= OnWindowClosed;
            TimeWindowManager.OnHalfBeatEvaluated -= OnHalfBeatEvaluated;
            combatManager.CustomCombatInProgress = false;
            cinematicBars.Hide();
        }
    }

    private void StartPhase(int phase)
    {
        bossPhase = phase;

        // The maximums are set before Restore is called below, so the restore runs against this
        // phase's limits.
        ApplyPhaseConfig(bossEnemy, phase);

        // The song and the transition sound are both scheduled at the DSP time of the next queued
        // timed event; only phase 0 starts with the song's intro.
        double dspTime = rhythmContext.TimedEventsQueue.NextEvent.DspTime;
        FadeableSegmentedSongPlayer.SongStartConfig songStartConfig = new()
        {
            FadeConfig = new()
            {
                Duration = .2f
            },
            StartDspTime = dspTime,
            StartWithIntro = phase == 0
        };

        // Maps each song clip to its action set for the music director; a clip listed twice would
        // make ToDictionary throw.
        Dictionary<AudioClip, EnemyActionDefinition[]> actions = config.Phases[bossPhase].SongActionsMapping.ClipsMappings
            .ToDictionary(x => x.Clip, x => x.Actions);
        // RestartCustomSong only takes effect in phase 0.
        Singleton<GameplayManager>.GetInstance().GameplayLogic.MusicDirector.StartBossSong(level, config.Phases[phase].Song, (config.RestartCustomSong && phase == 0), actions, songStartConfig);

        musicTransitionSound.PlayScheduled(dspTime);

        bossEnemy.GetComponent<Entity>().Restore();
        gameplayUI.GameplayUIController.RequireStatusUI(true, true);
        bossStatusUI.PrioritizeStaminaBar();

        // For a summon-enemies or grenades event, the boss starts the phase behind its barrier.
        StartBossFightEvent();
    }

    private void StartBossFightEvent()
    {
        // Also called from Update after a QTE that leaves the boss alive, so the same event
        // replays within a phase.
        BossFightEventContainer bossEvent = config.Phases[bossPhase].PhaseEvent;
        if (bossEvent.EventType == BossFightEventType.SummonEnemies)
        {
            BossFightSummonEnemiesEvent summonEnemiesConfig = bossEvent.SummonEnemiesEvent;

            BossEnterInvulnerability();
            bossOnPhaseStartDelay = 2;

            // enemies
            Vector3 playerPosition = combatManager.Player.transform.position;
            // Spawn points come ordered by GetSpawnPointsPrioritized from the player's position,
            // with the boss position as the second argument, and are used round-robin: 5 enemies
            // over 3 points use points 0, 1, 2, 0, 1.
            List<SpawnPoint> spawnPoints = combatManager.CurrentEnemyGroupsSpawner.SpawnPoints
                .GetSpawnPointsPrioritized(playerPosition, new[] { bossEnemy.CharacterMovement.Position })
                .ToList();

            // Null entries in the config are skipped, so they don't advance the spawn point index.
            IEnumerable<EnemyDefinition> enemiesToSpawn = summonEnemiesConfig.Enemies.Where(x => x != null);

            combatManager.EnemiesDirector.NormalGroupBrain.RefreshCooldowns();
            int i = 0;
            foreach (EnemyDefinition enemyToSpawn in enemiesToSpawn)
            {
                SpawnPoint spawnPoint = spawnPoints[i % spawnPoints.Count];
                EnemyController spawnedEnemy = enemyToSpawn.Spawn(combatManager.EnemySpawner);

                summonedEnemies.Add(spawnedEnemy);
                // Each foreach iteration has its own spawnedEnemy variable, so each death handler
                // removes the right enemy.
                spawnedEnemy.Entity.OnDied += () => { summonedEnemies.Remove(spawnedEnemy); };

                // Combat and movement are enabled only in the spawn point's callback.
                spawnPoint.Spawn(new EnemyController[] { spawnedEnemy }, (enemy) =>
                {
                    enemy.EnterCombat();
                    enemy.EnableMovement();
                });
                i++;
            }
        }
        else if (bossEvent.EventType == BossFightEventType.SpawnGrenades)
        {
            // With one lead step the index starts at -2: the first window closure raises it to -1
            // and looks ahead to step 0.
            int firstStepsCount = 1;
            currentGrenadesSpawnStepIndex = -1 - firstStepsCount;

            BossEnterInvulnerability();

            grenadesSpawningInProgress = true;
        }
    }

    private void BossEnterInvulnerability()
    {
        // Takes the boss out of combat, raises its barrier and gives it an empty sequence that is
        // not song-based; while the barrier is up, OnBeat feeds this sequence controller, and in
        // summon phases OnWindowClosed later assigns the event's boss actions.
        bossEnemy.AI.ParticipateInCombat = false;
        bossEnemy.CombatToolkit.Barrier.Activate(1f);

        bossEnemy.SequenceController.SongBased = false;
        bossEnemy.SequenceController.SetSequence(Array.Empty<EnemyActionDefinition>());
        bossEnemy.SequenceController.PrepareActions(rhythmContext.TimedEventsQueue.LastRemovedEvent);
    }

    private void BossExitInvulnerability(TimedEvent timedEvent)
    {
        // Reverses BossEnterInvulnerability: the running sequence is interrupted, the controller
        // returns to song-based actions from the given timed event, and the music director is
        // reconfigured with the same clip mapping StartPhase built.
        bossEnemy.AI.ParticipateInCombat = true;
        bossEnemy.CombatToolkit.Barrier.Deactivate();

        Dictionary<AudioClip, EnemyActionDefinition[]> actions = config.Phases[bossPhase].SongActionsMapping.ClipsMappings
            .ToDictionary(x => x.Clip, x => x.Actions);
        Singleton<GameplayManager>.GetInstance().GameplayLogic.MusicDirector.ConfigureBossSongOnBossStartAttacking(level, timedEvent, actions);

        bossEnemy.SequenceController.InterruptSequence(true);
        bossEnemy.SequenceController.SongBased = true;
        bossEnemy.SequenceController.SetSequence(Array.Empty<EnemyActionDefinition>());
        bossEnemy.SequenceController.PrepareActions(timedEvent);
    }

    public void PrespawnBoss()
    {
        // Spawns without the fade, so the boss is already in the arena when StartBossFight runs;
        // that call then reuses it.
        SpawnBoss(true);
    }

    public void SpawnBoss(bool instant)
    {
        // Keeps one boss per fight, so PrespawnBoss followed by StartBossFight spawns only once.
        if (bossEnemy != null)
            return;

        bossEnemy = config.Boss.Spawn(combatManager.EnemySpawner);

        if (!instant)
        {
            bossEnemy.FX.MakeInvisible();
            bossEnemy.FX.FadeIn(0.4f);
        }

        // Spawn point comes from arena if provided; otherwise fall back to closest/prioritized group spawn point
        ISpawnPoint spawnPoint = config.BossSpawnpoint != null
            ? (GameManager.Instance.LevelsPlayer.CurrentLevel as DefaultLevel).LevelInstance.Arena.EnemySpawner.CreateSpawnpointAtTransform(config.BossSpawnpoint)
            : combatManager.CurrentEnemyGroupsSpawner.SpawnPoints.GetSpawnPointsPrioritized(combatManager.Player.transform.position, null)
                .First();

        bossEnemy.CharacterMovement.PutAtPosition(spawnPoint.Position);

        // The direction from boss to player is normalized for FaceDirection, so the boss faces the
        // player on arrival.
        Vector3 bossDirection = combatManager.Player.transform.position - bossEnemy.CharacterMovement.Position;
        bossEnemy.GetComponent<CharacterDirection>().FaceDirection(bossDirection.normalized, false);

        bossEnemy.SequenceController.SongBased = true;
        bossEnemy.GetComponent<CharacterControllerKnockbackable>().Resistance = 0.25f;
        bossEnemy.GetComponent<EnemyAttackResponder>().AlwaysParry = true;

        Balance bossBalance = bossEnemy.GetComponent<Balance>();
        // The handler reads bossStatusUI when it fires, so a prespawned boss works as long as its
        // balance first changes after StartBossFight assigns the UI.
        bossBalance.OnChanged += () => bossStatusUI.SetStaminaBarValue(bossEnemy.GetComponent<Balance>().CurrentValue);

        if (config.DespawnInsteadOfDeath)
            bossEnemy.EnemyEntityBehaviour.SetCustomDeath(bossEnemy.DespawnDeathAction);
    }

    private void ApplyPhaseConfig(EnemyController enemy, int phaseIndex)
    {
        // Called at every phase start; the status bars get the entity's resulting maximums rather
        // than the raw config values.
        enemy.Entity.SetMaxHealth(config.Phases[phaseIndex].MaxHealth);
        enemy.GetComponent<Balance>().SetMaxBalance(config.Phases[phaseIndex].MaxBalance);

        bossStatusUI.SetHealthBarMax(enemy.Entity.MaxHealth);
        bossStatusUI.SetStaminaBarMax(enemy.GetComponent<Balance>().MaxValue);
    }

    // update

    private void Update()
    {
        // Update does nothing while the game is paused or once the fight is finished or canceled.
        GameplayManager gm = Singleton<GameplayManager>.GetInstance();
        if (gm == null)
            return;
        if (gm.Paused) return;
        if (finished || canceled)
            return;

        // Points from player to boss; it is the damage direction and, scaled by 12, the knockback
        // that pushes the boss away from the player.
        Vector3 attackDirection = (bossEnemy.transform.position - combatManager.Player.transform.position).normalized;
        var dialogueManager = gm.DialogueManager;

        // Ended is reported once the QTE completes; its SuccessfulHits count is the damage passed
        // to DealDamage, so 3 hits deal 3.
        var result = qte.UpdateState();
        if (result.Ended)
        {
            bossEnemy.GetComponent<Entity>().DealDamage(result.SuccessfulHits, attackDirection.TopDown3DTo2D(), false, false);

            bossStatusUI.SetHealthBarValue(bossEnemy.Entity.CurrentHealth);
            bossStatusUI.PrioritizeStaminaBar();

            bossEnemy.Vulnerability.NotifyVulnerabilityUsed();

            // If the boss survives, its balance and stun recovery reset, the status UI returns and
            // the phase event replays.
            if (bossEnemy.Entity.CurrentHealth > 0)
            {
                bossEnemy.GetComponent<Balance>().Restore();
                bossEnemy.GetComponentInChildren<Stun>().StartRecovery(false);

                gameplayUI.GameplayUIController.RequireStatusUI(true, true);
                StartBossFightEvent();
            }
            else
            {
                // If phases remain, the next one starts through startNextPhaseScheduled, after the
                // phase's dialogue if one is configured; the boss stands still and stays out of
                // combat during that dialogue.
                if (bossPhase + 1 < config.Phases.Length)
                {
                    bossEnemy.GetComponentInChildren<Stun>().StartRecovery(false);
                    bossEnemy.GetComponent<IKnockbackable>().Knockback(attackDirection * 12);

                    if (config.Phases[bossPhase].DialogueOnFinish != null)
                    {
                        bossEnemy.AI.SetAggressionLevel(EnemyAISystems.AggressionLevel.StandStill);
                        bossEnemy.AI.ParticipateInCombat = false;

                        Dialogue dialogue = config.Phases[bossPhase].DialogueOnFinish.CreateDialogue();

                        dialogueManager.ShowDialogue(dialogue, () =>
                        {
                            startNextPhaseScheduled = true;
                        });
                    }
                    else
                    {
                        startNextPhaseScheduled = true;
                    }
                }
                else
                {
                    // In the last phase the boss is stopped and shown with its tired idle, and the
                    // fight finishes after the optional dialogue.
                    bossEnemy.GetComponentInChildren<Stun>().StartRecovery(false);
                    bossEnemy.GetComponent<IKnockbackable>().Knockback(attackDirection * 12);

                    bossEnemy.AI.SetAggressionLevel(EnemyAISystems.AggressionLevel.StandStill);
                    bossEnemy.AI.ParticipateInCombat = false;
                    bossEnemy.CharacterMovement.IdleAnimationOverride = bossEnemy.CharacterAnimations.IdleTired;

                    if (config.Phases[bossPhase].DialogueOnFinish != null)
                    {
                        Dialogue dialogue = config.Phases[bossPhase].DialogueOnFinish.CreateDialogue();

                        dialogueManager.ShowDialogue(dialogue, () =>
                        {
                            finishScheduled = true;
                        });
                    }
                    else
                    {
                        finishScheduled = true;
                    }
                }
            }

            // The QTE showed the bars in OnWindowClosed, and they are hidden whatever the outcome.
            cinematicBars.Hide();
        }

        // Without dialogue the flag was set above in this same call, so the next phase starts on
        // the frame the QTE ended; otherwise it starts on the next Update after the dialogue
        // callback.
        if (startNextPhaseScheduled)
        {
            bossEnemy.GetComponent<Balance>().Restore();

            startNextPhaseScheduled = false;
            // Undoes the stand-still and non-participation set for the dialogue before the new
            // phase begins.
            bossEnemy.AI.SetAggressionLevel(EnemyAISystems.AggressionLevel.CloseDistance);
            bossEnemy.AI.ParticipateInCombat = true;
            StartPhase(bossPhase + 1);
        }

        if (finishScheduled)
        {
            finishScheduled = false;
            // finished stops all later Update work, and the handlers are removed, so no QTE or
            // phase event can start during the ending.
            finished = true;

            TimeWindowManager.OnWindowClosedWArgs -= OnWindowClosed;
            TimeWindowManager.OnHalfBeatEvaluated -= OnHalfBeatEvaluated;

            commonScenarioUtility.CombatFinish(combatManager.Player.GetComponent<Player>());
            bossStatusUI.Hide();
            gameplayUI.GameplayUIController.UnrequireStatusUI();

            // Vetve ukonceni klasiky a konce ve videu
            if (config.ShowEnding)
            {
                // With an ending, the triangle cut covers the switch, and onFinished waits until
                // the ending sequence reports completion.
                gameplayUI.TriangleCutUI.ShowTransition(toEndingCutDuration, toEndingCutPauseDuration, toEndingCutEaseIn, toEndingCutEaseOut, () =>
                {
                    Player player = combatManager.Player.GetComponent<Player>();
                    var inputsDispatcher = Singleton<GameplayManager>.GetInstance().InputsDispatcher;

                    LastBossFightEnding ending = Instantiate(endingPrefab, transform);
                    ending.StartSequence(player, levelInstance, bossEnemy, dialogueManager, inputsDispatcher, gameplayUI, config.EndingConfig, () =>
                    {
                        OnFinish();
                    });
                });
            }
            else
            {
                // Without an ending, DealDamage runs again with the same hit count and true as its
                // third argument, then the fight ends at once.
                bossEnemy.GetComponent<Entity>().DealDamage(result.SuccessfulHits, attackDirection.TopDown3DTo2D(), true, false);
                OnFinish();
            }

        }
    }

    private void OnFinish()
    {
        // Clears the custom combat flag set in StartBossFight, then notifies the caller.
        combatManager.CustomCombatInProgress = false;
        onFinished?.Invoke();
    }

    private void OnBeat(TimedEvent timedEvent)
    {
        // Beats reach the sequence controller only while the barrier is up, which is when
        // BossEnterInvulnerability made it not song-based.
        if (bossEnemy.CombatToolkit.Barrier.Active)
            bossEnemy.SequenceController.OnBeat(timedEvent);
    }

    private void OnHalfBeatEvaluated(TimeWindowManager.HalfBeatResult halfBeatResult)
    {
        // When the boss is off balance at a half beat, the player is locked, the queue's next
        // event is passed to IgnoreEvent, and the flag makes the following window closure start
        // the QTE.
        if (ShouldStartQte())
        {
            qte.LockPlayer();
            halfBeatScheduledQte = true;
            rhythmContext.TimeWindowManager.IgnoreEvent(rhythmContext.TimedEventsQueue.NextEvent);
        }
    }

    private bool ShouldStartQte()
    {
        // A QTE can start only when none is running and the boss's balance is broken.
        return !qte.InProgress && bossEnemy.GetComponent<Balance>().OffBalance;
    }

    private void OnWindowClosed(TimeWindowManager.WindowResult result)
    {
        // Starting the QTE also stuns the boss with Stun.Perform(30), hides the status UI, shows
        // the cinematic bars and gives the health bar priority.
        if (ShouldStartQte() || halfBeatScheduledQte)
        {
            halfBeatScheduledQte = false;

            bool[] halfBeats = config.Phases[bossPhase].Qte.HalfBeatBasedRhythm;
            bossEnemy.GetComponent<EnemyController>().Stun.Perform(30);

            DefaultLevel defaultLevel = level as DefaultLevel;
            // The tutorial shows only in phase 0 of a DefaultLevel, when the config enables it and
            // it has not been shown yet; the callback records that it was shown.
            bool showNeededTutorial = config.ShowTutorial && defaultLevel != null && !defaultLevel.LoadLevelContext.ShownBossQteTutorial && bossPhase == 0;

            qte.Initiate(result.TimedEvent, halfBeats, bossEnemy, showNeededTutorial, () => defaultLevel?.LoadLevelContext.NotifyBossTutorialShown());

            cinematicBars.Show();
            gameplayUI.GameplayUIController.UnrequireStatusUI();

            bossStatusUI.PrioritizeHealthBar();
        }

        // The phase event advances here on every window closure, after any QTE start.
        if (config.Phases[bossPhase].PhaseEvent.EventType == BossFightEventType.SummonEnemies)
        {
            // In a summon phase nothing happens once the barrier is down; while it is up, the boss
            // leaves invulnerability at the first closure with no summoned enemy alive, and
            // otherwise its sequence advances and restarts when it finishes, as long as the player
            // has health left.
            if (bossEnemy.CombatToolkit.Barrier.Active)
            {
                if (summonedEnemies.Count == 0)
                {
                    BossExitInvulnerability(result.TimedEvent);
                }
                else
                {
                    if (bossOnPhaseStartDelay > 0)
                    {
                        bossOnPhaseStartDelay--;

                        if (bossOnPhaseStartDelay == 0)
                        {
                            bossEnemy.SequenceController.SetSequence(config.Phases[bossPhase].PhaseEvent.SummonEnemiesEvent.BossActions);
                            bossEnemy.SequenceController.PrepareActions(result.TimedEvent);
                        }
                    }

                    bossEnemy.SequenceController.WindowCloseAdvanceState(new(result.TimedEvent, result, false));

                    if (bossEnemy.SequenceController.IsSequenceFinished() && combatManager.Player.GetComponent<Player>().Entity.CurrentHealth > 0)
                    {
                        bossEnemy.SequenceController.PrepareActions(result.TimedEvent);
                    }
                }
            }

        }
        else if (config.Phases[bossPhase].PhaseEvent.EventType == BossFightEventType.SpawnGrenades)
        {
            // This local shadows the field, so the field is reached through this.config.
            BossFightGrenadesSpawnEvent config = this.config.Phases[bossPhase].PhaseEvent.SpawnGrenadesEvent;
            // Each closure moves one step: with 3 steps the index goes -1, 0, 1, 2 over four
            // closures, looking ahead to steps 0, 1, 2 and none, and later closures take the else
            // branch.
            if (currentGrenadesSpawnStepIndex < config.Steps.Count - 1)
            {
                currentGrenadesSpawnStepIndex++;

                int nextEventStepIndex = currentGrenadesSpawnStepIndex + 1;
                // ElementAtOrDefault returns null past the end, which the null check below handles
                // after the last step.
                var nextStep = config.Steps.ElementAtOrDefault(nextEventStepIndex);

                if (nextStep != null && nextStep.StepType == GrenadesSpawnStepType.Spawn)
                {
                    // The wind-up plays now; the throw itself waits for the next timed event.
                    bossEnemy.UniversalSimpleAction.Perform(() => bossEnemy.CharacterAnimations.GrenadeAttack_Prepare.Play(), 1);

                    TimedEvent nextTimedEvent = rhythmContext.TimedEventsQueue.TimedEvents.GetNextItem(result.TimedEvent);

                    // Converts the event's target time from the game timeline to the audio DSP
                    // clock: DSP 100.0 at frame start, target 12.5 and frame-start time 12.0 give
                    // 100.5, so both sounds land on that event.
                    double dspTime = SmoothDSP.ValueOnFrameStart + (nextTimedEvent.TimeRange.TargetTime - rhythmContext.TimeContext.TimeAtFrameStart);
                    combatManager.GrenadeThrowRoutinePrefab.ScheduleStartSound(dspTime);
                    grenadesThrowSound.PlayScheduled(dspTime);

                    // Throws start when the next timed event reaches its target time, from the
                    // boss position offset by Vector3.one; each group's first grenade gets
                    // firstSpawnInGroup true and the rest get false.
                    nextTimedEvent.OnTargetTimeReached += () =>
                    {
                        bossEnemy.UniversalSimpleAction.Perform(() => bossEnemy.CharacterAnimations.GrenadeAttack_Attack.Play(), rhythmContext.BeatSystem.SecondsPerBeat);

                        if (nextEventStepIndex >= 0)
                        {
                            var step = nextStep;
                            if (step.StepType == GrenadesSpawnStepType.Spawn)
                            {
                                foreach (var groupToSpawn in step.GroupsToSpawn)
                                {
                                    bool firstSpawnInGroup = true;
                                    foreach (var position in groupToSpawn.GrenadesPositions)
                                    {
                                        Instantiate(combatManager.GrenadeThrowRoutinePrefab, transform).PerformThrow(combatManager, rhythmContext,
                                            bossEnemy.transform.position + Vector3.one, position.transform.position, rhythmContext.TimeContext.TimeAtFrameStart, nextTimedEvent, GameManager.Instance.GameConfig.GrenadeExplosionDelay, firstSpawnInGroup);
                                        firstSpawnInGroup = false;
                                    }

                                }
                            }
                        }
                    };
                }
            }
            else
            {
                // After the last step the boss stays invulnerable until the combat manager has no
                // grenade throw routines left; clearing the flag makes the exit happen only once.
                if (grenadesSpawningInProgress && combatManager.GrenadeThrowRoutines.Count == 0)
                {
                    grenadesSpawningInProgress = false;
                    BossExitInvulnerability(result.TimedEvent);
                }
            }
        }
    }

    // --------------

    [Button(enabledMode: EButtonEnableMode.Playmode)]
    private void DebugShowTransition()
    {
        // Play-mode button that previews the ending transition with no completion callback.
        gameplayUI.TriangleCutUI.ShowTransition(toEndingCutDuration, toEndingCutPauseDuration, toEndingCutEaseIn, toEndingCutEaseOut, null);
    }
}

/// <summary>
/// Custom action mapper, aby se zvetsilo pomerova nahodnost a kazda sekvence zacina presne na pocatku akce
/// </summary>
public class BossFightCustomMusicActionMapper : SegmentedSongPlayer.ICustomActionsMapper
{
    /// <summary>
    /// Beats before startBeat get no action.
    /// </summary>
    private int startBeat;

    /// <summary>
    /// Candidate action sets; one is picked at random whenever the current set runs out.
    /// </summary>
    private List<EnemyActionDefinition[]> actionSets = new();

    /// <summary>
    /// Beat at which currentActionSet began; -1 with a null set means no set has been chosen yet.
    /// </summary>
    private int currentActionSetStartBeat = -1;
    private EnemyActionDefinition[] currentActionSet;

    public BossFightCustomMusicActionMapper(IEnumerable<EnemyActionDefinition[]> actionSets, int startBeat)
    {
        this.actionSets = actionSets.ToList();
        this.startBeat = startBeat;
    }

    public EnemyActionDefinition GetActionForBeat(int beat)
    {
        // The local function reads beat and the current fields each time it is called, so right
        // after a new set is picked it returns 0.
        int GetCurrentActionIndex()
        {
            return beat - currentActionSetStartBeat;
        }

        if (beat < startBeat)
            return null;

        // With startBeat 8 and sets of length 4: beat 8 picks a set starting at 8 and returns
        // index 0, beat 11 returns index 3, and beat 12 gives index 4, past the end, so a new
        // random set starts at 12 with index 0.
        if (currentActionSet == null || GetCurrentActionIndex() >= currentActionSet.Length)
        {
            currentActionSet = actionSets.RandomElement();
            currentActionSetStartBeat = beat;
        }

        return currentActionSet[GetCurrentActionIndex()];
    }
}
