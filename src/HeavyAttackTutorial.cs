/*
 * Sets up a combat tutorial step that counts the player's successful heavy attack releases: each
 * combat start builds a new counting behaviour wired to that event, and combat end or cancel is
 * forwarded to it.
 */
using UnityEngine;
using UnityEngine.Localization;
using MibeNo.MovementSystems;

[CreateAssetMenuAttribute(menuName = "Tutorial/Combat/Heavy attack")]
public class HeavyAttackTutorial : CombatTutorial
{
    [SerializeField] private int requiredPerforms = 1;
    [SerializeField] private LocalizedStringWithArgsInline performKickInstruction;
    [SerializeField] private LocalizedString finishEnemiesInstruction;
    private PerformActionXTimesTutorialBehaviour performActionXTimesTutorialBehaviour;

    /// <summary>
    /// Counts successful heavy attack releases through a direct ActionReference, since the event
    /// carries no result to filter.
    /// </summary>
    public override void OnCombatStart(CombatManager combatManager)
    {
        // The Player component is looked up on the combat manager's player object and captured by
        // both lambdas, so adding and removing the handler go through the same Player.
        Player player = combatManager.Player.GetComponent<Player>();
        performActionXTimesTutorialBehaviour = new PerformActionXTimesTutorialBehaviour(
            performKickInstruction.CreateLocalizedString(),
            finishEnemiesInstruction,
            new ActionReference(
                a => player.HeavyAttack.OnSuccesfulRelease += a,
                a => player.HeavyAttack.OnSuccesfulRelease -= a),
            requiredPerforms);
        // Runs only after the field is set, so end and cancel reach this combat's behaviour.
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
