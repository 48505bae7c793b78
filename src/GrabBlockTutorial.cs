/*
 * Sets up a combat tutorial step that, at each combat start, builds a new counting behaviour
 * listening to the rhythm system's window-closed event, then forwards combat end and cancel to it.
 */
using UnityEngine;
using UnityEngine.Localization;
using MibeNo.MovementSystems;

[CreateAssetMenu(menuName = "Tutorial/Combat/Grab block")]
public class GrabBlockTutorial : CombatTutorial
{
    [SerializeField] private int requiredPerforms = 1;
    [SerializeField] private LocalizedStringWithArgsInline performOverheadBlockInstruction;
    [SerializeField] private LocalizedString finishEnemiesInstruction;
    private PerformActionXTimesTutorialBehaviour performActionXTimesTutorialBehaviour;

    /// <summary>
    /// Counts closed time windows in which the player released a grab.
    /// </summary>
    public override void OnCombatStart(CombatManager combatManager)
    {
        // Captured by both lambdas, so the handler is removed from the same manager it was added
        // to.
        TimeWindowManager timeWindowManager = GameManager.Instance.RhythmContext.TimeWindowManager;
        Player player = combatManager.Player.GetComponent<Player>();
        // The filter checks PlayerResponse for null before reading ReleasedGrab, so windows
        // without a player response simply do not count. Each combat assigns a new behaviour to
        // the field.
        performActionXTimesTutorialBehaviour = new PerformActionXTimesTutorialBehaviour(
            performOverheadBlockInstruction.CreateLocalizedString(),
            finishEnemiesInstruction,
            new TutorialActionReferenceMapper<TimeWindowManager.WindowResult>(
                    a => timeWindowManager.OnWindowClosedWArgs += a,
                    a => timeWindowManager.OnWindowClosedWArgs -= a,
                    windowResult => windowResult.PlayerResponse != null && windowResult.PlayerResponse.ReleasedGrab)
                .CreateActionReference(),
            requiredPerforms);

        performActionXTimesTutorialBehaviour.OnCombatStart(combatManager);
    }

    public override void OnCombatEnd()
    {
        // Throws if called before OnCombatStart.
        performActionXTimesTutorialBehaviour.OnCombatEnd();
    }

    public override void OnCombatCanceled()
    {
        // Like OnCombatEnd, needs OnCombatStart to have run.
        performActionXTimesTutorialBehaviour.OnCombatCanceled();
    }
}
