/*
 * Sets up a combat tutorial step counting the player's kicks: each combat start builds a new
 * counting behaviour on the kick's perform event, and combat end or cancel is forwarded to it,
 * which needs a prior start.
 */
using UnityEngine;
using UnityEngine.Localization;
using MibeNo.MovementSystems;

[CreateAssetMenuAttribute(menuName = "Tutorial/Combat/Kick attack")]
public class KickTutorial : CombatTutorial
{
    [SerializeField] private int requiredPerforms = 1;
    [SerializeField] private LocalizedStringWithArgsInline performKickInstruction;
    [SerializeField] private LocalizedString finishEnemiesInstruction;
    private PerformActionXTimesTutorialBehaviour performActionXTimesTutorialBehaviour;

    /// <summary>
    /// Counts every kick performed, with no check on whether it hit.
    /// </summary>
    public override void OnCombatStart(CombatManager combatManager)
    {
        Player player = combatManager.Player.GetComponent<Player>();
        // Built directly on the event, as its handlers take no argument; the lambdas capture this
        // Player for both add and remove.
        performActionXTimesTutorialBehaviour = new PerformActionXTimesTutorialBehaviour(
            performKickInstruction.CreateLocalizedString(),
            finishEnemiesInstruction,
            new ActionReference(
                a => player.Kick.OnPerform += a,
                a => player.Kick.OnPerform -= a),
            requiredPerforms);
        // Called after assignment, so end and cancel reach this behaviour.
        performActionXTimesTutorialBehaviour.OnCombatStart(combatManager);
    }

    public override void OnCombatEnd()
    {
        // Throws if called before OnCombatStart.
        performActionXTimesTutorialBehaviour.OnCombatEnd();
    }

    public override void OnCombatCanceled()
    {
        performActionXTimesTutorialBehaviour.OnCombatCanceled();
    }
}
