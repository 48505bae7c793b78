/*
 * Plays the scripted end of the last boss fight as a single coroutine. It blocks player actions,
 * puts player and boss at their kick points, plays an opening dialogue, waits for the kick input
 * while a hint is shown, then performs a kick that kills the boss and breaks the optional glass.
 * After a delay it plays a closing dialogue, restores the player and calls onFinished.
 * StartSequence copies the config and dependencies into fields before starting, since every step
 * reads them, and OnDestroy undoes the block and the hint if the object is destroyed mid-sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MibeNo.Dialogues;
using MibeNo.Utility;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using MibeNo.MovementSystems;

public class LastBossFightEnding : MonoBehaviour
{
    [SerializeField]
    private LocalizedString kickHintLString;
        
    private Transform bossKickPoint;
    private Transform playerKickPoint;
    private DialogueDefinition initialDialogue;
    private DialogueDefinition afterKickDialogue;
    private CutsceneBreakableGlass breakableGlass;
    private UnityEvent onKickPerformed;
    
    private Player player;
    private DefaultLevelInstance levelInstance;
    private EnemyController boss;
    private DialogueManager dialogueManager;
    private InputsDispatcher inputsDispatcher;
    private GameplayUI gameplayUI;
    private Action onFinished;

    /// <summary>
    /// The same instance is registered and unregistered, so the two calls pair up.
    /// </summary>
    private CharacterActionsController.InactivitySource playerInactivitySource = new("Boss fight ending");
    
    private GameplayInputHint kickInputHint;

    public void StartSequence(Player player, DefaultLevelInstance levelInstance, EnemyController boss, DialogueManager dialogueManager, InputsDispatcher inputsDispatcher, GameplayUI gameplayUI, SequenceConfig config, Action onFinished)
    {
        bossKickPoint = config.BossKickPoint;
        playerKickPoint = config.PlayerKickPoint;
        initialDialogue = config.InitialDialogue;
        afterKickDialogue = config.AfterKickDialogue;
        breakableGlass = config.BreakableGlass;
        onKickPerformed = config.OnKickPerformed;
        
        this.player = player;
        this.levelInstance = levelInstance;
        this.boss = boss;
        this.dialogueManager = dialogueManager;
        this.inputsDispatcher = inputsDispatcher;
        this.gameplayUI = gameplayUI;
        this.onFinished = onFinished;

        // The two delays are passed as arguments instead of being stored in fields.
        StartCoroutine(SequenceCoroutine(config.InitialDialogueDelay, config.AfterKickDialogueDelay));
    }

    private IEnumerator SequenceCoroutine(float initialDialogueDelay, float afterKickDialogueDelay)
    {
        player.ActionsController.RegisterInactivitySource(playerInactivitySource);
        
        SetupPlayerAndBossPositions();

        // Waits InitialDialogueDelay, 2 s by default, before the first dialogue.
        yield return new WaitForSeconds(initialDialogueDelay);
        
        yield return ShowDialogueAsCoroutine(initialDialogue);

        yield return WaitUntilKickInputPressed();
        
        yield return PerformKick(afterKickDialogueDelay);
        
        yield return ShowDialogueAsCoroutine(afterKickDialogue);
        
        // Player actions come back only after the closing dialogue ends.
        player.ActionsController.UnregisterInactivitySource(playerInactivitySource);
        
        onFinished?.Invoke();
    }

    private void OnDestroy()
    {
        // The player is null if StartSequence never ran.
        if (player != null)
        {
            player.ActionsController.UnregisterInactivitySource(playerInactivitySource);
        }
        
        // The hint only exists between WaitUntilKickInputPressed and PerformKick.
        if (kickInputHint != null)
        {
            Destroy(kickInputHint.gameObject);
            kickInputHint = null;
        }
    }

    private void SetupPlayerAndBossPositions()
    {
        player.CharacterMovement.PutAtPosition(playerKickPoint.transform.position);
        player.CharacterMovement.FaceDirection(playerKickPoint.transform.forward.TopDown3DTo2D());
            
        // The boss uses its tired idle animation while it waits to be kicked.
        boss.CharacterMovement.IdleAnimationOverride = boss.CharacterAnimations.IdleTired;
        boss.CharacterMovement.PutAtPosition(bossKickPoint.transform.position);
        boss.CharacterMovement.FaceDirection(bossKickPoint.transform.forward.TopDown3DTo2D());
            
        // Refreshes the camera after both characters have been moved.
        levelInstance.Arena.UpdateCamera();
    }

    private IEnumerator WaitUntilKickInputPressed()
    {
        InputActionsSystem.IButtonInputAction kickInputAction = Singleton<InputManager>.GetInstance().ActionsHandler.InGame_Kick;
        
        // The hint follows the player, placed 2.5 units up and 2 units ahead.
        kickInputHint = gameplayUI.GameplayInputHints.SpawnHint(kickInputAction, kickHintLString, player.transform, Vector3.up * 2.5f + player.transform.forward * 2);
        
        // The press is polled once per frame until it happens.
        yield return new WaitUntil(() => inputsDispatcher.PullInputWasPressedThisFrame(inputsDispatcher, kickInputAction));
    }
    
    private IEnumerator PerformKick(float duration)
    {
        Destroy(kickInputHint.gameObject);
        kickInputHint = null;
        
        // Direction from the player to the boss, flattened and normalized; both the kick and the
        // boss kill use it.
        Vector2 direction = (boss.transform.position - player.transform.position).TopDown3DTo2D().normalized;
        
        //PerformKick
        player.Kick.Perform(direction, null, false, null, 1f, new List<Entity>() {boss.Entity}, false, GameManager.Instance.RhythmContext.BeatSystem.SecondsPerBeat);
        
        // The boss is killed with a push along the kick direction, scaled by 1.5.
        boss.Entity.KillByRailingHazard(direction * 1.5f, 0.35f, 20);

        if (breakableGlass != null)
        {
            breakableGlass.Break();
        }
        
        // Lets the scene react to the kick through the configured event.
        onKickPerformed?.Invoke();

        // The duration is AfterKickDialogueDelay, so the closing dialogue starts after this wait.
        yield return new WaitForSeconds(duration);
    }

    private IEnumerator ShowDialogueAsCoroutine(DialogueDefinition dialogue)
    {
        bool dialogueFinished = false;
        // The callback sets the flag, and WaitUntil checks it each frame.
        dialogueManager.ShowDialogue(dialogue.CreateDialogue(), () => dialogueFinished = true);
        
        yield return new WaitUntil(()=> dialogueFinished);
    }
    
    /// <summary>
    /// Serializable so its fields can be set in the inspector; both delays default to 2 s.
    /// </summary>
    [Serializable]
    public class SequenceConfig
    {
        [field: SerializeField]
        public Transform BossKickPoint { get; private set; }
        
        [field: SerializeField]
        public Transform PlayerKickPoint { get; private set; }
        
        [field: SerializeField]
        public DialogueDefinition InitialDialogue { get; private set; }
        
        [field: SerializeField]
        public DialogueDefinition AfterKickDialogue { get; private set; }
        
        [field: SerializeField]
        public CutsceneBreakableGlass BreakableGlass { get; private set; }
        
        [field: SerializeField]
        public UnityEvent OnKickPerformed { get; private set; }
        
        [field: SerializeField]
        public float InitialDialogueDelay { get; private set;} = 2f;
        
        [field: SerializeField]
        public float AfterKickDialogueDelay { get; private set;} = 2f;
    }
}
