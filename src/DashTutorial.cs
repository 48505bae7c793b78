/*
 * Sets up a combat tutorial step: each combat start builds a fresh counting behaviour fed by the
 * rhythm system's window-closed event, and combat end or cancel is forwarded to that behaviour, so
 * OnCombatStart must run first.
 */
using UnityEngine;
using UnityEngine.Localization;
using MibeNo.MovementSystems;

[CreateAssetMenu(menuName = "Tutorial/Combat/Dash")]
public class DashTutorial : CombatTutorial
{
    /// <summary>
    /// Passed unchanged to the behaviour as its target count.
    /// </summary>
    [SerializeField] private int requiredPerforms = 1;
    [SerializeField] private LocalizedStringWithArgsInline performDashInstruction;
    [SerializeField] private LocalizedString finishEnemiesInstruction;
    private PerformActionXTimesTutorialBehaviour performActionXTimesTutorialBehaviour;

    /// <summary>
    /// Counts closed time windows in which the player's attack response was a dodge.
    /// </summary>
    public override void OnCombatStart(CombatManager combatManager)
    {
        // Read once and captured by both lambdas, so unsubscribing reaches the same manager that
        // was subscribed to.
        TimeWindowManager timeWindowManager = GameManager.Instance.RhythmContext.TimeWindowManager;
        Player player = combatManager.Player.GetComponent<Player>();
        // The filter passes only when PlayerResponse and its AttackResponse both exist and Dodge
        // is true; a missing response fails the test instead of throwing.
        performActionXTimesTutorialBehaviour = new PerformActionXTimesTutorialBehaviour(
            performDashInstruction.CreateLocalizedString(),
            finishEnemiesInstruction,
            new TutorialActionReferenceMapper<TimeWindowManager.WindowResult>(
                a => timeWindowManager.OnWindowClosedWArgs += a,
                a => timeWindowManager.OnWindowClosedWArgs -= a,
                windowResult => windowResult.PlayerResponse?.AttackResponse != null && windowResult.PlayerResponse.AttackResponse.Dodge).CreateActionReference(),
            requiredPerforms);

        performActionXTimesTutorialBehaviour.OnCombatStart(combatManager);
    }

    public override void OnCombatEnd()
    {
        // No null check here, unlike AttackTutorial, so end or cancel before OnCombatStart throws
        // NullReferenceException.
        performActionXTimesTutorialBehaviour.OnCombatEnd();
    }

    public override void OnCombatCanceled()
    {
        performActionXTimesTutorialBehaviour.OnCombatCanceled();
    }
}
