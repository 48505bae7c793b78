/*
 * Runs a combat tutorial that asks the player to parry a set number of times. ParryTutorial turns
 * each closed rhythm time window into a tutorial action and hands it to
 * PerformActionXTimesTutorialBehaviour. The behaviour shows an instruction toast with progress and
 * counts actions. On reaching the target it stops listening and may show a finish-enemies toast.
 * Combat end or cancel stops listening and closes whichever toast is open.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization;
using MibeNo.MovementSystems;

[CreateAssetMenu(menuName = "Tutorial/Combat/Parry")]
public class ParryTutorial : CombatTutorial
{
    [SerializeField]
    int requiredPerforms = 1;
    [SerializeField]
    LocalizedStringWithArgsInline performParryInstruction;
    [SerializeField]
    LocalizedString finishEnemiesInstruction;

    PerformActionXTimesTutorialBehaviour performActionXTimesTutorialBehaviour;
    public override void OnCombatStart(CombatManager combatManager)
    {
        var timeWindowManager = GameManager.Instance.RhythmContext.TimeWindowManager;
        var player = combatManager.Player.GetComponent<Player>();
        // The first two lambdas attach and detach on the window-closed event; the third tests each
        // window result, true when any enemy attack has a target hit with CorrectResponse.
        var parryActionRef = new TutorialActionReferenceMapper<TimeWindowManager.WindowResult>(
            a =>
            {
                timeWindowManager.OnWindowClosedWArgs += a;
            },
            a =>
            {
                timeWindowManager.OnWindowClosedWArgs -= a;
            },
            windowResult =>
            {
                return windowResult.EnemyAttackResults.Any(x => x.TargetHits.Any(y => y.CorrectResponse));
            }
        ).CreateActionReference();
        performActionXTimesTutorialBehaviour = new PerformActionXTimesTutorialBehaviour(
            performParryInstruction.CreateLocalizedString(), finishEnemiesInstruction, parryActionRef, requiredPerforms);
        performActionXTimesTutorialBehaviour.OnCombatStart(combatManager);
    }

    public override void OnCombatEnd()
    {
        performActionXTimesTutorialBehaviour.OnCombatEnd();
    }

    public override void OnCombatCanceled()
    {
        performActionXTimesTutorialBehaviour.OnCombatCanceled();
    }
}

/// <summary>
/// Its fields are set in OnCombatStart, which must run before OnCombatEnd or OnCombatCanceled.
/// </summary>
public class PerformActionXTimesTutorialBehaviour
{
    readonly LocalizedString performActionInstruction;
    readonly LocalizedString finishEnemiesInstruction;
    readonly ActionReference actionPerformed;
    readonly int requiredActionsCount;

    CombatManager combatManager;
    GameplayUI gameplayUI;
    public PerformActionXTimesTutorialBehaviour(LocalizedString performActionInstruction,
        LocalizedString finishEnemiesInstruction,
        ActionReference actionPerformedRef,
        int requiredActionsCount = 1)
    {
        this.performActionInstruction = performActionInstruction;
        this.finishEnemiesInstruction = finishEnemiesInstruction;
        this.actionPerformed = actionPerformedRef;
        this.requiredActionsCount = requiredActionsCount;
    }

    public void OnCombatStart(CombatManager combatManager)
    {
        this.combatManager = combatManager;
        // With no GameplayUI in the scene this is null and the Show call below throws a
        // NullReferenceException.
        this.gameplayUI = GameObject.FindObjectOfType<GameplayUI>();

        var player = combatManager.Player.GetComponent<Player>();

        toast = gameplayUI.ToastController.Show(performActionInstruction.GetLocalizedString()
            + CreateProgressString(0, requiredActionsCount));

        // The count is a local captured by AwakeToast, so each OnCombatStart starts again from
        // zero.
        int actionsPerformed = 0;
        {
            void AwakeToast()
            {
                // With 3 required, the first two actions show 1/3 and 2/3. The third shows 3/3,
                // stops tracking, closes that toast and opens the finish toast if one is set;
                // later events return here.
                if (actionsPerformed >= requiredActionsCount)
                    return;
                ++actionsPerformed;
                toast.SetText(performActionInstruction.GetLocalizedString()
                    + CreateProgressString(actionsPerformed, requiredActionsCount));

                if (actionsPerformed >= requiredActionsCount)
                {
                    StopTrackingPlayerAttacks();
                    CloseCurrentToast();
                    if(finishEnemiesInstruction != null && !finishEnemiesInstruction.IsEmpty)
                        toast = gameplayUI.ToastController.Show(finishEnemiesInstruction.GetLocalizedString());
                }
            }
            actionPerformed.Subscribe(AwakeToast);
            // Kept so StopTrackingPlayerAttacks can unsubscribe the handler; null means nothing is
            // subscribed.
            onActionPerformedAction = AwakeToast;
        }
    }

    public void OnCombatEnd()
    {
        StopTrackingPlayerAttacks();
        CloseCurrentToast();
    }

    public void OnCombatCanceled()
    {
        StopTrackingPlayerAttacks();
        CloseCurrentToast();
    }

    void StopTrackingPlayerAttacks()
    {
        // The null checks here and in CloseCurrentToast make repeat calls no-ops, as when the
        // target was reached before combat ended.
        if (onActionPerformedAction != null)
        {
            actionPerformed.Unsubscribe(onActionPerformedAction);
            onActionPerformedAction = null;
        }
    }

    private void CloseCurrentToast()
    {
        if (toast != null)
        {
            gameplayUI.ToastController.CloseToast(toast);
            toast = null;
        }
    }

    Action onActionPerformedAction;
    /// <summary>
    /// Holds the progress toast, then the finish toast if one was shown, or null once closed.
    /// </summary>
    Toast toast;

    string CreateProgressString(int value, int max)
    {
        // A single-action tutorial shows no counter; otherwise value 2 of 3 yields a bold white
        // "2/3" after three spaces, in rich text.
        if (max == 1)
            return "";
        return $"   <color=white><b>{value}/{max}</b></color>";
    }
}
